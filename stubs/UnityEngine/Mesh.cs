// Stand-in for the Unity engine: Mesh (vertex data, index format, normals, bounds), MeshFilter, renderers, Material and ParticleSystem (state only, nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];
        Vector2[] _uv = new Vector2[0];
        Vector3[] _normals = new Vector3[0];
        Color[] _colors = new Color[0];

        public Mesh() { }

        /// <summary>16-bit by default, as in Unity: such a mesh takes at most 65535 vertices.</summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        // Getters return copies, as Unity's do. Too many vertices for the index format are refused.
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                if (value != null && value.Length > 65535 && indexFormat == IndexFormat.UInt16)
                {
                    Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices.");
                    return;
                }
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
            }
        }

        /// <summary>Indices must be in range and come in threes; assigning recalculates the bounds, as in Unity.</summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in t)
                    if (i < 0 || i >= _vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                _triangles = (int[])t.Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set { if (SizeOk(value, "uv")) _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set { if (SizeOk(value, "normals")) _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Color[] colors
        {
            get => (Color[])_colors.Clone();
            set { if (SizeOk(value, "colors")) _colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        bool SizeOk(Array a, string what)
        {
            if (a == null || a.Length == 0 || a.Length == _vertices.Length) return true;
            Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the unit face normals of the triangles using it.
        /// Front faces wind clockwise seen from the front, so a face's normal is Cross(b - a, c - a).
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            for (int t = 0; t + 2 < _triangles.Length; t += 3)
            {
                int ia = _triangles[t], ib = _triangles[t + 1], ic = _triangles[t + 2];
                if (ia >= sums.Length || ib >= sums.Length || ic >= sums.Length) continue; // vertices shrank since
                Vector3 a = _vertices[ia];
                Vector3 n = Vector3.Cross(_vertices[ib] - a, _vertices[ic] - a).normalized;
                sums[ia] += n;
                sums[ib] += n;
                sums[ic] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            _normals = sums;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _triangles = new int[0];
            _uv = new Vector2[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        protected internal override Object CloneForInstantiate()
        {
            var m = (Mesh)base.CloneForInstantiate();
            m._vertices = (Vector3[])_vertices.Clone();
            m._triangles = (int[])_triangles.Clone();
            m._uv = (Vector2[])_uv.Clone();
            m._normals = (Vector3[])_normals.Clone();
            m._colors = (Color[])_colors.Clone();
            return m;
        }

        /// <summary>Unity's built-in cube: 24 vertices (4 per face, so faces keep flat normals), side 1, centred on the origin.</summary>
        internal static Mesh CreateCubeMesh()
        {
            Vector3[] faceNormals =
            {
                Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back,
            };
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (Vector3 n in faceNormals)
            {
                // u, v span the face with Cross(v, u) = n, so triangles (0,1,2),(2,1,3) face outward.
                Vector3 u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 v = Vector3.Cross(u, n);
                int b = verts.Count;
                verts.Add((n - u - v) * 0.5f);
                verts.Add((n - u + v) * 0.5f);
                verts.Add((n + u - v) * 0.5f);
                verts.Add((n + u + v) * 0.5f);
                for (int i = 0; i < 4; i++) norms.Add(n);
                uvs.Add(new Vector2(0f, 0f));
                uvs.Add(new Vector2(0f, 1f));
                uvs.Add(new Vector2(1f, 0f));
                uvs.Add(new Vector2(1f, 1f));
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                tris.Add(b + 2); tris.Add(b + 1); tris.Add(b + 3);
            }
            var mesh = new Mesh { name = "Cube" };
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.normals = norms.ToArray();
            return mesh;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _owned;

        public Mesh sharedMesh { get; set; }

        /// <summary>The first read gives this filter its own copy of the shared mesh (a new mesh if there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (_owned == null || !ReferenceEquals(_owned, sharedMesh))
                {
                    _owned = sharedMesh != null ? Object.Instantiate(sharedMesh) : new Mesh();
                    sharedMesh = _owned;
                }
                return _owned;
            }
            set
            {
                sharedMesh = value;
                _owned = value;
            }
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        /// <summary>For the host: a plain material (there are no shaders here).</summary>
        internal Material() { }

        /// <summary>
        /// Copies only the name and the color. Unity's copy constructor also takes over the
        /// source's shader and every other property it holds, none of which exist in this stub.
        /// </summary>
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        Material[] _owned = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set
            {
                if (_shared.Length == 0) { _shared = new[] { value }; _owned = new Material[1]; }
                else _shared[0] = value;
            }
        }

        /// <summary>Reading gives this renderer its own copy of the shared material; assigning uses the given one.</summary>
        public Material material
        {
            get => _shared.Length > 0 ? Instance(0) : null;
            set
            {
                sharedMaterial = value;
                _owned[0] = value;
            }
        }

        Material Instance(int i)
        {
            Material s = _shared[i];
            if (s == null) return null;
            if (!ReferenceEquals(_owned[i], s))
            {
                Material copy = new Material(s) { name = s.name + " (Instance)" };
                _shared[i] = copy;
                _owned[i] = copy;
            }
            return _shared[i];
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play and Stop only flip isPlaying. Nothing is emitted or simulated, and child systems
        /// are untouched, whereas Unity's Play and Stop act on children by default and Stop also
        /// stops emission.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
