// Stand-in for the game: a plain replacement for the Unity engine types the mod calls, doing real
// arithmetic and keeping texture pixels; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new Vector2(x, y);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;

        public override string ToString() => $"({x:0}, {y:0}, {width:0}x{height:0})";
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }

    public class Texture
    {
        public string name;
        public virtual int width { get; }
        public virtual int height { get; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private readonly int w, h;
        private readonly Color[] pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored, and every pixel is kept as a Color.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        public override int width => w;
        public override int height => h;

        public void SetPixel(int x, int y, Color color) => pixels[y * w + x] = color;

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says. In
        /// Unity, GetPixel clamps or repeats according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];

        /// <summary>Uploads to the graphics card in the game; here the pixels are already kept.</summary>
        public void Apply()
        {
        }
    }

    public enum EventType { MouseDown, MouseUp, KeyDown, Repaint, Layout, Used }

    public enum KeyCode { None, Backspace, Return, Escape }

    public class Event
    {
        /// <summary>Set by the host for each frame. The mouse position is in screen coordinates.</summary>
        public static Event current;

        public EventType type = EventType.Repaint;
        public int button;
        public Vector2 mousePosition;
        public KeyCode keyCode;
        public char character;

        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public static Color color = Color.white;

        private static readonly Stack<Vector2> groups = new Stack<Vector2>();

        /// <summary>Where the current group's origin lies on the screen.</summary>
        public static Vector2 GroupOrigin => groups.Count > 0 ? groups.Peek() : Vector2.zero;

        /// <summary>
        /// Only pushes the new origin. Unlike Unity, nothing is clipped to the group, and
        /// Event.mousePosition stays in screen coordinates instead of becoming group-relative.
        /// </summary>
        public static void BeginGroup(Rect position) => groups.Push(GroupOrigin + position.position);

        public static void EndGroup() => groups.Pop();

        /// <summary>Draws nothing: there is no screen.</summary>
        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public static class Time
    {
        /// <summary>
        /// A plain field that changes only when StandInScreen.Frame increments it. In Unity it is a
        /// read-only count kept by the engine.
        /// </summary>
        public static int frameCount;
    }
}
