/*
 * Fills a gem shop entry's three labels with fixed text when Init is called.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIGemShopItem : MonoBehaviour
    {
        public UILabel nameLabel;
        public UILabel gemCountLabel;
        public UILabel priceLabel;

        public void Init()
        {
            nameLabel.text = "GemBox";
            gemCountLabel.text = "1500";
            priceLabel.text = "$19.99";
        }

    }
}
