using System.Collections;

namespace TalvoVia
{
	/// <summary>
	/// A load that AssetBundleManager drives each frame through Update, and that a coroutine can
	/// wait for: as an IEnumerator it runs until IsDone.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Called by the manager once a frame; returns false when the operation needs no more updates.
		/// </summary>
		public abstract bool Update();

		public abstract bool IsDone();
	}
}
