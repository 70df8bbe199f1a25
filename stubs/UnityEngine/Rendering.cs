// Stand-in for the game engine's rendering, animation and sound: these hold what they are given so a run
// can read them (nothing is drawn or heard). Camera maps screen points to the world for an orthographic view.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(((Vector3)(rect.size * 0.5f - pivot)) / pixelsPerUnit, rect.size / pixelsPerUnit);

        /// <summary>A blank placeholder sprite; <paramref name="pivot"/> is normalised, as in the engine.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot * rect.size, pixelsPerUnit = pixelsPerUnit, name = "Sprite" };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, whereas Unity returns null when no shader by
        /// that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "Material" : shader.name; }
        public Material(Material source) { shader = source.shader; name = source.name; floats = new Dictionary<string, float>(source.floats); vectors = new Dictionary<string, Vector4>(source.vectors); }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : Vector4.zero;
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        [SerializeField] bool m_RendererEnabled = true;
        public bool enabled { get => m_RendererEnabled; set => m_RendererEnabled = value; }
        public int sortingOrder;
        public int sortingLayerID;
        public Material material;
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                Bounds l = localBounds;
                Vector3 s = transform.lossyScale;
                // Only the centre goes through the transform and the size is scaled by lossyScale,
                // so rotation is ignored; Unity's world bounds enclose the rotated box.
                return new Bounds(transform.TransformPoint(l.center), new Vector3(Mathf.Abs(l.size.x * s.x), Mathf.Abs(l.size.y * s.y), Mathf.Abs(l.size.z * s.z)));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public SpriteMaskInteraction maskInteraction;
        public override Bounds localBounds => sprite == null ? base.localBounds : sprite.bounds;
    }

    public class Gradient
    {
        public Color start = Color.white, end = Color.white;
        /// <summary>
        /// This stub blends just two end colours, whereas Unity's Gradient evaluates its colour and
        /// alpha keys.
        /// </summary>
        public Color Evaluate(float time) => Color.Lerp(start, end, time);
    }

    public class LineRenderer : Renderer
    {
        public List<Vector3> positions = new List<Vector3>();
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public bool useWorldSpace = true;
        public Color startColor = Color.white, endColor = Color.white;
        public int numCapVertices;
        public Gradient colorGradient = new Gradient();

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count < value) positions.Add(Vector3.zero);
                if (positions.Count > value) positions.RemoveRange(value, positions.Count - value);
            }
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public static class Graphics
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity renders the source into the destination through
        /// the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The labels drawn in this frame's OnGUI pass.</summary>
        public static readonly List<string> labels = new List<string>();
        /// <summary>
        /// Only records the text in this stub, whereas Unity draws the label in the given rect with
        /// the given style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public readonly List<string> played = new List<string>();
        /// <summary>
        /// These calls are only recorded and no state machine runs, so triggers stay in the list
        /// instead of being used up by transitions as in Unity.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void Play(string stateName) => played.Add(stateName);
        public void Play(string stateName, int layer, float normalizedTime) => played.Add(stateName);
    }

    public class AudioClip : Object
    {
        public float length;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;
        /// <summary>A looping source plays until stopped; another one for its clip's length at its pitch.</summary>
        public bool isPlaying => playing && clip != null && (loop || Engine.time - startedAt < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        public void Play() { playing = true; startedAt = Engine.time; }
        public void Stop() => playing = false;
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
        float? fixedAspect;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.FindAll<Camera>(false)) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => fixedAspect ?? (float)pixelWidth / pixelHeight; set => fixedAspect = value; }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic mapping is used even when orthographic is false, whereas Unity
            // projects through the perspective view.
            float x = (p.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect;
            float y = (p.y / pixelHeight - 0.5f) * 2f * orthographicSize;
            return transform.position + transform.right * x + transform.up * y + transform.forward * p.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 d = w - transform.position;
            float x = Vector3.Dot(d, transform.right), y = Vector3.Dot(d, transform.up);
            return new Vector3((x / (2f * orthographicSize * aspect) + 0.5f) * pixelWidth, (y / (2f * orthographicSize) + 0.5f) * pixelHeight, Vector3.Dot(d, transform.forward));
        }
    }
}
