// Part of the engine stand-in: screen, quality and cursor settings, resources, screenshots and the
// inspector's Header attribute. Settings keep what is set; the screenshot is a blank PNG.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        // As the engine's player does, the screen settings are kept in the saved preferences, so
        // that the next run starts with them.
        public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
        public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
        public static Resolution currentResolution =>
            new Resolution { width = width, height = height, refreshRate = PlayerPrefs.GetInt("Screenmanager Refresh Rate", 60) };
        /// <summary>
        /// This is a fixed list of four modes. Unity lists the modes that the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value);
        }

        /// <summary>
        /// This only stores the values in the preferences. In Unity, the window itself changes size
        /// and mode, and Screen.width follows the real window rather than a saved value.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            PlayerPrefs.SetInt("Screenmanager Refresh Rate", preferredRefreshRate);
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// These are fixed names. Unity takes the quality levels from the project's settings.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };

        // Kept in the saved preferences too, as the engine's player does.
        public static int GetQualityLevel() => PlayerPrefs.GetInt("UnityGraphicsQuality", 2);

        /// <summary>
        /// Here applyExpensiveChanges is ignored, and nothing changes but the stored level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) =>
            PlayerPrefs.SetInt("UnityGraphicsQuality", Math.Clamp(index, 0, 3));
    }

    public static class Cursor
    {
        /// <summary>
        /// The value is only stored. Unity also shows or hides the system cursor.
        /// </summary>
        public static bool visible { get; set; } = true;
    }

    public static class Resources
    {
        /// <summary>
        /// There are no assets: nothing is found.
        /// </summary>
        public static Object Load(string path) => null;
    }

    public static class Caching
    {
        /// <summary>
        /// Nothing is cleared here. Unity deletes its cached asset bundles.
        /// </summary>
        public static bool ClearCache() => true;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Writes a black PNG of the screen's size.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
                z.Write(new byte[(w * 3 + 1) * h]);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = 2;
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(folder);
            using var file = File.Create(filename);
            file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(file, "IHDR", header);
            Chunk(file, "IDAT", packed.ToArray());
            Chunk(file, "IEND", new byte[0]);
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(buffer, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buffer, 4);
            data.CopyTo(buffer, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= buffer[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(data.Length + 8), ~crc);
            s.Write(buffer);
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// The engine's built-in layers; -1 for any other name.
        /// </summary>
        public static int NameToLayer(string layerName) =>
            string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
    }
}
