/*
 * Shows or hides a medal highlight sprite, either at full opacity or blinking with an alpha
 * ping-pong tween; Init starts it hidden. Hide sets alpha back to 1 before deactivating.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIMedalIcon : MonoBehaviour
    {
        public UISprite medalActSprite;

        private TweenAlpha tw;

        public void Init()
        {
            Hide();
        }

        public void Show()
        {
            // A zero-length tween sets alpha straight to 1 and keeps the tween in tw.
            tw = TweenAlpha.Begin(medalActSprite.gameObject, 0, 1, 0);
            medalActSprite.gameObject.SetActive(true);
        }
        public void ShowPingPong()
        {
            medalActSprite.gameObject.SetActive(true);
            medalActSprite.alpha = 1;
            // Fades alpha from 1 down to 0.1 over half a second and back again, repeating while
            // active.
            tw = TweenAlpha.Begin(medalActSprite.gameObject, 0.5f, 0.1f, 0);
            tw.style = UITweener.Style.PingPong;
        }

        public void Hide()
        {
            medalActSprite.alpha = 1;
            medalActSprite.gameObject.SetActive(false);
        }
    }
}
