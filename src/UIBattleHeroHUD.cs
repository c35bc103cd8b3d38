/*
 * Shows a battle hero's name, level and class icon beside a followed transform, filling them once
 * from the first init parameter and repositioning on each late update.
 */
namespace TalvoVia
{
    public class UIBattleHeroHUD : UIBattleEntityHUD
    {
        public UILabel nameLabel;
        public UILabel levelLabel;
        public UISprite classSprite;

        protected override void Init(UnityEngine.Transform followTarget, params object[] parms)
        {
            base.Init(followTarget, parms);

            // The first parameter must be a Hero, or the cast throws.
            Hero hero = (Hero)parms[0];
            nameLabel.text = hero.name;
            levelLabel.text = string.Format("Lv.{0}", hero.level);
            // The role's integer value picks the icon, so a role of 2 gives "icon_class2".
            classSprite.spriteName = string.Format("icon_class{0}", (int)hero.data.role);
        }

        protected override void LateUpdate()
        {
            // Without a follow target the HUD keeps its last position.
            if (mFollowTarget != null)
            {
                SetPosition();
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
