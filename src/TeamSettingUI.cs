/*
 * Declares a UI subclass that adds no members of its own.
 */
using UnityEngine;

namespace TalvoVia
{
	public class TeamSettingUI : UI
	{
	}
}
