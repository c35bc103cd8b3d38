/*
 * Loads the town or arena scene and brings it to a ready state. Start hooks
 * AstarPath.OnAwakeSettings, and the handler removes itself after setting the thread count.
 * ProcessInit sets Battle.mode, fetches building data from the server if it is absent, loads the
 * scene, frees unused assets, and attaches TownMain with its pools. It then waits for loading,
 * arranges walls and bakes, ends the loading UI, starts the camera zoom-in and finally calls
 * OnReady.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine.SceneManagement;
using Pathfinding;

namespace TalvoVia
{
    public class TownScene : Scene
    {
        protected void Start()
        {
            AstarPath.OnAwakeSettings += ApplyAstarSettings;
        }

        protected void ApplyAstarSettings()
        {
            AstarPath.OnAwakeSettings -= ApplyAstarSettings;
            // No pathfinding threads when replay is supported; otherwise automatic low-load
            // threads.
            AstarPath.active.threadCount = (Battle.IsSupportReplay()) ? ThreadCount.None : ThreadCount.AutomaticLowLoad;
        }

        public override void Init()
        {
            StartCoroutine(ProcessInit());
        }

        private IEnumerator ProcessInit()
        {
            LoadingUI loadingUI = UIManager.Instance.GetUI<LoadingUI>();

            var battleMode = GameMain.Instance.GetParam<eBattleMode>();
            // Must be set before TownMain is added, since its Awake reads Battle.mode.
            Battle.mode = battleMode;

            if (GameMain.Instance.gameMode == eGameMode.Town)
            {
                if (Avatar.Instance.buildingCaches == null)
                {
                    // Set to false by the response callback; the loop below yields one frame at a
                    // time until the response arrives, with no timeout.
                    bool waitPacket = true;

                    C2S.MyActiveTownRequest _MyTownRequest = new C2S.MyActiveTownRequest { };
                    Network.Instance.SendPacketAsync<C2S.MyActiveTownRequest, C2S.MyActiveTownResponse>(_MyTownRequest,
                        (townRequest, townResponse) =>
                        {
                            Avatar.Instance.activeTownIndex = (eTownIndex)townResponse.activeTownIndex;
                            Avatar.Instance.buildingCaches = townResponse.buildings;
                            Avatar.Instance.level = townResponse.level;
                            Avatar.Instance.expNextLevel = townResponse.expNextLevel;
                            Avatar.Instance.expTotal = townResponse.expTotal;
                            waitPacket = false;
                        },
                    PacketSendType.Default);

                    while (waitPacket)
                    {
                        loadingUI.SetStatusLabel(Localization.GetText("LOADING..."));
                        yield return Const.WAIT_FOR_END_OF_FRAME;
                    }
                }
            }

            if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
            {
                // Arena and TombRaid share the Arena scene.
                SceneManager.LoadScene("Arena");
            }
            else
            {
                SceneManager.LoadScene("Town");
            }

            var unloadUnusedAssets = Resources.UnloadUnusedAssets();
            while (!unloadUnusedAssets.isDone)
            {
                yield return Const.WAIT_FOR_END_OF_FRAME;
            }

            System.GC.Collect();

            // Reuses a TownMain object from the loaded scene if one exists. AddComponent runs
            // Awake immediately, so TownMain.Instance is set before the wait below.
            GameObject townMain = GameObject.Find("TownMain");
            if (townMain == null)
            {
                townMain = new GameObject("TownMain");
            }

            townMain.AddComponent<TownMain>();
            townMain.AddComponent<GameObjectPool>();
            townMain.AddComponent<EffectPool>();

            yield return TownMain.Instance.WaitForLoadingComplete();

            yield return Ground.Instance.ArrangeWalls();

            Ground.Instance.BakeAll();
            AssetBundleManager.UnloadAssetBundleAll();

            yield return StartCoroutine(loadingUI.EndLoading());

            // Not awaited, so OnReady follows one frame later while the camera is still zooming.
            StartCoroutine(TownMain.Instance.CameraInOut(true));

            TitleUI titleUI = UIManager.Instance.GetUI<TitleUI>();
            if (titleUI)
            {
                UIManager.Instance.Destroy(titleUI);
                Resources.UnloadUnusedAssets();
            }

            yield return Const.WAIT_FOR_END_OF_FRAME;

            TownMain.Instance.OnReady();
        }
    } // class TownScene
}
