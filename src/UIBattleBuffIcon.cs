/*
 * Pools the buff icons shown on battle HUDs and sets each icon's skill image and frame color. Init
 * must run first to load the shared prefab asynchronously, and GetNextObject returns null until it
 * arrives. After that it reuses an inactive icon from the static list or creates a new child. Each
 * instance adds itself to the list in Awake and removes itself in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	public class UIBattleBuffIcon : MonoBehaviour
	{
		public static GameObject prefab;

		public static List<GameObject> list;

		public UISprite sideFrame;

		public UISkillView skillView;

		public UISprite durationSprite;

		public UIBattleBuffIcon()
		{
		}

		public static void Init()
		{
			if (UIBattleBuffIcon.prefab == null)
			{
				Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("ui/prefab", "UIBattleBuffIcon", delegate(GameObject _prefab)
				{
					UIBattleBuffIcon.prefab = _prefab;
				}));
			}
		}

		public static GameObject GetNextObject(Transform parent)
		{
			if (UIBattleBuffIcon.prefab != null)
			{
				if (UIBattleBuffIcon.list == null)
				{
					UIBattleBuffIcon.list = new List<GameObject>();
				}
				GameObject gameObject = UIBattleBuffIcon.list.Find((GameObject go) => !go.activeSelf);
				if (gameObject == null)
				{
					GameObject result = NGUITools.AddChild(parent.gameObject, UIBattleBuffIcon.prefab);
					return result;
				}
				// A reused icon is returned still inactive; only its parent and scale are reset.
				gameObject.transform.SetParent(parent, false);
                gameObject.transform.localScale = Vector3.one;
				return gameObject;
			}
			return null;
		}

		public static void Clear()
		{
			UIBattleBuffIcon.prefab = null;
		}

		public void Init(string id, bool isBenefit)
		{
			// Aid ids keep the text after the first underscore, so "Aid_Heal" becomes "Heal".
			if (id.StartsWith("Aid"))
			{
				int num = id.IndexOf("_");
				string aidKey = id.Substring(num + 1);
				this.skillView.InitAidSkill(aidKey, 1);
			}
			else
			{
				this.skillView.InitActiveSkill(id, 1);
			}
			this.sideFrame.color = ((!isBenefit) ? Const.COLOR_BUFF_HARM : Const.COLOR_BUFF_BENEFIT);
		}

		protected void Awake()
		{
			UIBattleBuffIcon.list.Add(base.gameObject);
		}

		protected void OnDestroy()
		{
			UIBattleBuffIcon.list.Remove(base.gameObject);
		}
	}
}
