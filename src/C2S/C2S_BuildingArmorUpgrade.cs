/*
 * Upgrades the armor of the building with the given uid at a price, and returns a peBuildingResult
 * with a candy count.
 */
namespace TalvoVia.C2S
{
    public class BuildingArmorUpgradeRequest
    {
        public string uid;
        public int price;
    }

    public class BuildingArmorUpgradeResponse
    {
        public peBuildingResult result;
        public int candy;
    }
}
