/*
 * Lets the player choose a guild emblem from five marks and five backgrounds. Both are encoded in
 * one number: the ones digit is the mark and the tens digit is the background. Init builds or
 * reuses the grid children and selects the toggles from the incoming number. Toggle changes
 * rebuild the number, and Apply either passes it to the guild creation form or sends it to the
 * server.
 */
namespace TalvoVia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	
	public class PopupGuildMark : PopupUI
	{
		public UISprite		nextMarkSprite;
		public UISprite		nextBGSprite;

		public UIScrollView	markScrollView;
		public UIGrid		markGrid;
		public GameObject	markObj;
		public UILabel		markSelectLabel;

		public UIScrollView	bgScrollView;
		public UIGrid		bgGrid;
		public GameObject	bgObj;
		public UILabel		bgSelectLabel;

		/// <summary>
		/// Encoded emblem: e.g. 23 means mark 3 on background 2.
		/// </summary>
		private int			selectNum;

		protected override void Awake()
		{
			base.Awake();
		}

		public override void Init(params object[] parms)
		{
			base.Init(parms);

			this.selectNum = (int)parms[0];

			List<Transform> childs = this.markGrid.GetChildList();
			
			// Existing grid children are reused and only missing ones are added, so re-opening the
			// popup keeps five entries.
			for (int i = 0; i < 5; ++i)
			{
				GameObject obj;

				if (i >= childs.Count)
				{
					obj = NGUITools.AddChild(this.markGrid.gameObject, this.markObj);
				}
				else
				{
					obj = childs[i].gameObject;
				}

				UISprite icon = obj.GetComponent<UISprite>();

				icon.spriteName = string.Format("guildemblem_icon{0}", i);
			}

			childs = this.bgGrid.GetChildList();

			for (int i = 0; i < 5; ++i)
			{
				GameObject obj;

				if (i >= childs.Count)
				{
					obj = NGUITools.AddChild(this.bgGrid.gameObject, this.bgObj);
				}
				else
				{
					obj = childs[i].gameObject;
				}

				UISprite bg = obj.GetComponent<UISprite>();

				bg.spriteName = string.Format("guildemblem_bg{0}", i);
			}

			SelectToggle(this.markGrid, this.selectNum % 10);
			SelectToggle(this.bgGrid, this.selectNum / 10);

			SetNextMark();
		}

		/// <summary>
		/// The tween is turned off only for this call, so the preset selection appears without
		/// animation.
		/// </summary>
		private void SelectToggle(UIGrid grid, int childIndex)
		{
			Transform child = grid.transform.GetChild(childIndex);
			
			if (child)
			{
				var toggle = child.GetComponent<UIToggle>();
				
				if (toggle)
				{
					toggle.instantTween = true;
					toggle.Set(true, true);
					toggle.instantTween = false;
				}
			}
		}

		private void SetNextMark()
		{
			int selectMarkNum = this.selectNum % 10;
			int selectBGNum = this.selectNum / 10;

			this.nextMarkSprite.spriteName = string.Format("guildemblem_icon{0}", selectMarkNum); 
			this.nextBGSprite.spriteName = string.Format("guildemblem_bg{0}", selectBGNum);

			this.markSelectLabel.text = Localization.GetTextFormat("UI_SELECT_MARK", selectMarkNum);
			this.bgSelectLabel.text = Localization.GetTextFormat("UI_SELECT_BG", selectBGNum);
		}

		public void OnChange_GuildMark()
		{
			// Only the toggle that turned on triggers a recompute. The number is rebuilt from
			// whichever toggle is on in each grid, and FindIndex gives -1 for a grid with none on.
			if (UIToggle.current.value)
			{
				List<Transform> childs = this.markGrid.GetChildList();
				selectNum = childs.FindIndex(child => child.GetComponent<UIToggle>().value);

				childs = this.bgGrid.GetChildList();
				selectNum += childs.FindIndex(child => child.GetComponent<UIToggle>().value) * 10;

				SetNextMark();
			}
		}
		
		public void OnClick_Apply()
		{
			GuildUI guildUI = TopFrameUI.current.GetCurrentMenu<GuildUI>();
			if (guildUI)
			{
                // Outside a guild the choice only updates the creation form. For a member it is
                // sent to the server, and the slot and stored mark are updated only on success.
                // The popup closes before the response arrives.
                if (Avatar.Instance.guildJoinState != eGuildJoinState.Join)
                {
                    UIGuildCreate uiGuildCreate = guildUI.createObj.GetComponent<UIGuildCreate>();
                    uiGuildCreate.SetGuildMark(selectNum);
                }
                else
                {
                    var request = new C2S.GuildMarkChangeRequest();
                    request.mark = selectNum;
                    Singleton<Network>.Instance.SendPacketAsync<C2S.GuildMarkChangeRequest, C2S.GuildMarkChangeResponse>(request, (req, res) =>
                    {
                        if (res.result)
                        {
                            guildUI.guildSlot.SetGuildMark(req.mark);
                            SystemMessageUI.Show(Localization.GetText("UI_CHANGED"));

							Avatar.Instance.guildMark = req.mark;
						}
                    }, PacketSendType.Default);
                }
            }
			
			Close(true);
		}
		
		public void OnClick_ImgSearch()
		{
		}
	}
}
