/*
 * Adds nothing to UnitData, giving minion records their own type.
 */
using Newtonsoft.Json;

namespace TalvoVia
{
    public class MinionData : UnitData
    {
    }
}
