/*
 * Drives the race selection screen shown while a new player is being created. A pick, made at
 * startup or through a click handler, runs SetRace, which slides the race toggles off to the left,
 * fades the panels out and passes the race to the PlayerCreationScene. The SetRaceFinish coroutine
 * then fills in the description and property text, slides the toggles back into a row and fades
 * everything in again. currentRace is shared by both steps and is zero only before the first pick.
 * Confirming opens an OK/cancel message box with NextStep as its callback; the server response
 * either loads the town or returns to the title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using DG.Tweening;


using TalvoVia;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class PlayerCreationUI : UI
    {
        /// <summary>
        /// Indexed by race value minus one, so the first toggle belongs to enum value 1; array
        /// order also sets each toggle's x position in SetRaceFinish.
        /// </summary>
        public UIToggle[] raceToggles = null;
        public UIGrid raceGrid = null;

        public GameObject raceObj = null;

        public GameObject raceDescObj = null;
        public UILabel raceDescLabel = null;

        public GameObject racePropertyObj = null;
        public UILabel racePropertyLabel = null;

        public UIButton selectButton = null;

        /// <summary>
        /// Starts at the enum default 0, which no toggle maps to; SetRace and SetRaceFinish treat 0
        /// as no race chosen yet and shorten their timing for it.
        /// </summary>
        public eRaceType currentRace { get; set; }
        
        
        public override void Init(params object[] parms)
        {
            base.Init(parms);


            // Creates the EveryplayUI asynchronously only when the UI manager has none, so opening
            // this screen again does not add a second one.
            EveryplayUI everyplayUI = Singleton<UIManager>.Instance.GetUI<EveryplayUI>();
            if(everyplayUI == null)
            {
                Singleton<UIManager>.Instance.CreateAsync<EveryplayUI>(null);
            }


            // currentRace is still 0 here, so this first pick passes the equality check and its
            // fade-out runs with zero duration.
            SetRace(eRaceType.Lucia);
        }

        public void SetRace(eRaceType race)
        {
            // Picking the race already shown does nothing, so a click on the active toggle does
            // not restart the animations.
            if (currentRace == race) return;


            // Race 1 maps to index 0; a race value of 0, or one above the toggle count, would
            // throw here.
            UIToggle toggle = raceToggles[(int)race - 1];
            toggle.value = true;



            int toggleIndex = 1;
            float tweenTime = (int)currentRace == 0 ? 0.0f : 0.2f;

            for (int i = 0; i < raceToggles.Length; ++i)
            {
                // Colliders stay off until SetRaceFinish turns them back on, so no other race can
                // be picked while the transition runs.
                raceToggles[i].GetComponent<BoxCollider2D>().enabled = false;

                TweenPosition tp = TweenPosition.Begin(raceToggles[i].gameObject, tweenTime, new Vector3(-500, 0));
                TweenAlpha ta = TweenAlpha.Begin(raceToggles[i].gameObject, tweenTime, 0);

                // The chosen toggle leaves last, at 0.3 s, and the others leave in array order at
                // 0.1 s, 0.2 s and so on. With three toggles and the middle one chosen, the delays
                // are 0.1, 0.3 and 0.2.
                float delayTime = 0.3f;

                if(raceToggles[i] != toggle)
                {
                    delayTime = toggleIndex++ * 0.1f;
                }

                tp.delay = delayTime;
                ta.delay = delayTime;
            }



            selectButton.isEnabled = false;

            // On the first pick there is nothing to fade, so the button is hidden outright;
            // SetRaceFinish reactivates it.
            if ((int)currentRace == 0)
            {
                selectButton.gameObject.SetActive(false);
            }
            else
            {
                TweenAlpha.Begin(selectButton.gameObject, tweenTime, 0);
            }
           

            TweenAlpha.Begin(raceDescObj, tweenTime, 0);

            TweenAlpha.Begin(racePropertyObj, tweenTime, 0);


            TweenAlpha.Begin(raceObj, tweenTime, 0);

            



            // The scene element gets the new race while the overlay is still fading out.
            PlayerCreationScene scene = Singleton<GameMain>.Instance.GetElement<PlayerCreationScene>();
            scene.SetRace(race);

            // StartCoroutine runs SetRaceFinish up to its first yield before returning, so the
            // coroutine reads currentRace before the assignment below and sees the previous race.
            // If the assignment came first, the first pick would wait 2 s instead of 1 s.
            StartCoroutine(SetRaceFinish(race));

            currentRace = race;
        }

        IEnumerator SetRaceFinish(eRaceType race)
        {
            // Waits 1 s after the first pick and 2 s after later ones. The wait is in real time,
            // so a paused or scaled Time.timeScale does not stretch it.
            if ((int)currentRace == 0)
                yield return new WaitForSecondsRealtime(1.0f);
            else
                yield return new WaitForSecondsRealtime(2.0f);


            // Text is swapped while the panels are still faded out.
            SetRaceDesc(race);




            UIToggle toggle = raceToggles[(int)race - 1];
            
            int toggleIndex = 1;
            float tweenTime = 0.2f;

            for (int i = 0; i < raceToggles.Length; ++i)
            {
                raceToggles[i].GetComponent<BoxCollider2D>().enabled = true;

                
                // Toggles return to a row 125 units apart: index 0 at x 0, index 1 at 125, index 2
                // at 250.
                TweenPosition tp = TweenPosition.Begin(raceToggles[i].gameObject, tweenTime, new Vector3(125 * i, 0));
                TweenAlpha ta = TweenAlpha.Begin(raceToggles[i].gameObject, tweenTime, 1);

                // The chosen toggle now appears first with no delay, and the others follow in 0.1
                // s steps.
                float delayTime = 0.0f;
               
                if(raceToggles[i] != toggle)
                {
                    delayTime = toggleIndex++ * 0.1f;
                }

                tp.delay = delayTime;
                ta.delay = delayTime;
            }


            // Gives the toggle tweens time to finish before the button and panels fade back in.
            yield return new WaitForSecondsRealtime(1.0f);




            // Both flags are set because SetRace either disabled the button or, on the first pick,
            // deactivated it.
            selectButton.isEnabled = true;
            selectButton.gameObject.SetActive(true);
            TweenAlpha.Begin(selectButton.gameObject, 0.2f, 1);

            TweenAlpha.Begin(raceDescObj, 0.2f, 1);

            TweenAlpha.Begin(racePropertyObj, 0.2f, 1);


            TweenAlpha.Begin(raceObj, 0.2f, 1);
        }

        void SetRaceDesc(eRaceType race)
        {
            // Builds the key from the enum name, so Lucia gives UI_LUCIA_DESC.
            raceDescLabel.text = Localization.GetText(string.Format("UI_{0}_DESC", race.ToString().ToUpper()));



            RacePropertyData racePropertyData = DataManager.GetRacePropertyData(race);

            // Without property data, the label keeps the text left from the previous race.
            if(racePropertyData != null)
            {
                StringBuilder stringBuilder = new StringBuilder();

                string buffRate = string.Empty;

                

                // Each nonzero modifier adds a green entry wrapped in an NGUI color tag. The sign
                // is chosen here and the magnitude is printed with P0, so heroHp 0.15 shows as +15
                // percent and -0.1 as -10 percent.
                if (racePropertyData.heroHp != 0)
                {
                    buffRate = racePropertyData.heroHp > 0 ? "+" : "-";
                    stringBuilder.Append(string.Format("[9cff00]{0} {1}{2:P0}[-]", 
                        Localization.GetText("UI_HEALTH"), 
                        buffRate, 
                        Mathf.Abs(racePropertyData.heroHp)
                    ));
                }

                if (racePropertyData.heroAttackPower != 0)
                {
                    // A comma is added only when an earlier entry exists.
                    if(stringBuilder.Length > 0)
                        stringBuilder.Append(", ");


                    buffRate = racePropertyData.heroAttackPower > 0 ? "+" : "-";
                    stringBuilder.Append(string.Format("[9cff00]{0} {1}{2:P0}[-]",
                        Localization.GetText("UI_ATTACK"),
                        buffRate,
                        Mathf.Abs(racePropertyData.heroAttackPower)
                    ));
                }

                if (stringBuilder.Length > 0)
                {
                    // Wraps the hero entries in the localized sentence; when both hero modifiers
                    // are zero, the builder stays empty and the sentence is left out.
                    stringBuilder = new StringBuilder(Localization.GetTextFormat("UI_RACE_PROPERTY_HERO", 
                        stringBuilder.ToString()
                     ));
                }



                // The building part is added only when the building id resolves to data and at
                // least one building modifier is nonzero.
                BuildingData buildingData = DataManager.GetBuildingData(racePropertyData.defenceBuildingId);
                if(buildingData != null)
                {
                    StringBuilder defenceBuildingStringBuilder = new StringBuilder();

                    if (racePropertyData.defenceBuildingHp != 0)
                    {
                        buffRate = racePropertyData.defenceBuildingHp > 0 ? "+" : "-";
                        defenceBuildingStringBuilder.Append(string.Format("[9cff00]{0} {1}{2:P0}[-]",
                            Localization.GetText("UI_HEALTH"),
                            buffRate,
                            Mathf.Abs(racePropertyData.defenceBuildingHp)
                        ));
                    }

                    if (racePropertyData.defenceBuildingAttackPower != 0)
                    {
                        if (defenceBuildingStringBuilder.Length > 0)
                            defenceBuildingStringBuilder.Append(", ");


                        buffRate = racePropertyData.defenceBuildingAttackPower > 0 ? "+" : "-";
                        defenceBuildingStringBuilder.Append(string.Format("[9cff00]{0} {1}{2:P0}[-]",
                            Localization.GetText("UI_ATTACK"),
                            buffRate,
                            Mathf.Abs(racePropertyData.defenceBuildingAttackPower)
                        ));
                    }

                    if (defenceBuildingStringBuilder.Length > 0)
                    {
                        // A line break separates building text from hero text only when both are
                        // present.
                        if (stringBuilder.Length > 0)
                            stringBuilder.AppendLine();

                        // The building's display name comes from localizing its id.
                        stringBuilder.AppendFormat("{0} {1}", 
                            Localization.GetText(buildingData.id),
                            defenceBuildingStringBuilder.ToString()
                        );
                    }
                }


                racePropertyLabel.text = stringBuilder.ToString();
            }


        }


        public void OnClick_Lucia()
        {
            SetRace(eRaceType.Lucia);
        }

        public void OnClick_Union()
        {
            SetRace(eRaceType.Union);
        }

        public void OnClick_Abyss()
        {
            SetRace(eRaceType.Abyss);
        }




        public void OnClick_Finish()
        {
            // Puts the localized race name, such as UI_UNION for Union, into the confirmation text
            // and hands NextStep to the box as its callback.
            PopupMessageBoxEx.Show(string.Format(Localization.GetText("UI_PLAYER_CREATE_CONFIRM"), Localization.GetText(string.Format("UI_{0}", currentRace.ToString().ToUpper()))), eMessageBoxType.OK_CANCEL, NextStep);
        }


        /// <summary>
        /// Disables the select button, every toggle and every event trigger before sending, so the
        /// race cannot change while the request is in flight.
        /// </summary>
        public void NextStep()
        {
            //select button disable
            selectButton.isEnabled = false;

            //all toggle disable
            for (int i = 0; i < raceToggles.Length; ++i)
            {
                raceToggles[i].enabled = false;
                UIEventTrigger eventTrigger = raceToggles[i].GetComponent<UIEventTrigger>();
                if(eventTrigger)
                {
                    eventTrigger.enabled = false;
                }
            }

            PlayerCreateRequest request = new PlayerCreateRequest();
            request.race = currentRace;

            
            Singleton<Network>.Instance.SendPacketAsync<PlayerCreateRequest, PlayerCreateResponse>(request, OnResponse_PlayerCreate, PacketSendType.Default);
        }



        void OnResponse_PlayerCreate(PlayerCreateRequest request, PlayerCreateResponse response)
        {
            // Stores local UTC minus server time in seconds, positive when the device clock is
            // ahead; it is set before the result check, so failed responses update it too.
            GameTime.timeGap = (DateTime.UtcNow - response.currentTime).TotalSeconds;


            if (response.result == pePlayerCreateResult.OK)
            {
                // The LoadingUI is used without a null check, so it must already exist when
                // creation succeeds.
                LoadingUI loadingUI = Singleton<UIManager>.Instance.GetUI<LoadingUI>();
                loadingUI.SetStatusLabel(Localization.GetText("UI_TOWN_REQUEST"));


                Avatar.MakeFromPacket(response.avatarInfo);
                Singleton<Network>.Instance.MyTownInfoRequest();
            }
            else
            {
                // Any result other than OK sends the game back to title mode.
                Singleton<GameMain>.Instance.SetMode(eGameMode.Title);
            }
            
        }

    }

}
