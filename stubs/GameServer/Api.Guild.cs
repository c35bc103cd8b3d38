// The game server stand-in's guilds: creating, finding, joining (at once or by approval), leaving and expelling, ranks,
// settings, the mark and donations. Guilds are kept in the state with their members, shared by every player.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	public partial class Api
	{
		/// <summary> The client's figures: creating costs 500 gems, a gem donation 200 gems for 200 exp, a gold donation gives 6 exp. </summary>
		const int GuildCreateGems = 500, DonateGems = 200, DonateGemExp = 200, DonateGoldExp = 6;
		/// <summary> The client shows members against 50. </summary>
		const int GuildMembersMax = 50;
		/// <summary> A master may be impeached after this long without logging in (no data names it). </summary>
		static readonly TimeSpan ImpeachAfter = TimeSpan.FromDays (7);

		void RegisterGuild ()
		{
			On<GuildInfoRequest, GuildInfoResponse> ((c, r) => new GuildInfoResponse { guild = Fresh (FindGuild (r.guildName) ?? throw Fault ()) });
			On<WaitGuildInfoRequest, WaitGuildInfoResponse> (WaitGuildInfo);
			On<GuildRecommendListRequest, GuildRecommendListResponse> ((c, r) => new GuildRecommendListResponse
			{
				guilds = mState.guilds.Where (g => g.count < GuildMembersMax).Select (Mini).ToList (),
			});
			On<GuildSearchListRequest, GuildSearchListResponse> ((c, r) => new GuildSearchListResponse
			{
				guilds = mState.guilds.Where (g => !string.IsNullOrEmpty (r.guildName) && g.name.IndexOf (r.guildName, StringComparison.OrdinalIgnoreCase) >= 0)
					.Select (Mini).ToList (),
			});
			On<GuildCreateRequest, GuildCreateResponse> (GuildCreate);
			On<GuildSettingRequest, GuildSettingResponse> (GuildSetting);
			On<GuildMarkChangeRequest, GuildMarkChangeResponse> (GuildMarkChange);
			On<GuildDonateRequest, GuildDonateResponse> (GuildDonate);
			On<GuildJoinRequest, GuildJoinResponse> (GuildJoin);
			On<GuildJoinCancelRequest, GuildJoinCancelResponse> (GuildJoinCancel);
			On<GuildWaitListRequest, GuildWaitListResponse> (GuildWaitList);
			On<GuildDropOutRequest, GuildDropOutResponse> (GuildDropOut);
			On<GuildRankChangeRequest, GuildRankChangeResponse> (GuildRankChange);
			On<GuildImpeachRequest, GuildImpeachResponse> (GuildImpeach);
		}

		static PacketHandleException Fault () { return new PacketHandleException (PacketErrorType.Message, "UI_ERROR"); }

		PM_Guild FindGuild (string name)
		{
			return string.IsNullOrEmpty (name) ? null : mState.guilds.FirstOrDefault (g => string.Equals (g.name, name, StringComparison.OrdinalIgnoreCase));
		}

		Account ByPlayer (string uid) { return mState.accounts.FirstOrDefault (a => a.avatar != null && a.avatar.uid == uid); }

		static PM_GuildMini Mini (PM_Guild g)
		{
			return new PM_GuildMini
			{
				uid = g.uid, name = g.name, mark = g.mark, level = g.level, joinRoleInstant = g.joinRoleInstant,
				joinLimitIndex = g.joinLimitIndex, count = g.count, point = g.point,
			};
		}

		/// <summary> The guild with its members' and applicants' player cards as their accounts have them now. </summary>
		PM_Guild Fresh (PM_Guild guild)
		{
			foreach (PM_Player p in guild.members.Cast<PM_Player> ().Concat (guild.waitMembers))
			{
				Account a = ByPlayer (p.uid);
				if (a == null) continue;
				PM_Avatar av = a.avatar;
				p.name = av.name; p.race = av.race; p.level = av.level; p.thumbnailId = av.thumbnailId;
				p.guildId = av.guildId; p.guildName = av.guildName; p.guildMark = av.guildMark; p.guildJoinState = av.guildJoinState;
				string login = a.lastLogin.ToUniversalTime ().ToString ("o");
				if (p is PM_GuildMember m) { m.trophy = av.trophy; m.loginTime = login; }
				if (p is PM_GuildTempMember t) { t.trophy = av.trophy; t.loginTime = login; }
			}
			guild.count = guild.members.Length;
			return guild;
		}

		/// <summary> The caller's guild and member entry; a caller outside a guild gets an error. </summary>
		PM_GuildMember Me (Call call, out PM_Guild guild)
		{
			PM_Avatar av = call.account.avatar;
			guild = av.guildJoinState == eGuildJoinState.Join ? FindGuild (av.guildName) : null;
			PM_GuildMember me = guild?.members.FirstOrDefault (m => m.uid == av.uid);
			if (me == null) throw new PacketHandleException (PacketErrorType.Message, "UI_NO_GUILD");
			return me;
		}

		static void SetGuild (PM_Avatar av, PM_Guild guild, eGuildJoinState state)
		{
			av.guildJoinState = state;
			av.guildId = guild?.uid;
			av.guildName = guild?.name;
			av.guildMark = guild?.mark ?? 0;
		}

		static PM_GuildMember NewMember (PM_Avatar av, eRankType rank)
		{
			return new PM_GuildMember { uid = av.uid, rank = rank };
		}

		/// <summary> The guild the player last asked to join while it exists, even once the answer came: the client asks this only while it thinks it waits. </summary>
		WaitGuildInfoResponse WaitGuildInfo (Call call, WaitGuildInfoRequest request)
		{
			PM_Guild guild = FindGuild (call.account.guildApplied);
			if (guild == null) return new WaitGuildInfoResponse { result = false };
			return new WaitGuildInfoResponse
			{
				result = true, guild = Mini (Fresh (guild)), elapsedTime = (int)(DateTime.UtcNow - call.account.guildAppliedTime).TotalSeconds,
			};
		}

		/// <summary> A name kept to the nickname's rules (Api.Profile.cs) and no other guild's; 500 gems; the creator is its master. </summary>
		GuildCreateResponse GuildCreate (Call call, GuildCreateRequest request)
		{
			PM_Avatar av = call.account.avatar;
			if (av.guildJoinState != eGuildJoinState.Out) throw new PacketHandleException (PacketErrorType.Message, "UI_CANT_GUILD_JOIN");
			var response = new GuildCreateResponse { result = peNicknameSetResult.Done, gem = av.gem };
			string name = request.guildName ?? string.Empty;
			if (Regex.IsMatch (name, sNickname.regexSpecial)) response.result = peNicknameSetResult.InvalidChar;
			else if (!Regex.IsMatch (name, sNickname.regex)) response.result = peNicknameSetResult.InvalidForm;
			else if (FindGuild (name) != null) response.result = peNicknameSetResult.Duplicated;
			else if (av.gem < GuildCreateGems) response.result = peNicknameSetResult.NotEnoughCost;
			if (response.result != peNicknameSetResult.Done) return response;

			int mark = request.mark % 10 < 5 && request.mark / 10 < 5 && request.mark >= 0 ? request.mark : 0;
			int limits = Read<GuildJoinLimitData[]> (Path.Combine ("guild", "GuildJoinLimit.json"))?.Length ?? 1;
			var guild = new PM_Guild
			{
				uid = mState.NewId ("g"), name = name, mark = mark, level = 1, joinRoleInstant = request.joinRoleInstant,
				joinLimitIndex = Math.Clamp (request.joinLimitIndex, 0, limits - 1), count = 1,
				members = new[] { NewMember (av, eRankType.Master) }, waitMembers = new PM_GuildTempMember[0], outMembers = new PM_GuildTempMember[0],
			};
			mState.guilds.Add (guild);
			WithdrawApplication (call.account);
			av.gem -= GuildCreateGems;
			SetGuild (av, guild, eGuildJoinState.Join);
			call.changed = true;
			response.gem = av.gem;
			response.guildJoinState = av.guildJoinState;
			response.guildMark = av.guildMark;
			return response;
		}

		GuildSettingResponse GuildSetting (Call call, GuildSettingRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			int limits = Read<GuildJoinLimitData[]> (Path.Combine ("guild", "GuildJoinLimit.json"))?.Length ?? 1;
			if (me.rank != eRankType.Master || request.joinLimitIndex < 0 || request.joinLimitIndex >= limits) return new GuildSettingResponse { result = false };
			guild.joinRoleInstant = request.joinRoleInstant;
			guild.joinLimitIndex = request.joinLimitIndex;
			call.changed = true;
			return new GuildSettingResponse { result = true };
		}

		/// <summary> The master changes the mark (icon 0-4 in the ones, background 0-4 in the tens); every member's player card shows it. </summary>
		GuildMarkChangeResponse GuildMarkChange (Call call, GuildMarkChangeRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			if (me.rank != eRankType.Master || request.mark < 0 || request.mark % 10 >= 5 || request.mark / 10 >= 5) return new GuildMarkChangeResponse { result = false };
			guild.mark = request.mark;
			foreach (PM_GuildMember m in guild.members)
			{
				Account a = ByPlayer (m.uid);
				if (a != null) a.avatar.guildMark = guild.mark;
			}
			call.changed = true;
			return new GuildMarkChangeResponse { result = true };
		}

		/// <summary>
		/// Gold: the price of the member's donation count today (data GuildDonateGold), as many a day as the table has; gem: 200.
		/// The exp raises the guild's level through the GuildLevel table; the member's total counts it.
		/// </summary>
		GuildDonateResponse GuildDonate (Call call, GuildDonateRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			PM_Avatar av = call.account.avatar;
			var fail = new GuildDonateResponse { result = false, gold = av.gold, gem = av.gem, guild = Fresh (guild) };
			if (call.account.guildDonateTime.Date != DateTime.UtcNow.Date) me.donateCount = 0;
			int exp;
			if (request.resType == eResourceType.Gold)
			{
				GuildDonateGoldData[] prices = Read<GuildDonateGoldData[]> (Path.Combine ("guild", "GuildDonateGold.json")) ?? new GuildDonateGoldData[0];
				if (me.donateCount >= prices.Length || av.gold < prices[me.donateCount].price) return fail;
				av.gold -= prices[me.donateCount].price;
				me.donateCount++;
				exp = DonateGoldExp;
			}
			else if (request.resType == eResourceType.Gem)
			{
				if (av.gem < DonateGems) return fail;
				av.gem -= DonateGems;
				exp = DonateGemExp;
			}
			else return fail;

			call.account.guildDonateTime = DateTime.UtcNow;
			me.donatePoint += exp;
			me.donateTotal += exp;
			guild.expTotal += exp;
			GuildLevelData[] levels = Read<GuildLevelData[]> (Path.Combine ("guild", "GuildLevel.json")) ?? new GuildLevelData[0];
			if (guild.level < levels.Length) guild.expNextLevel += exp;
			while (guild.level < levels.Length && levels[guild.level - 1].exp > 0 && guild.expNextLevel >= levels[guild.level - 1].exp)
			{
				guild.expNextLevel -= levels[guild.level - 1].exp;
				guild.level++;
			}
			if (guild.level >= levels.Length) guild.expNextLevel = 0;
			call.changed = true;
			return new GuildDonateResponse { result = true, gold = av.gold, gem = av.gem, guild = Fresh (guild) };
		}

		/// <summary>
		/// A player asking to join (isMember false): at once when the guild takes members at once, else onto its wait list; one
		/// request at a time, trophies at least the guild's join limit. A master or elder approving an applicant (isMember true).
		/// </summary>
		GuildJoinResponse GuildJoin (Call call, GuildJoinRequest request)
		{
			PM_Guild guild = FindGuild (request.guildName) ?? throw Fault ();
			Account player;
			if (request.isMember)
			{
				PM_GuildMember me = Me (call, out PM_Guild mine);
				if (mine != guild || me.rank < eRankType.Elder) throw new PacketHandleException (PacketErrorType.Message, "UI_CANT_CHANGE");
				player = ByPlayer (request.playerId);
				if (player == null || !guild.waitMembers.Any (w => w.uid == request.playerId)) throw new PacketHandleException (PacketErrorType.Message, "UI_GUILD_JOIN_CANCEL_DONE");
			}
			else
			{
				player = call.account;
				if (player.avatar.guildJoinState != eGuildJoinState.Out) return new GuildJoinResponse { result = peGuildJoinResult.JOIN_WAIT, joinState = player.avatar.guildJoinState };
				GuildJoinLimitData[] limits = Read<GuildJoinLimitData[]> (Path.Combine ("guild", "GuildJoinLimit.json")) ?? new GuildJoinLimitData[0];
				if (guild.joinLimitIndex < limits.Length && player.avatar.trophy < limits[guild.joinLimitIndex].point)
					return new GuildJoinResponse { result = peGuildJoinResult.UNGRATIFIED_TROPHY, joinState = eGuildJoinState.Out };
			}
			if (guild.members.Length >= GuildMembersMax) return new GuildJoinResponse { result = peGuildJoinResult.MEMBER_OVER, joinState = player.avatar.guildJoinState };

			PM_Avatar av = player.avatar;
			guild.waitMembers = guild.waitMembers.Where (w => w.uid != av.uid).ToArray ();
			if (request.isMember || guild.joinRoleInstant)
			{
				guild.members = guild.members.Append (NewMember (av, eRankType.Common)).ToArray ();
				SetGuild (av, guild, eGuildJoinState.Join);
			}
			else
			{
				guild.waitMembers = guild.waitMembers.Append (new PM_GuildTempMember { uid = av.uid, requestTime = DateTime.UtcNow }).ToArray ();
				SetGuild (av, guild, eGuildJoinState.Wait);
				player.guildApplied = guild.name;
				player.guildAppliedTime = DateTime.UtcNow;
			}
			if (!request.isMember && av.guildJoinState == eGuildJoinState.Join) player.guildApplied = null;
			guild.count = guild.members.Length;
			call.changed = true;
			return new GuildJoinResponse { result = peGuildJoinResult.OK, joinState = av.guildJoinState, guildMark = guild.mark };
		}

		/// <summary> Takes the player's request off the wait list of the guild it went to. </summary>
		void WithdrawApplication (Account player)
		{
			foreach (PM_Guild g in mState.guilds)
				g.waitMembers = g.waitMembers.Where (w => w.uid != player.avatar.uid).ToArray ();
			player.guildApplied = null;
			if (player.avatar.guildJoinState == eGuildJoinState.Wait) SetGuild (player.avatar, null, eGuildJoinState.Out);
		}

		/// <summary> The applicant withdrawing its own request, or a master or elder turning an applicant of the guild down. </summary>
		GuildJoinCancelResponse GuildJoinCancel (Call call, GuildJoinCancelRequest request)
		{
			Account player = ByPlayer (request.playerId);
			if (player == null || player.avatar.guildJoinState != eGuildJoinState.Wait) return new GuildJoinCancelResponse { result = false };
			if (player != call.account)
			{
				PM_GuildMember me = Me (call, out PM_Guild guild);
				if (me.rank < eRankType.Elder || !guild.waitMembers.Any (w => w.uid == request.playerId)) return new GuildJoinCancelResponse { result = false };
				string applied = player.guildApplied;
				WithdrawApplication (player);
				// The applicant's game learns the answer when it next asks for the guild it waited on.
				player.guildApplied = applied;
			}
			else WithdrawApplication (player);
			call.changed = true;
			return new GuildJoinCancelResponse { result = true };
		}

		GuildWaitListResponse GuildWaitList (Call call, GuildWaitListRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			if (me.rank < eRankType.Elder) return new GuildWaitListResponse { result = false };
			return new GuildWaitListResponse { result = true, waitMembers = Fresh (guild).waitMembers };
		}

		/// <summary>
		/// Leaving (a master only as the last member, which ends the guild), or expelling a member of a lower rank, at most 5 expels
		/// a guild.
		/// </summary>
		GuildDropOutResponse GuildDropOut (Call call, GuildDropOutRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			PM_GuildMember target = guild.members.FirstOrDefault (m => m.uid == request.playerId);
			if (target == null) return new GuildDropOutResponse { result = false };
			if (target == me)
			{
				if (me.rank == eRankType.Master && guild.members.Length > 1) return new GuildDropOutResponse { result = false };
			}
			else
			{
				if (me.rank <= target.rank || guild.expelCount >= 5) return new GuildDropOutResponse { result = false };
				guild.expelCount++;
			}
			guild.members = guild.members.Where (m => m != target).ToArray ();
			guild.count = guild.members.Length;
			Account player = ByPlayer (target.uid);
			if (player != null) SetGuild (player.avatar, null, eGuildJoinState.Out);
			if (guild.members.Length == 0)
			{
				foreach (PM_GuildTempMember w in guild.waitMembers)
				{
					Account a = ByPlayer (w.uid);
					if (a != null && a.avatar.guildJoinState == eGuildJoinState.Wait) SetGuild (a.avatar, null, eGuildJoinState.Out);
				}
				mState.guilds.Remove (guild);
			}
			call.changed = true;
			return new GuildDropOutResponse { result = true };
		}

		/// <summary> Up: member to elder; down: elder to member, by a higher rank. Delegating: the master hands over and becomes an elder. </summary>
		GuildRankChangeResponse GuildRankChange (Call call, GuildRankChangeRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			PM_GuildMember target = guild.members.FirstOrDefault (m => m.uid == request.playerId);
			if (target == null || target == me || me.rank <= target.rank) return new GuildRankChangeResponse { result = false };
			if (request.isDelegate)
			{
				if (me.rank != eRankType.Master) return new GuildRankChangeResponse { result = false };
				target.rank = eRankType.Master;
				me.rank = eRankType.Elder;
			}
			else if (request.isRankUp && target.rank == eRankType.Common) target.rank = eRankType.Elder;
			else if (!request.isRankUp && target.rank == eRankType.Elder) target.rank = eRankType.Common;
			else return new GuildRankChangeResponse { result = false };
			call.changed = true;
			return new GuildRankChangeResponse { result = true };
		}

		/// <summary> A member takes the master's place once the master has not logged in for 7 days; before, the seconds left. </summary>
		GuildImpeachResponse GuildImpeach (Call call, GuildImpeachRequest request)
		{
			PM_GuildMember me = Me (call, out PM_Guild guild);
			PM_GuildMember master = guild.members.FirstOrDefault (m => m.uid == request.masterId && m.rank == eRankType.Master);
			if (master == null || master == me) return new GuildImpeachResponse { result = false };
			Account account = ByPlayer (master.uid);
			TimeSpan left = (account?.lastLogin ?? DateTime.MinValue) + ImpeachAfter - DateTime.UtcNow;
			if (account != null && left > TimeSpan.Zero) return new GuildImpeachResponse { result = false, remainTime = (int)Math.Ceiling (left.TotalSeconds) };
			master.rank = eRankType.Common;
			me.rank = eRankType.Master;
			call.changed = true;
			return new GuildImpeachResponse { result = true };
		}
	}
}
