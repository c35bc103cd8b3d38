// Stand-in for the engine's Mesh, MeshFilter and CombineInstance: vertex and triangle lists, combined for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }

        // Appends every source mesh, its vertices moved by its matrix, into this one (replacing what was here).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null) continue;
                int offset = verts.Count;
                foreach (Vector3 v in c.mesh.vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
                foreach (int i in c.mesh.triangles) tris.Add(i + offset);
            }
            vertices = verts.ToArray();
            triangles = tris.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        Mesh mShared;
        bool mOwn;

        public Mesh sharedMesh { get => mShared; set { mShared = value; mOwn = false; } }

        // The first read gives this filter its own copy of the shared mesh (a new empty one if none), as the engine does.
        public Mesh mesh
        {
            get
            {
                if (mShared == null) { mShared = new Mesh(); mOwn = true; }
                else if (!mOwn)
                {
                    mShared = new Mesh { name = mShared.name + " Instance", vertices = (Vector3[])mShared.vertices.Clone(), triangles = (int[])mShared.triangles.Clone() };
                    mOwn = true;
                }
                return mShared;
            }
            set { mShared = value; mOwn = true; }
        }
    }
}
