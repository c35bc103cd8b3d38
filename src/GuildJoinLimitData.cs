/*
 * Data record with a single integer point field.
 */
namespace TalvoVia
{
    public class GuildJoinLimitData : Data
    {
        public int point;
    }
}
