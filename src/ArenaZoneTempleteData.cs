/*
 * Lists arena zone placements, each an id at integer x and z positions.
 */
using System.Collections.Generic;

namespace TalvoVia
{
	public class ArenaZoneTempleteData : Data
	{
		public List<Placement> placements;

		public class Placement
		{
			public string id;
			public int x;
			public int z;
		}
	}
}
