// Stand-in for MeshBaker: the baker keeps the set of objects it would combine; baking combines nothing.
using System.Collections.Generic;
using DigitalOpus.MB.Core;
using UnityEngine;

namespace DigitalOpus.MB.Core
{
	public enum MB_RenderType { meshRenderer, skinnedMeshRenderer }
	public enum MB2_LogLevel { none, error }

	public class MB3_MeshCombinerSingle
	{
		public MB_RenderType renderType;
		public bool optimizeAfterBake = true;
		public bool doTan = true;
		public MB2_LogLevel LOG_LEVEL = MB2_LogLevel.error;
	}
}

public class MB2_TextureBakeResults
{
	public static MB2_TextureBakeResults CreateForMaterialsOnRenderer (GameObject[] gos, List<Material> materialsOnRenderers)
	{
		return new MB2_TextureBakeResults ();
	}
}

public class MB3_MeshBaker : MonoBehaviour
{
	public bool clearBuffersAfterBake;
	public MB3_MeshCombinerSingle meshCombiner = new MB3_MeshCombinerSingle ();
	public MB2_TextureBakeResults textureBakeResults;
	readonly HashSet<GameObject> mObjects = new HashSet<GameObject> ();

	// Adds and removes objects from the combined set; answers whether the set changed.
	public bool AddDeleteGameObjects (GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
	{
		bool changed = false;
		if (deleteGOs != null)
			foreach (var go in deleteGOs)
				changed |= mObjects.Remove (go);
		if (gos != null)
			foreach (var go in gos)
				changed |= mObjects.Add (go);
		return changed;
	}

	public void Apply (bool triangles, bool vertices, bool normals, bool tangents, bool uvs, bool uv2, bool uv3, bool uv4, bool colors, bool bones)
	{
		// no mesh is built here: the source objects keep drawing themselves
	}
}
