// Stand-in for the Unity engine (UnityEngine): meshes, materials, textures, sprites, camera, canvas, colliders, physics raycasts, screen and cursor, with only the members the game calls. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Holds mesh, material and texture data without drawing anything, and answers the queries the
    /// game makes of them. Physics.Raycast tests a ray against each MeshCollider's triangles in
    /// world space. Camera maps between world space and a fixed 1920x1080 screen through an
    /// unrotated orthographic view.
    /// </summary>
    public class Texture : Object
    {
        internal Texture() { }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public sealed class Mesh : Object
    {
        struct SubMesh
        {
            public int[] indices;
            public int baseVertex;
        }

        Vector3[] meshVertices = new Vector3[0];
        Vector2[] meshUv = new Vector2[0];
        readonly List<SubMesh> subMeshes = new List<SubMesh> { new SubMesh { indices = new int[0] } };

        /// <summary>
        /// The stub stores this format but never limits vertex count by it. In Unity the 16-bit
        /// format allows at most 65535 vertices.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])meshVertices.Clone();
            set => meshVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])meshUv.Clone();
            set => meshUv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                if (value < 0) value = 0;
                while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < value) subMeshes.Add(new SubMesh { indices = new int[0] });
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (SubMesh s in subMeshes)
                    foreach (int i in s.indices)
                        all.Add(i + s.baseVertex);
                return all.ToArray();
            }
            set
            {
                if (!Valid(value, 0))
                    return;
                subMeshes.Clear();
                subMeshes.Add(new SubMesh { indices = (int[])value.Clone() });
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!Valid(triangles, baseVertex))
                return;
            subMeshes[submesh] = new SubMesh { indices = (int[])triangles.Clone(), baseVertex = baseVertex };
            if (calculateBounds)
                RecalculateBounds();
        }

        bool Valid(int[] indices, int baseVertex)
        {
            if (indices == null)
            {
                Debug.LogError("Failed setting triangles. The triangle array is null.");
                return false;
            }
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
            {
                if (i + baseVertex < 0 || i + baseVertex >= meshVertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        public void Clear()
        {
            meshVertices = new Vector3[0];
            meshUv = new Vector2[0];
            subMeshes.Clear();
            subMeshes.Add(new SubMesh { indices = new int[0] });
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = meshVertices[0], max = meshVertices[0];
            foreach (Vector3 v in meshVertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Reorders data for the GPU in Unity; the geometry stays the same.
        public void Optimize() { }

        internal IEnumerable<(Vector3 a, Vector3 b, Vector3 c)> Triangles()
        {
            foreach (SubMesh s in subMeshes)
                for (int i = 0; i + 2 < s.indices.Length; i += 3)
                    yield return (meshVertices[s.indices[i] + s.baseVertex],
                                  meshVertices[s.indices[i + 1] + s.baseVertex],
                                  meshVertices[s.indices[i + 2] + s.baseVertex]);
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh ownMesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                    sharedMesh = ownMesh = new Mesh();
                else if (!ReferenceEquals(sharedMesh, ownMesh))
                {
                    // The instance gets all triangles merged into a single submesh, so a shared
                    // mesh with several submeshes loses its split. Unity's instance keeps the
                    // submeshes.
                    Mesh copy = new Mesh { name = sharedMesh.name + " Instance" };
                    copy.vertices = sharedMesh.vertices;
                    copy.uv = sharedMesh.uv;
                    copy.indexFormat = sharedMesh.indexFormat;
                    copy.triangles = sharedMesh.triangles;
                    sharedMesh = ownMesh = copy;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        Material ownMaterial;

        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (sharedMaterial == null)
                    sharedMaterial = ownMaterial = new Material { name = "Default-Material (Instance)" };
                else if (!ReferenceEquals(sharedMaterial, ownMaterial))
                {
                    ownMaterial = new Material(sharedMaterial);
                    ownMaterial.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = ownMaterial;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        // Nearest hit of the ray with this collider, or null.
        internal virtual float? Raycast(Ray ray) => null;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override float? Raycast(Ray ray)
        {
            if (sharedMesh == null)
                return null;
            float? best = null;
            Transform t = transform;
            foreach (var (a, b, c) in sharedMesh.Triangles())
            {
                float? d = RayTriangle(ray, t.TransformPoint(a), t.TransformPoint(b), t.TransformPoint(c));
                if (d.HasValue && (!best.HasValue || d.Value < best.Value))
                    best = d;
            }
            return best;
        }

        static float? RayTriangle(Ray ray, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            Vector3 e1 = v1 - v0, e2 = v2 - v0;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            // Taking the absolute value lets a ray hit a triangle from either side. Unity's
            // raycasts against mesh colliders skip back faces by default.
            if (Math.Abs(det) < 1e-9f)
                return null;
            float inv = 1f / det;
            Vector3 s = ray.origin - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
                return null;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f)
                return null;
            float dist = Vector3.Dot(e2, q) * inv;
            return dist >= 0f ? dist : (float?)null;
        }
    }

    public class Collider2D : Behaviour
    {
        // The collider takes the shape of its object's rectangle (the way one fitted to a UI graphic does).
        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled || !(transform is RectTransform rt))
                return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float xMin = Math.Min(corners[0].x, corners[2].x), xMax = Math.Max(corners[0].x, corners[2].x);
            float yMin = Math.Min(corners[0].y, corners[2].y), yMax = Math.Max(corners[0].y, corners[2].y);
            return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            // Only MeshCollider overrides Raycast, so any other Collider never reports a hit here.
            // In Unity, box, sphere and other colliders are hit too.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float? d = c.Raycast(ray);
                if (d.HasValue && d.Value < best)
                {
                    best = d.Value;
                    hitInfo = new RaycastHit { collider = c };
                }
            }
            return hitInfo.collider != null;
        }
    }

    // An orthographic camera looking along +z without rotation; the screen is Screen.width x Screen.height pixels.
    public class Camera : Behaviour
    {
        const float nearClipPlane = 0.3f;

        public float orthographicSize { get; set; } = 5f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelWidth / (float)pixelHeight;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3(
                eye.x + (position.x / pixelWidth * 2f - 1f) * halfW,
                eye.y + (position.y / pixelHeight * 2f - 1f) * halfH,
                eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3(
                ((position.x - eye.x) / halfW + 1f) * 0.5f * pixelWidth,
                ((position.y - eye.y) / halfH + 1f) * 0.5f * pixelHeight,
                position.z - eye.z);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), Vector3.forward);
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed here, while Unity reports the actual window or display
        /// resolution. Setting fullScreen only stores the value.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        internal static Texture2D texture;
        internal static Vector2 hotspot;
        internal static CursorMode mode;

        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
            mode = cursorMode;
        }
    }
}
