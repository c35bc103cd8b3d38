/*
 * Holds hero lineups for four formation groups in memory. Formation.Init must run first: it builds
 * each group with one team. A team keys positions to three-slot uid arrays, where slot 0 is the
 * main hero and slots 1 and 2 are aids. Join and JoinAid fill the slots, Leave empties them, and
 * GetFormationMainHero turns slot 0 of each position into hero records.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace TalvoVia
{
	public class FormationTeam
	{
		public PM_FormationInfo heroIds { get; private set; }
		public bool bFormationActive { get; private set; }
		public FormationTeam()
		{
			heroIds = new PM_FormationInfo();
			bFormationActive = true;
		}

		/// <summary>
		/// Checks only slot 0 of each position, so aid heroes do not count as members.
		/// </summary>
		public bool IsMember(string uid)
		{
			bool isContain = false;
			if (string.IsNullOrEmpty(uid)) return isContain;

			foreach (var item in heroIds)
			{
				if (item.Value[0] == uid)
				{
					isContain = true;
					break;
				}

				if (isContain) break;
			}

			return isContain;
		}

		public bool IsAidMember(string uid)
		{
			bool isContain = false;
			if (string.IsNullOrEmpty(uid)) return isContain;

			foreach (var item in heroIds)
			{
				for (int i = 1; i < item.Value.Length; ++i)
				{
					if (item.Value[i] == uid)
					{
						isContain = true;
						break;
					}
				}

				if (isContain) break;
			}

			return isContain;
		}

		/// <summary>
		/// A uid that is already a main hero anywhere is ignored. A new position gets a fresh
		/// three-slot array; an existing position only has its main hero replaced and keeps its
		/// aids.
		/// </summary>
		public void Join(int pos, string uid)
		{
			if (IsMember(uid)) {
				return;
			}

			if (!heroIds.ContainsKey(pos)) {
				heroIds.Add(pos, new string[3] { uid, null, null });
			}
			else {
				heroIds[pos][0] = uid;
			}
		}

		/// <summary>
		/// Rejects uids already placed in any slot. aidPos indexes the position's array directly,
		/// so it must be 1 or 2 for arrays created by Join.
		/// </summary>
		public void JoinAid(int pos, int aidPos, string uid)
		{
			if (IsMember(uid) || IsAidMember(uid)) {
				return;
			}

			//1~2번까지 입력해준다 
			if (heroIds[pos].Length > 1 && pos > -1 && aidPos > -1)
			{
				heroIds[pos][aidPos] = uid;
			}
		}

		/// <summary>
		/// Removing a main hero drops the whole position along with its aids. The loop breaks right
		/// after Remove so enumeration stops once the collection has changed. A matching aid only
		/// has its own slot cleared.
		/// </summary>
		public void Leave(string uid)
		{
			foreach (var item in heroIds) {
				if (item.Value[0] != null && item.Value[0] == uid) {
					heroIds.Remove(item.Key);
					break;
				}
				else {
					for (int i = 1; i < item.Value.Length; ++i) {
						if (item.Value[i] != null && item.Value[i] == uid) {
							item.Value[i] = null;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Every array created by Join has three slots, so this counts joined positions.
		/// </summary>
		public int MemberCount()
		{
			int count = 0;

			foreach (var item in heroIds) {
				if (item.Value.Length > 1) {
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Returns the stored array itself, main uid included, so writing to it changes the team.
		/// </summary>
		public string[] GetAidHeros(string uid)
		{
			foreach (var item in heroIds)
			{
				if (item.Value.Length > 0 && item.Value[0] == uid)
				{
					return item.Value;
				}
			}

			return null;
		}

		public void Clear()
		{
			heroIds.Clear();
		}

		public void SetActiveFormation( bool bActive )
		{
			bFormationActive = bActive;
		}
	}

	public class FormationGroup
	{
		public int teamNumMax;
		public int heroNumMax;

		private List<FormationTeam> mTeams = new List<FormationTeam>();

		public FormationGroup()
		{
		}

		public void Init()
		{
			for (int i = 0; i < teamNumMax; ++i) {
				mTeams.Add(new FormationTeam());
			}
		}
		
		public FormationTeam GetTeam(int teamIndex)
		{
			if (teamIndex < mTeams.Count) {
				return mTeams[teamIndex];
			}

			return null;
		}
	}

	public static class Formation
	{
		static FormationGroup[] mGroups;

		static public void Init()
		{
			// Array positions correspond to the integer values of eFormationGroup, which GetGroup
			// casts directly.
			mGroups = new FormationGroup[4];

			for (int i = 0; i < 4; ++i) {
				FormationGroup group = new FormationGroup();
				group.teamNumMax = 1; //현재 1개
				group.heroNumMax = 5;
				group.Init();

				mGroups[i] = group;
			}
		}

		static public FormationGroup GetGroup(eFormationGroup group)
		{
			return mGroups[(int)group];
		}

		static public FormationTeam GetTeam(eFormationGroup group, int teamIndex)
		{
			return GetGroup(group).GetTeam(teamIndex);
		}

		/// <summary>
		/// Positions whose main uid has no entry in heroes are skipped.
		/// </summary>
		static public List<PM_HeroMini> GetFormationMainHero(List<PM_HeroMini> heroes , PM_FormationInfo formation)
		{
			List<PM_HeroMini> mainHeroList = new List<PM_HeroMini>();
			foreach (var item in formation)
			{
				string uid = item.Value[0];
				PM_HeroMini heroMini = heroes.Find(h => h.uid == uid);
				if (heroMini != null )
				{
					mainHeroList.Add(heroMini);
				}
			}
			return mainHeroList;
		}

	}
}
