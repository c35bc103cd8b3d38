/*
 * Keeps one UI root alive across scenes and tracks every screen it creates in a shared list, so
 * screens can be looked up, destroyed one by one or cleared together. Screens are built either
 * synchronously from Resources or asynchronously from asset bundles. Each one is added to the list
 * and given Init with the caller's parameters before any callback runs. Texture helpers load
 * thumbnails and backgrounds by bundle path, optionally through a shared texture pool, and fade
 * them in. Preview helpers load a hero or building model and hand it to an EntityPreview placed
 * under the caller's object, while static helpers map hero grade and race to text, colours and
 * sprite names.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

namespace TalvoVia
{
	public class UIManager : Singleton<UIManager>
	{
		public Camera cachedCamera {get;private set;}

		/// <summary>
		/// Filled from the first UIRoot in Awake when left empty; every created screen is parented
		/// under it.
		/// </summary>
		[HideInInspector] public GameObject 	root;
		
		public UIAtlas[] 						languageAtlases;
		public LoadingUI 						loadingUI;
		public UIPanel 							popupBackpanel;

		/// <summary>
		/// Live screens in creation order, which GetLastUI relies on; entries whose objects were
		/// destroyed elsewhere stay here until Destroy or DestroyAll prunes them.
		/// </summary>
		public List<UI>							list = new List<UI>();

		protected bool 							mUseThumbnailPool = false;
		/// <summary>
		/// Setting the same value does nothing. Switching off empties the shared TexturePool and
		/// asks Unity to unload assets no longer referenced, while switching on only makes later
		/// loads read and fill the pool.
		/// </summary>
		public bool useThumbnailPool 
		{
			get { return mUseThumbnailPool; }
			set 
			{
				if(mUseThumbnailPool != value) 
				{
					mUseThumbnailPool = value;
					if(mUseThumbnailPool == false)
					{
						TexturePool.Instance.Clear();
						Resources.UnloadUnusedAssets();
					}
				}
			}
		}

		/// <summary>
		/// Types whose asynchronous creation through CreateAsync&lt;T&gt; is still pending, so a
		/// second request for the same type is refused until the first completes.
		/// </summary>
		protected List<Type>					typeList = new List<Type>();

		void Awake()
		{
			// The root is only looked up when not assigned in the inspector; with no UIRoot
			// present it stays null and an error is logged.
			if(root == null)
			{
				if(UIRoot.list.Count > 0) 
				{
					root = UIRoot.list[0].gameObject;
				}
				else
				{
					Debug.LogError("UIRoot not found!");
				}
			}

			// Marking the root keeps it, and every screen parented under it, alive across scene
			// loads.
			if(root != null) DontDestroyOnLoad(root.gameObject);

			if(loadingUI)
			{
				// The loading screen is ended at startup and tracked in the list; DestroyAll skips
				// it, so it survives clears.
				StartCoroutine(loadingUI.EndLoading());
				list.Add(loadingUI);
			}

			if(popupBackpanel)
			{
				// Depth 300 and hidden is the resting state of the popup backing panel; DestroyAll
				// restores the same state.
				popupBackpanel.depth = 300;
				popupBackpanel.cachedGameObject.SetActive(false);
			}
		}

		void Start()
		{
			// Assumes at least one UICamera exists by Start: its camera is cached, touch input is
			// enabled and the global click handler is replaced with OnClickUICamera.
			cachedCamera = UICamera.list[0].cachedCamera;
			TurnOnUIEvent();
			UICamera.onClick = OnClickUICamera;
		}

		void OnClickUICamera(GameObject go)
		{
			// After each click, mouse and touch input are both switched off and TurnOnUIEvent is
			// invoked by name 0.1 seconds later, so a second tap inside that window gets no
			// response.
			UICamera.list[0].useMouse = false;
			UICamera.list[0].useTouch = false;
			Invoke("TurnOnUIEvent", 0.1f);
		}

		void TurnOnUIEvent()
		{
			// Only touch is enabled here; mouse and controller input stay off.
			UICamera.list[0].useMouse = false;
			UICamera.list[0].useTouch = true;
			UICamera.list[0].useController = false;
		}

		public void CreateAsync<T>(System.Action<T, object[]> callback = null, params object[] parms) where T : UI
		{
			// The pending-type check stops two overlapping loads of the same screen type; the
			// second call logs and returns without invoking its callback.
			Type type = this.typeList.Find(t => t == typeof(T));
			if(type != null)
			{
				Debug.LogError(typeof(T) + " already exists.");
				return;
			}

			type = typeof(T);
			this.typeList.Add(type);

			// The prefab is looked up in the ui/prefab bundle under the type's own name, so
			// CreateAsync<TitleUI> loads asset TitleUI; the type is unregistered only after the
			// caller's callback returns.
			this.CreateAsync("ui/prefab", typeof(T).Name, (newUI, p) =>
			{
				if(callback != null) 
				{
					callback(newUI as T, p);
				}
				this.typeList.Remove(type);
			}, parms);
		}

		public void CreateAsync(string assetBundleName, string assetName, System.Action<UI, object[]> callback = null, params object[] parms)
		{
			// The load coroutine runs on the manager instance, so it does not depend on the object
			// that asked for the screen. The instance is parented without keeping its world
			// position, then added to the list and given Init(parms) before the callback sees it;
			// a prefab with no UI component is neither tracked nor passed to the callback.
			Singleton<UIManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(assetBundleName, assetName, prefab =>
			{
				GameObject newObj = GameObject.Instantiate(prefab) as GameObject;
				Transform transform = newObj.transform;
				transform.SetParent(Singleton<UIManager>.Instance.root.transform, false);

				UI ui = newObj.GetComponent<UI>();
				if(ui)
				{
					this.list.Add(ui);
					ui.Init(parms);
					if(callback != null) callback(ui, parms);
				}
			}));
		}

		public T Create<T>(string resPath, params object[] parms) where T : UI
		{
			// Synchronous variant: a missing resource returns null at once, and a prefab without a
			// T component is still instantiated under the root but returns null and is not
			// tracked.
			GameObject obj = Resources.Load(resPath) as GameObject;
			if(obj == null) return null;

			GameObject newObj = NGUITools.AddChild(Singleton<UIManager>.Instance.root, obj);
			
			T ui = newObj.GetComponent<T>();
			if(ui)
			{
				this.list.Add(ui);
				ui.Init(parms);
			}
			return ui;
		}

		public void Destroy(UI ui)
		{
			// One pass both removes the target and prunes entries that compare equal to null,
			// which is how screens destroyed elsewhere leave the list.
			this.list.RemoveAll(e => {

				if(e == null) return true;//리스트에서 없애고 우리는 신경쓰지 않는다.

				if(e == ui)//같은 e가 있으면?
				{
					// UnInit errors are swallowed so the object is still destroyed immediately and
					// removed from the list.
					try {
						e.UnInit();
					} catch(Exception) {}
					GameObject.DestroyImmediate(e.gameObject);
					return true;//같은 것도 리스트에서 뺀다 
				}

				return false;
			});
		}
		
		public void DestroyAll()
		{
			this.list.RemoveAll(e => {
				if(e == null) return true;

				// Every screen is destroyed except the tracked loading screen and the types listed
				// here; those stay in the list.
				if(e != this.loadingUI &&
					!(e is TitleUI) &&
					!(e is LoadingUI) &&
					!(e is EveryplayUI))
				{
					try {
						e.UnInit();
					} catch(Exception) {}
					GameObject.DestroyImmediate(e.gameObject);
					return true;
				}
				return false;
			});

			if(this.popupBackpanel)
			{
				this.popupBackpanel.depth = 300;
				this.popupBackpanel.cachedGameObject.SetActive(false);
			}

			// Static lists of follow markers, popups and battle buff icons are cleared alongside
			// the screens, and town camera blur is turned off.
			UITargetFollow.list.Clear();
			PopupUI.list.Clear();
			UIBattleBuffIcon.Clear();
			Util.SetBlurTownCamera(false);
		}

		public T GetUI<T>() where T : UI
		{
			// Matches with is, so a subclass of T is also found; returns the earliest match or
			// null.
			return this.list.Find(e => e is T) as T;
		}
		
		public UI GetUI(Type type)
		{
			// Matches the exact runtime type only, unlike GetUI<T>.
			return this.list.Find(e => e.GetType() == type);
		}

		public UI GetLastUI(UI except = null)
		{
			// Walks back from the newest entry and returns the first full screen, skipping null
			// entries, the overlay-style types listed and the optional except; returns null when
			// none qualifies.
			return this.list.FindLast(e => e != null && 
			  	!(e is TopFrameUI) && 
			  	!(e is UITargetFollow) && 
			  	!(e is PopupUI) && 
			  	!(e is TooltipUI) && 
			  	!(e is SystemMessageUI) && 
			  	!(e is EveryplayUI) && 
				(except == null ? true : e != except));
		}

		#region Language, Texture

		public UIAtlas GetLanguageAtlas(SystemLanguage language)
		{
			// Korean uses the first atlas; any other language uses the second when it is set, else
			// null, so the array needs at least two entries for non-Korean languages.
			if(language == SystemLanguage.Korean)
			{
				return this.languageAtlases[0];
			}
			else if(this.languageAtlases[1])
			{
				return this.languageAtlases[1];
			}

			return null;
		}

		public UIAtlas GetLanguageAtlas()
		{
			return this.GetLanguageAtlas(GameSetting.Instance.language);
		}

		#region Race Hero Texture

		public void SetRaceHeroTexture(UITexture tex, eRaceType race, int index)
		{
			// Picks among the first two heroes of the race in data order, so index must be 0 or 1;
			// index 1 with only one hero of that race throws.
			HeroData data = DataManager.heroData.Where(h => h.race == race).Take(2).ToArray()[index];
			this.SetUnitThumbnail(tex, data);
		}

		#endregion

		#region Building

		public void SetBuildingThumbnail(UITexture thumbnailTexture, BuildingData buildingData)
		{
			if(thumbnailTexture)
			{
				string assetBundleName = string.Empty;
				string assetName = "Thumbnail";

				// Non-variation buildings share a common bundle, while variation buildings use the
				// avatar's race for both bundle and asset. For example, an id of Wall with
				// variation set and race Lucia gives bundle building/wall/lucia and asset
				// Thumbnail_Lucia.
				if(buildingData.variation == false)
				{
					assetBundleName = string.Format("building/{0}/{1}", buildingData.id.ToLower(), "common");
				}
				else
				{
					assetBundleName = string.Format("building/{0}/{1}", buildingData.id.ToLower(), Avatar.Instance.race.ToString().ToLower());
					assetName += string.Format("_{0}", Avatar.Instance.race.ToString());
				}

				StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>(assetBundleName, assetName, tex => thumbnailTexture.mainTexture = tex));
			}
		}

		#endregion

		public void SetUnitThumbnail(UITexture thumbnailTexture, UnitData unitData)
		{
			// Heroes and minions live under different bundle roots; the asset is always named
			// Thumbnail.
			string bundleName = (unitData is HeroData) ? "character/hero/" : "character/minion/";
			bundleName += unitData.bundleName;

			SetThumbnailTexture(thumbnailTexture, bundleName, "Thumbnail");
		}

        public void SetThumbnailTexture(UITexture uiTexture, string assetBundleName, string assetName)
        {
			if(uiTexture)
			{
				// Alpha is zeroed first so the old texture stays hidden until the new one fades in
				// over 0.2 seconds.
				uiTexture.alpha = 0f;

				// The pool is keyed by bundle name alone and is consulted only while
				// useThumbnailPool is on.
				Texture tex = useThumbnailPool ? TexturePool.Instance.Get(assetBundleName) : null;

				if(tex == null)
				{
					// The coroutine runs on the target texture, so it stops if that object is
					// disabled or destroyed before the load finishes.
					uiTexture.StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>(assetBundleName, assetName, (tex_) => 
					{
						uiTexture.mainTexture = tex_;
						uiTexture.DOFade(1f, 0.2f);

						// The flag is read again at completion, so a pool switched off during the
						// load is not refilled.
						if(useThumbnailPool)
						{
							TexturePool.Instance.Add(assetBundleName, tex_);
						}
					}));
				}
				else
				{
					uiTexture.mainTexture = tex;
					uiTexture.DOFade(1f, 0.2f);
				}
			}
        }

		public void SetBackgroundTexture(UITexture uiTexture, string assetBundleName, string assetName, Action callback = null)
        {
			if(uiTexture)
			{
				// An inactive object cannot run the coroutine started below, so the texture object
				// is activated first.
				if(uiTexture.gameObject.activeInHierarchy == false) uiTexture.gameObject.SetActive(true);
				
				uiTexture.alpha = 0f;
				Texture tex = useThumbnailPool ? TexturePool.Instance.Get(assetName) : null;
				if(tex == null)
				{
					uiTexture.StartCoroutine(AssetBundleManager.GetAssetAsync<Texture>(assetBundleName, assetName, (texture) => 
					{
						uiTexture.mainTexture = texture;
						
						if(useThumbnailPool)
						{
							TexturePool.Instance.Add(assetBundleName, texture);
						}

						// A callback replaces the fade: alpha stays 0, so the caller must make the
						// texture visible.
						if(callback != null) callback();
						else uiTexture.DOFade(1f, 0.2f);
					}));
				}
				else
				{
					uiTexture.mainTexture = tex;

					if(callback != null) callback();
					else uiTexture.DOFade(1f, 0.2f);
				}
			}
        }

		#endregion

		#region Entity

		#region HERO

		public void SetHeroPreview(GameObject previewObj, UITexture previewTexture, HeroData heroData, eRaceType race, EntityPreviewConfig config, System.Action<GameObject> callback = null)
		{
			// Loads the hero's Model prefab from its hero bundle and shows it through
			// SetEntityPreview once it arrives.
			StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("character/hero/" + heroData.bundleName, "Model",
				prefab_ => SetEntityPreview(previewObj, previewTexture, prefab_, config, callback)));
		}

		#endregion

		#region Building

		public void SetBuildingPreview(GameObject previewObj, UITexture previewTexture, BuildingData data, int level, 
			eRaceType race, EntityPreviewConfig config, System.Action<GameObject> callback)
		{
			BuildingData.LevelDef def = data.GetDefine(level);
			// The asset name combines the race (for variation buildings) with the level
			// definition's asset level, and the LOD1 model is chosen for every id except Wall and
			// BuilderCamp. For example, variation with race Union and asset level 3 gives
			// Model_Union_3_LOD1.
			string assetName = (data.variation) ? 
				string.Format("Model_{0}_{1}", race.ToString(), def.assetLevel) : 
				string.Format("Model_{0}", def.assetLevel);

			if(data.id != "Wall" && data.id != "BuilderCamp") assetName += "_LOD1";

			// A prefab already held by BuildingLoader is used at once; otherwise it is loaded and
			// the preview is set when it arrives.
			GameObject prefab = BuildingLoader.Instance.GetPrefab(data.id, assetName);

			if(prefab == null)
			{
				BuildingLoader.Instance.Load(data.id, assetName, data.variation, race,
				                             go => SetEntityPreview(previewObj, previewTexture, go, config, callback));
			}
			else
			{
				SetEntityPreview(previewObj, previewTexture, prefab, config, callback);
			}
		}

		#endregion

		void SetEntityPreview(GameObject previewObj, UITexture previewTexture, GameObject prefab, EntityPreviewConfig config, Action<GameObject> callback)
		{
			// A null previewObj or prefab ends the call silently, without calling the callback.
			if(previewObj == null || prefab == null) return;

			// The EntityPreview child is created once per preview object from the prefab bundle
			// and reused on later calls; previewTexture hosts the load coroutine, so it must be
			// non-null on first use.
			EntityPreview entityPreview = previewObj.GetComponentInChildren<EntityPreview>();
			if(entityPreview == null)
			{
				previewTexture.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("prefab", "EntityPreview", prefab_ => 
				{
					GameObject obj = GameObject.Instantiate(prefab_) as GameObject;
					obj.transform.parent = previewObj.transform;
					obj.transform.localPosition = Vector3.zero;

					entityPreview = obj.GetComponentInChildren<EntityPreview>();
					if(entityPreview == null) return;

					// Init returns the displayed object, which is what the callback receives.
					GameObject returnPreviewObj = entityPreview.Init(previewTexture, prefab, config);

					if(callback != null) callback(returnPreviewObj);
				}));
			}
			else
			{
				GameObject returnPreviewObj = entityPreview.Init(previewTexture, prefab, config);
				
				if(callback != null) callback(returnPreviewObj);
			}
		}

		public void OnPreviewHero(GameObject go)
		{
			Animator animator = go.GetComponent<Animator>();
			if(animator != null)
			{
				// Shows the hero in its battle idle pose rather than the Animator's default state.
				animator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
			}
		}

		public void OnPreviewBuilding(GameObject go)
		{
			Animator animator = go.GetComponent<Animator>();
			if(animator != null)
			{
				// Disabling the Animator freezes the building preview in its current pose.
				animator.enabled = false;
			}
		}

		#endregion


		public static string GetHeroGradeText(eHeroGrade grade)
		{
			// Builds a localisation key from the grade name and upper-cases it: Epic gives
			// UI_HERO_GRADE_EPIC.
			return Localization.GetText(string.Format("UI_HERO_GRADE_{0}", grade).ToUpper());
		}

		public static string GetGradeBoxSpriteName(eHeroGrade grade)
		{
			// Uses the grade's integer value, so a grade whose value is 2 gives box_grade2.
			return "box_grade" + (int)grade;
		}

		public static void SetHeroNameLabelColor(UILabel label, HeroData heroData)
		{
			// A null heroData leaves the label unchanged.
			if(heroData != null)
			{
				// Each grade gets a top and a bottom gradient colour; unlisted grades fall through
				// to the default pair.
				Color[] colors = new Color[2];

				switch(heroData.grade)
				{
				case eHeroGrade.Special:
					colors[0] = NGUIText.ParseColor24("FF5F5F", 0);
					colors[1] = NGUIText.ParseColor24("FE0000", 0);
					break;
					
				case eHeroGrade.Epic:
					colors[0] = NGUIText.ParseColor24("fff000", 0);
					colors[1] = NGUIText.ParseColor24("fec800", 0);
					break;
				case eHeroGrade.Rare:
					colors[0] = NGUIText.ParseColor24("fe7def", 0);
					colors[1] = NGUIText.ParseColor24("ec0efd", 0);
					break;
				case eHeroGrade.Elite:
					colors[0] = NGUIText.ParseColor24("a9f748", 0);
					colors[1] = NGUIText.ParseColor24("57d832", 0);
					break;
				default:
					colors[0] = NGUIText.ParseColor24("fdfdfd", 0);
					colors[1] = NGUIText.ParseColor24("c7c7c7", 0);
					break;
				}

				label.gradientTop = colors[0];
				label.gradientBottom = colors[1];
				label.applyGradient = true;
				// A white base colour leaves the gradient untinted.
				label.color = Color.white;
			}
		}

		public static void SetHeroFrameSprite(UISprite frameSprite, HeroData data)
		{
			// Race is checked before material-only and Special grade, so those two frames apply
			// only to heroes of other races; null data gets the same frame as Abyss.
			if(data == null)
			{
				frameSprite.spriteName = "frame_hero1";
			}
			else if(data.race == eRaceType.Abyss)
			{
				frameSprite.spriteName = "frame_hero1";
			}
			else if(data.race == eRaceType.Lucia)
			{
				frameSprite.spriteName = "frame_hero2";
			}
			else if(data.race == eRaceType.Union)
			{
				frameSprite.spriteName = "frame_hero3";
			}
			else if(data.IsMaterialOnly())
			{
				frameSprite.spriteName = "frame_hero4";
			}
			else if(data.grade == eHeroGrade.Special)
			{
				frameSprite.spriteName = "frame_hero5";
			}
			else
			{
				frameSprite.spriteName = "frame_hero0";
			}
		}

		#region TexturePool

		/// <summary>
		/// Shared cache of loaded textures keyed by string. Add keeps the first texture for a key
		/// and ignores later ones, and Get returns null on a miss.
		/// </summary>
		public class TexturePool
		{
			private Dictionary<string, Texture> mDictionary = new Dictionary<string, Texture>();

			public Texture Get(string key)
			{
				Texture tex;
				if(mDictionary.TryGetValue(key, out tex))
				{
					return tex;
				}

				return null;
			}

			public void Add(string key, Texture tex)
			{
				if(mDictionary.ContainsKey(key)) return;
				
				mDictionary.Add(key, tex);
			}

			public void Clear()
			{
				mDictionary.Clear();
			}

			/// <summary>
			/// The single pool used by the thumbnail and background loaders, emptied when
			/// useThumbnailPool is switched off.
			/// </summary>
			public static TexturePool Instance = new TexturePool();
		}

		#endregion
	}
}
