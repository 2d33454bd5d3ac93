// Part of the engine stand-in: cameras, canvases, renderers, materials, textures, lights, particles,
// animators and render settings. Nothing is drawn; the members store their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float farClipPlane { get; set; } = 1000;
        public float orthographicSize { get; set; } = 5;
        public int cullingMask { get; set; } = -1;
    }

    public enum RenderMode
    {
        ScreenSpaceCamera
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100;
        public float referencePixelsPerUnit { get; set; } = 100;
    }

    public class Renderer : Component
    {
        Material instance;

        /// <summary>
        /// The renderer's own material, made on first use when none was given.
        /// </summary>
        public Material material
        {
            get => instance ??= new Material();
            set => instance = value;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        /// <summary>
        /// The main colour, the shader's "_Color".
        /// </summary>
        public Color color
        {
            get => colors.TryGetValue("_Color", out var c) ? c : Color.white;
            set => colors["_Color"] = value;
        }

        public Texture2D mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);

        public void SetColor(string name, Color value) => colors[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// The size is ignored and no pixels are kept. In Unity, the constructor makes a texture of
        /// that width and height.
        /// </summary>
        public Texture2D(int width, int height) { }

        /// <summary>
        /// These three do nothing here. In Unity, ReadPixels copies from the active render target,
        /// SetPixel changes one pixel and Apply uploads the changes.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
    }

    public class ParticleSystem : Component
    {
        public float startSize { get; set; } = 1;
        public uint randomSeed { get; set; }
        public float time { get; set; }

        /// <summary>
        /// These four are empty here. Unity plays, stops, clears or advances the particles.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
        public void Simulate(float t) { }
    }

    public class Animator : Behaviour
    {
        public float playbackTime { get; set; }
        public float speed { get; set; } = 1;
    }

    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float ambientIntensity { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage
    {
        Off
    }
}
