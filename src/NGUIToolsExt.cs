using UnityEngine;

namespace TalvoVia
{
	public static class NGUIToolsExt
	{
		/// <summary>
		/// The bottom-left corner of the screen, in the local space of relativeTo, as seen by the
		/// UI camera.
		/// </summary>
		public static Vector3 GetScreenBottomLeft(Transform relativeTo)
		{
			UICamera uiCamera = UICamera.first;
			if (uiCamera == null)
			{
				return Vector3.zero;
			}

			Vector3 world = uiCamera.cachedCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 1f));
			return relativeTo.InverseTransformPoint(world);
		}
	}
}
