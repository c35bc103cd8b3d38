/*
 * Sets the building with the given uid to a level and returns an eAdminResult.
 */
namespace TalvoVia.C2A
{
    public class SetBuildingLevelRequet
    {
        public string uid;
        public int level;
    }

    public class SetBuildingLevelResponse
    {
        public eAdminResult result;
    }
}
