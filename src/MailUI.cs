/*
 * Drives the mailbox screen, with one tab for mail and one for each raid report category, both
 * paged through an add-more button. Mail is fetched whole into Inventory.mailCaches and shown 30
 * at a time, and the same callback recounts unreceived attachments for the town badge. Raid
 * reports are fetched in pages keyed by a cursor and kept per category in mRaidReports, so earlier
 * pages come from memory. mPageNum and mCurrentCategory are shared by all paths: SetCategory
 * resets the page to 1, and OnClick_AddSlot increments it before redrawing or fetching.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TalvoVia.C2S;

namespace TalvoVia
{
	public class MailUI : UI
	{
		public UIGrid categoryGrid;

		//category
		public GameObject categoryObj;

		//scroll
		public UIScrollView scrollView;
		//mail
		public UIGrid mailGrid;
		public GameObject mailObj;
		public GameObject mailAddObj;
		//report
		public UIGrid reportGrid;
		public GameObject reportObj;
		public GameObject reportAddObj;
		//common
		public GameObject emptyListObj;
		public UILabel emptyListLabel;

		/// <summary>
		/// Per-category store of the reports fetched so far and the cursor used to ask for the next
		/// page.
		/// </summary>
		public class RaidReportCache
		{
			public string lastKey;
			public List<PM_RaidReport> items = new List<PM_RaidReport>();
		}

		//mail
		protected List<PM_Mail> mMails;

		/// <summary>
		/// Number of pages shown; mail pages hold 30 rows and report pages hold 10.
		/// </summary>
		protected int mPageNum;
		protected eMailCategory mCurrentCategory;

		//list
		protected Dictionary<eMailCategory, RaidReportCache> mRaidReports = new Dictionary<eMailCategory, RaidReportCache>();
		/// <summary>
		/// Report slot objects, reused by index across pages and categories.
		/// </summary>
		protected List<UIRaidReportSlot> mRaidReportSlots = new List<UIRaidReportSlot>();


		void Awake()
		{
			emptyListObj.SetActive(false);
			// Every mail grid reposition snaps the scroll view back to its start.
			mailGrid.onReposition = scrollView.ResetPosition;

			int categoryCount = Enum.GetNames(typeof(eMailCategory)).Length;
			for (int i = 0; i < categoryCount; i++)
			{
				GameObject obj = null;
				if (i == 0)
				{
					obj = categoryObj;
				}
				else
				{
					obj = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
				}

				eMailCategory category = (eMailCategory)i;
				UIEventTrigger click = NGUITools.AddMissingComponent<UIEventTrigger>(obj);
				EventDelegate.Set(click.onClick, () => { SetCategory(category); });

				UILabel[] labels = obj.GetComponentsInChildren<UILabel>();
				// Only the first label found gets the name, with the key built as UI_ plus the
				// enum name upper-cased.
				labels[0].text = Localization.GetText(string.Format("UI_{0}", category).ToUpper());
			}
			categoryGrid.repositionNow = true;
		}

		public override void Init(params object[] parms)
		{
			base.Init(parms);

			TopFrameUI.current.SetTitleText(Localization.GetText("UI_MAIL"));

			SetCategory(eMailCategory.Mail);
		}


		private void SelectToggle(UIGrid grid, int childIndex)
		{
			Transform childTr = grid.transform.GetChild(childIndex);
			if (childTr)
			{
				UIToggle toggle = childTr.GetComponent<UIToggle>();
				if (toggle)
				{
					toggle.instantTween = true;
					toggle.Set(true, true);
					toggle.instantTween = false;
				}
			}
		}

		//category
		public void SetCategory(eMailCategory category)
		{
			SelectToggle(categoryGrid, (int)category);

			// Both grids stay hidden until the new tab's data is drawn, so the old tab's rows do
			// not show meanwhile.
			mailGrid.gameObject.SetActive(false);
			reportGrid.gameObject.SetActive(false);

			mCurrentCategory = category;
			mPageNum = 1;
			if (category == eMailCategory.Mail)
			{
				MailListRequest();
			}
			else
			{
				RaidReportListRequest(category);
			}
		}

		//mail
		public void MailListRequest()
		{
			var requestPacket = new MailListRequest();
			Singleton<Network>.Instance.SendPacketAsync<MailListRequest, MailListResponse>(requestPacket, (MailListRequest request, MailListResponse response) =>
			{
				// When update is false the existing cache is kept and only redrawn.
				if (response.update)
				{
					if (response.mails != null)
					{
						Inventory.mailCaches = response.mails.Select(MailCache.FromPacket).ToList();
					}
					else
					{
						Inventory.mailCaches = null;
					}
				}

				// The list is redrawn only if the player is still on the mail tab when the answer
				// arrives.
				if (mCurrentCategory == eMailCategory.Mail)
					SetMailList();

				// Counts every unreceived flag across all cached mails rather than counting mails,
				// so one mail with three unclaimed items adds three.
				int mailNum = 0;
				if (Inventory.mailCaches != null)
				{
					for (int i = 0; i < Inventory.mailCaches.Count; i++)
					{
						bool[] isReaceives = Inventory.mailCaches[i].isReceives;
						if (isReaceives != null)
						{
							for (int j = 0; j < isReaceives.Length; j++)
							{
								if (!isReaceives[j])
									mailNum++;
							}
						}
					}
				}

				Inventory.mailPresentNum = mailNum;
				TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
				if (townUI)
				{
					townUI.SetMailPresent();
				}

				Inventory.IsMailAlarm = mailNum;

			}, PacketSendType.Default);
		}

		public void SetMailList()
		{
			// With no mail only the empty notice shows, and past page 1 a load-empty message is
			// added.
			if (Inventory.mailCaches == null || Inventory.mailCaches.Count == 0)
			{
				emptyListObj.SetActive(true);
				emptyListLabel.text = Localization.GetText("UI_MAIL_EMPTY");
				if (mPageNum != 1)
				{
					SystemMessageUI.Show(Localization.GetText("UI_MAIL_LOAD_EMPTY"));
				}
				return;
			}

			scrollView.gameObject.SetActive(true);

			reportGrid.gameObject.SetActive(false);
			mailGrid.gameObject.SetActive(true);
			for (int i = 0; i < mailGrid.transform.childCount; i++)
			{
				mailGrid.transform.GetChild(i).gameObject.SetActive(true);
			}

			emptyListObj.SetActive(false);

			// Stops when the requested page exceeds the page count: 45 mails make 2 pages, so page
			// 3 shows the message and leaves the list as it is.
			if (Mathf.CeilToInt(Inventory.mailCaches.Count / 30f) < mPageNum)
			{
				SystemMessageUI.Show(Localization.GetText("UI_MAIL_LOAD_EMPTY"));
				return;
			}

			List<Transform> cachedList = mailGrid.GetChildList();

			// All mails up to the current page are redrawn from the first one each time.
			int displayCount = Mathf.Min(30 * mPageNum, Inventory.mailCaches.Count);
			int childIndex = 0;
			for (int i = 0; i < displayCount; i++)
			{
				GameObject obj;

				// Children are reused by running row index, and a new row is cloned once the index
				// reaches the last cached child.
				if (childIndex >= cachedList.Count - 1)
				{
					obj = NGUITools.AddChild(mailGrid.gameObject, mailObj);
				}
				else
				{
					obj = cachedList[childIndex].gameObject;
				}
				childIndex++;

				UIMailSlot slot = obj.GetComponent<UIMailSlot>();
				slot.Init(Inventory.mailCaches[i], 0);

				// A mail with more than five items takes extra rows of five: 12 items give
				// (12-1)/5 = 2 extra rows, so rows 0, 1 and 2 show the same mail.
				if (Inventory.mailCaches[i].items != null && Inventory.mailCaches[i].items.Length > 5)
				{
					int lastIndex = (Inventory.mailCaches[i].items.Length - 1) / 5;
					for (int j = 0; j < lastIndex; j++)
					{
						GameObject objSlot;
						if (childIndex >= cachedList.Count - 1)
							objSlot = NGUITools.AddChild(mailGrid.gameObject, mailObj);
						else
							objSlot = cachedList[childIndex].gameObject;
						childIndex++;
						UIMailSlot slotItems = objSlot.GetComponent<UIMailSlot>();
						slotItems.Init(Inventory.mailCaches[i], j + 1);
					}
				}
			}

			// Rows left over from a longer earlier list are hidden.
			for (int i = childIndex; i < cachedList.Count; i++)
			{
				cachedList[i].gameObject.SetActive(false);
			}

			mailAddObj.gameObject.SetActive(true);
			// The add-more button is moved to the end so it sits after the rows.
			mailAddObj.transform.SetAsLastSibling();

			mailGrid.Reposition();
		}

		//report
		public void RaidReportListRequest(eMailCategory category)
		{
			RaidReportCache cache;
			if (mRaidReports.TryGetValue(category, out cache))
			{
				// A page is served from cache when the cache already holds more than the earlier
				// pages' items, for example page 2 with 15 items cached; an empty cursor also
				// skips the request and draws what is cached.
				if (cache.items != null && cache.items.Count > (mPageNum - 1) * 10)
				{
					SetRaidReportList(category);
					return;
				}
				else if (string.IsNullOrEmpty(cache.lastKey))
				{
					SetRaidReportList(category);
					return;
				}
			}
			var requestPacket = new RaidReportListRequest();
			requestPacket.category = category;
			// The stored cursor is sent so the server returns the page after it; a first request
			// sends none.
			if (cache != null)
			{
				requestPacket.lastKey = cache.lastKey;
			}

			Singleton<Network>.Instance.SendPacketAsync<RaidReportListRequest, RaidReportListResponse>(requestPacket, (RaidReportListRequest request, RaidReportListResponse response) =>
			{
				// The cache is created in the callback if none existed when the request was made.
				if (cache == null && !mRaidReports.TryGetValue(category, out cache))
				{
					cache = new RaidReportCache();
					mRaidReports.Add(category, cache);
				}

				// A second answer for the same cursor would repeat the page.
				if (cache.lastKey == requestPacket.lastKey)
				{
					cache.items.AddRange(response.reports);
					cache.lastKey = response.lastKey;
				}

				// Drawing happens only if the tab is still current; otherwise the data waits in
				// the cache.
				if (mCurrentCategory == category)
					SetRaidReportList(category);

			}, PacketSendType.Default);
		}


		public void SetRaidReportList(eMailCategory category)
		{
			RaidReportCache cache;

			int index = 0;
			bool moreSlot = false;
			bool emptyList = false;

			scrollView.gameObject.SetActive(true);
			reportGrid.gameObject.SetActive(true);

			if (mRaidReports.TryGetValue(category, out cache))
			{
				// Slots are indexed by absolute report index, so page 2 fills slots 10 to 19 and
				// earlier pages stay visible above it.
				index = (mPageNum - 1) * 10;
				// More is offered while the cursor differs from the "{}" value or the cached items
				// run past this page.
				moreSlot = cache.lastKey != "{}" || index + 10 < cache.items.Count;
				emptyList = cache.items.Count == 0;
				for (int cacheIndex = 0; index < cache.items.Count && cacheIndex < 10; index++, cacheIndex++)
				{
					UIRaidReportSlot slot;
					if (index < mRaidReportSlots.Count)
					{
						slot = mRaidReportSlots[index];
					}
					else
					{
						// The template is active only while it is cloned, so the clone starts
						// active, and then it is hidden again.
						reportObj.SetActive(true);
						GameObject obj = NGUITools.AddChild(reportGrid.gameObject, reportObj);
						reportObj.SetActive(false);
						slot = obj.GetComponent<UIRaidReportSlot>();
						mRaidReportSlots.Add(slot);
					}
					slot.gameObject.SetActive(true);
					slot.Init(category, cache.items[index]);
				}
			}
			else
			{
				emptyList = true;
			}

			// Slots past the last drawn index are hidden.
			for (; index < mRaidReportSlots.Count; index++)
			{
				mRaidReportSlots[index].gameObject.SetActive(false);
			}

			reportAddObj.SetActive(moreSlot);
			if (moreSlot)
				reportAddObj.transform.SetAsLastSibling();

			emptyListObj.SetActive(emptyList);
			emptyListLabel.text = Localization.GetText("UI_REPORT_EMPTY");

			// Only the first page resets the scroll position; later pages keep the current scroll.
			if (mPageNum < 2)
				reportGrid.onReposition = scrollView.ResetPosition;
			else
				reportGrid.onReposition = null;
			if (emptyList)
				scrollView.gameObject.SetActive(false);
			else
				reportGrid.repositionNow = true;
		}

		public void OnClick_AddSlot()
		{
			// The page advances first, so the mail redraw or report fetch reads the new page.
			mPageNum++;
			if (mCurrentCategory == eMailCategory.Mail)
			{
				SetMailList();
			}
			else
			{
				RaidReportListRequest(mCurrentCategory);
			}
		}
	}
}
