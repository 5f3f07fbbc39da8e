// Stand-in for Unity 4's cameras, renderers, materials, textures, text meshes, lens flares and
// picking. Nothing is drawn: a camera is a perspective projection looking along +z from its
// position, a renderer stands for a unit square (-0.5..0.5 in local x and y), and picking tests
// rays against the world boxes of those squares.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        /// <summary>The viewport in 0..1, origin bottom-left.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public float aspect { get { return pixelRect.width / pixelRect.height; } }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        /// <summary>
        /// Ignores the camera's rotation: the ray always points along +z, spread in x and y by the
        /// field of view, whereas Unity turns it by the camera's transform.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 direction = new Vector3((viewport.x * 2f - 1f) * tanHalf * aspect, (viewport.y * 2f - 1f) * tanHalf, 1f);
            return new Ray(transform.position, direction);
        }

        /// <summary>
        /// Also ignores the rotation, and is internal here while Unity's is public.
        /// </summary>
        internal Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = position - transform.position;
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + (v.x / (v.z * tanHalf * aspect) + 1f) * 0.5f * pixels.width, pixels.y + (v.y / (v.z * tanHalf) + 1f) * 0.5f * pixels.height, v.z);
        }

        internal bool Shows(GameObject go) { return enabled && gameObject.activeInHierarchy && go.activeInHierarchy && (cullingMask & (1 << go.layer)) != 0; }

        /// <summary>
        /// The rect on screen, in GUI coordinates (origin top-left), of the renderers of the
        /// object's hierarchy that this camera shows; null when it shows none of them.
        /// </summary>
        public Rect? ScreenRectOf(GameObject go)
        {
            List<Renderer> shown = new List<Renderer>();
            Collect(go, shown);
            if (shown.Count == 0) return null;
            Bounds box = shown[0].bounds;
            foreach (Renderer renderer in shown) box.Encapsulate(renderer.bounds);
            Vector3 a = WorldToScreenPoint(box.min), b = WorldToScreenPoint(box.max);
            return new Rect(a.x, Screen.height - 1 - b.y, b.x - a.x, b.y - a.y);
        }

        private void Collect(GameObject go, List<Renderer> shown)
        {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null && renderer.enabled && Shows(go)) shown.Add(renderer);
            foreach (Transform child in go.transform.m_Children) Collect(child.gameObject, shown);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }

        /// <summary>
        /// Every renderer is a unit square here, whereas Unity's bounds come from the renderer's
        /// mesh.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
                foreach (Vector3 corner in new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) })
                {
                    Vector3 world = transform.TransformPoint(corner);
                    min = Vector3.Min(min, world);
                    max = Vector3.Max(max, world);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public int anisoLevel { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels are kept row by row, row 0 at the bottom, as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format, mipmap and linear flags are dropped and pixels are always held as Color32,
        /// whereas Unity keeps the texture in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { }

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            m_Pixels = new Color32[newWidth * newHeight];
        }

        public void SetPixel(int x, int y, Color color) { m_Pixels[y * width + x] = color; }
        /// <summary>
        /// Always clamps coordinates that are out of range, whereas Unity clamps or repeats them
        /// according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, m_Pixels, m_Pixels.Length); }
        /// <summary>
        /// Does nothing, unlike Unity, which uploads the pixels to the graphics card.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes PNG or JPEG bytes and resizes the texture to the image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    m_Pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness { get; set; }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Tests rays against the squares of enabled renderers, whereas Unity tests them against
        /// colliders.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0))
            {
                Renderer renderer = go.GetComponent<Renderer>();
                float t;
                if (renderer != null && renderer.enabled && Intersect(ray, renderer.bounds, out t) && t <= distance)
                    hits.Add(new RaycastHit { transform = go.transform, distance = t });
            }
            return hits.ToArray();
        }

        // Slab test of the ray against the box; a flat box still counts when the ray crosses it.
        private static bool Intersect(Ray ray, Bounds box, out float distance)
        {
            float near = 0f, far = float.MaxValue;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis], t2 = (max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }
}
