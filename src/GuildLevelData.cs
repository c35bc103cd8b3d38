/*
 * Data record pairing an integer level with an integer exp value.
 */
namespace TalvoVia
{
    public class GuildLevelData : Data
    {
        public int level;

        public int exp;
    }
}
