// The game server stand-in's player magic: the level of each magic of the magic table, upgraded for relics; the magics
// equipped for battle (up to the Ruins level, at most 4), each cast in turn after the one before it for its level's
// equipTime; finishing the casts for gems; and a cast magic used up in battle.
using System;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	partial class Api
	{
		const int MagicSlotMax = 4;

		void RegisterMagic ()
		{
			On<PlayerMagicInfoRequest, PlayerMagicInfoResponse> ((c, r) => new PlayerMagicInfoResponse { magicList = MagicLevels (c) });
			On<PlayerMagicEquipRequest, PlayerMagicEquipResponse> (PlayerMagicEquip);
			On<PlayerMagicUnequipRequest, PlayerMagicUnequipResponse> (PlayerMagicUnequip);
			On<PlayerMagicUpgradeRequest, PlayerMagicUpgradeResponse> (PlayerMagicUpgrade);
			On<PlayerMagicInstantRequest, PlayerMagicInstantResponse> (PlayerMagicInstant);
			On<PlayerMagicUseRequest, PlayerMagicUseResponse> (PlayerMagicUse);
		}

		MagicData[] MagicTable () { return Read<MagicData[]> (Path.Combine ("player", "MagicInfo.json")) ?? new MagicData[0]; }

		/// <summary> The levels of the magic table's magics; a magic starts at level 1. </summary>
		int[] MagicLevels (Call call)
		{
			Account account = call.account;
			int count = MagicTable ().Length;
			if (account.magicLevels == null || account.magicLevels.Length < count)
			{
				int[] levels = Enumerable.Repeat (1, count).ToArray ();
				account.magicLevels?.CopyTo (levels, 0);
				account.magicLevels = levels;
				call.changed = true;
			}
			return account.magicLevels;
		}

		/// <summary> The level of the town's (first) Ruins, 0 without one. </summary>
		static int RuinsLevel (Account account)
		{
			return account.buildings.FirstOrDefault (b => b.dataId == "Ruins")?.level ?? 0;
		}

		/// <summary> Equips a magic at its level for its equipPrice in relics; it casts after the last equipped one is cast. </summary>
		PlayerMagicEquipResponse PlayerMagicEquip (Call call, PlayerMagicEquipRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			MagicData[] table = MagicTable ();
			int[] levels = MagicLevels (call);
			int i = request.magicListIndex;
			int ruins = RuinsLevel (call.account);
			var response = new PlayerMagicEquipResponse { magics = avatar.magics, relic = avatar.relic };
			if (i < 0 || i >= table.Length || avatar.magics.Count >= Math.Min (MagicSlotMax, ruins) || ruins < table[i].magicDefs[0].luinsLevel)
				return response;
			MagicData.MagicDef def = table[i].magicDefs[levels[i] - 1];
			if (avatar.relic < def.equipPrice) return response;

			DateTime now = DateTime.UtcNow;
			DateTime start = avatar.magics.Count > 0 && avatar.magics[avatar.magics.Count - 1].castEndTime > now ? avatar.magics[avatar.magics.Count - 1].castEndTime : now;
			avatar.relic -= def.equipPrice;
			avatar.magics.Add (new PM_Magic { id = table[i].id, level = levels[i], castEndTime = start.AddSeconds (def.equipTime) });
			call.changed = true;
			response.result = true;
			response.relic = avatar.relic;
			return response;
		}

		/// <summary> Takes off the equipped magic at that slot; its relics are not given back. </summary>
		PlayerMagicUnequipResponse PlayerMagicUnequip (Call call, PlayerMagicUnequipRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			var response = new PlayerMagicUnequipResponse { magics = avatar.magics, relic = avatar.relic };
			if (request.magicIndex < 0 || request.magicIndex >= avatar.magics.Count) return response;
			avatar.magics.RemoveAt (request.magicIndex);
			call.changed = true;
			response.result = true;
			return response;
		}

		/// <summary> Level L to L+1 takes the row of level L+1: its Ruins level and its levelUpPrice in relics. </summary>
		PlayerMagicUpgradeResponse PlayerMagicUpgrade (Call call, PlayerMagicUpgradeRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			MagicData[] table = MagicTable ();
			int[] levels = MagicLevels (call);
			int i = request.magicListIndex;
			var response = new PlayerMagicUpgradeResponse { magicList = levels, relic = avatar.relic };
			if (i < 0 || i >= table.Length || levels[i] >= table[i].magicDefs.Length) return response;
			MagicData.MagicDef next = table[i].magicDefs[levels[i]];
			if (RuinsLevel (call.account) < next.luinsLevel || avatar.relic < next.levelUpPrice) return response;

			avatar.relic -= next.levelUpPrice;
			levels[i]++;
			call.changed = true;
			response.result = true;
			response.relic = avatar.relic;
			return response;
		}

		/// <summary> Finishes every cast at once for the gems of the last equipped magic's remaining time, as the client prices it. </summary>
		PlayerMagicInstantResponse PlayerMagicInstant (Call call, PlayerMagicInstantRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			var response = new PlayerMagicInstantResponse { magics = avatar.magics, gem = avatar.gem };
			DateTime now = DateTime.UtcNow;
			double remain = avatar.magics.Count == 0 ? 0 : (avatar.magics[avatar.magics.Count - 1].castEndTime - now).TotalSeconds;
			int price = SharedUtil.TimeToGem ((int)Math.Ceiling (remain));
			if (remain <= 0 || avatar.gem < price) return response;

			avatar.gem -= price;
			foreach (PM_Magic magic in avatar.magics.Where (m => m.castEndTime > now)) magic.castEndTime = now;
			call.changed = true;
			response.result = true;
			response.gem = avatar.gem;
			return response;
		}

		/// <summary> A cast magic used in battle is used up; one still casting can't be used. </summary>
		PlayerMagicUseResponse PlayerMagicUse (Call call, PlayerMagicUseRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			if (request.magicIndex < 0 || request.magicIndex >= avatar.magics.Count || avatar.magics[request.magicIndex].castEndTime > DateTime.UtcNow)
				return new PlayerMagicUseResponse ();
			avatar.magics.RemoveAt (request.magicIndex);
			call.changed = true;
			return new PlayerMagicUseResponse { result = true };
		}
	}
}
