/*
 * Fades this UI's panel to full or zero alpha with DOTween; it does nothing without a UIPanel.
 */
using UnityEngine;
using DG.Tweening;

namespace TalvoVia
{
    public class SceneUI : UI
    {
        public void Fade(bool fadeIn, float duration = 0.2f)
        {
            UIPanel panel = GetComponent<UIPanel>();
            if ((bool)panel)
            {
                panel.DOFade(fadeIn ? 1f : 0f, duration);
            }
        }
    }
}
