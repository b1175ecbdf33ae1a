// Stand-in for the engine (UnityEngine), not the engine: it holds only the members that
// src/agen.cs and the start (example/Program.cs) call, each doing its plain work. It renders
// nothing; the start sets the per-frame values (time, screen, mouse, keys) and reads them back.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
    }

    public enum TextAnchor
    {
        UpperLeft
    }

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

    public class Texture2D
    {
        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>
        /// Uploads to the graphics card in the engine; there is none here.
        /// </summary>
        public void Apply()
        {
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// An int from min to max - 1: the upper bound is left out.
        /// </summary>
        public static int Range(int min, int max)
        {
            return rng.Next(min, max);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f)
        {
            return (float)System.Math.Sqrt(f);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Screen
    {
        public static int width;
        public static int height;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        /// <summary>
        /// The mouse button that went down this frame, or -1.
        /// </summary>
        public static int buttonDown = -1;
        /// <summary>
        /// The key held this frame, or null.
        /// </summary>
        public static string keyHeld;

        public static bool GetMouseButtonDown(int button)
        {
            return button == buttonDown;
        }

        public static bool GetKey(string name)
        {
            return name == keyHeld;
        }
    }

    public static class Application
    {
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class GUI
    {
        /// <summary>
        /// The text of the last label drawn.
        /// </summary>
        public static string lastLabel = "";

        public static void Label(Rect position, string text, GUIStyle style)
        {
            lastLabel = text;
        }
    }
}
