// Stand-in for PlatformSupport's ObservableDictionary: a plain dictionary (nobody observes it here).
using System.Collections.Generic;

namespace PlatformSupport.Collections.ObjectModel
{
	public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
