/*
 * Result-screen card for a hero, showing portrait, HP bar and hp/hpMax text. Dead heroes get the 0
 * background and frame sprites and, when the grayscale shader is found, a grayed thumbnail;
 * otherwise the thumbnail shader is left unchanged.
 */
using UnityEngine;

namespace TalvoVia
{
	public class UIBattleResultHeroSlot : MonoBehaviour
	{
		public UIHeroView heroView;

		public UISprite backgroundSprite;

		public UISprite frameSprite;

		public UIProgressBar hpProgressBar;

		public UILabel heroHpLabel;

		public void Init(Hero hero)
		{
			this.heroView.Init(hero.data, hero.level);
			this.hpProgressBar.value = hero.hpRate;
			this.heroHpLabel.text = string.Concat(new object[]
			{
				hero.hp,
				"/",
				hero.hpMax
			});
			if (hero.isDead)
			{
				this.backgroundSprite.spriteName = "bg_hero0";
				this.frameSprite.spriteName = "frame_hero0";
				Shader shader = Shader.Find("Unlit/Transparent Colored (GrayScale)");
				if (shader != null)
				{
					this.heroView.thumbnailTexture.shader = shader;
				}
			}
		}
	}
}
