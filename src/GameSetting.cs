/*
 * Keeps the player's settings in one static instance that is saved to and read back from a JSON
 * file in the documents folder, and turns the stored option indices into Unity screen, shader,
 * light and profiler state. Init runs first: when no file exists it writes a default one, and it
 * then calls Load. Load reads the file, adds a default for each option group that is missing,
 * saves if it added any and calls ApplyGraphicOptions. The Apply methods all read the same
 * devOptions dictionary, so the groups they use must already be present. SetDevOption and
 * RemoveLogin each change one value and rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace TalvoVia
{
    public class GameSetting
    {
        /// <summary>
        /// Newtonsoft writes enums as numbers by default, so the quality field is stored as 0, 1 or
        /// 2, and the same numbers serve as devOptions indices in the Apply switches.
        /// </summary>
        public enum Quality
        {
            High = 0,
            Medium = 1,
            Low = 2,
        }

        /// <summary>
        /// Save creates it when it is still null, and every Load replaces it, so a reference taken
        /// before a Load points at the old object.
        /// </summary>
        [JsonIgnore]
        public static GameSetting Instance;

        [JsonIgnore]
        public const string FileName = "GameSetting.dat";
        public string identityId = null;
        public Quality quality = Quality.High;

        public eHeroSortMode heroSortMode;

        public int patchServerIndex = -1;
        public int gameServerIndex = -1;

        public List<eIdentityProvider> logins = new List<eIdentityProvider>();

        public int musicVolume = 100;
        public int soundVolume = 100;

        public bool enableCameraRotation = true;

        /// <summary>
        /// Copied to Screen.sleepTimeout on each Load; the NeverSleep default keeps the screen from
        /// dimming.
        /// </summary>
        public int sleepTimeOut = (int)SleepTimeout.NeverSleep;
        public SystemLanguage language = SystemLanguage.English;

        public bool autoLogin = true;

        /// <summary>
        /// Maps each option group to the index chosen for it. Load fills group values 0 through 12
        /// with defaults; the getters below and the Apply methods read it through the indexer,
        /// which throws KeyNotFoundException for a group that is absent.
        /// </summary>
        public Dictionary<eDevOptionGroup, int> devOptions = new Dictionary<eDevOptionGroup, int>();

        /// <summary>
        /// Each derived flag compares one devOptions index with a fixed value and is left out of
        /// the JSON; this one is true for index 0, and the five that follow are true for index 1.
        /// </summary>
        [JsonIgnore]
        public bool wallLowLevelUpgradeMode
        {
            get
            {
                return devOptions[eDevOptionGroup.WallLineUpgradeMode] == 0;
            }
        }

        [JsonIgnore]
        public bool devButtonAct
        {
            get
            {
                return devOptions[eDevOptionGroup.DevButton] == 1;
            }
        }

        [JsonIgnore]
        public bool mapActiveGroundOnly
        {
            get
            {
                return devOptions[eDevOptionGroup.MapActiveMinimum] == 1;
            }
        }

        [JsonIgnore]
        public bool enableMeshBaking
        {
            get
            {
                return devOptions[eDevOptionGroup.MeshBaking] == 1;
            }
        }

        [JsonIgnore]
        public bool useOriginalModel
        {
            get
            {
                return devOptions[eDevOptionGroup.OriginalModel] == 1;
            }
        }

        [JsonIgnore]
        public bool hideLoadingUI
        {
            get
            {
                return devOptions[eDevOptionGroup.HideLoadingUI] == 1;
            }
        }

        public static void Init()
        {
            UnityEngine.Debug.Log("[GameSetting] Initializing...");
            var filePath = Util.pathForDocumentsFile(FileName);
            // A missing file marks the first run: Save creates a default instance if there is none
            // and writes it, so the Load below has a file to read.
            if (!File.Exists(filePath))
            {
                Save();
                Singleton<GameMain>.Instance.isFirstRun = true;

                // On first run only, a device whose graphics tier is not Tier3 starts at Medium
                // resolution. The indexer assignment adds or replaces the key, and the second Save
                // stores it, so Load keeps 1 instead of filling in the default 0.
                if (UnityEngine.Graphics.activeTier != UnityEngine.Rendering.GraphicsTier.Tier3)
                {
                    Instance.devOptions[eDevOptionGroup.Resolution] = (int)Quality.Medium;
                    Save();
                }
            }
            else
            {
                Singleton<GameMain>.Instance.isFirstRun = false;
            }
            // Runs in both branches and rereads the file, replacing Instance with a newly
            // deserialized object.
            Load();
        }

        public static void Save()
        {
            if (Instance == null)
            {
                Instance = new GameSetting();
            }

            var filePath = Util.pathForDocumentsFile(FileName);
            // Overwrites the file with the whole instance as indented JSON; JsonIgnore members and
            // the static and const members are not written.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(Instance, Newtonsoft.Json.Formatting.Indented));
        }

        public static void Load()
        {
            var filePath = Util.pathForDocumentsFile(GameSetting.FileName);
            // File.ReadAllText throws when the file is missing, which is why Init writes one
            // first. Deserializing builds a new object, so fields absent from the JSON keep their
            // initializer values; JSON that yields null makes the lines below throw.
            Instance = JsonConvert.DeserializeObject<GameSetting>(File.ReadAllText(filePath));

            UnityEngine.Debug.LogWarning("Application.targetFrameRate = " + UnityEngine.Application.targetFrameRate);

            UnityEngine.Screen.sleepTimeout = Instance.sleepTimeOut;

            // "새로 추가된 옵션이 있을 경우"
            bool needSave = false;
            // Walks group values 0 through 12 and adds only those that are absent, so stored
            // choices stay untouched. Each added default is 0 unless the switch picks another
            // value.
            for (int i = 0; i < 13; ++i)
            {
                var group = (eDevOptionGroup)i;
                if (!Instance.devOptions.ContainsKey(group))
                {
                    int defaultIndex = 0;
                    switch (group)
                    {
                        case eDevOptionGroup.TextureRes:
                            {
                                // Starts from Unity's current texture limit (0 is full size, 1 is
                                // half), so the assignment in ApplyGraphicOptions keeps the
                                // present setting.
                                defaultIndex = UnityEngine.QualitySettings.masterTextureLimit;
                            }
                            break;
                        case eDevOptionGroup.AntiAliasing:
                            {
                                // Turns the current sample count into the index that
                                // ApplyGraphicOptions uses: 2 samples become index 1, 4 samples
                                // become index 2, and any other count becomes 0.
                                switch (UnityEngine.QualitySettings.antiAliasing)
                                {
                                    case 2:
                                        {
                                            defaultIndex = 1;
                                        }
                                        break;
                                    case 4:
                                        {
                                            defaultIndex = 2;
                                        }
                                        break;
                                    default:
                                        {
                                            defaultIndex = 0;
                                        }
                                        break;
                                }
                            }
                            break;
                        // Mesh baking starts on, so enableMeshBaking is true until the player
                        // changes it.
                        case eDevOptionGroup.MeshBaking:
                            {
                                defaultIndex = 1;
                            }
                            break;
                    }

                    Instance.devOptions.Add(group, defaultIndex);
                    needSave = true;
                }
            }

            // Saves only when a default was added, so a file that is already complete is not
            // rewritten on every start.
            if (needSave)
            {
                Save();
            }

            // Applies the now complete option set, which needs the group keys that the loop above
            // guarantees.
            Instance.ApplyGraphicOptions();
        }

        /// <summary>
        /// Each block reads one devOptions index and maps it through a switch. For resolution,
        /// shader LOD and anti-aliasing the default branch is shared with High, so an index outside
        /// 0 to 2 behaves like High.
        /// </summary>
        public void ApplyGraphicOptions()
        {
            // resolution
            switch (devOptions[eDevOptionGroup.Resolution])
            {
                // The width is fixed for each level and the height keeps the current screen
                // aspect. For example, a 2400 by 1080 screen at Medium gives 1080 / 2400 * 1280 =
                // 576, so the result is 1280 by 576 fullscreen.
                case (int)Quality.Medium:
                    UnityEngine.Screen.SetResolution(1280, UnityEngine.Mathf.FloorToInt((UnityEngine.Screen.height / (float)UnityEngine.Screen.width) * 1280), true);
                    break;
                case (int)Quality.Low:
                    UnityEngine.Screen.SetResolution(800, UnityEngine.Mathf.FloorToInt((UnityEngine.Screen.height / (float)UnityEngine.Screen.width) * 800), true);
                    break;
                case (int)Quality.High:
                default:
                    UnityEngine.Screen.SetResolution(1920, UnityEngine.Mathf.FloorToInt((UnityEngine.Screen.height / (float)UnityEngine.Screen.width) * 1920), true);
                    break;
            }

            // Pan correction reads the same Resolution index, so it is refreshed whenever the
            // resolution is.
            ApplyCameraPanSpeedCorrection();

            // texture quality
            UnityEngine.QualitySettings.masterTextureLimit = devOptions[eDevOptionGroup.TextureRes];

            // building shader quality
            switch (devOptions[eDevOptionGroup.BuildingShaderQuality])
            {
                // Shader.globalMaximumLOD makes Unity skip subshaders whose LOD is above the cap.
                // Index 3, which GetBuildingShader treats as its own case, falls to the default
                // 600 here.
                case (int)Quality.Medium:
                    UnityEngine.Shader.globalMaximumLOD = 250;
                    break;
                case (int)Quality.Low:
                    UnityEngine.Shader.globalMaximumLOD = 200;
                    break;
                case (int)Quality.High:
                default:
                    UnityEngine.Shader.globalMaximumLOD = 600;
                    break;
            }

            // anti-aliasing
            switch (devOptions[eDevOptionGroup.AntiAliasing])
            {
                // Uses the same index-to-sample-count pairs that Load uses to derive the default;
                // High and any other index turn multisampling off.
                case (int)Quality.Medium:
                    UnityEngine.QualitySettings.antiAliasing = 2;
                    break;
                case (int)Quality.Low:
                    UnityEngine.QualitySettings.antiAliasing = 4;
                    break;
                case (int)Quality.High:
                default:
                    UnityEngine.QualitySettings.antiAliasing = 0;
                    break;
            }

            // shadow
            ApplyShadowOption();

            // profiling
            int profilingIndex = devOptions[eDevOptionGroup.Profiling];
            // Index 0 only disables a counter that already exists and never creates one. Any other
            // index makes sure a counter exists, adding one to the scene if needed, then turns FPS
            // on and shows memory and device info only for index 1, so index 2 shows FPS alone.
            if (profilingIndex == 0)
            {
                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance)
                {
                    CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.enabled = false;
                }
            }
            else
            {
                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance)
                {
                    CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.enabled = true;
                }
                else
                {
                    CodeStage.AdvancedFPSCounter.AFPSCounter.AddToScene();
                }

                // Checked again after AddToScene, so the counters are set up only when an instance
                // is now present.
                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance)
                {
                    CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.Enabled = true;
                    CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.Enabled = (profilingIndex == 1);
                    CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.deviceInfoCounter.Enabled = (profilingIndex == 1);
                }
            }
        }

        /// <summary>
        /// Does nothing unless RtsCamera exists and its object carries an RtsCameraInputController.
        /// The correction rises with the Resolution index: 1 for High or any unlisted index, 2 for
        /// Medium and 3 for Low.
        /// </summary>
        public void ApplyCameraPanSpeedCorrection()
        {
            if (RtsCamera.Exists)
            {
                var cameraController = RtsCamera.Instance.GetComponent<RtsCameraInputController>();
                if ((bool)cameraController)
                {
                    switch (devOptions[eDevOptionGroup.Resolution])
                    {
                        case (int)Quality.Medium:
                            cameraController.PanSpeedCorrection = 2.0f;
                            break;
                        case (int)Quality.Low:
                            cameraController.PanSpeedCorrection = 3.0f;
                            break;
                        case (int)Quality.High:
                        default:
                            cameraController.PanSpeedCorrection = 1.0f;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a shader by name from the BuildingShaderQuality index; index 3 selects a fourth
        /// shader outside the Quality enum, and unlisted indices get the High shader. Shader.Find
        /// returns null when a name is not found, and that null is returned as is.
        /// </summary>
        public UnityEngine.Shader GetBuildingShader()
        {
            UnityEngine.Shader currentShader = null;

            switch (devOptions[eDevOptionGroup.BuildingShaderQuality])
            {
                case (int)Quality.Medium:
                    currentShader = UnityEngine.Shader.Find("TalvoVia.E1/Building-Minimum");
                    break;
                case (int)Quality.Low:
                    currentShader = UnityEngine.Shader.Find("TalvoVia.E1/Building-Outline");
                    break;
                case 3:
                    currentShader = UnityEngine.Shader.Find("TalvoVia.E1/Building-Rim");
                    break;
                case (int)Quality.High:
                default:
                    currentShader = UnityEngine.Shader.Find("TalvoVia.E1/Building");
                    break;
            }

            return currentShader;
        }

        public void ApplyBuildingShader(Building building)
        {
        }

        /// <summary>
        /// Skipped in the editor and for buildings without goEntity. Assigning through
        /// sharedMaterial changes the material asset itself, so every renderer that shares it gets
        /// the shader, not only this building. Renderers with a ParticleSystem are left alone, and
        /// the comparison avoids assigning an equal shader again.
        /// </summary>
        public void ApplyBuildingShader(Building building, UnityEngine.Shader shader)
        {
            if (UnityEngine.Application.isEditor)
            {
                return;
            }

            if (building.goEntity == null)
            {
                return;
            }

            UnityEngine.Renderer[] r = building.goEntity.GetComponentsInChildren<UnityEngine.Renderer>();

            for (int i = 0; i < r.Length; ++i)
            {
                if (r[i].GetComponent<UnityEngine.ParticleSystem>() == null)
                {
                    if (r[i].sharedMaterial.shader != shader)
                    {
                        r[i].sharedMaterial.shader = shader;
                    }
                }
            }
        }

        /// <summary>
        /// Finds every active Light in the loaded scenes and resets its shadow type, resolution,
        /// strength and normal bias to the fixed values below.
        /// </summary>
        public void ApplyShadowOption()
        {
            var type = UnityEngine.LightShadows.None;
            var index = devOptions[eDevOptionGroup.Shadow];
            var lights = UnityEngine.Object.FindObjectsOfType<UnityEngine.Light>();
            foreach (var light in lights)
            {
                light.shadows = type;
                light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.High;
                light.shadowStrength = 0.85f;
                light.shadowNormalBias = 0f;

                // The culling mask follows the Shadow index: 0 gives a mask of 0, so the light
                // reaches no layer, and an index above 2 leaves the mask unchanged.
                switch (index)
                {
                    case 0:
                        light.cullingMask = 0;
                        break;
                    case 1:
                        light.cullingMask = 536832;
                        break;
                    case 2:
                        light.cullingMask = 532480;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds or replaces one group's index and saves at once. It does not apply the option;
        /// ApplyGraphicOptions or the matching Apply method has to run before the change takes
        /// effect.
        /// </summary>
        public void SetDevOption(eDevOptionGroup type, int index)
        {
            if (devOptions.ContainsKey(type))
            {
                devOptions[type] = index;
            }
            else
            {
                devOptions.Add(type, index);
            }
            Save();
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing when there is none; the
        /// file is saved either way.
        /// </summary>
        public void RemoveLogin(eIdentityProvider identityProvider)
        {
            logins.Remove(identityProvider);

            Save();
        }

        /// <summary>
        /// Works on the grandchildren of the active object named Background and leaves the children
        /// themselves as they are.
        /// </summary>
        public void ApplyMapOptions()
        {
            var root = UnityEngine.GameObject.Find("Background");
            if (root != null)
            {
                for (int i = 0; i < root.transform.childCount; ++i)
                {
                    if (root.GetComponent<UnityEngine.Light>() != null)
                        continue;

                    var node = root.transform.GetChild(i);
                    for (int j = 0; j < node.childCount; ++j)
                    {
                        var grp = node.GetChild(j);
                        // With the ground-only flag set, a grandchild stays active only if it is
                        // on layer 19, is named exactly lava1, or has sky anywhere in its name in
                        // any letter case (for example SkyDome). Otherwise every grandchild is
                        // switched back on, which undoes the filter.
                        if (mapActiveGroundOnly)
                        {
                            grp.gameObject.SetActive(grp.gameObject.layer == 19 || grp.gameObject.name == "lava1" || grp.gameObject.name.IndexOf("sky", System.StringComparison.OrdinalIgnoreCase) > -1);
                        }
                        else
                        {
                            grp.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
    }
}
