/*
 * Shows the player's mail in pages of 30 slots. Init closes the current popup if there is one,
 * deselects town buildings and requests the mail list. The response replaces Inventory.mailCaches
 * when it is flagged as updated, builds page 1 and recounts unreceived attachments for the town
 * badge. Each tap on the add slot raises pageNum and appends the next page below those already
 * built. The town RTS camera is off while the popup exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
    public class PopupMail : PopupUI
    {
        public UITable mailTable;
        public UIScrollView scrollView;
        public GameObject mailSlot;
        public GameObject addSlot;
        public UILabel emptyLabel;

        protected List<PM_Mail> mMails;
        protected int pageNum;

        protected override void Awake()
        {
            base.Awake();

            // Turned off here and turned back on in OnDestroy, so it stays off for the popup's
            // whole lifetime.
            Util.SetTownRtsCamera(false);
        }

        private void OnDestroy()
        {
            Util.SetTownRtsCamera(true);
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);
            
            if (PopupUI.current != null)
            {
                PopupUI.current.Close();
            }

            if (TownMain.Instance)
            {
                TownMain.Instance.DeleteOrDeselectBuilding();
            }

            pageNum = 1;

            MailListRequest();
        }

        public void MailListRequest()
        {
            var request = new TalvoVia.C2S.MailListRequest();
            Network.Instance.SendPacketAsync<TalvoVia.C2S.MailListRequest, TalvoVia.C2S.MailListResponse>(request,
                delegate (TalvoVia.C2S.MailListRequest r, C2S.MailListResponse response)
                {
                    // Without the update flag the cached list is kept and redrawn as it is.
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

                    SetMailList();

                    // Counts every false entry across all mails' isReceives arrays: [true, false]
                    // and [false] give 2.
                    int presentCount = 0;
                    if (Inventory.mailCaches != null)
                    {
                        for (int i = 0; i < Inventory.mailCaches.Count; i++)
                        {
                            if (Inventory.mailCaches[i].isReceives != null)
                            {
                                for (int j = 0; j < Inventory.mailCaches[i].isReceives.Length; j++)
                                {
                                    if (!Inventory.mailCaches[i].isReceives[j])
                                    {
                                        presentCount++;
                                    }
                                }
                            }
                        }
                    }

                    Inventory.mailPresentNum = presentCount;
                    TownUI townUI = UIManager.Instance.GetUI<TownUI>();
                    if (townUI)
                    {
                        townUI.SetMailPresent();
                    }
                });
        }

        public void SetMailList()
        {
            if (Inventory.mailCaches == null || Inventory.mailCaches.Count == 0)
            {
                // On page 1 an empty list simply shows nothing; on a later page it reports that no
                // more mail loaded.
                if (pageNum != 1)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_MAIL_LOAD_EMPTY"));
                }
                return;
            }

            mailSlot.SetActive(true);
            addSlot.SetActive(true);
            emptyLabel.gameObject.SetActive(false);

            // Page bound check: with 45 mails, (45 / 30) + 1 = 2, so page 2 is built and page 3
            // reports empty.
            if (((Inventory.mailCaches.Count / 30) + 1) < pageNum)
            {
                SystemMessageUI.Show(Localization.GetText("UI_MAIL_LOAD_EMPTY"));
                return;
            }

            int last = Mathf.Min(30 * pageNum, Inventory.mailCaches.Count);
            // Builds only this page's range: page 2 of 45 mails runs i from 30 to 44, and the
            // slots of earlier pages stay in place.
            for (int i = (30 * pageNum) - 30; i < last; i++)
            {
                GameObject go;
                // The first mail reuses the template slot itself; every other mail gets a clone
                // added under the table.
                if (i == 0 && pageNum == 1)
                {
                    go = mailSlot;
                }
                else
                {
                    go = NGUITools.AddChild(mailTable.gameObject, mailSlot);
                }

                UIMailSlot uiSlot = go.GetComponent<UIMailSlot>();
                uiSlot.Init(Inventory.mailCaches[i]);

                if (Inventory.mailCaches[i].items != null && Inventory.mailCaches[i].items.Length > 5)
                {
                    // Mails with more than five items get one extra slot for each further five
                    // items: 12 items give (12 - 1) / 5 = 2 extra slots, numbered 1 and 2.
                    var len = (Inventory.mailCaches[i].items.Length - 1) / 5;
                    for (int j = 0; j < len; j++)
                    {
                        var go1 = NGUITools.AddChild(mailTable.gameObject, mailSlot);
                        UIMailSlot uiSlot1 = go1.GetComponent<UIMailSlot>();
                        uiSlot1.Init(Inventory.mailCaches[i], j + 1);
                    }
                }
            }

            // Moves the add slot to the bottom before the table lays out, so it always follows the
            // newest page.
            addSlot.transform.SetAsLastSibling();
            mailTable.Reposition();

            scrollView.ResetPosition();
            mailTable.repositionNow = true;
        }

        public void OnClick_AddSlot()
        {
            pageNum++;
            SetMailList();
        }

        public void OnClick_Help()
        {
        }
    }
}
