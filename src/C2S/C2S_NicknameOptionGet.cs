/*
 * An empty request; the response gives a PM_NicknameConfig and a price with its resource type.
 */
namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////////
    public class NicknameOptionRequest
    {

    }

    public class NicknameOptionResponse
    {
        public PM_NicknameConfig config;
        public eResourceType priceType;
        public int price;
    }
}
