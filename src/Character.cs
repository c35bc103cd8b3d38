// Base of every walking entity (heroes, minions, villagers, builders): side, data, path component and model loading.
using System;
using Pathfinding;
using UnityEngine;

namespace TalvoVia
{
	public class Character : Entity
	{
		/// <summary>
		/// Set by the town and by the end of a battle; nothing reads it.
		/// </summary>
		public static bool waitForLoad;

		public CharacterAIPath aiPath;

		protected eBattleSide mSide;

		public CharacterData characterData { get; set; }

		public override string dataId
		{
			get { return characterData != null ? characterData.id : string.Empty; }
		}

		/// <summary>
		/// Changing the side also moves originalSide, except while a Charm buff holds the unit on
		/// the other side, so the real side survives the charm.
		/// </summary>
		public eBattleSide side
		{
			get { return mSide; }
			set
			{
				mSide = value;
				if (buffs == null || !buffs.Exists(b => b.function == eSkillFunction.Charm))
					originalSide = value;
			}
		}

		public eBattleSide originalSide { get; protected set; }

		public eBattleSide enemySide
		{
			get
			{
				switch (side)
				{
					case eBattleSide.Offense:
						return eBattleSide.Defense;
					case eBattleSide.Defense:
						return eBattleSide.Offense;
				}
				return eBattleSide.None;
			}
		}

		/// <summary>
		/// Offense is 0 and Defense is 1: the index into the per-side rage and zone tables.
		/// </summary>
		public int sideIndex
		{
			get { return side == eBattleSide.Defense ? 1 : 0; }
		}

		public int originalSideIndex
		{
			get { return originalSide == eBattleSide.Defense ? 1 : 0; }
		}

		public Building targetBuilding
		{
			get { return targetEntity as Building; }
		}

		/// <summary>
		/// The path components are added here, so they exist as soon as AddComponent returns.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			NGUITools.AddMissingComponent<Seeker>(gameObject);
			aiPath = NGUITools.AddMissingComponent<CharacterAIPath>(gameObject);
		}

		/// <summary>
		/// Models made without LoadCharacter (minions) take their move and turn speed here.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			if (aiPath != null && characterData != null)
			{
				aiPath.speed = GetMoveSpeed();
				aiPath.turningSpeed = characterData.rotationSpeed;
			}
		}

		public virtual float GetMoveSpeed()
		{
			return characterData != null ? characterData.moveSpeed : 0f;
		}

		protected virtual string GetAssetBundleName()
		{
			return string.Empty;
		}

		protected virtual string GetPrefabName()
		{
			return GameSetting.Instance.useOriginalModel ? "Model" : "Model_LOD1";
		}

		protected void LoadCharacter(Action onComplete)
		{
			StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(GetAssetBundleName(), GetPrefabName(), prefab => OnLoaded_Assetbundle(prefab, onComplete)));
		}

		protected void OnLoaded_Assetbundle(GameObject prefab, Action onComplete)
		{
			// The character may have been destroyed while its model was loading.
			if (this == null)
				return;

			if (prefab == null)
				Debug.LogErrorFormat("Character model not found : {0} {1}", GetAssetBundleName(), GetPrefabName());

			InstantiatePrefab(prefab);

			if (goEntity != null)
				NGUITools.SetLayer(goEntity, Const.LAYER_CHARACTER);

			if (aiPath != null)
			{
				aiPath.speed = GetMoveSpeed();
				if (characterData != null)
					aiPath.turningSpeed = characterData.rotationSpeed;
			}

			if (onComplete != null)
				onComplete();
		}

		/// <summary>
		/// Moves next to the target: onto the first free node the search finds around it, facing it.
		/// </summary>
		public void Teleport(Entity target)
		{
			if (target == null || aiPath == null)
				return;

			aiPath.RequestRangeNodes(target.cachedTransform.position, Const.ASTAR_RANGE_TELEPORT, p =>
			{
				var constPath = p as ConstantPath;
				if (constPath == null || constPath.CompleteState != PathCompleteState.Complete || constPath.allNodes.Count == 0)
					return;

				cachedTransform.position = (Vector3)constPath.allNodes[0].position;
				if (target != null)
				{
					Vector3 look = target.cachedTransform.position;
					look.y = cachedTransform.position.y;
					cachedTransform.LookAt(look);
				}
			});
		}
	}
}
