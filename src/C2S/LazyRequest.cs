/*
 * An empty base class that BuildingPosUpdateRequest derives from; it adds no fields.
 */
namespace TalvoVia.C2S
{
    public class LazyRequest
    {

    }
}
