// Records the player's inputs in a battle (hero deploys, skills, magic) with their battle time, and plays a record back.
using System.Collections.Generic;
using System.Linq;
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
	[ScriptExecutionOrder(eScriptExecutionOrder.ReplayManager)]
	public class ReplayManager : MonoBehaviour
	{
		public static ReplayManager Instance { get; private set; }

		public RaidReplayResponse replayResponse;
		public GameOfThroneReplayResponse gameOfThroneReplayResponse;
		/// <summary>
		/// While recording, the record being made; for a replay, the record played.
		/// </summary>
		public PM_Replay replayCache;

		// Battle time counts from the fixed step on which the fight (Wartime) began. Inputs made
		// before it count as time 0.
		float mStartTime = -1f;
		bool mRecording = true;
		List<KeyValuePair<eRecordType, PM_Replay.Record>> mPlayQueue;

		void Awake()
		{
			Instance = this;
			replayCache = new PM_Replay
			{
				randomSeed = Battle.randomSeed,
				records = new Dictionary<eRecordType, List<PM_Replay.Record>>(),
			};
		}

		void Start()
		{
			if (Battle.Instance != null)
				Battle.Instance.onStatusChanged += OnBattleStatusChanged;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		void OnBattleStatusChanged()
		{
			if (mStartTime < 0f && Battle.Instance.status == eBattleStatus.Wartime)
				mStartTime = GameTime.fixedTime;
		}

		float battleTime
		{
			get { return mStartTime < 0f ? 0f : Util.RoundTwoDigits(GameTime.fixedTime - mStartTime); }
		}

		bool isPlaying
		{
			get { return mPlayQueue != null; }
		}

		public void DeployHero(string uid, Vector3 position)
		{
			if (isPlaying)
				return;

			float time = battleTime;
			if (Battle.Instance.DeployHero(uid, position))
				Record(eRecordType.DeployHero, new PM_Replay.Record(time, uid, ToArray(position)));
		}

		public void UsePlayerMagic(int index, Vector3 position)
		{
			if (isPlaying)
				return;

			float time = battleTime;
			if (Battle.Instance.InvokePlayerMagic(index, position))
				Record(eRecordType.PlayerMagic, new PM_Replay.Record(time, null, ToArray(position), index));
		}

		public void UseActiveSkill(string uid, bool ignoreCondition)
		{
			if (isPlaying)
				return;

			float time = battleTime;
			if (Battle.Instance.InvokeActiveSkill(uid, ignoreCondition))
				Record(eRecordType.ActiveSkill, new PM_Replay.Record(time, uid));
		}

		/// <summary>
		/// Plays replayCache back: its random seed is used, and each input is made again when the
		/// battle time reaches the time it was recorded at.
		/// </summary>
		public void Play()
		{
			if (replayCache == null)
				return;

			mRecording = false;
			Battle.randomSeed = replayCache.randomSeed;

			mPlayQueue = new List<KeyValuePair<eRecordType, PM_Replay.Record>>();
			if (replayCache.records != null)
			{
				foreach (var pair in replayCache.records.Where(r => r.Value != null))
					mPlayQueue.AddRange(pair.Value.Select(r => new KeyValuePair<eRecordType, PM_Replay.Record>(pair.Key, r)));
			}
			// OrderBy is stable, so inputs with the same time keep their recorded order per type.
			mPlayQueue = mPlayQueue.OrderBy(p => p.Value.time).ThenBy(p => (int)p.Key).ToList();
		}

		public void StopRecording()
		{
			if (!mRecording)
				return;

			mRecording = false;
			replayCache.finishTime = battleTime;
		}

		/// <summary>
		/// Whole seconds of fight in the played record; 180, the fight's limit, when it has no end time.
		/// </summary>
		public int GetReplayDuration()
		{
			return replayCache != null && replayCache.finishTime > 0f ? Mathf.CeilToInt(replayCache.finishTime) : 180;
		}

		void FixedUpdate()
		{
			if (!isPlaying || Battle.Instance == null || Battle.Instance.status == eBattleStatus.Finish)
				return;

			// An input made between two steps is made again before the units' next step, so each
			// step sees the same inputs as in the recorded fight.
			while (mPlayQueue.Count > 0 && mPlayQueue[0].Value.time <= battleTime + 0.001f)
			{
				var pair = mPlayQueue[0];
				mPlayQueue.RemoveAt(0);

				PM_Replay.Record record = pair.Value;
				switch (pair.Key)
				{
					case eRecordType.DeployHero:
						Battle.Instance.DeployHero(record.uid, ToVector(record.position));
						break;
					case eRecordType.ActiveSkill:
						Battle.Instance.InvokeActiveSkill(record.uid, true);
						break;
					case eRecordType.PlayerMagic:
						Battle.Instance.InvokePlayerMagic(record.index, ToVector(record.position));
						break;
				}
			}
		}

		void Record(eRecordType type, PM_Replay.Record record)
		{
			if (!mRecording)
				return;

			List<PM_Replay.Record> list;
			if (!replayCache.records.TryGetValue(type, out list))
			{
				list = new List<PM_Replay.Record>();
				replayCache.records.Add(type, list);
			}
			list.Add(record);
		}

		static float[] ToArray(Vector3 v)
		{
			return new float[] { v.x, v.y, v.z };
		}

		static Vector3 ToVector(float[] position)
		{
			return position != null && position.Length >= 3 ? new Vector3(position[0], position[1], position[2]) : Vector3.zero;
		}
	}
}
