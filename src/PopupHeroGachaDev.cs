/*
 * Developer popup that asks the server for either one random hero or all heroes. Every returned
 * hero is converted and added to the inventory. The label then shows a fixed message for one named
 * hero, for all heroes, or for none received.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TalvoVia.C2A;

namespace TalvoVia
{
	public class PopupHeroGachaDev : PopupUI
	{
		public UILabel resultLabel;

		public void OnClick_RandomOne()
		{
			Request(eHeroGetRequestType.RandomOne);
		}

		public void OnClick_All()
		{
			Request(eHeroGetRequestType.All);
		}

		void Request(eHeroGetRequestType type)
		{
			var request = new HeroGetRequest();
			request.type = type;
			Network.Instance.SendPacketAsync<HeroGetRequest, HeroGetResponse>(request, Response);
		}

		void Response(HeroGetRequest request, HeroGetResponse response)
		{
			foreach (var ph in response.heroes)
			{
				Inventory.AddHero(HeroCache.FromPacket(ph));
			}

			if (response.heroes.Count > 0)
			{
				if (request.type == eHeroGetRequestType.RandomOne)
					resultLabel.text = string.Format("<{0}> 획득했습니다.", Localization.GetText(response.heroes[0].dataId));
				else
					resultLabel.text = string.Format("모든 영웅을 획득했습니다.");
			}
			else
			{
				resultLabel.text = string.Format("획득한 영웅이 없습니다.");
			}
		}
	}
}
