// Part of the engine stand-in: Terrain and TerrainData, a heightmap that SampleHeight and the
// terrain collider read; texturing and detail members only store their values.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        public Material materialTemplate { get; set; }
        public float basemapDistance { get; set; }
        public float heightmapPixelError { get; set; }
        public float treeDistance { get; set; }
        public float treeBillboardDistance { get; set; }
        public float treeCrossFadeLength { get; set; }
        public float detailObjectDistance { get; set; }
        public float detailObjectDensity { get; set; }
        public bool collectDetailPatches { get; set; }
        public bool drawTreesAndFoliage { get; set; }
        public bool freeUnusedRenderingResources { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        /// <summary>
        /// Neighbours only match seams when drawn; nothing to do here.
        /// </summary>
        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }

        /// <summary>
        /// The ground height in world units below a world position, clamped to the terrain's edges.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 p = transform.position;
            if (terrainData == null)
                return p.y;
            return terrainData.Height(worldPosition.x - p.x, worldPosition.z - p.z) + p.y;
        }
    }

    public class TerrainData : Object
    {
        int resolution = 33;
        float[,] heights = new float[33, 33];
        float slopeX = -1;
        float slopeZ = -1;
        float top = -1;
        Vector3 dimensions = new Vector3(1000, 600, 1000);

        public Vector3 size
        {
            get => dimensions;
            set
            {
                dimensions = value;
                slopeX = -1;
            }
        }

        /// <summary>
        /// Rounded to 2^n + 1 within 33..4097 as the engine does; setting it clears the heights.
        /// </summary>
        public int heightmapResolution
        {
            get => resolution;
            set
            {
                int pow = 1;
                while (pow * 2 <= value)
                    pow *= 2;
                if (pow * 2 - value < value - pow)
                    pow *= 2;
                resolution = Math.Clamp(pow + 1, 33, 4097);
                heights = new float[resolution, resolution];
                slopeX = -1;
            }
        }

        public int baseMapResolution { get; set; }
        public int alphamapResolution { get; set; }
        public TerrainLayer[] terrainLayers { get; set; }
        public DetailPrototype[] detailPrototypes { get; set; }

        /// <summary>
        /// Empty in this stub, so the splat weights passed in are dropped; Unity writes them into
        /// the terrain's alphamap textures.
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map) { }
        /// <summary>
        /// Ignored here, unlike Unity, which resizes the detail grid to the given resolution and
        /// patch size.
        /// </summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch) { }
        /// <summary>
        /// Discards the detail counts, whereas Unity stores them in the given detail layer for
        /// drawing.
        /// </summary>
        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details) { }

        /// <summary>
        /// Copies heights (0..1, indexed [z, x]) into the grid; what falls outside is dropped.
        /// </summary>
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int rows = Math.Min(values.GetLength(0), resolution - yBase);
            int cols = Math.Min(values.GetLength(1), resolution - xBase);
            for (int z = 0; z < rows; z++)
            {
                for (int x = 0; x < cols; x++)
                    heights[yBase + z, xBase + x] = Math.Clamp(values[z, x], 0f, 1f);
            }
            slopeX = -1;
        }

        /// <summary>
        /// Bilinear height in world units at a point relative to the terrain's corner.
        /// </summary>
        internal float Height(float localX, float localZ)
        {
            int last = resolution - 1;
            float gx = Math.Clamp(localX / size.x * last, 0, last);
            float gz = Math.Clamp(localZ / size.z * last, 0, last);
            int x0 = Math.Min((int)gx, last - 1);
            int z0 = Math.Min((int)gz, last - 1);
            float fx = gx - x0;
            float fz = gz - z0;
            float near = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * fx;
            float far = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * fx;
            return (near + (far - near) * fz) * size.y;
        }

        /// <summary>
        /// Steepest rise per world unit along x and z, and the highest point, for ray marching.
        /// </summary>
        internal void Bounds(out float perX, out float perZ, out float highest)
        {
            if (slopeX < 0)
            {
                float dx = 0, dz = 0, max = 0;
                for (int z = 0; z < resolution; z++)
                {
                    for (int x = 0; x < resolution; x++)
                    {
                        float h = heights[z, x];
                        max = Math.Max(max, h);
                        if (x > 0)
                            dx = Math.Max(dx, Math.Abs(h - heights[z, x - 1]));
                        if (z > 0)
                            dz = Math.Max(dz, Math.Abs(h - heights[z - 1, x]));
                    }
                }
                slopeX = dx * size.y * (resolution - 1) / size.x;
                slopeZ = dz * size.y * (resolution - 1) / size.z;
                top = max * size.y;
            }
            perX = slopeX;
            perZ = slopeZ;
            highest = top;
        }
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Vector2 tileSize { get; set; }
        public Vector2 tileOffset { get; set; }
        public float metallic { get; set; }
        public float smoothness { get; set; }
    }

    public class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public bool usePrototypeMesh { get; set; }
        public DetailRenderMode renderMode { get; set; }
        public float minWidth { get; set; }
        public float maxWidth { get; set; }
        public float minHeight { get; set; }
        public float maxHeight { get; set; }
        public Color healthyColor { get; set; }
        public Color dryColor { get; set; }
    }

    /// <summary>
    /// Only VertexLit exists in this stub; Unity's enum also has GrassBillboard and Grass, with
    /// VertexLit at the same value of 1.
    /// </summary>
    public enum DetailRenderMode
    {
        VertexLit = 1
    }
}
