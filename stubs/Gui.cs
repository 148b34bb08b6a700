// Stand-in for the Unity engine's immediate-mode GUI and textures (GUI, GUIStyle, GUIUtility, Event,
// Texture, Texture2D, RenderTexture): written for this project, not Unity's code. Nothing is rendered:
// each frame records what was drawn, so the host can print the screen, and a click at a point makes
// the first button drawn over it return true in that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One thing drawn in a frame: a label, a button (text or texture) or a texture.</summary>
    public class GuiItem
    {
        public string kind;
        public string text;
        public Rect rect;
        public float alpha;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        /// <summary>What the last frame drew, in order.</summary>
        public static readonly List<GuiItem> drawn = new List<GuiItem>();
        internal static bool clickPending;

        internal static void Reset()
        {
            drawn.Clear();
            clickPending = false;
            BeginFrame();
        }

        internal static void BeginFrame()
        {
            drawn.Clear();
            color = Color.white;
            matrix = Matrix4x4.identity;
        }

        static void Record(string kind, string text, Rect r, float alpha)
        {
            // The rect is kept as it appears on screen: the corners through the GUI matrix.
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
            Vector3 c = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0)), d = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0));
            float x0 = Mathf.Min(a.x, b.x, c.x, d.x), y0 = Mathf.Min(a.y, b.y, c.y, d.y);
            Rect screen = new Rect(x0, y0, Mathf.Max(a.x, b.x, c.x, d.x) - x0, Mathf.Max(a.y, b.y, c.y, d.y) - y0);
            drawn.Add(new GuiItem { kind = kind, text = text, rect = screen, alpha = alpha });
        }

        static float TextAlpha(GUIStyle style) { return color.a * (style != null ? style.normal.textColor.a : 1f); }

        static string Name(Texture t) { return t != null ? t.name : "(none)"; }

        public static void Label(Rect position, string text) { Label(position, text, null); }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", text, position, TextAlpha(style));
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("button", text, position, TextAlpha(style));
            return Clicked(position);
        }

        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            Record("button", "[" + Name(image) + "]", position, color.a);
            return Clicked(position);
        }

        static bool Clicked(Rect position)
        {
            if (!clickPending)
                return false;
            Vector3 p = matrix.inverse.MultiplyPoint3x4(Input.guiMouse);
            if (!position.Contains(new Vector2(p.x, p.y)))
                return false;
            clickPending = false;
            return true;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Record("texture", Name(image), position, color.a);
        }

        /// <summary>
        /// Only the tint's alpha is recorded. Scale mode, alpha blending, aspect, border width and
        /// border radius are ignored, whereas Unity uses them to draw the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color tint, float borderWidth, float borderRadius)
        {
            Record("texture", Name(image), position, color.a * tint.a);
        }

        /// <summary>
        /// texCoords is ignored, so this is recorded like a plain DrawTexture. Unity draws only
        /// that part of the texture.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            Record("texture", Name(image), position, color.a);
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = pivotPoint;
            GUI.matrix = Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0, 0, angle)) * Matrix4x4.Translate(-pivot) * GUI.matrix;
        }
    }

    public class Event
    {
        public static Event current { get; } = new Event();
        public Vector2 mousePosition { get { return Input.guiMouse; } }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public int fontSize;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[x + y * width] = color;
        }

        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here, whatever wrapMode is; Unity
        /// clamps or repeats them according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(x, 0, width - 1) + Mathf.Clamp(y, 0, height - 1) * width]; }

        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
