/*
 * Shows one formation slot: a main hero view and two aide rows for a formation group and position,
 * plus the lock and add markers. Init reads the hero ids for that slot from the avatar. Index 0
 * goes to the main view, and indices 1 and 2 go to aide rows 0 and 1, each with a 1-based aide
 * position. The aide rows are built on the first Init only: the first reuses aidInfoObj and the
 * second is cloned under aidGrid. They are kept in aidHeroInfos so later Init calls reuse them.
 * The add button opens the hero inventory for the main part of this position.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalvoVia
{
	public class UITeamSetting : MonoBehaviour
	{
		public UIHeroView mainHeroView;
		public UILabel titleLabel;
		public UILabel heroNameLabel;
		public UILabel hpLabel;
		public UILabel attackLabel;
		public UILabel aidHpLabel;
		public UILabel aidAttackLabel;
		public GameObject addObj;
		public GameObject lockObj;
		public UIGrid aidGrid;
		public GameObject aidInfoObj;

		private PM_FormationInfo mTeam;
		private eFormationGroup mGroup;
		private string[] heroIds;
		private int mPos;
		private bool bLock;
		private List<GameObject> aidHeroInfos = new List<GameObject>();
		public void Init( eFormationGroup group, int pos, bool slotLock )
		{
			mPos = pos;

			mGroup	= group;
			mTeam	= Avatar.Instance.GetFormation( group, true );

			heroIds = Avatar.Instance.GetFormationHeroIds( group, pos );

			bLock = slotLock;
			titleLabel.text = Localization.GetText( string.Format( "UI_{0}", group.ToString() ).ToUpper() );
			addObj.SetActive( !bLock );
			lockObj.SetActive( bLock );

			for(int i = 0; i < 2;i++)
			{
				// The list only grows while it holds fewer than 2 rows, so calling Init again
				// updates the same two rows and does not clone more.
				if(aidHeroInfos.Count < 2)
				{
					GameObject obj;

					if(i == 0)
					{
						obj = aidInfoObj;
					}
					else
					{
						obj = NGUITools.AddChild(aidGrid.gameObject,aidInfoObj);
					}

					aidHeroInfos.Add(obj);
					aidHeroInfos[i].GetComponent<UIAidHeroInfo>().Init(mGroup,null,mPos,i+1,bLock);
				}
			}
			// Repositions the grid so the cloned second row is laid out next to the first.
			aidGrid.repositionNow = true;

			if ( heroIds.Length > 0)
			{
				for(int i = 0; i < 3 ; i++)
				{
					if(i < heroIds.Length)
					{
						HeroCache cache = Inventory.GetHero( heroIds[i] );

						if ( cache != null )
						{
							// The first id is the main hero; finding it also hides the add marker,
							// whatever the lock state set above.
							if(i<1)
							{
								mainHeroView.Init( cache );
								addObj.SetActive( false );
								continue;
								
							}

							aidHeroInfos[(i-1)].GetComponent<UIAidHeroInfo>().Init(mGroup,cache,mPos,i,bLock);
						}
						else
						{
							if(i<1)
							{
								mainHeroView.Init( null );
								continue;
							}

							aidHeroInfos[(i-1)].GetComponent<UIAidHeroInfo>().Init(mGroup,null,mPos,i,bLock);
						}
						
					}
					else
					{
						// Clears aide rows past the end of the id list, e.g. with 2 ids, i = 2
						// resets aide row 1 to empty at position 2.
						aidHeroInfos[(i-1)].GetComponent<UIAidHeroInfo>().Init(mGroup,null,mPos,i,bLock);
					}
				}
			}
			else
			{
				mainHeroView.Init( null );

				// Dashes stand in for stats when the slot has no heroes at all.
				hpLabel.text 	= "-";
	            attackLabel.text = "-";

	            aidHpLabel.text = string.Empty;
	            aidAttackLabel.text = string.Empty;

				// With no heroes this pass gives aide positions 1 and 2, like the other paths.
				for(int i = 0; i < aidHeroInfos.Count ; i++)
				{
					aidHeroInfos[i].GetComponent<UIAidHeroInfo>().Init(mGroup,null,mPos,i+1,bLock);
				}
			}
			
		}

		public void OnClick_AddButton()
		{
			
			PopupUI.CreateAsync<PopupHeroInventory>( null, mGroup, eTeamPart.Main, mPos );
		}
	}
}
