/*
 * Declares an empty MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace TalvoVia
{
	public class SupportHeroUI : MonoBehaviour
	{
	}
}
