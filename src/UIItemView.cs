/*
 * Fills an item cell's icon, name and quantity from an ItemData record. An overload first turns a
 * resource type into an item id. Hero items are drawn as a thumbnail texture beside the icon
 * sprite. EXP items show their total experience as the name and no quantity, and other items show
 * their own sprite. Each widget reference is optional and skipped when unassigned, and a null
 * ItemData leaves the view unchanged.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIItemView : MonoBehaviour
    {
        public UISprite iconSprite;
		public UISprite goldSprite;
        public UILabel nameLabel;
        public UILabel quantityLabel;

        public void Init(eResourceType resType, int amount)
        {
            // The id is the upper-cased enum name plus a fixed level suffix; for example
            // eResourceType.Gold gives "ITEM_GOLD_1". If the lookup returns null, the second Init
            // leaves the view as it was.
            ItemData itemData = DataManager.GetItemData($"ITEM_{resType.ToString().ToUpper()}_1");
            Init(itemData, amount);
        }

        public void Init(ItemData itemData, int quantity)
        {
            if (itemData != null)
            {
                if (iconSprite)
                {
                    if (itemData.type == ItemType.Hero)
                    {
                        // Clearing the sprite name blanks the icon, so only the hero thumbnail
                        // texture shows in that slot.
                        iconSprite.spriteName = string.Empty;
                        if (goldSprite)
                            goldSprite.gameObject.SetActive(false);

                        HeroData heroData = DataManager.GetHeroData(itemData.stringValue);
                        if (heroData != null)
                        {
                            // The texture lives on the sprite's parent object, and
                            // AddMissingComponent reuses an existing UITexture on later calls.
                            // Copying the sprite's width, height and depth makes the thumbnail
                            // occupy the same space and draw order as the icon.
                            UITexture texture = NGUITools.AddMissingComponent<UITexture>(iconSprite.cachedTransform.parent.gameObject);
                            texture.width = iconSprite.width;
                            texture.height = iconSprite.height;
                            texture.depth = iconSprite.depth;

                            UIManager.Instance.SetUnitThumbnail(texture, heroData);
                        }
                    }
                    else
                    {
						// Gold switches to a separate gold sprite when one is assigned. That path
						// hides iconSprite; other items show iconSprite again and hide the gold sprite.
						if (itemData.stringValue == "Gold") 
						{
							if (goldSprite) 
							{
								iconSprite.gameObject.SetActive (false);
								goldSprite.gameObject.SetActive (true);
							} 
							else 
							{
								iconSprite.spriteName = itemData.iconSpriteName;
								iconSprite.MakePixelPerfect ();
							}
						} 
						else 
						{
							iconSprite.gameObject.SetActive (true);
							if (goldSprite)
								goldSprite.gameObject.SetActive (false);
							iconSprite.spriteName = itemData.iconSpriteName;
							iconSprite.MakePixelPerfect ();
						}
                    }
                }
                if (nameLabel)
                {
                    if (itemData.type == ItemType.EXP)
                    {
                        // The displayed number is quantity times the item's per-unit value; for
                        // example 3 items with intValue 50 show 150.
                        int exp = quantity * itemData.intValue;
                        nameLabel.text = Localization.GetNumberText(exp);
                    }
                    else
                    {
                        nameLabel.text = Localization.GetText(itemData.stringValue);
                    }
                }

                if (quantityLabel)
                {
                    // Quantity is shown only for non-EXP items above one, as "x" plus the
                    // localized number, e.g. "x12". A single item or any EXP item gets an empty
                    // label, so reused cells never keep an old count.
                    if (itemData.type != ItemType.EXP
                        && quantity > 1)
                    {
                        quantityLabel.text = $"x{Localization.GetNumberText(quantity)}";
                    }
                    else
                    {
                        quantityLabel.text = string.Empty;
                    }
                }
            }
        }
    }
}
