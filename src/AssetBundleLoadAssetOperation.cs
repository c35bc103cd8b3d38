/*
 * Abstract load operation whose subclasses return a loaded asset by type.
 */
using UnityEngine;

namespace TalvoVia
{
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation 
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}
}
