/*
 * Declares an empty PlayerManager singleton with no members of its own.
 */
using UnityEngine;

using TalvoVia.C2S;


namespace TalvoVia
{
    public class PlayerManager : Singleton<PlayerManager>
    {

    }
}
