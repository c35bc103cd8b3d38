/*
 * Turns each of seven campaign buttons into an index into DataManager.campaignData. It leaves the
 * town and enters that campaign battle, or starts a gold raid request.
 */
namespace TalvoVia
{
	using C2S = TalvoVia.C2S;
		
	public class PopupCampaignSelect : PopupUI
	{
		public void OnClick_CampaignButton1()
		{
			EnterCampaign(0);
		}
		
		public void OnClick_CampaignButton2()
		{
			EnterCampaign(1);
		}
		
		public void OnClick_CampaignButton3()
		{
			EnterCampaign(2);
		}
		
		public void OnClick_CampaignButton4()
		{
			EnterCampaign(3);
		}
		
		public void OnClick_CampaignButton5()
		{
			EnterCampaign(4);
		}
		
		public void OnClick_CampaignButton6()
		{
			EnterCampaign(5);
		}
		
		public void OnClick_CampaignButton7()
		{
			EnterCampaign(6);
		}
		
		/// <summary>
		/// Button n passes index n-1. The battle mode is set only in the town Leave callback, after
		/// the town has been left. The popup itself closes immediately.
		/// </summary>
		public void EnterCampaign(int num)
		{
			string dataId = DataManager.campaignData[num].id;

			TownMain.Instance.Leave(delegate {
				Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, dataId);
			});
			
			this.Close(true);
		}
		
		public void OnClick_Raid()
		{
			// This path, unlike the others, closes the popup only when the raid request's callback
			// runs.
			Singleton<Network>.Instance.RaidGoldBattleRequest(delegate {
				this.Close(true);
			});
		}
		
		public void OnClick_ExitButton()
		{
			this.Close(true);
		}
	}
}
