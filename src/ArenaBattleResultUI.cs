/*
 * Shows the end-of-battle screen. One SetResult overload fills in arena points and the profile,
 * and the other fills in a signed relic reward. Both overloads pick win or lose visuals from the
 * current battle result and hide the return and quick-menu buttons. Start loads a result prefab,
 * plays a win or lose sound, and reveals the buttons after 0.2 seconds. The buttons then either
 * leave town back to town mode or reopen the arena or tomb raid menu that matches the battle mode.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
	public class ArenaBattleResultUI : UI
	{
		public GameObject[] resultObjs;
		public UILabel resultLabel;
		public UILabel rewardPointLabel;
		public UIArenaProfile arenaProfile;
		public UIButton townReturnButton;
		public UIButton quickMenuButton;
		public UITable buttonTable;
		public UILabel quickMenuLabel;

		public GameObject relicObj;
		public UILabel rewardRelicLabel;

		private void Awake()
		{
		}

		public override void Init(params object[] parms)
		{
		}

		public void SetResult(ArenaBattleFinishResponse response)
		{
			bool isWin = Battle.Instance.result == eBattleResult.Win;
			// Only the first four result objects are toggled, so the array needs at least four
			// entries; they show on a win and hide on a loss.
			resultObjs[0].gameObject.SetActive(isWin);
			resultObjs[1].gameObject.SetActive(isWin);
			resultObjs[2].gameObject.SetActive(isWin);
			resultObjs[3].gameObject.SetActive(isWin);

			resultLabel.text = isWin ? Localization.GetText("UI_ARENA_WIN") : Localization.GetText("UI_ARENA_LOSE");


			relicObj.SetActive(false);
			rewardPointLabel.text = Localization.GetTextFormat("UI_ARENA_WIN_POINT", response.rewardPoint);
			arenaProfile.Init(response.arenaPoint, isWin);

			townReturnButton.gameObject.SetActive(false);
			quickMenuButton.gameObject.SetActive(false);
			buttonTable.repositionNow = true;
			quickMenuLabel.text = Localization.GetText("UI_OPEN_ARENA_MENU");
		}

		public void SetResult(int rewardRelic)
		{
			bool isWin = Battle.Instance.result == eBattleResult.Win;
			resultObjs[0].gameObject.SetActive(isWin);
			resultObjs[1].gameObject.SetActive(isWin);
			resultObjs[2].gameObject.SetActive(isWin);
			resultObjs[3].gameObject.SetActive(isWin);
        
			resultLabel.text = isWin ? Localization.GetText("UI_ARENA_WIN") : Localization.GetText("UI_ARENA_LOSE");
			
			arenaProfile.gameObject.SetActive(false);

			relicObj.SetActive(true);
			// The format puts a sign on non-zero values: 5 shows as +5, -3 as -3, and 0 as 0.
			rewardRelicLabel.text = rewardRelic.ToString("+#;-#;0");

			townReturnButton.gameObject.SetActive(false);
			quickMenuButton.gameObject.SetActive(false);
			buttonTable.repositionNow = true;
			quickMenuLabel.text = Localization.GetText("UI_OPEN_THOMBRAID_MENU");
		}

		private IEnumerator Start()
		{
			StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("sound/ui/battle/result", "UI_BattleResult", delegate(GameObject prefab)
			{
				Object.Instantiate(prefab);
				MasterAudio.PlaySound((Battle.Instance.result == eBattleResult.Win) ? "BattleWin" : "BattleLose");
			}));
			// The buttons appear after this delay whether or not the sound prefab has finished
			// loading.
			yield return new WaitForSeconds(0.2f);

			townReturnButton.gameObject.SetActive(true);
			quickMenuButton.gameObject.SetActive(true);
			buttonTable.repositionNow = true;
		}

		public void OnClick_ReturnButton()
		{
			TownMain.Instance.Leave(delegate
			{
				Singleton<UIManager>.Instance.Destroy(this);
				Singleton<GameMain>.Instance.SetMode(eGameMode.Town);
			});
		}

		public void OnClick_QuickMenu()
		{
			// Any other battle mode leaves the click with no effect.
			if (Battle.mode == eBattleMode.Arena)
			{
				TopFrameUI.Create<ArenaUI>();
			}
			else if (Battle.mode == eBattleMode.TombRaid)
			{
				TopFrameUI.Create<TombRaidUI>();
			}
		}
	}
}
