/*
 * Lists either patch servers or game servers from a ServerList, one clickable slot per entry. It
 * stores the chosen entry's index in GameSetting and then closes.
 */
using UnityEngine;
using System.Collections.Generic;
using TalvoVia.C2A;
using GNet;

namespace TalvoVia
{
    public class PopupServerSelect : PopupUI
    {
        public UILabel titleLabel;
        public UIScrollView scrollView;
        public UIGrid grid;
        public GameObject listPrefab;

        int mType;

        List<ServerConnectInfo> mServers;

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            // parms holds the list type, 0 for patch servers and anything else for game servers,
            // followed by the ServerList.
            mType = (int)parms[0];
            ServerList argDataList = (ServerList)parms[1];

            mServers = mType == 0 ? argDataList.patchServers : argDataList.gameServers;

            titleLabel.text = mType == 0 ? "패치서버 선택" : "게임서버 선택" ;

            for (int i = 0; i < mServers.Count; ++i)
            {
                // The first label shows the name and the second the URI; OnClickServer finds the
                // clicked entry again by that name.
                GameObject slot = NGUITools.AddChild(grid.gameObject, listPrefab);                
                UILabel[] labels = slot.GetComponentsInChildren<UILabel>();
                labels[0].text = mServers[i].name;
                labels[1].text = mServers[i].uri;

                EventDelegate.Set(slot.GetComponent<UIButton>().onClick, OnClickServer);
            }
            // The template is hidden only after cloning, so the clones made above stay active.
            listPrefab.SetActive(false);
        }

        public override void OnOpened()
        {
            grid.repositionNow = true;
            scrollView.ResetPosition();
        }

        void OnClickServer()
        {
            UILabel[] labels = UIButton.current.GetComponentsInChildren<UILabel>();

            // Matches by displayed name, so with duplicate names the first matching index is
            // stored; with no match the popup stays open.
            int index = mServers.FindIndex(e=>e.name == labels[0].text);
            if (index > -1)
            {
                if (mType == 0)            
                    GameSetting.Instance.patchServerIndex = index;           
                else 
                    GameSetting.Instance.gameServerIndex = index;
                  
                Close(true);
            }
        }
    }
}
