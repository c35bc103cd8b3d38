/*
 * Developer options popup. On wake it copies each stored dev option into its row of toggles and
 * wires every toggle to write changes back through GameSetting. Graphics and map settings are
 * applied when the popup closes. It also adds a race-specific button that loads a bundled JSON
 * account template and, after the player confirms, asks the server to overwrite the account and
 * then restart. A reset button asks the server to reset the player and resets the game only when
 * that succeeds.
 */
using UnityEngine;
using System;
using Pathfinding;
using Ionic.Zip;
using System.Security.Cryptography;
using System.Linq;

namespace TalvoVia
{
    public class PopupOptionDev : PopupUI
    {
        /// <summary>
        /// One inspector-configured row of toggles for one dev option; groups is indexed by the
        /// option's enum value, so element i must describe option i.
        /// </summary>
        [Serializable]
        public class OptionGroup
        {
            public eDevOptionGroup type;

            public UnityEngine.GameObject editorDisableObj;

            public UnityEngine.GameObject mobileDisableObj;

            /// <summary>
            /// With several toggles the row works as radio buttons and the checked index is the
            /// stored value; a lone toggle is an on/off switch that stores 1 or 0.
            /// </summary>
            public UIToggle[ ] optionToggles;
        }

        public OptionGroup[ ] groups;

        protected override void Awake()
        {
            base.Awake();

            // Walks option groups 0 to 12, so groups needs at least 13 entries.
            for (int i = 0; i < 13; i++)
            {
                // Declared inside the loop so each toggle callback created below captures this
                // row's enum value rather than the last one.
                eDevOptionGroup type = (eDevOptionGroup)i;
                int select = GameSetting.Instance.devOptions[type];
                bool isMulti = groups[i].optionToggles.Length > 1;

                // For radio rows the stored value is the toggle index to check, e.g. a stored 2
                // checks optionToggles[2], so it must be below the toggle count.
                if (isMulti)
                    groups[i].optionToggles[select].value = true;
                else
                {
                    // Allowing none lets the lone toggle be switched off even though it belongs to
                    // a toggle group; any stored value above zero counts as on.
                    groups[i].optionToggles[0].optionCanBeNone = true;
                    groups[i].optionToggles[0].value = select > 0;
                }

                // Shown only in the editor; the mobile object below is shown only outside it.
                if (groups[i].editorDisableObj != null)
                    groups[i].editorDisableObj.SetActive(Application.isEditor);
                if (groups[i].mobileDisableObj != null)
                    groups[i].mobileDisableObj.SetActive(!Application.isEditor);

                for (int j = 0; j < groups[i].optionToggles.Length; ++j)
                {
                    // Each row gets its own group number, 80 to 92, so toggles exclude each other
                    // within a row but not across rows.
                    groups[i].optionToggles [j].group = 80 + i;
                    // -1 tells OnClick_Toggle to treat the change as an on/off switch instead of
                    // an index choice.
                    int k = isMulti ? j : -1;
                    EventDelegate.Set(groups [i].optionToggles [j].onChange, () =>
                        {
                            this.OnClick_Toggle(type, k);
                        }
                    );
                }
            }

            // Only if a child named GameObject exists: it is raised to y 200 and gets one extra
            // button cloned from the player town button, placed 70 units below it.
            Transform group2 = gameObject.transform.FindChild("GameObject");
            if (group2 != null)
            {
                group2.localPosition = new Vector3(group2.localPosition.x, 200f, group2.localPosition.z);

                Transform button_playerTown = group2.FindChild("Button_PlayerTown");
                if (button_playerTown != null)
                {
                    GameObject newGameObject = Instantiate(button_playerTown.gameObject) as GameObject;
                    if (newGameObject != null)
                    {
                        newGameObject.transform.parent = group2;
                        newGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                        newGameObject.transform.localPosition = new Vector3(
                            button_playerTown.localPosition.x,
                            button_playerTown.localPosition.y - 70,
                            button_playerTown.localPosition.z);

                        UIButton uiButton = newGameObject.GetComponentInChildren<UIButton>();
                        UILabel uiLabel = newGameObject.transform.GetComponentInChildren<UILabel>();

                        // Only Lucia and Union get a relabelled clone bound to their own template
                        // asset; for any other race the clone is left as copied.
                        if (TownMain.Owner.race == eRaceType.Lucia)
                        {
                            newGameObject.name = "Button_FullSet_Lucia";
                            uiLabel.text = "루시아 상위레벨 설정";
                            EventDelegate.Set(uiButton.onClick, () =>
                                {
                                    SetFullSeting("FullSeting_Lucia_171222");
                                }
                            );
                        }
                        else if (TownMain.Owner.race == eRaceType.Union)
                        {
                            newGameObject.name = "Button_FullSet_Union";
                            uiLabel.text = "유니온 상위레벨 설정";
                            EventDelegate.Set(uiButton.onClick, () =>
                                {
                                    SetFullSeting("FullSeting_Union_171222");
                                }
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a JSON template from Resources by asset name and checks for a player level, a hero
        /// slot count and at least one building. Each failed check shows a message and stops before
        /// the confirmation box.
        /// </summary>
        private void SetFullSeting(string strRaceName)
        {
            //1. 파일 로딩
            var textAsset = Resources.Load<TextAsset>(strRaceName);
            PM_AccountOverwrite info = Newtonsoft.Json.JsonConvert.DeserializeObject<PM_AccountOverwrite>(textAsset.text);

            if (info.level == 0)
            {
                SystemMessageUI.Show("플레이어 레벨 정보가 없습니다.");
                return;
            }
            if (info.heroSlotNum == 0)
            {
                SystemMessageUI.Show("영웅 슬롯 정보가 없습니다.");
                return;
            }
            if (info.buildings == null || info.buildings.Count == 0)
            {
                SystemMessageUI.Show("건물 정보가 없습니다.");
                return;
            }

            //2. 실행재확인 메세지
            PopupMessageBox.Show("덮어쓰기 확인", 
                                 "선택한 정보로 계정을 덮어쓰겠습니까? 덮어쓰는 정보 : 플레이어 레벨, 종족, 영웅 슬롯 수, 배치한 건물 (레벨, 아머 레벨, 위치), 획득한 영웅 (레벨, 메달, 엑티브 스킬 레벨, 용병 레벨, 용병 스킬 레벨)", 
                                 eMessageBoxType.OK_CANCEL,         
                                 ()=>
            {
                // Runs only when OK is pressed; the deserialized template is sent unchanged as the
                // request data.
                SystemMessageUI.Show("생성 중입니다. 잠시만 기다려 주십시오");

                TalvoVia.C2A.AccountOverwriteRequest request = new TalvoVia.C2A.AccountOverwriteRequest();
                request.data = info;
                Network.Instance.SendPacketAsync<TalvoVia.C2A.AccountOverwriteRequest, TalvoVia.C2A.AccountOverwriteResponse>(
                    request, (request_, response) =>
                    {
                        // The response contents are not inspected; confirming this box calls
                        // OnGameRestart so the overwritten account is loaded fresh.
                        PopupMessageBox.Show(
                            string.Empty, 
                            string.Format("계정 덮어쓰기에 성공했습니다. 적용을 위해 게임을 재시작 합니다."), 
                            eMessageBoxType.OK, 
                            Network.Instance.OnGameRestart);
                    }, PacketSendType.Default);
            });
        }

        /// <summary>
        /// UIToggle.current is the toggle that fired. Index -1 stores 1 or 0 from its state. A
        /// radio index is stored only when its toggle turns on, so the off event of the previously
        /// checked toggle cannot overwrite the new choice.
        /// </summary>
        void OnClick_Toggle(eDevOptionGroup type, int index)
        {
            if (index <= -1)
                GameSetting.Instance.SetDevOption(type, UIToggle.current.value ? 1 : 0);      
            else if(UIToggle.current.value)
                GameSetting.Instance.SetDevOption(type, index);      
        }

        /// <summary>
        /// Applying after the base close makes option changes from this popup take effect on
        /// closing.
        /// </summary>
        public override void OnClick_CloseButton()
        {
            base.OnClick_CloseButton();

		GameSetting.Instance.ApplyGraphicOptions ();
                GameSetting.Instance.ApplyMapOptions();
        }

        public void OnClick_ResetButton()
        {
            TalvoVia.C2A.PlayerResetRequest request = new TalvoVia.C2A.PlayerResetRequest();
            request.uid = Avatar.Instance.uid;

            Network.Instance.SendPacketAsync<TalvoVia.C2A.PlayerResetRequest, TalvoVia.C2A.PlayerResetResponse>(
                request, OnPlayerResetResponse, PacketSendType.Default);
        }

        /// <summary>
        /// Only Success closes the popup and resets the game; any other result does nothing and
        /// shows no message.
        /// </summary>
        void OnPlayerResetResponse(TalvoVia.C2A.PlayerResetRequest request, TalvoVia.C2A.PlayerResetResponse response)
        {
            if (response.result == TalvoVia.C2A.eAdminResult.Success)
            {                
                Close(true);
                GameMain.Instance.Reset();                
            }
        }

        public void OnClick_AccountExport()
        {
            SystemMessageUI.Show("모바일 환경에서는 지원하지 않습니다.");
        }

        public void OnClick_AccountOverwrite()
        {
            SystemMessageUI.Show("모바일 환경에서는 지원하지 않습니다.");
        }

        public void OnClick_PlayerTown()
        {
            PopupUI.CreateAsync<PopupVisitPlayerTown>(null);
        }
    }
}
