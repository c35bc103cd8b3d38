/*
 * Collect bubble over a producing building, showing the product's icon. Init shows it only for a
 * building that is not upgrading, hiding the info and upgrade HUDs first, and hides it in every
 * other case. LateUpdate hides it while the building upgrades or is selected, and the button asks
 * the building to collect.
 */
using System;
using UnityEngine;

namespace TalvoVia {
	public class UICollect : UITargetFollow {
		public UISprite productIcon;

		private Building _building;

		protected override void Init(Transform followTarget, params object[] parms) {
			base.Init(followTarget, new object[0]);
			if (parms.Length > 0) {
				this._building = (Building)parms[0];
				if (this._building != null) {
					this.productIcon.spriteName = string.Format("icon_{0}", this._building.data.productType.ToString().ToLower());
					this.SetFollowPosY(this._building);
					if (!this._building.inUpgrade) {
						UITargetFollow.Hide<UIBuildingInfo>(this.cachedTransform);
						UITargetFollow.Hide<UIUpgrade>(this.cachedTransform);
						this.Show();
						base.StopAllCoroutines();
						base.StartCoroutine(this.UpdateDepth(this._building));
						return;
					}
				}
			}
			this.Hide();
		}

		public void OnClick_CollectButton() {
			if (this._building != null) {
				this._building.ProductCollectRequest(true);
			}
		}

		protected override void LateUpdate() {
			base.LateUpdate();
			if (this._building != null) {
				if (this._building.inUpgrade || TownMain.BuildingSelected == this._building) {
					this.Hide();
				}
			}
		}
	}
}
