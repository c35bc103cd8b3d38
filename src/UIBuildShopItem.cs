/*
 * Shop entry for one building type, showing thumbnail, name, first-level price and build time, and
 * the built count against the limit. OnClickItem passes the tap to the onClick delegate when one
 * is set.
 */
using System;
using UnityEngine;

namespace TalvoVia {
	public class UIBuildShopItem : MonoBehaviour {
		public delegate void OnClick(UIBuildShopItem buildShopItem);

		public UITexture thumbnailTexture;

		public UILabel buildingNameLabel;

		public UISprite costSprite;

		public UILabel costLabel;

		public UILabel timeLabel;

		public UILabel builtLabel;

		public GameObject upgradeGameobject;

		public UILabel upgradeLabel;

		/// <summary>
		/// Set by Init and handed back to listeners through onClick.
		/// </summary>
		public BuildingData buildingData;

		public UIBuildShopItem.OnClick onClick;

		public void Init(BuildingData _buildingData)
		{
			this.buildingData = _buildingData;
			Singleton<UIManager>.Instance.SetBuildingThumbnail(this.thumbnailTexture, this.buildingData);
			// The sprite name is icon_ plus the lowercased price type, so Gold gives icon_gold.
			this.costSprite.spriteName = "icon_" + this.buildingData.priceType.ToString().ToLower();
			this.buildingNameLabel.text = string.Format(Localization.GetText(this.buildingData.id), new object[0]);
			this.costLabel.text = this.buildingData.levelDefs[0].price.ToString();
			this.timeLabel.text = Localization.GetTimeText(this.buildingData.levelDefs[0].buildingTime, false);
			this.builtLabel.text = string.Format("{0} / {1}", Ground.Instance.GetBuildingCount(this.buildingData.id), Ground.Instance.GetBuildingCountMax(this.buildingData.id));
            this.buildingData.levelDefs[0].PriceInfoCheck(this.buildingData, this.costLabel);
            // Below the limit the upgrade overlay is hidden (2 of 3 built); at the limit it reads
            // max (3 of 3); above it, it shows the build and need-to-upgrade text.
            if (Ground.Instance.GetBuildingCount(this.buildingData.id) < Ground.Instance.GetBuildingCountMax(this.buildingData.id))
			{
				this.upgradeGameobject.SetActive(false);
			}
			else
			{
				this.upgradeGameobject.SetActive(true);
				if (Ground.Instance.GetBuildingCount(this.buildingData.id) == Ground.Instance.GetBuildingCountMax(this.buildingData.id))
				{
					this.upgradeLabel.text = Localization.GetText("UI_BUILDING_MAX");
				}
				else
				{
					this.upgradeLabel.text = string.Format(Localization.GetText("UI_BUILD") + " " + Localization.GetText("UI_NEEDTOUPGRADE"), new object[0]);
				}
			}
		}

		public void OnClickItem() {
			if (this.onClick != null) {
				this.onClick(this);
			}
		}
	}
}
