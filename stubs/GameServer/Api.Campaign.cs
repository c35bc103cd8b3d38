// The game server stand-in's campaign: stars per stage, campaign keys (recharged one every 360 s up to the level's
// maxCampaignKey, as the client counts them), the loot of a finished stage and the clear rewards of new stars.
using System;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	partial class Api
	{
		const int KeyChargeSeconds = 360;

		void RegisterCampaign ()
		{
			On<CampaignDataRequest, CampaignDataResponse> ((c, r) => new CampaignDataResponse { campaignStars = Stars (c.account) });
			On<CampaignKeyUpdateRequest, CampaignKeyUpdateResponse> (CampaignKeyUpdate);
			On<CampaignFinishRequest, RaidFinishResponse> (CampaignFinish);
			On<CampaignClearRewardRequest, CampaignClearRewardResponse> (CampaignClearReward);
		}

		CampaignData[] CampaignStages () { return Read<CampaignData[]> (Path.Combine ("battle", "Campaign.json")) ?? new CampaignData[0]; }

		/// <summary> The stars of every stage of the campaign table, 0 where not cleared. </summary>
		int[] Stars (Account account)
		{
			int count = CampaignStages ().Length;
			while (account.campaignStars.Count < count) account.campaignStars.Add (0);
			return account.campaignStars.Take (count).ToArray ();
		}

		int MaxCampaignKey (PM_Avatar avatar)
		{
			PlayerData[] levels = Read<PlayerData[]> (Path.Combine ("player", "PlayerLevelInfo.json")) ?? new PlayerData[0];
			return levels.FirstOrDefault (p => p.level == avatar.level)?.maxCampaignKey ?? 0;
		}

		/// <summary>
		/// A reset fills the keys to the level's maximum. Otherwise the keys recharged since keyUsedTime are counted in and
		/// request.key added (negative: a stage's cost; positive: bought for request.price gems). Not enough keys or gems:
		/// result false. The recharge clock keeps its part-charged key, and starts anew when the keys were full.
		/// </summary>
		CampaignKeyUpdateResponse CampaignKeyUpdate (Call call, CampaignKeyUpdateRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			DateTime now = DateTime.UtcNow;
			int max = MaxCampaignKey (avatar);
			var response = new CampaignKeyUpdateResponse { key = avatar.key, keyUsedTime = avatar.keyUsedTime, gem = avatar.gem };
			if (request.isReset)
			{
				avatar.key = Math.Max (avatar.key, max);
				avatar.keyUsedTime = now;
			}
			else
			{
				int key = avatar.key;
				DateTime used = avatar.keyUsedTime;
				if (key < max)
				{
					int charged = Math.Max (0, (int)((now - used).TotalSeconds / KeyChargeSeconds));
					key = Math.Min (max, key + charged);
					used = key >= max ? now : used.AddSeconds (charged * KeyChargeSeconds);
				}
				else used = now;
				if (key + request.key < 0 || request.price > avatar.gem) return response;
				avatar.key = key + request.key;
				avatar.keyUsedTime = used;
				avatar.gem -= Math.Max (0, request.price);
			}
			call.changed = true;
			return new CampaignKeyUpdateResponse { result = true, key = avatar.key, keyUsedTime = avatar.keyUsedTime, gem = avatar.gem };
		}

		/// <summary> The stage's loot is added to the gold, up to the gold the stage holds; the stars are kept by the clear reward. </summary>
		RaidFinishResponse CampaignFinish (Call call, CampaignFinishRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			CampaignData[] stages = CampaignStages ();
			if (request.stageDataIdx < 0 || request.stageDataIdx >= stages.Length)
				throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR", "no stage " + request.stageDataIdx);
			int loot = Math.Clamp (request.lootGold, 0, stages[request.stageDataIdx].gold);
			avatar.gold += loot;
			call.changed = true;
			return new RaidFinishResponse
			{
				lootGold = loot, gold = avatar.gold, candy = avatar.candy, scroll = avatar.scroll, gem = avatar.gem, trophy = avatar.trophy,
			};
		}

		/// <summary>
		/// Stars beyond the stage's best so far are kept, and each new star i gives the stage's reward i (resource items are
		/// added to the player's resources). prevStar is the best before.
		/// </summary>
		CampaignClearRewardResponse CampaignClearReward (Call call, CampaignClearRewardRequest request)
		{
			Account account = call.account;
			PM_Avatar avatar = account.avatar;
			CampaignData[] stages = CampaignStages ();
			if (request.stageDataIdx < 0 || request.stageDataIdx >= stages.Length)
				throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR", "no stage " + request.stageDataIdx);
			Stars (account);
			CampaignData stage = stages[request.stageDataIdx];
			int prev = account.campaignStars[request.stageDataIdx];
			int cur = Math.Min (request.curStar, 3);
			if (cur > prev)
			{
				ItemData[] items = Read<ItemData[]> (Path.Combine ("item", "Item.json")) ?? new ItemData[0];
				for (int i = prev; i < cur && i < stage.rewardItemIds.Length; i++)
				{
					ItemData item = items.FirstOrDefault (x => x.id == stage.rewardItemIds[i]);
					int amount = (item?.intValue ?? 0) * stage.rewardQuantities[i];
					switch (item?.type == ItemType.Resource ? item.stringValue : null)
					{
					case "Gold": avatar.gold += amount; break;
					case "Gem": avatar.gem += amount; break;
					case "Scroll": avatar.scroll += amount; break;
					case "Candy": avatar.candy += amount; break;
					}
				}
				account.campaignStars[request.stageDataIdx] = cur;
				call.changed = true;
			}
			return new CampaignClearRewardResponse { prevStar = prev, gold = avatar.gold, candy = avatar.candy, scroll = avatar.scroll, gem = avatar.gem };
		}
	}
}
