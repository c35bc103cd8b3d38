/*
 * Data record with a single integer price field.
 */
namespace TalvoVia
{
    public class GuildDonateGoldData : Data
    {
        public int price;
    }
}
