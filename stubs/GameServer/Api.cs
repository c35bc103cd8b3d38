// The game server stand-in's API: POST /api/login|service|admin with the game's envelope (PacketCore), dispatched by the
// request's type name to one handler each; each answer is the response class the client waits for, or a PacketError.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using TalvoVia;
using TalvoVia.C2L;
using TalvoVia.C2S;

namespace GameServer
{
	/// <summary> Partial: each feature's handlers are in a file of their own, registered by a method named Register... </summary>
	public partial class Api
	{
		/// <summary> A request being handled: its account (null on the login controller) and whether it changed the state. </summary>
		public class Call
		{
			public Account account;
			public bool changed;
		}

		delegate PacketCore Handler (Call call, string data);

		readonly State mState;
		readonly SignalR mSignalR;
		readonly string mDataDir;
		readonly Dictionary<string, Handler> mHandlers = new Dictionary<string, Handler> ();
		/// <summary> The last answers of each session by packet index, for a request sent again with "resend: true". </summary>
		readonly Dictionary<string, Dictionary<long, string>> mAnswers = new Dictionary<string, Dictionary<long, string>> ();

		public Api (State state, SignalR signalR, string assetsDir)
		{
			mState = state;
			mSignalR = signalR;
			mDataDir = Path.Combine (assetsDir, "Bundles", "data");
			foreach (System.Reflection.MethodInfo m in GetType ().GetMethods (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
				if (m.Name.StartsWith ("Register") && m.GetParameters ().Length == 0) m.Invoke (this, null);
		}

		void RegisterLogin ()
		{
			On<GuestLoginRequest, CognitoLoginResponse> (GuestLogin);
			On<LoginRequest, LoginResponse> (Login);
			On<PlayerLoginRequest, PlayerLoginResponse> (PlayerLogin);
			On<PlayerCreateRequest, PlayerCreateResponse> (PlayerCreate);
			On<PlayerLogoutRequest, PlayerLogoutResponse> (PlayerLogout);
			On<MyActiveTownRequest, MyActiveTownResponse> ((c, r) => new MyActiveTownResponse
			{
				activeTownIndex = c.account.avatar.activeTownIndex, buildings = c.account.buildings, level = c.account.avatar.level,
				expNextLevel = c.account.avatar.expNextLevel, expTotal = c.account.avatar.expTotal, heroHallIds = c.account.avatar.heroHallIds,
			});
			On<InventoryRequest, InventoryResponse> ((c, r) => new InventoryResponse { items = c.account.items });
			On<MyHeroesRequest, MyHeroesResponse> ((c, r) => new MyHeroesResponse { heroes = c.account.heroes, lockHeroIds = c.account.lockHeroIds });
			// A hero is up from its revival time on (kept by the town's revival handlers).
			On<GetHeroRevivalTimeRequest, GetHeroRevivalTimeResponse> ((c, r) => new GetHeroRevivalTimeResponse
			{
				revivalTime = (r.heroIds ?? new List<string> ()).Select (id =>
					c.account.heroRevivalTimes.TryGetValue (id, out DateTime up) && up > DateTime.UtcNow ? up : DateTime.UtcNow).ToList (),
			});
		}

		/// <summary> Registers the handler of a request type; its answer is named after TRecv, the type the client waits for. </summary>
		void On<TSend, TRecv> (Func<Call, TSend, TRecv> handler)
		{
			mHandlers[typeof (TSend).FullName] = (call, data) => Packet (typeof (TRecv).FullName,
				handler (call, JsonConvert.DeserializeObject<TSend> (data ?? "{}", PacketUtil.json_ops)));
		}

		static PacketCore Packet (string name, object data)
		{
			return new PacketCore { name = name, data = JsonConvert.SerializeObject (data, Formatting.None, PacketUtil.json_ops) };
		}

		public void Map (IEndpointRouteBuilder app)
		{
			app.MapPost ("/api/{controller}", async (string controller, HttpRequest request) =>
			{
				string body;
				using (var reader = new StreamReader (request.Body, Encoding.UTF8)) body = await reader.ReadToEndAsync ();
				string answer;
				lock (mState) answer = Handle (controller, request.Headers, body);
				return Results.Text (answer, "application/json", Encoding.UTF8);
			});
		}

		string Handle (string controller, IHeaderDictionary headers, string body)
		{
			PacketCore packet;
			try { packet = JsonConvert.DeserializeObject<PacketCore> (body, PacketUtil.json_ops); }
			catch (JsonException) { packet = null; }
			if (packet == null || packet.name == null)
				return Error (new PacketHandleException (PacketErrorType.Title, "UI_ERROR"), 0);

			string auth1 = headers["auth1"];
			Dictionary<long, string> answers = null;
			if (auth1 != null && !mAnswers.TryGetValue (auth1, out answers)) mAnswers[auth1] = answers = new Dictionary<long, string> ();
			if (answers != null && headers["resend"] == "true" && answers.TryGetValue (packet.index, out string earlier))
				return earlier;

			var call = new Call ();
			string answer;
			try
			{
				string ns = controller == "login" ? "TalvoVia.C2L." : controller == "service" ? "TalvoVia.C2S." : controller == "admin" ? "TalvoVia.C2A." : null;
				if (ns == null || !packet.name.StartsWith (ns) || !mHandlers.TryGetValue (packet.name, out Handler handler))
					throw new PacketHandleException (PacketErrorType.Message, "UI_NOT_SUPPORTED", packet.name);
				if (controller != "login")
				{
					call.account = mState.BySession (auth1);
					if (call.account == null || call.account.auth2 != headers["auth2"])
						throw new PacketHandleException (PacketErrorType.SessionExpired, "UI_SERVER_SESSION_EXPIRED");
					if (call.account.avatar == null && packet.name != typeof (PlayerLoginRequest).FullName && packet.name != typeof (PlayerCreateRequest).FullName
						&& packet.name != typeof (PlayerLogoutRequest).FullName)
						throw new PacketHandleException (PacketErrorType.Title, "UI_PLAYER_LOGIN_FAILED", "no player");
				}
				// Upgrades whose time has run out end before any handler reads a town or its buildings.
				foreach (Account a in mState.accounts) TownFinishUpgrades (a, DateTime.UtcNow);
				PacketCore reply = handler (call, packet.data);
				CountQuestTask (call, packet.name, packet.data);
				reply.index = packet.index;
				answer = JsonConvert.SerializeObject (reply, Formatting.None, PacketUtil.json_ops);
			}
			catch (PacketHandleException e) { answer = Error (e, packet.index); }
			catch (JsonException e) { answer = Error (new PacketHandleException (PacketErrorType.Message, "UI_ERROR", e.Message), packet.index); }

			if (call.changed) mState.Save ();
			if (answers != null)
			{
				answers[packet.index] = answer;
				answers.Remove (packet.index - 20);
			}
			return answer;
		}

		static string Error (PacketHandleException e, long index)
		{
			PacketCore packet = e.Packet;
			packet.index = index;
			return JsonConvert.SerializeObject (packet, Formatting.None, PacketUtil.json_ops);
		}

		// ---------------------------------------------------------------- login controller

		/// <summary> A guest identity: the one asked for when this server knows it, else a new one. </summary>
		CognitoLoginResponse GuestLogin (Call call, GuestLoginRequest request)
		{
			Account account = string.IsNullOrEmpty (request.identityId) ? null : mState.ByIdentity (request.identityId);
			if (account == null)
			{
				account = new Account { identityId = "guest:" + Guid.NewGuid ().ToString () };
				mState.accounts.Add (account);
				call.changed = true;
			}
			return new CognitoLoginResponse { result = peCognitoLoginResponse.OK, newIdentityId = account.identityId };
		}

		/// <summary>
		/// Opens a new session (auth1) with its token (auth2) for an identity; an identity this server has not seen is taken as
		/// new. An older session of the same identity ends, and its SignalR connection is told OnAutoLogout.
		/// </summary>
		LoginResponse Login (Call call, LoginRequest request)
		{
			if (string.IsNullOrEmpty (request.identityId))
				return new LoginResponse { result = peLoginResult.NotExistIdentityId };
			Account account = mState.ByIdentity (request.identityId);
			if (account == null)
			{
				account = new Account { identityId = request.identityId };
				mState.accounts.Add (account);
			}
			if (account.auth1 != null)
			{
				mSignalR.Push (account.auth1, "OnAutoLogout");
				mAnswers.Remove (account.auth1);
			}
			account.auth1 = Guid.NewGuid ().ToString ("N");
			account.auth2 = Guid.NewGuid ().ToString ("N");
			call.changed = true;
			return new LoginResponse { result = peLoginResult.OK, auth1 = account.auth1, auth2 = account.auth2 };
		}

		// ---------------------------------------------------------------- player

		/// <summary> NEW when the identity has no player yet; UNDER_ATTACK with the time left while a raid on the player is at war; else OK. </summary>
		PlayerLoginResponse PlayerLogin (Call call, PlayerLoginRequest request)
		{
			Account account = call.account;
			var response = new PlayerLoginResponse { result = pePlayerLoginResult.OK, currentTime = DateTime.UtcNow };
			if (account.avatar == null)
			{
				response.result = pePlayerLoginResult.NEW;
				return response;
			}
			TimeSpan left = mState.accounts.Where (a => a.raid?.warStart != null && a.raid.battle.playerInfo.uid == account.avatar.uid)
				.Select (a => a.raid.warStart.Value.AddSeconds (RaidWarSeconds) - DateTime.UtcNow).DefaultIfEmpty ().Max ();
			if (left > TimeSpan.Zero)
			{
				response.result = pePlayerLoginResult.UNDER_ATTACK;
				response.resultValue = left.ToString ();
			}
			else
			{
				response.avatarInfo = account.avatar;
			}
			account.lastLogin = DateTime.UtcNow;
			call.changed = true;
			return response;
		}

		/// <summary>
		/// Creates the player of the chosen race with its starting town, the race's preset (data/preset/Town_RACE, the game's
		/// TownPresetData): its buildings, and its heroes placed in the hero halls of the town defence.
		/// </summary>
		PlayerCreateResponse PlayerCreate (Call call, PlayerCreateRequest request)
		{
			Account account = call.account;
			if (account.avatar != null)
				return new PlayerCreateResponse { result = pePlayerCreateResult.OK, avatarInfo = account.avatar, currentTime = DateTime.UtcNow };
			if (request.race <= eRaceType.None || request.race >= eRaceType.RaceTypeMax)
				throw new PacketHandleException (PacketErrorType.Title, "UI_ERROR");

			TownPresetData preset = Read<TownPresetData> (Path.Combine ("preset", "Town_" + request.race + ".json"));
			HeroPresetData[] heroPresets = Read<HeroPresetData[]> (Path.Combine ("character", "HeroPreset.json")) ?? new HeroPresetData[0];
			PlayerData level1 = (Read<PlayerData[]> (Path.Combine ("player", "PlayerLevelInfo.json")) ?? new PlayerData[0]).FirstOrDefault (p => p.level == 1);
			DateTime now = DateTime.UtcNow;

			account.buildings = (preset?.buildings ?? new TownPresetData.BuildingInfo[0]).Select (b => new PM_Building
			{
				uid = mState.NewId ("b"), dataId = b.id, level = b.level, armorLevel = b.armorLevel, x = b.x, z = b.z, updateTime = now,
			}).ToList ();
			account.heroes = (preset?.heros ?? new TownPresetData.HeroInfo[0]).Select (h =>
			{
				HeroPresetData p = heroPresets.FirstOrDefault (x => x.heroId == h.id && x.level == h.level);
				return NewHero (h.id, h.level, p?.medal ?? 0, p?.minionLevel ?? 1, now);
			}).ToList ();

			List<string> halls = account.buildings.Where (b => b.dataId == "HeroHall").Select (b => b.uid).ToList ();
			var defence = new PM_FormationInfo ();
			for (int i = 0; i < Math.Min (halls.Count, account.heroes.Count); i++)
				defence[i] = new[] { account.heroes[i].uid };

			account.avatar = new PM_Avatar
			{
				uid = mState.NewId ("p"), name = string.Empty, race = request.race, level = 1,
				gold = 1000, gem = 100, candy = 500, heroSlotNum = 10, key = level1?.maxCampaignKey ?? 0, keyUsedTime = now, shieldStartTime = now,
				formations = new Dictionary<eFormationGroup, PM_FormationInfo> { { eFormationGroup.TownDefense, defence } },
				bFormationActive = new Dictionary<eFormationGroup, bool> { { eFormationGroup.TownDefense, true } },
				heroHallIds = halls, magics = new List<PM_Magic> (),
			};
			account.lastLogin = now;
			call.changed = true;
			return new PlayerCreateResponse { result = pePlayerCreateResult.OK, avatarInfo = account.avatar, currentTime = now };
		}

		/// <summary> Ends the session; the player stays. </summary>
		PlayerLogoutResponse PlayerLogout (Call call, PlayerLogoutRequest request)
		{
			mAnswers.Remove (call.account.auth1);
			call.account.auth1 = call.account.auth2 = null;
			call.changed = true;
			return new PlayerLogoutResponse ();
		}

		/// <summary> A data table under Assets/Bundles/data, read with the game's data classes as the client's DataManager reads it. </summary>
		T Read<T> (string file) where T : class
		{
			string path = Path.Combine (mDataDir, file);
			return File.Exists (path) ? JsonConvert.DeserializeObject<T> (File.ReadAllText (path)) : null;
		}
	}
}
