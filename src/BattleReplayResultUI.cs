/*
 * Shows the replay result screen and turns the town RTS camera off while the screen is enabled. It
 * offers a return to town or a replay. Replay restarts a raid or GameOfThrone battle from the
 * response stored in ReplayManager; any other mode, or a missing response, falls back to returning
 * to town.
 */
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
	public class BattleReplayResultUI : UI
	{
		private void OnEnable()
		{
			Util.SetTownRtsCamera(false);
		}

		private void OnDisable()
		{
			Util.SetTownRtsCamera(true);
		}

		public void OnClick_Return()
		{
			TownMain.Instance.Leave(delegate
            {
                Singleton<GameMain>.Instance.SetMode(eGameMode.Town);
			});
		}

		public void OnClick_Replay()
		{
			if (Battle.mode == eBattleMode.Raid && ReplayManager.Instance.replayResponse != null)
			{
				TownMain.Instance.Leave(delegate
				{
					Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, Battle.mode, ReplayManager.Instance.replayResponse);
				});
			}
			else if (Battle.mode == eBattleMode.GameOfThrone && ReplayManager.Instance.gameOfThroneReplayResponse != null)
			{
                TownMain.Instance.Leave(delegate
                {
                    // GameOfThrone also passes the second stored mode parameter, cast to int.
                    Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, Battle.mode, (int)Singleton<GameMain>.Instance.modeParams[1], ReplayManager.Instance.gameOfThroneReplayResponse);
                });
                
            }
			else
			{
				OnClick_Return();
			}
		}
	}
}
