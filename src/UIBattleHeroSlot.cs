/*
 * Battle slot for one hero that switches from a deploy view to a skill view. Init shows
 * slotObjs[0] with the hero's deploy card. SetDeployed swaps to slotObjs[1], binds the hero's
 * portrait and HP, loads the active skill thumbnail and shows its rage cost. OnSkill marks the
 * skill usable by raising the slot. slotObjs needs at least two entries.
 */
using UnityEngine;

namespace TalvoVia
{
	public class UIBattleHeroSlot : MonoBehaviour
	{
		public GameObject[] slotObjs;

		public UIButton button;

		public UIHeroView deployHeroView;

		public UIToggle deployToggle;

		public UIHeroView skillHeroView;

		public UIEntityHP skillHeroHP;

		public UITexture skillTexture;

		public UISprite skillCooltimeSprite;

		public UISprite skillCooltimeIconSprite;

		public UILabel skillCooltimeLabel;

		public UILabel skillRageCostLabel;

		public UISprite skillRestrictSprite;

		public GameObject skillAbleObj;

		public UISprite siegeModeSprite;

		public UILabel bulletLabel;

		public UIGrid buffGrid;

		/// <summary>
		/// Passes reads and writes straight to the deploy toggle's value.
		/// </summary>
		public bool isDeploySelected
		{
			get
			{
				return this.deployToggle.value;
			}
			set
			{
				this.deployToggle.value = value;
			}
		}

		public bool isDeployed
		{
			get;
			private set;
		}

		public string uid
		{
			get;
			private set;
		}

		public Hero deployedHero
		{
			get;
			private set;
		}

		/// <summary>
		/// The restriction, cooldown icon, usable marker and siege sprite all start hidden, with
		/// empty bullet text.
		/// </summary>
		private void Awake()
		{
			this.skillRestrictSprite.cachedGameObject.SetActive(false);
			this.skillCooltimeIconSprite.cachedGameObject.SetActive(false);
			this.skillAbleObj.SetActive(false);
			this.siegeModeSprite.cachedGameObject.SetActive(false);
			this.bulletLabel.text = string.Empty;
		}

		public void Init(HeroCache heroCache)
		{
			this.isDeployed = false;
			this.uid = heroCache.uid;
			this.slotObjs[0].SetActive(true);
			this.slotObjs[1].SetActive(false);
			this.deployHeroView.Init(heroCache);
		}

		public void OnSkill(bool isActive)
		{
			// The usable marker never shows once the battle has finished, but the slot still moves
			// up to 40 when active and back to 0 otherwise.
			if (Battle.Instance.status != eBattleStatus.Finish)
			{
				this.skillAbleObj.SetActive(isActive);
			}
			else
			{
				this.skillAbleObj.SetActive(false);
			}
			Vector3 localPosition = base.transform.localPosition;
			localPosition.y = ((!isActive) ? 0f : 40f);
			base.transform.localPosition = localPosition;
		}

		public void SetDeployed(Hero hero)
		{
			this.isDeployed = true;
			this.deployedHero = hero;
			this.slotObjs[0].SetActive(false);
			this.slotObjs[1].SetActive(true);
			this.skillHeroView.Init(hero.info);
			this.skillHeroHP.Init(hero);
			base.StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>("thumbnail_skill", hero.dataId + "_Active", delegate(Texture tex)
			{
				this.skillTexture.mainTexture = tex;
			}));
			if (hero.activeSkill != null)
			{
				// Rage cost is the base cost minus the upgrade reduction for the skill's level,
				// floored at 0, e.g. 30 - 5 = 25 and 10 - 15 = 0.
				this.skillRageCostLabel.text = Localization.GetTextFormat("UI_RAGE_COST", new object[]
				{
					Mathf.Max(hero.activeSkill.data.rageCost - DataManager.GetHeroSkillUpgradeData(hero.activeSkill.level).rageCostReduction, 0f)
				});
			}
		}
	}
}
