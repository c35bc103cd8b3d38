// How many blank placeholders an array or list field of a placeholder gets, field by field, as the code that reads it needs.
using UnityEngine;

namespace GameStart
{
	static class PlaceholderCounts
	{
		public static void Apply ()
		{

		}
	}
}
