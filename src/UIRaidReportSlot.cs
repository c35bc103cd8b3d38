/*
 * Fills one raid-report row from a PM_RaidReport and lets the player request that raid's replay.
 * Init writes every label, sprite and hero slot, and stores the uid and raid time that
 * OnClick_Replay sends later, so replay depends on Init having run first. The stored result is
 * read from the attacker's side: defence reports invert it for their text and offer revenge only
 * when the attacker won. A successful replay response asks whether to use VR mode, sets the camera
 * flag from the answer, then leaves town and starts a raid battle with that response.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

using TalvoVia;
using TalvoVia.C2S;

namespace TalvoVia
{
public class UIRaidReportSlot : MonoBehaviour
{
    public UIPlayerProfile	playerProfile;

    public UILabel			trophyLabel;

    public UIGrid			heroGrid;
	public UIHeroView       heroSlot;

    public UITable			resourceTable;

	public UILabel			lootGoldLabel;
	public UILabel			lootTrophyLabel;
	public UILabel			lootCandyLabel;

	public UILabel			timeLabel;

    public UILabel			resultLabel;
    public GameObject[]		resultObjs;
    public UISprite[]		starSprites;

    public UILabel			destroyRateLabel;

	public UIButton			replayButton;
	public UIButton			revengeButton;

	/// <summary>
	/// Replay key, set only in Init: the local avatar's uid for attack reports, otherwise the
	/// reported player's uid.
	/// </summary>
	protected string		mId;
	protected string		mRaidTime;

    public void Init(eMailCategory category, PM_RaidReport report)
    {
        mId = category == eMailCategory.AttackReport ? Avatar.Instance.uid : report.player.uid;
        mRaidTime = report.raidTime;

		playerProfile.Init(report.player);

        // The trophy label is visible only when the report carries a trophy loot value, although
        // its text is the player's trophy total.
        trophyLabel.cachedGameObject.SetActive(report.lootTrophy.HasValue);
        trophyLabel.text = Localization.GetNumberText(report.player.trophy);
		SetLootLabel(report.lootGold, lootGoldLabel);
		// Trophy loot is negated only for an attack the local player lost, e.g. lootTrophy 12
		// displays as -12.
		SetLootLabel(report.lootTrophy, lootTrophyLabel, category == eMailCategory.AttackReport && report.result == eBattleResult.Lose);
		SetLootLabel(report.lootCandy, lootCandyLabel);

        // Age of the raid is local now minus the parsed raidTime string; a string DateTime.Parse
        // cannot read throws here and stops the rest of Init.
        TimeSpan ts = DateTime.Now - DateTime.Parse(report.raidTime);

        timeLabel.text = Localization.GetTextFormat("UI_BATTLE_START_TIME", Localization.GetTimeText((int)ts.TotalSeconds));

        if (category == eMailCategory.AttackReport)
        {
            resultLabel.text = Localization.GetText("UI_ATTACK_" + report.result.ToString().ToUpper());
        }
        else
        {
            // A stored Win becomes a defence Lose, and any other stored value becomes a defence
            // Win.
            eBattleResult defenceResult = report.result == eBattleResult.Win ? eBattleResult.Lose : eBattleResult.Win;
            resultLabel.text = Localization.GetText("UI_DEFENSE_" + defenceResult.ToString().ToUpper());
        }

		// Index 0 is the win marker and index 1 the other outcome; arrays with fewer than two
		// entries are left as they are.
		if (resultObjs.Length > 1)
		{
			resultObjs[0].SetActive(report.result == eBattleResult.Win);
			resultObjs[1].SetActive(!(report.result == eBattleResult.Win));
		}

		// Three star sprites are always touched, so starSprites needs at least three entries; a
		// report with star 2 shows the first two.
		for (int i = 0; i < 3; ++i)
        {
            starSprites[i].cachedGameObject.SetActive(i < report.star);
        }

		destroyRateLabel.text = string.Format("{0}%", report.destroyRate);

		List<Transform> childList = heroGrid.GetChildList();
		List<PM_HeroMini> mainHero = Formation.GetFormationMainHero(report.attackerHeroes, report.attackerFormation);

		// Always five hero slots: existing grid children are reused and missing ones cloned from
		// heroSlot. Slots past the main heroes get null, e.g. three main heroes leave slots 3 and
		// 4 initialised with null.
		for (int i = 0; i < 5; ++i)
        {
			GameObject ui = null;
			if(i >= childList.Count)
			{
				ui = NGUITools.AddChild(heroGrid.gameObject,heroSlot.gameObject);
			}
			else
			{
				ui = childList[i].gameObject;
			}

			UIHeroView slot = ui.GetComponent<UIHeroView>();
			slot.Init(i < mainHero.Count ? mainHero[i] : null);
		}

        // Repositioning is requested after the content changes so the grid and table lay out with
        // the new children and label sizes.
        heroGrid.repositionNow = true;
		resourceTable.repositionNow = true;

		bool isAvailableRevenge = category != eMailCategory.AttackReport && report.result == eBattleResult.Win;
		revengeButton.gameObject.SetActive(isAvailableRevenge);
    }

	private void SetLootLabel(int? lootResource, UILabel label, bool isNegative = false)
	{
		label.cachedGameObject.SetActive(lootResource.HasValue);

		if(lootResource.HasValue)
		{
			label.text = Localization.GetNumberText(lootResource.Value * (isNegative ? -1 : 1));
		}		
	}	

    public void OnClick_Replay()
    {
        RaidReplayRequest request = new RaidReplayRequest();

        request.uid = mId;
        request.raidTime = mRaidTime;

        // The callback runs when the response arrives; any non-OK result shows the localized text
        // keyed by "UI_" plus the result name.
        Singleton<Network>.Instance.SendPacketAsync<RaidReplayRequest, RaidReplayResponse>(request, (req, res) =>
        {
            if (res.result == peRaidReplayResult.OK)
            {
                string sMSG = "VR모드로 진행하시겠습니까?";
                if (GameSetting.Instance.language != SystemLanguage.Korean)
                {
                    sMSG = @"Do you want to proceed to VR mode?";
                }
                PopupMessageBox.ShowEx(string.Empty, sMSG
                                      , eMessageBoxType.OK_CANCEL
                                      , (result) => {
                                          if (eMessageBoxResult.OK == result)
                                          {
                                              TownMain.Instance.rtsCamera.m_bVRModeOnOff = true;
                                          }
                                          else
                                          {
                                              TownMain.Instance.rtsCamera.m_bVRModeOnOff = false;
                                          }
                                          // The switch to battle mode is passed as Leave's
                                          // completion callback, so the game mode changes only
                                          // after the town has been left.
                                          TownMain.Instance.Leave(()=> {
                                              Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Raid, res);
                                          });
                                      });
            }
            else
            {
                SystemMessageUI.Show(Localization.GetText("UI_" + res.result));
            }
        });        
    }    

	public void OnClick_Revenge()
	{
		SystemMessageUI.Show("개발 중 입니다.");
	}
}
}
