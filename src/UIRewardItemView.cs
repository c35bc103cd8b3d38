/*
 * Draws one star-tier reward box and whether its tier is completed, with idx as the tier's
 * zero-based index. Tiers below prevStar show as already complete, tiers newly reached from
 * prevStar up to curStar animate their complete mark in, and the rest show no mark.
 */
using UnityEngine;

namespace TalvoVia
{
public class UIRewardItemView : MonoBehaviour 
{
	public UISprite iconSprite;
	public UILabel quantityLabel;
	public UITable starTable;
	public UISprite completeSprite;
	public UISprite backgroundSprite;

	public void Init(int idx, ItemData itemData, int quantity, int prevStar, int curStar)
	{
		if(itemData != null)
		{
			if(iconSprite)
				iconSprite.spriteName = itemData.iconSpriteName;

			if(quantityLabel)
				quantityLabel.text = quantity.ToString();
		}

		if(starTable)
		{
			// Shows idx + 1 star children, e.g. idx 2 activates the first three.
			for(int i = 0; i < starTable.transform.childCount; ++i)
			{
				starTable.transform.GetChild(i).gameObject.SetActive(i <= idx);
			}

			starTable.Reposition();
		}

		if(idx < prevStar)
		{
			if(completeSprite)
				completeSprite.gameObject.SetActive(true);

			if(backgroundSprite)
				backgroundSprite.spriteName = "box_item2";
		}
		else if(curStar > prevStar && idx > prevStar - 1 && idx < curStar)
		{
			if(completeSprite)
			{
				GameObject go = completeSprite.gameObject;

				// Newly reached tiers appear one after another, e.g. prevStar 1 and idx 2 give a
				// 1.0 s delay.
				float delay = 0.5f * (float)(idx - prevStar) + 0.5f;

				UIRect rect = completeSprite.GetComponent<UIRect>();

				if(rect)
				{
					rect.alpha = 0f;

					TweenAlpha tAlpha = TweenAlpha.Begin(go, 0.5f, 1f, 0f);
					tAlpha.delay = delay;
				}

				// The mark spins from -180 degrees about z to no rotation while it scales up from
				// 0.1 to full size.
				TweenRotation tRotation = TweenRotation.Begin(go, 0.5f, new Quaternion(0f, 0f, 0f, 1f));
				tRotation.delay = delay;
				tRotation.from = new Vector3(0f, 0f, -180f);

				TweenScale tScale = TweenScale.Begin(go, 0.4f, Vector3.one);
				tScale.delay = delay;
				tScale.from = new Vector3(0.1f, 0.1f, 0.1f);
			}

			if(backgroundSprite)
				backgroundSprite.spriteName = "box_item1";
		}
		else
		{
			if(completeSprite)
				completeSprite.gameObject.SetActive(false);

			if(backgroundSprite)
				backgroundSprite.spriteName = "box_item1";
		}
	}
}
}
