/*
 * Shows one active or aid skill: level, name, description and a thumbnail loaded asynchronously
 * from the skill thumbnail bundle. When the thumbnail carries a BoxCollider2D, pressing it shows a
 * tooltip and releasing it hides the tooltip. Clear blanks the labels and hides the thumbnail so
 * the view can be reused.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TalvoVia {
	/// <summary>
	/// 스킬 아이콘.
	/// </summary>
	public class UISkillView : MonoBehaviour {
		public UITexture thumbnailTexture;
		public UILabel levelLabel;
		public UILabel nameLabel;
		public UILabel descriptionLabel;
		/// <summary>
		/// Only Clear touches these; it blanks each entry.
		/// </summary>
		public UILabel[] infoLabelList;


		public void InitActiveSkill(string id, int level) {
			if (levelLabel) {
				levelLabel.text = "LV." + level;
			}
			if (nameLabel) {
				nameLabel.text = Localization.GetText("Active_" + id);
			}
			if (descriptionLabel) {
				descriptionLabel.text = string.Empty;
			}
			// Unity cannot start a coroutine on an inactive object, so the thumbnail is loaded
			// only while the view is active in the hierarchy.
			if (thumbnailTexture && gameObject.activeInHierarchy) {
				thumbnailTexture.cachedGameObject.SetActive(true);
				// Active skill thumbnails are looked up as the skill id with "_Active" appended.
				StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>("thumbnail_skill", id + "_Active", (Texture tex) => {
					thumbnailTexture.mainTexture = tex;
				}));
			}

			// 툴팁 바인딩.
			BoxCollider2D collider2D = thumbnailTexture ? thumbnailTexture.GetComponent<BoxCollider2D>() : null;
			if (collider2D) {
				// Reuses an existing trigger, and EventDelegate.Set replaces earlier handlers, so
				// calling Init again does not stack tooltips.
				UIEventTrigger trigger = NGUITools.AddMissingComponent<UIEventTrigger>(thumbnailTexture.gameObject);
				EventDelegate.Set(trigger.onPress, delegate {
					TooltipUI.Show(ActiveSkill.GetName(id), ActiveSkill.GetDescription(id, level));
				});
				EventDelegate.Set(trigger.onRelease, delegate {
					TooltipUI.Hide();
				});
			}
		}


		public void InitAidSkill(string id, int level) {
			if (nameLabel) {
				nameLabel.text = AidSkill.GetName(id);
			}
			if (levelLabel) {
				levelLabel.text = "LV." + level;
			}
			if (descriptionLabel) {
				descriptionLabel.text = AidSkill.GetDescription(id, level);
			}
			if (thumbnailTexture) {
				thumbnailTexture.cachedGameObject.SetActive(true);
				// Aid skill thumbnails use the id with "_Aid" appended.
				StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>("thumbnail_skill", id + "_Aid", (Texture tex) => {
					thumbnailTexture.mainTexture = tex;
				}));
			}

			// 툴팁 바인딩.
			BoxCollider2D collider2D = thumbnailTexture ? thumbnailTexture.GetComponent<BoxCollider2D>() : null;
			if (collider2D) {
				UIEventTrigger trigger = NGUITools.AddMissingComponent<UIEventTrigger>(thumbnailTexture.gameObject);
				EventDelegate.Set(trigger.onPress, delegate {
					TooltipUI.Show(AidSkill.GetName(id), AidSkill.GetDescription(id, level));
				});
				EventDelegate.Set(trigger.onRelease, delegate {
					TooltipUI.Hide();
				});
			}
		}


		public void Clear() {
			if (levelLabel) {
				levelLabel.text = string.Empty;
			}
			if (nameLabel) {
				nameLabel.text = string.Empty;
			}
			if (descriptionLabel) {
				descriptionLabel.text = string.Empty;
			}
			// Expects the array to be assigned.
			if (infoLabelList.Length > 0) {
				for (int i = 0; i < infoLabelList.Length; i++) {
					infoLabelList[i].text = string.Empty;
				}
			}
			if (thumbnailTexture) {
				thumbnailTexture.cachedGameObject.SetActive(false);
			}
		}
	}
}
