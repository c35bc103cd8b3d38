// The game server stand-in's mail: the player's mail list, and receiving a mail's attachments (a page of five at a time,
// as the client's mail slots claim them) into the avatar, its items and its heroes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	public partial class Api
	{
		/// <summary> Attachments a mail slot shows and claims at once (UIMailSlot: a page of five). </summary>
		const int MailPageSize = 5;

		void RegisterMail ()
		{
			On<MailListRequest, MailListResponse> (MailList);
			On<MailReceiveRequest, MailReceiveResponse> (MailReceive);
		}

		/// <summary> The mails still valid; the first list a new player asks for brings the welcome gift. </summary>
		MailListResponse MailList (Call call, MailListRequest request)
		{
			Account account = call.account;
			if (!account.welcomeMailSent)
			{
				account.welcomeMailSent = true;
				SendMail (account, "Town council", "Welcome! A gift for your new town.", 7 * 86400, new[] { ("ITEM_GOLD_1", 500), ("ITEM_GEM_1", 50), ("ITEM_KEY_1", 5) });
				call.changed = true;
			}
			DateTime now = DateTime.UtcNow;
			List<PM_Mail> expired = account.mails.Where (m => m.sendTime.AddSeconds (m.durationTime) <= now).ToList ();
			if (expired.Count > 0)
			{
				account.mails.RemoveAll (expired.Contains);
				call.changed = true;
			}
			return new MailListResponse { update = true, mails = account.mails, delMailIds = expired.Select (m => m.uid).ToList () };
		}

		/// <summary> Puts a mail with these attachments (item data ids and quantities) in the player's mailbox. </summary>
		public void SendMail (Account account, string sendName, string message, int durationSeconds, (string dataId, int quantity)[] items)
		{
			PM_Item[] attachments = items.Select (i => new PM_Item { uid = mState.NewId ("i"), dataId = i.dataId, quantity = i.quantity }).ToArray ();
			account.mails.Add (new PM_Mail
			{
				uid = mState.NewId ("m"), sendName = sendName, message = message, sendTime = DateTime.UtcNow, durationTime = durationSeconds,
				items = attachments, isReceives = new bool[(attachments.Length + MailPageSize - 1) / MailPageSize],
			});
		}

		/// <summary>
		/// Receives one page of a mail's attachments: resources go to the avatar, heroes to the heroes, other items to the
		/// inventory. A mail gone or expired, or a page already received, is refused.
		/// </summary>
		MailReceiveResponse MailReceive (Call call, MailReceiveRequest request)
		{
			Account account = call.account;
			PM_Avatar avatar = account.avatar;
			PM_Mail mail = account.mails.FirstOrDefault (m => m.uid == request.uid);
			if (mail == null || mail.sendTime.AddSeconds (mail.durationTime) <= DateTime.UtcNow || mail.items == null)
				throw new PacketHandleException (PacketErrorType.Message, "UI_DELETED_MAIL");
			if (request.index < 0 || request.index >= mail.isReceives.Length)
				throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR");
			if (mail.isReceives[request.index])
				throw new PacketHandleException (PacketErrorType.Message, "UI_RECEIVED");

			ItemData[] itemData = Read<ItemData[]> (Path.Combine ("item", "Item.json")) ?? new ItemData[0];
			var response = new MailReceiveResponse
			{
				getItems = new List<PM_Item> (), getHeroes = new List<PM_Hero> (), getResources = new Dictionary<eResourceType, int> (),
			};
			foreach (PM_Item item in mail.items.Skip (request.index * MailPageSize).Take (MailPageSize))
			{
				ItemData data = itemData.FirstOrDefault (d => d.id == item.dataId);
				if (data != null && data.type == ItemType.Resource && Enum.TryParse (data.stringValue, out eResourceType resource))
				{
					int amount = item.quantity;
					Credit (avatar, resource, amount);
					response.getResources[resource] = (response.getResources.TryGetValue (resource, out int had) ? had : 0) + amount;
				}
				else if (data != null && data.type == ItemType.Hero)
				{
					for (int i = 0; i < item.quantity; i++)
					{
						PM_Hero hero = NewHero (data.stringValue, 1);
						account.heroes.Add (hero);
						response.getHeroes.Add (hero);
					}
				}
				else
				{
					PM_Item own = account.items.FirstOrDefault (i => i.dataId == item.dataId);
					if (own == null) account.items.Add (own = new PM_Item { uid = mState.NewId ("i"), dataId = item.dataId });
					own.quantity += item.quantity;
					response.getItems.Add (new PM_Item { uid = own.uid, dataId = own.dataId, quantity = item.quantity });
				}
			}
			mail.isReceives[request.index] = true;
			call.changed = true;

			response.isReceives = mail.isReceives;
			response.gold = avatar.gold;
			response.gem = avatar.gem;
			response.scroll = avatar.scroll;
			response.candy = avatar.candy;
			response.key = avatar.key;
			response.relic = avatar.relic;
			return response;
		}

		/// <summary> Adds an amount of a resource to the avatar. </summary>
		static void Credit (PM_Avatar avatar, eResourceType resource, int amount)
		{
			switch (resource)
			{
			case eResourceType.Gold: avatar.gold += amount; break;
			case eResourceType.Gem: avatar.gem += amount; break;
			case eResourceType.Scroll: avatar.scroll += amount; break;
			case eResourceType.Candy: avatar.candy += amount; break;
			case eResourceType.Trophy: avatar.trophy += amount; break;
			case eResourceType.Key: avatar.key += amount; break;
			case eResourceType.Relic: avatar.relic += amount; break;
			}
		}

		/// <summary> A new hero of that data id and level, as the player's hero records are kept. </summary>
		PM_Hero NewHero (string dataId, int level)
		{
			return new PM_Hero
			{
				uid = mState.NewId ("h"), dataId = dataId, level = level, createTime = DateTime.UtcNow,
				minion = new PM_Minion { level = 1, skillLevel = 1 }, activeSkill = new PM_ActiveSkill { level = 1 },
				passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
			};
		}
	}
}
