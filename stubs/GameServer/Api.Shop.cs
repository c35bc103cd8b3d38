// The game server stand-in's shop: its items (the buildings of the building table, hero summons and hires, gem packs, the
// gold refill, scroll packs and a shield) and their purchase: the price is taken and the heroes, resources or shield given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	partial class Api
	{
		/// <summary> An item of the shop and, for a summon or hire, how many heroes it gives. </summary>
		class ShopEntry
		{
			public eShopCategory category;
			public PM_ShopItem item;
			public int amount;
		}

		/// <summary> The gem packs (ITEM_GEM_n of the item table) and their prices in won; outside Korean the client shows its own. </summary>
		static readonly int[] GemPacks = { 230, 600, 1400, 3800, 7800, 16800 };
		static readonly int[] GemPackPrices = { 3900, 9900, 19900, 49000, 99000, 199000 };

		void RegisterShop ()
		{
			On<ShopItemListRequest, ShopItemListResponse> ((c, r) => new ShopItemListResponse
			{
				items = ShopEntries (c.account).Where (e => e.category == r.category).Select (e => e.item).ToList (),
				freePurchaseTimes = new Dictionary<string, DateTime> (c.account.freePurchaseTimes),
			});
			On<ShopItemPurchaseRequest, ShopItemPurchaseResponse> (ShopItemPurchase);
		}

		/// <summary>
		/// The shop as the player sees it: each building of the shop at its first level's price (a builder camp an item for
		/// each count owned, of which the client shows the one it owns); summons drawing heroes of the player's race within
		/// two grades (one free a day); a hire of each hero of the player's race for gold by its grade; the gem packs paid in
		/// money; the refill of the gold storage, paid in gems by the gold it adds; scroll packs for gold; a day's shield.
		/// </summary>
		List<ShopEntry> ShopEntries (Account account)
		{
			var list = new List<ShopEntry> ();
			void Add (eShopCategory category, int sub, string id, string itemId, eResourceType priceType, int price, int amount = 0, string value = null, int freeMax = 0, int freeChargeTime = 0)
			{
				list.Add (new ShopEntry
				{
					category = category, amount = amount, item = new PM_ShopItem
					{
						id = id, subCategory = sub, itemId = itemId, order = list.Count, priceType = priceType, price = price,
						stringValue = value, freeMax = freeMax, freeChargeTime = freeChargeTime,
					},
				});
			}

			foreach (BuildingData b in ShopBuildings ().Where (b => b.shopEnable && b.levelDefs.Length > 0))
			{
				var sub = b.type == eBuildingType.Defense || b.type == eBuildingType.Wall ? eShopConstructCategory.Defense
					: b.type == eBuildingType.Resource || b.id == "BuilderCamp" ? eShopConstructCategory.Resource : eShopConstructCategory.Unit;
				if (b.id == "BuilderCamp")
					for (int n = 0; n <= 5; n++) Add (eShopCategory.Construct, (int)sub, "SHOP_BUILDERCAMP_" + n, b.id, b.priceType, b.levelDefs[0].price);
				else
					Add (eShopCategory.Construct, (int)sub, "SHOP_" + b.id.ToUpper (), b.id, b.priceType, b.levelDefs[0].price);
			}

			int summons = (int)eShopHeroCategory.Summons;
			Add (eShopCategory.Hero, summons, "SHOP_HERO_SUMMON_FREE", "ITEM_HEROTICKET_1", eResourceType.Gem, 0, 1, "Normal,Elite", 1, 86400);
			Add (eShopCategory.Hero, summons, "SHOP_HERO_SUMMON_1", "ITEM_HEROTICKET_1", eResourceType.Gem, 30, 1, "Normal,Rare");
			Add (eShopCategory.Hero, summons, "SHOP_HERO_SUMMON_3", "ITEM_HEROTICKET_1", eResourceType.Gem, 80, 3, "Elite,Rare");
			foreach (HeroData h in ShopHeroes ().Where (h => h.role != eHeroRole.None && (h.race == account.avatar.race || h.IsMaterialOnly ())))
				Add (eShopCategory.Hero, (int)eShopHeroCategory.Hire, "SHOP_HERO_" + h.id.ToUpper (), h.id, eResourceType.Gold, 250 << (int)h.grade, 1);

			for (int i = 0; i < GemPacks.Length; i++)
				Add (eShopCategory.Resource, (int)eShopResourceCategory.Gem, "SHOP_GEMS_" + GemPacks[i], "ITEM_GEM_" + GemPacks[i], eResourceType.Money, GemPackPrices[i]);
			Add (eShopCategory.Resource, (int)eShopResourceCategory.Gold, "SHOP_GOLDCHARGE_1", "ITEM_GOLDCHARGE_1", eResourceType.Gem, 0);
			Add (eShopCategory.Resource, (int)eShopResourceCategory.Scroll, "SHOP_SCROLL_100", "ITEM_SCROLL_100", eResourceType.Gold, 500);
			Add (eShopCategory.Resource, (int)eShopResourceCategory.Subscription, "SHOP_SHIELD_1", "ITEM_SHIELD_1", eResourceType.Gem, 50);
			return list;
		}

		BuildingData[] ShopBuildings () { return Read<BuildingData[]> (Path.Combine ("building", "Building.json")) ?? new BuildingData[0]; }
		HeroData[] ShopHeroes () { return Read<HeroData[]> (Path.Combine ("character", "Hero.json")) ?? new HeroData[0]; }

		/// <summary>
		/// Buys an item of the hero or resource shop (buildings are bought by BuildingConstruct). The price, less its sale, is
		/// taken; a free item instead uses one of its free purchases; a money item was paid at the store; the gold refill costs
		/// the gems of the gold it adds, as the client prices it. Heroes need room in the hero slots.
		/// </summary>
		ShopItemPurchaseResponse ShopItemPurchase (Call call, ShopItemPurchaseRequest request)
		{
			Account account = call.account;
			PM_Avatar avatar = account.avatar;
			DateTime now = DateTime.UtcNow;
			var response = new ShopItemPurchaseResponse { result = peShopItemPurchaseResult.DATA_ERROR };
			ShopEntry entry = ShopEntries (account).FirstOrDefault (e => e.item.id == request.shopItemId && e.category != eShopCategory.Construct);
			ItemData data = entry == null ? null : (Read<ItemData[]> (Path.Combine ("item", "Item.json")) ?? new ItemData[0]).FirstOrDefault (i => i.id == entry.item.itemId)
				?? (entry.category == eShopCategory.Hero ? new ItemData { id = entry.item.itemId, type = ItemType.Hero } : null);
			if (data == null) return ShopResources (response, avatar);
			PM_ShopItem item = entry.item;

			int price = item.price - (int)(item.price * item.sale);
			int refill = 0;
			if (data.type == ItemType.GoldCharge)
			{
				int capacity = GoldStorage (account);
				refill = data.intValue < 100 ? (int)Math.Ceiling (capacity * (data.intValue * 0.01f)) : (int)Math.Ceiling ((capacity - avatar.gold) * (data.intValue * 0.01f));
				if (data.intValue < 100 && capacity - avatar.gold < refill) refill = 0;
				refill = Math.Max (0, refill);
				price = SharedUtil.GoldToGem (refill);
				if (refill == 0) return ShopResources (response, avatar);
			}
			bool free = item.freeMax > 0 && item.freeChargeTime > 0;
			DateTime from = DateTime.MinValue;
			if (free)
			{
				account.freePurchaseTimes.TryGetValue (item.id, out from);
				DateTime earliest = now.AddSeconds (-(double)item.freeMax * item.freeChargeTime);
				if (from < earliest) from = earliest;
				if ((now - from).TotalSeconds < item.freeChargeTime)
				{
					response.result = peShopItemPurchaseResult.NO_FREE_PURCHASE;
					return ShopResources (response, avatar);
				}
				price = 0;
			}
			if (item.priceType == eResourceType.Money) price = 0;
			if (entry.category == eShopCategory.Hero && account.heroes.Count + entry.amount > avatar.heroSlotNum)
			{
				response.result = peShopItemPurchaseResult.NOT_ENOUGH_HERO_SLOT;
				return ShopResources (response, avatar);
			}
			if (!ShopPay (avatar, item.priceType, price))
			{
				response.result = peShopItemPurchaseResult.NOT_ENOUGH_COST;
				return ShopResources (response, avatar);
			}

			if (free)
			{
				account.freePurchaseTimes[item.id] = from.AddSeconds (item.freeChargeTime);
				response.freePurchaseTime = account.freePurchaseTimes[item.id];
			}
			if (entry.category == eShopCategory.Hero)
			{
				response.getHeroes = new List<PM_Hero> ();
				for (int i = 0; i < entry.amount; i++)
				{
					string heroId = data.type == ItemType.Hero ? item.itemId : SummonHero (avatar.race, item.stringValue);
					if (heroId != null) response.getHeroes.Add (HireHero (heroId, now));
				}
				account.heroes.AddRange (response.getHeroes);
			}
			else if (data.type == ItemType.GoldCharge) avatar.gold += refill;
			else if (data.type == ItemType.Resource)
			{
				int amount = data.intValue + (int)(data.intValue * item.bonus);
				switch (data.stringValue)
				{
				case "Gold": avatar.gold += amount; break;
				case "Gem": avatar.gem += amount; break;
				case "Scroll": avatar.scroll += amount; break;
				case "Shield":
					// A shield still running is lengthened by the new one.
					double left = avatar.shield - (now - avatar.shieldStartTime).TotalSeconds;
					avatar.shield = (int)Math.Max (0, left) + amount;
					avatar.shieldStartTime = now;
					break;
				}
			}
			call.changed = true;
			response.result = peShopItemPurchaseResult.OK;
			return ShopResources (response, avatar);
		}

		static ShopItemPurchaseResponse ShopResources (ShopItemPurchaseResponse response, PM_Avatar avatar)
		{
			response.gold = avatar.gold;
			response.gem = avatar.gem;
			response.scroll = avatar.scroll;
			response.shield = avatar.shield;
			response.shieldStartTime = avatar.shieldStartTime;
			return response;
		}

		/// <summary> Takes the price; false, taking nothing, when the avatar has too little. </summary>
		static bool ShopPay (PM_Avatar avatar, eResourceType type, int price)
		{
			if (price <= 0) return true;
			switch (type)
			{
			case eResourceType.Gem: if (avatar.gem < price) return false; avatar.gem -= price; return true;
			case eResourceType.Gold: if (avatar.gold < price) return false; avatar.gold -= price; return true;
			case eResourceType.Scroll: if (avatar.scroll < price) return false; avatar.scroll -= price; return true;
			}
			return false;
		}

		/// <summary> The gold the town stores: its storages at their levels, as the client's Ground counts them. </summary>
		int GoldStorage (Account account)
		{
			BuildingData[] table = ShopBuildings ();
			return account.buildings.Where (b => b.level > 0).Sum (b =>
			{
				BuildingData d = table.FirstOrDefault (x => x.id == b.dataId);
				return d != null && d.productType == eResourceType.None && d.storageType == eResourceType.Gold ? d.GetDefine (b.level)?.storageCapacity ?? 0 : 0;
			});
		}

		/// <summary> A random hero of the race (not a material hero) whose grade is within the two grades "low,high". </summary>
		string SummonHero (eRaceType race, string grades)
		{
			string[] g = (grades ?? string.Empty).Split (',');
			if (g.Length != 2 || !Enum.TryParse (g[0], out eHeroGrade low) || !Enum.TryParse (g[1], out eHeroGrade high)) return null;
			HeroData[] pool = ShopHeroes ().Where (h => h.race == race && h.role != eHeroRole.None && !h.IsMaterialOnly () && h.grade >= low && h.grade <= high).ToArray ();
			return pool.Length == 0 ? null : pool[mShopRandom.Next (pool.Length)].id;
		}

		readonly Random mShopRandom = new Random ();

		/// <summary> A new hero at level 1, with its minions as the hero preset has them. </summary>
		PM_Hero HireHero (string dataId, DateTime now)
		{
			HeroPresetData p = (Read<HeroPresetData[]> (Path.Combine ("character", "HeroPreset.json")) ?? new HeroPresetData[0]).FirstOrDefault (x => x.heroId == dataId && x.level == 1);
			return new PM_Hero
			{
				uid = mState.NewId ("h"), dataId = dataId, level = 1, medal = p?.medal ?? 0, createTime = now,
				minion = new PM_Minion { level = p?.minionLevel ?? 1, count = p?.minionCount ?? 0, skillLevel = 1 },
				activeSkill = new PM_ActiveSkill { level = 1 }, passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
			};
		}
	}
}
