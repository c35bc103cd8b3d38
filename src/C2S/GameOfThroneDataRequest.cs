/*
 * Declares an empty request class whose instances carry no fields.
 */
namespace TalvoVia.C2S
{
    public class GameOfThroneDataRequest
    {
    }
}
