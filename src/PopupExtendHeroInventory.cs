/*
 * Lets the player buy hero inventory slots in steps of 4 slots for 5 gems each, capped at 280
 * slots. mIndexCount holds the number of steps, the buttons adjust it within the cap, and
 * SetExtend redraws the labels. Apply sends the request and, on success, updates both slot
 * counters and refreshes open hero lists.
 */
namespace TalvoVia
{
	using System;
	using UnityEngine;
	
	public class PopupExtendHeroInventory : PopupUI
	{
		public UILabel	currentSlotLabel;
		public UILabel	nextSlotLabel;
		public UILabel	extendLabel;
		public UILabel	costLabel;

		/// <summary>
		/// The number of 4-slot steps chosen; the cost is 5 gems per step.
		/// </summary>
		private int mIndexCount = 0;
		
		public override void Init(params object[] parms)
		{
			base.Init(parms);

			// Starts at one step unless the inventory is already full.
			if (Inventory.heroSlotNum >= 280)
			{
				mIndexCount = 0;
			}
			else
			{
				mIndexCount = 1;
			}

			SetExtend();
		}
		
		private void SetExtend()
		{
			int extend = mIndexCount * 4;
			extendLabel.text = Localization.GetNumberTextWithSign(extend);
			currentSlotLabel.text = Inventory.heroSlotNum.ToString();
			// Capped for display: with 278 slots and 1 step, the label shows 280, not 282.
			int extentSlot = Mathf.Min(Inventory.heroSlotNum + extend, 280);
			nextSlotLabel.text = extentSlot.ToString();
			
			int cost = mIndexCount * 5;
			costLabel.text = Localization.GetNumberText(cost);

			if (cost > (int)Avatar.Instance.gem)
			{
				costLabel.color = Color.red;
			}
			else
			{
				costLabel.color = Color.white;
			}
		}
		
		public void OnClick_Left()
		{
			if (mIndexCount < 1)
			{
				return;
			}
			mIndexCount--;
			SetExtend();
		}
		
		public void OnClick_Right()
		{
			// Blocks a step that would pass the cap, e.g. 270 slots at 2 steps: 270 + 12 = 282 >
			// 280.
			if ((Avatar.Instance.heroSlotNum + ((mIndexCount + 1) * 4)) > 280)
			{
				return;
			}
			mIndexCount++;
			SetExtend();
		}
		
		public void OnClick_Min()
		{
			mIndexCount = 0;
			SetExtend();
		}
		
		public void OnClick_Max()
		{
			// Picks the most whole steps that fit, e.g. 270 slots: (280 - 270) / 4 = 2.5, giving 2
			// steps.
			int availableCount = 280 - Avatar.Instance.heroSlotNum;
			mIndexCount = (int)(availableCount / 4f);
			
			SetExtend();
		}
		
		public void OnClick_Apply()
		{
			if (mIndexCount < 1)
			{
				return;
			}
			if ((Avatar.Instance.heroSlotNum + (mIndexCount * 4)) > 280)
			{
				SystemMessageUI.Show(Localization.GetTextFormat("UI_NOT_HERO_SLOT_EXTEND", 280));
				return;
			}
			int cost = mIndexCount * 5;
			
			if (false == Avatar.Instance.IsEnoughResource(eResourceType.Gem, cost, true))
			{
				return;
			}

			var request = new C2S.HeroInventoryAddRequest();
			request.indexCount = mIndexCount;
			Singleton<Network>.Instance.SendPacketAsync<C2S.HeroInventoryAddRequest, C2S.HeroInventoryAddResponse>(request, (req, res) =>
			                {
				if(res.result)
				{
					Avatar.Instance.gem.value = res.gem;
					// Both the Inventory and the Avatar slot counts are updated, because the
					// bounds checks here read the Avatar count while Init reads the Inventory
					// count. Init then resets the selection for the new total.
					Inventory.heroSlotNum = res.heroSlotNum;
					Avatar.Instance.heroSlotNum = res.heroSlotNum;
					this.Init();
					
					SystemMessageUI.Show(Localization.GetText("UI_DONE_HERO_SLOT_EXTEND"));
					
					HeroInfoUI heroInfoUI = Singleton<UIManager>.Instance.GetUI<HeroInfoUI>();
					if (heroInfoUI && heroInfoUI.uiHeroList)
					{
						heroInfoUI.uiHeroList.RefreshHeroInventory();
					}

					PopupHeroHireResult popupHeroHireResult = Singleton<UIManager>.Instance.GetUI<PopupHeroHireResult>();
					if (popupHeroHireResult)
					{
						popupHeroHireResult.RefreshHeroInventory();
					}
				}
				else
				{
					SystemMessageUI.Show(Localization.GetText("UI_" + res.result.ToString().ToUpper()));
				}
			}, PacketSendType.Default);
		}
	}
}
