/*
 * Name and level label that follows the selected town building. Init fills the name from the
 * building's dataId, shows the level only above 0, and fills the guild row only when its sprite is
 * assigned. CheckHide hides the label once the followed building is no longer the selected one.
 */
using UnityEngine;

namespace TalvoVia
{
	public class UIBuildingInfo : UITargetFollow
	{
		public UILabel nameLabel;

		public UILabel levelLabel;

		public UITable guildTable;

		public UILabel guildLabel;

		public UISprite guildMarkSprite;

		public UISprite guildBGSprite;

		public UIBuildingInfo()
		{
		}

		protected override void Init(Transform followTarget, params object[] parms)
		{
			base.Init(followTarget, new object[0]);
			Building building = (Building)parms[0];
			this.nameLabel.text = Localization.GetText(building.dataId);
			if (building.level > 0)
			{
				this.levelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0}", building.level);
			}
			else
			{
				this.levelLabel.text = string.Empty;
			}
			this.SetFollowPosY(building);
			base.StopAllCoroutines();
			base.StartCoroutine(this.UpdateDepth(building));
			if (this.guildMarkSprite)
			{
				// The guild row shows only on GuildHall while the avatar has joined a guild.
				this.guildTable.gameObject.SetActive(building.dataId == "GuildHall" && Avatar.Instance.guildJoinState == eGuildJoinState.Join);
				this.guildMarkSprite.spriteName = Avatar.Instance.GetGuildMark(Avatar.Instance.guildMark, true);
				this.guildBGSprite.spriteName = Avatar.Instance.GetGuildMark(Avatar.Instance.guildMark, false);
				this.guildLabel.text = Avatar.Instance.guildName;
				this.guildTable.repositionNow = true;
			}
		}

		protected override bool CheckHide()
		{
			return TownMain.BuildingSelected == null || TownMain.BuildingSelected.cachedTransform != this.mFollowTarget;
		}
	}
}
