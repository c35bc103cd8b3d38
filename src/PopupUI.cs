/*
 * Base class for popups that handles opening, stacking, closing and lookup. Open scales the popup
 * in, places the shared backpanel just below it, numbers its panels above the backpanel and adds
 * it to the static list. Close removes it from the list, moves the backpanel under the highest
 * remaining popup or hides it, then scales the popup out and destroys or deactivates it. The
 * static creation helpers go through UIManager and call Open, and GetUI searches the open list.
 * sNextBackpanelDepth carries the depth from one Open or Close to the next Open.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;
using SA.Common.Pattern;

namespace TalvoVia
{
	public class PopupUI : UI
	{
        /// <summary>
        /// Open popups in opening order; Open adds to the list and Close removes from it.
        /// </summary>
        public static List<PopupUI> list = new List<PopupUI>();

        /// <summary>
        /// The depth the backpanel takes on the next Open, or -1 to keep its current depth.
        /// </summary>
        protected static int sNextBackpanelDepth = -1;
        // 생성 중복 방지
        protected static bool isCreating = false;

        public bool playShowTween = true;
        
        public static PopupUI current
        {
            get;
            protected set;
        }

        public System.Action onOpened
        {
            get;
            set;
        }

        public System.Action onClosed
        {
            get;
            set;
        }

        public static T Create<T>(string resPath, params object[] param) where T : PopupUI
        {
            T ui = Singleton<UIManager>.Instance.Create<T>(resPath, param);
            if (ui != null)
            {
                ui.Open();
            }
            return ui;
        }

        public static void CreateAsync<T>(params object[] param) where T : PopupUI
        {
            // Loads the asset whose name matches the popup type's name.
            CreateAssetAsync<T>(typeof(T).Name, param);
        }

        public static void CreateAssetAsync<T>(string assetName, params object[] param) where T : PopupUI
        {
            // While an async creation is pending, further requests are dropped, not queued.
            if (isCreating == true)
            {
                return;
            }

            // 같은 팝업은 중복해서 띠우지 않음
            // Type T의 타입이 PopupMessageBox 이외의 타입이면 중복체크
            var type = typeof(T);
            // PopupMessageBox may be opened several times. Any other type that UIManager already
            // holds is refused with an error log.
            if (type != typeof(PopupMessageBox))
            {
                if (Singleton<UIManager>.Instance.GetUI(type) != null)
                {
                    Debug.LogError(typeof(T) + " already exists.");
                    return;
                }
            }

			isCreating = true;
			Singleton<UIManager>.Instance.CreateAsync("ui/popup", assetName, delegate (UI newUI, object[] p)
			{
				T popupUI = newUI as T;
				popupUI.Open();
				// isCreating is cleared only in this callback, after the popup has opened.
				isCreating = false;
			}, param);
		}

        protected virtual void Awake()
        {
            if (playShowTween == true)
            {
                // Starting at near-zero scale keeps the popup from appearing at full size before
                // Open's tween runs.
                transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            }
        }

		public virtual void Open()
		{
            // Command Bar 숨기기
            UICommandBar.Hide();

            gameObject.SetActive(true);

            if (playShowTween)
            {
                transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                // OnOpened is hooked to kill, so it runs once whether the scale tween finishes
                // or is killed.
                transform.DOScale(1, 0.2f).OnKill(OnOpened);
            }
            else
            {
                OnOpened();
            }

            // 배경 뒤로 보냄
            var backpanel = Singleton<UIManager>.Instance.popupBackpanel;
            if (backpanel)
            {
                // For example, with the backpanel at 300 and no earlier popup, a popup with two
                // panels gets 301 and 302. The next Open then moves the backpanel to 303.
                if (sNextBackpanelDepth != -1)
                {
                    backpanel.depth = sNextBackpanelDepth;
                }

                var depth = backpanel.depth + 1;

                // Panels are numbered in GetComponentsInChildren order, inactive ones included.
                var panels = GetComponentsInChildren<UIPanel>(true);
                foreach (var panel in panels)
                {
                    panel.depth = depth++;
                }

                sNextBackpanelDepth = depth;

                backpanel.cachedGameObject.SetActive(true);

                Util.SetBlurTownCamera(true);
            }

            // current becomes this popup even while earlier ones are still open.
            current = this;
            list.Add(current);
        }

        public virtual void OnOpened()
        {
            if (onOpened != null)
            {
                onOpened();
            }
        }

        public virtual void Close(bool destroy = true)
        {
            // 타운 건물이 선택된 상태면 커멘드 바 표시
            if (TownMain.BuildingSelected != null)
            {
                if (!UICommandBar.Visible)
                {
                    UICommandBar.Show(TownMain.BuildingSelected);
                }
            }

            list.Remove(this);

            // 배경 숨기기
            var backpanel = Singleton<UIManager>.Instance.popupBackpanel;
            if (backpanel)
            {
                var depth = 0;
                var list = PopupUI.list;
                if (list.Count > 0) 
                {
                    // The remaining popup with the deepest root panel becomes current, and on
                    // equal depth the later one in the list wins.
                    foreach (var popup in list)
                    {
                        var popupPanel = popup.GetComponent<UIPanel>();
                        if (popupPanel && popupPanel.depth >= depth)
                        {
                            current = popup;
                            depth = popupPanel.depth;
                        }
                    }
                }

                // For example, if the remaining popup's panels sit at 301 and 302, the backpanel
                // goes to 300 and the next Open starts from 303. A depth of 0 is treated as no
                // popup open: the backpanel is hidden and reset to 300, and the blur is turned
                // off.
                if (depth > 0)
                {
                    backpanel.depth = depth - 1;

                    sNextBackpanelDepth = backpanel.depth;

                    var panels = current.GetComponentsInChildren<UIPanel>(true);
                    // The topmost remaining popup's panels set the next depth, so the last panel's depth
                    // plus one wins.
                    for (int i = 0; i < panels.Length; ++i)
                    {
                        sNextBackpanelDepth = panels[i].depth + 1;
                    }
                }
                else
                {
                    current = null;
                    sNextBackpanelDepth = -1;
                    backpanel.depth = 300;
                    backpanel.cachedGameObject.SetActive(false);

                    Util.SetBlurTownCamera(false);
                }
            }

            if (playShowTween == true)
            {
                bool closed = false;
                // If the shrink tween is killed before it completes, the popup is destroyed
                // directly. OnClosed and its onClosed callback then do not run.
                transform.DOScale(0.001f, 0.2f)
                    .OnComplete(() => { closed = true; OnClosed(destroy); })
                    .OnKill(() => { if (!closed) Singleton<UIManager>.Instance.Destroy(this); });
            }
            else
            {
                OnClosed(destroy);
            }
        }

        public virtual void OnClosed(bool destroy)
        {
            if (onClosed != null)
            {
                onClosed();
            }

            if (destroy == true)
            {
                Singleton<UIManager>.Instance.Destroy(this);
                // Unused assets are unloaded after every close that destroys the popup.
                Resources.UnloadUnusedAssets();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public virtual void OnClick_CloseButton()
        {
            // Asks AdMobManager to show an interstitial, then closes and destroys the popup.
            SA.Common.Pattern.Singleton<AdMobManager>.Instance.ShowInterstitial();
            Close(true);
        }

        public static T GetUI<T>() where T : PopupUI
        {
            // Returns the first open popup of type T in opening order, or null. Unlike
            // CreateAssetAsync, it looks only at this list.
            return list.Find(delegate (PopupUI e)
            {
                return e is T;
            }) as T;
        }
    }
}
