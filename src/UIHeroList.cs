/*
 * Shows the player's heroes in a recycled, scrolling grid. Awake clones one cell and one row into
 * a pool of poolSize.x by poolSize.y, and the wrap content then asks OnInitializeItem to fill each
 * row as it scrolls into view. Init stores the list, passes the caller's click and "used"
 * callbacks to every pooled UIHeroView, and sorts the list. The refill itself waits for the next
 * Update. The thumbnail pool flag is switched on in Init and off again in OnDestroy.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TalvoVia.C2S;

namespace TalvoVia
{
	public class UIHeroList : MonoBehaviour
	{
		public UILabel heroCountLabel;
		public UIPopupList sortPopupList;
		public UILabel sortLabel;
		public UIScrollView scrollView;
		public UIWrapContentExt wrapContent;
		public Int2 poolSize;
		public GameObject goRow;
		public GameObject goCell;

		public System.Action<UIHeroView> onClickSlot;
		/// <summary>
		/// These three callbacks are handed on to every pooled UIHeroView in _Init. They must be
		/// assigned before Init for the views to receive them.
		/// </summary>
		public System.Func<string, bool> checkUsedFunc;
		public System.Comparison<HeroCache> sortComparison;
		public System.Func<string, string> usedSpriteName;

		protected List<HeroCache> mHeroList;
		public List<HeroCache> heroList { get { return mHeroList; } }
		/// <summary>
		/// Set after a sort so that Update refreshes the visible rows once, on the next frame.
		/// </summary>
		protected bool mHeroListSetted;

		void Awake()
		{
			if (sortLabel)
			{
				sortLabel.text = Localization.GetTextFormat("UI_" + GameSetting.Instance.heroSortMode.ToString().ToUpper());
			}

			if (wrapContent == null)
			{
				wrapContent = scrollView.GetComponentInChildren<UIWrapContentExt>();
			}

			wrapContent.onInitializeItem += OnInitializeItem;

			// The cells are added to the row before the row is cloned, so each row clone already
			// holds poolSize.x cells.
			goCell.transform.SetParent(goRow.transform, false);
			for (int i = 1; i < poolSize.x; ++i)
			{
				NGUITools.AddChild(goRow, goCell);
			}

			goRow.transform.SetParent(wrapContent.transform, false);
			for (int i = 1; i < poolSize.y; ++i)
			{
				NGUITools.AddChild(wrapContent.gameObject, goRow);
			}
		}

		void OnDestroy()
		{
			if (Singleton<UIManager>.Instance)
				Singleton<UIManager>.Instance.useThumbnailPool = false;
		}

		public void Init(IEnumerable<HeroCache> heroList)
		{
			// A List argument resolves to the other overload. This one copies the sequence into a
			// new list, so sorting it leaves the source untouched.
			mHeroList = new List<HeroCache>(heroList);
			_Init();
		}

		public void Init(List<HeroCache> heroList)
		{
			// This overload keeps the caller's list, so the sort in HeroListSort reorders that
			// same list.
			mHeroList = heroList;
			_Init();
		}

		private void _Init()
		{
			RefreshHeroInventory();

			UIHeroView[] children = wrapContent.GetComponentsInChildren<UIHeroView>(true);
			foreach (var child in children)
			{
				child.onClickSlot = onClickSlot;
				child.checkUsedFunc = checkUsedFunc;
				child.usedSpriteName = usedSpriteName;
			}
			
			HeroListSort();

			Singleton<UIManager>.Instance.useThumbnailPool = true;
		}

		public void HeroListSort()
		{
			if (mHeroList != null)
			{
				mHeroListSetted = true;

				if (sortComparison != null)
					mHeroList.Sort(sortComparison);
				else
					mHeroList.Sort(SortComparison);

				// The wrap content uses negative indices for rows further down, so the row count
				// is negated. For example, 20 slots in rows of 5 give a minIndex of -4.
				wrapContent.minIndex = -Mathf.CeilToInt(Inventory.heroSlotNum / poolSize.x);
			}
		}

		public int SortComparison(HeroCache a, HeroCache b)
		{
			return a.CompareTo(b);
		}

		/// <summary>
		/// 테스트...
		/// </summary>
		public void Refresh()
		{
			wrapContent.WrapContent(true);
		}

		void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
		{
			int i = 0;
			UIHeroView[] heroComps = go.GetComponentsInChildren<UIHeroView>();
			foreach (UIHeroView heroComp in heroComps)
			{
				// Turns the row's negative index and the cell's position into a list index. With
				// rows of 5, row -2 fills heroes 10 to 14, and cells past the end of the list are
				// cleared.
				int realIndex2 = -realIndex * poolSize.x + (i++);
				if (mHeroList != null && realIndex2 < mHeroList.Count)
				{
					heroComp.Init(mHeroList[realIndex2]);
				}
				else
				{
					heroComp.Clear();
				}
			}
		}

		void Update()
		{
			if (mHeroListSetted)
			{
				Refresh();
				mHeroListSetted = false;
			}
		}

		public void OnClick_InventoryAdd()
		{
			PopupUI.CreateAsync<PopupExtendHeroInventory>();
		}

		public void OnClick_SortButton()
		{
			PopupUI.CreateAsync<PopupSortHeroInventory>(this);
		}


		/// <summary>
		/// Returns true if the hero belongs to any of the formation groups 0 to 3.
		/// </summary>
		public bool CheckAllTeam (string uid)
		{
			bool bCheck = false;
			for(int i = 0; i < 4; i++)
			{
				if (Avatar.Instance.IsFormationMember((eFormationGroup)i, uid))
				{
					bCheck = true;
					break;
				}
			}
			return bCheck;
		}

		/// <summary>
		/// Priority runs main member, then aid member, then locked hero. An empty string means the
		/// hero is in none of these.
		/// </summary>
		public string GetUsedTeamIcon(string uid)
		{
			if (Avatar.Instance.IsAnyFormationMainMember(uid))
			{
				return "icon_battle";
			}
			else if (Avatar.Instance.IsAnyFormationAidMember(uid))
			{
				return "icon_support";
			}
			else if (Avatar.Instance.lockHeroIds != null && Avatar.Instance.lockHeroIds.Any(id => id == uid))
			{
				return "icon_ruins";
			}

			return string.Empty;
		}

		public void RefreshHeroInventory()
		{
			if (mHeroList != null && heroCountLabel)
			{
				heroCountLabel.text = string.Format("{0} / {1}", mHeroList.Count, Inventory.heroSlotNum);
			}
		}

		/// <summary>
		/// Puts heroes that belong to any formation before the rest. Inside each group it falls
		/// back to HeroCache's own ordering.
		/// </summary>
		public int HeroListSortComparison(HeroCache a, HeroCache b)
		{
			bool aCheck = CheckAllTeam(a.uid);
			bool bCheck = CheckAllTeam(b.uid);
			if(aCheck && bCheck)
			{
				return a.CompareTo(b);
			}
			else if(aCheck)
			{
				return -1;
			}
			else if(bCheck)
			{
				return 1;
			}
			else
			{
				return a.CompareTo(b);
			}
		}
	}
}
