/*
 * Data record pairing an integer rank with a float ratio.
 */
namespace TalvoVia
{
    public class GuildRankRatioData : Data
    {
        public int rank;

        public float ratio;
    }
}
