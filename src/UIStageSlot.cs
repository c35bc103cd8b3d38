/*
 * Builds one defence-stage slot from DataManager.defenceData at the stored stage index. Init fills
 * the name, thumbnail, recommended level, description, reward boxes, gold price and the lock
 * state, and keeps the index, clear index and star count for later clicks. OnClick_Challenge
 * relies on Init having run, because it reads the stage name label and the stored index. After the
 * player confirms, DefenceBattleStart checks the gold cost, converts the current town buildings to
 * packets, closes the menu and leaves town into a defence battle for this stage.
 */
using System.Linq;
using UnityEngine;

using TalvoVia.C2S;


namespace TalvoVia
{
	public class UIStageSlot : MonoBehaviour
	{
		/// <summary>
		/// One reward row, indexed in step with data.rewardItemIds, so stageRewards needs at least
		/// as many entries as the stage has reward items or the loop in Init indexes past its end.
		/// </summary>
		[System.Serializable]
		public class StageReward
		{
			public UILabel rewardLabel;

			public UISprite	rewardSprite;

			public UISprite rewardBgSprite;

			public UISprite	completeSprite;
		}

		public StageReward[] stageRewards;

		public UILabel stageNameLabel;

        public UITexture stageInfoTexture;

		public UILabel recommendLabel;

		public UILabel stageDescLabel;

		public UIButton challengeButton;

		public GameObject cantChallengeObj;

        public GameObject clearObj;

        public UILabel stageGoldPrice;
		
		private int mStageIndex;

		private int	mClearStageIndex;

        private int mStageStar;
        
		public void Init( int stageIndex, int clearStageIndex, int stageStar )
		{
			mStageIndex			= stageIndex;
			mClearStageIndex	= clearStageIndex;
            mStageStar          = stageStar;

            DefenceData data = DataManager.defenceData[ mStageIndex ];
			if ( data != null )
			{
				if ( stageNameLabel )
				{
					stageNameLabel.text = Localization.GetText( data.id );
				}

				if ( stageInfoTexture )
				{
					// Texture names are 1-based, so stage index 0 loads img_defensestage1.
					string texPath = string.Format( "img_defensestage{0}", mStageIndex + 1 );
					UIManager.Instance.SetThumbnailTexture( stageInfoTexture, "ui/texture", texPath );
				}

				if ( recommendLabel )
				{
					recommendLabel.text = Localization.GetTextFormat( "UI_MAIN_HALL_RECOMMEND_LEVEL", data.recommendLevel );

					Building mainHall 	= Ground.Instance.GetBuildingByDataId( "MainHall" );
					// Turns red only when the recommended level is strictly above the main hall
					// level; an equal level stays white.
					recommendLabel.color 	= data.recommendLevel > mainHall.level ? Color.red : Color.white;
				}

				if ( stageDescLabel )
				{
					stageDescLabel.text = Localization.GetText( string.Format( "{0}_Desc", data.id ) );
				}

				// Reward i counts as earned when i is below the star count, so with 2 stars
				// rewards 0 and 1 get the completed box and sprite, and the rest stay plain.
				for ( int i = 0; i < data.rewardItemIds.Length; ++i )
				{
					string itemId = data.rewardItemIds[i];
					ItemData itemData = DataManager.GetItemData( itemId ) ;

					stageRewards[i].rewardSprite.spriteName	= itemData.iconSpriteName;
					stageRewards[i].rewardLabel.text		= data.rewardQuantities[i].ToString();

					bool bComplete = i < mStageStar;
					stageRewards[i].completeSprite.gameObject.SetActive( bComplete );
					stageRewards[i].rewardBgSprite.spriteName = bComplete ? "box_item2" : "box_item1";
				}

                if(stageGoldPrice)
                {
                    // Formats with thousands separators, e.g. 12500 shows as 12,500; the colour
                    // turns red when the current gold is not enough.
                    stageGoldPrice.text     = data.goldPrice.ToString( "#,##0" );
                    stageGoldPrice.color    = Avatar.Instance.IsEnoughResource(eResourceType.Gold, data.goldPrice, false) ? Color.white : Color.red;
                }

				if ( challengeButton && cantChallengeObj )
				{
                    // Cleared stages and the one after them open; a later stage stays locked unless it has 3 stars.
                    bool canChallenge = (mStageIndex > mClearStageIndex + 1 && mStageStar < 3 ) == false;
                    
                    // Example with mClearStageIndex 2: stages 0 to 3 show the button, and stage 4
                    // shows cantChallengeObj unless it already has 3 stars.
                    challengeButton.gameObject.SetActive( canChallenge );
                    cantChallengeObj.SetActive( !canChallenge );
				}

                if(clearObj)
                {
                    // Any stage with at least one star counts as cleared here.
                    clearObj.SetActive( mStageStar > 0 );
                }
            }
		}

		/// <summary>
		/// Stops without starting a battle when the gold check fails, and skips that check when the
		/// stage data is null.
		/// </summary>
		private void DefenceBattleStart()
		{
            DefenceData data = DataManager.defenceData[ mStageIndex ];
            if(data != null)
            {
                if(! Avatar.Instance.IsEnoughResource(eResourceType.Gold, data.goldPrice, true))
                {
                    return;
                }
            }
            
            // The building list is captured before leaving town and handed to the battle mode
            // inside the Leave callback, together with the stage index.
            var myBuildings = Ground.Instance.Buildings.Select(b => b.ToPacket()).ToList();
            
            TopFrameUI.current.CloseCurrentMenu();
            TownMain.Instance.Leave( () =>
            {
                GameMain.Instance.SetMode( eGameMode.Battle, eBattleMode.Defence, myBuildings, mStageIndex );
            } );
		}

		public void OnClick_Challenge()
		{
			string title	= string.Empty;
			// Uses the label text that Init set, so the confirmation shows the localized stage
			// name.
			string content	= Localization.GetTextFormat( "UI_STAGE_CHALLENGE", stageNameLabel.text );
			PopupMessageBox.Show( title, content, eMessageBoxType.OK_CANCEL, delegate()
			{
                DefenceBattleStart();
			} );
		}
	}
}
