/*
 * Fills a reward popup with a message and the reward items of one campaign entry. It reuses
 * existing table slots by position, adds slots from the prefab when there are too few, and hides
 * any slots left over.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalvoVia
{
	public class PopupRewardItemBox : PopupUI
	{
		public UILabel messageLabel;
		public UITable itemTable;
		public GameObject itemPrefab;

		/// <summary>
		/// parms must hold the message string, the campaign index, the kingdom index and the stage
		/// index, in that order.
		/// </summary>
		public override void Init (params object[] parms)
		{
			messageLabel.text = (string)parms[0];

			int campaignIndex = (int)parms[1];
			int kingdomIndex = (int)parms[2];
			int stageIndex = (int)parms[3];

			List<Transform> itemSlots = itemTable.GetChildList ();

			// rewardItemIds and rewardQuantities are read with the same index, so they need
			// matching lengths.
			int itemCount = DataManager.campaignData [campaignIndex].rewardItemIds.Length;

			for(int i=0; i<itemCount; ++i)
			{
				GameObject go;
				if(i >= itemSlots.Count)
				{
					go = NGUITools.AddChild(itemTable.gameObject, itemPrefab);
				}
				else{
					go = itemSlots[i].gameObject;
				}

				int quantity = DataManager.campaignData[campaignIndex].rewardQuantities[i];
				ItemData itemData = DataManager.GetItemData(DataManager.campaignData[campaignIndex].rewardItemIds[i]);

				UIRewardItemView itemView = go.GetComponent<UIRewardItemView>();
				itemView.Init(i, itemData, quantity, kingdomIndex, stageIndex);
			}

			for(int i=itemCount; i<itemSlots.Count; ++i)
			{
				itemSlots[i].gameObject.SetActive(false);
			}
			itemTable.Reposition();
		}

		public void OnClick_OK()
		{
			Close(true);
		}
	}
}
