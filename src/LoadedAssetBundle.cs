/*
 * Pairs a loaded AssetBundle with a reference count that starts at one.
 */
using UnityEngine;

namespace TalvoVia
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public int m_ReferencedCount;

		public LoadedAssetBundle(AssetBundle assetBundle )
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}
	}
}
