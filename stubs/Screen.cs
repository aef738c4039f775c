// A plain stand-in of the engine's screen, renderer, input and device parts, not the engine:
// a capture is a blank image of the screen's size, and the device only logs its calls.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        F11,
        F12
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return StandIn.keys_down.Contains(key);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>
        /// Ignores fullscreen and resizes at once, unlike Unity, which applies a new resolution
        /// only when the frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size times superSize.</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int w = Screen.width * superSize, h = Screen.height * superSize;
            using (var file = File.Create(Path.Combine(Application.persistentDataPath, filename)))
                new ImageWriter().WritePng(new byte[w * h], w, h, StbImageWriteSharp.ColorComponents.Grey, file);
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum FilterMode
    {
        Point,
        Trilinear
    }

    public class Texture2D : Object
    {
        byte[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// Always true here, unlike Unity, which returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            pixels = image.Data;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    /// <summary>A device's Java class: found, and each call is logged.</summary>
    public class AndroidJavaClass
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public IntPtr GetRawClass()
        {
            return new IntPtr(1);
        }

        /// <summary>
        /// Only logs, unlike Unity, which calls the Java static method.
        /// </summary>
        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaClass: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }
    }
}
