/*
 * Builds a procedurally generated, seamlessly tiling Unity terrain. A random maze on a torus is
 * laid out as coarse heights, diamond-square subdivision fills in between them, and the result is
 * reshaped into a heightmap, a map of how far each point rises above its surroundings, and
 * two-layer splat weights. Generate must run before BuildTerrainData, ApplyTerrain or the debug
 * textures, because those read the arrays it allocates. The shared System.Random is reseeded from
 * Seed at the start of generation, so a given Seed reproduces the same maze, holes and heights,
 * while the game level sets the hole chance. The built TerrainData is cached until Reset or
 * ApplyTerrain clears it, and StitchTerrains links a 3 × 3 block of terrains as neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class TerrainGenerator
{
	/// <summary>
	/// Stays false in the shown code, which both skips filling detailMap during generation and
	/// turns off tree and foliage drawing on each terrain.
	/// </summary>
	private bool enableDetails = false;

	/// <summary>
	/// Heights are indexed [y, x], as Unity's SetHeights expects, and are CellSize + 1 square so
	/// the last row and column repeat the first and the terrain tiles.
	/// </summary>
	private float[,] heightMap;
    /// <summary>
    /// How far each point rises above its neighbours, from 0 to 1; it drives the splat weights.
    /// </summary>
    private float[,] ratioMap;
    /// <summary>
    /// Per-point layer weights [y, x, layer]; only layers 0 and 1 are filled, as 1 - ratio and
    /// ratio.
    /// </summary>
    private float[,,] splatMap;
    /// <summary>
    /// One CellSize-square array per detail prototype; it stays all zero while enableDetails is
    /// false.
    /// </summary>
    private int[][,] detailMap;

    /// <summary>
    /// Cached result of BuildTerrainData; null means it is rebuilt on the next call.
    /// </summary>
    private TerrainData terrainData;

    public WorldScript World;

    /// <summary>
    /// Unseeded at construction and used to pick Seed; it is replaced by one seeded from Seed at
    /// the start of each generation, so all later draws repeat per seed.
    /// </summary>
    private System.Random random = new System.Random();

    /// <summary>
    /// World size of each terrain: 200 wide, 30 high, 200 deep.
    /// </summary>
    private readonly Vector3 TerrainDimensions = new Vector3(200, 30, 200);

    public int Seed = 1337;
    public float Latitude;

    public float VariationRangeMin = -1;
    public float VariationRangeMax = +1;

    /// <summary>
    /// Side length of the height grid; the maze layout places 16 points 128 apart, which covers
    /// exactly 2048.
    /// </summary>
    public int CellSize = 2048;

    public DetailPrototype[] Details = new DetailPrototype[0];
    public TerrainLayer[] Layers = new TerrainLayer[0];

    /// <summary>
    /// Builds one terrain layer per colour texture, pairing it with the normal texture at the same
    /// index, so TerrainTextureNorm must be at least as long as TerrainTextureColor. Detail
    /// prototypes come from the mesh list and are drawn as small white vertex-lit meshes 0.02 to
    /// 0.03 in size.
    /// </summary>
    public TerrainGenerator(WorldScript world)
    {
        World = world;

        // Seed comes from the unseeded generator, so each new generator produces a different map
        // unless Seed is set before Generate.
        Seed = random.Next();

        Layers = new TerrainLayer[World.TerrainTextureColor.Length];
        for(int i=0; i<Layers.Length; i++)
        {
            Layers[i] = new TerrainLayer();
            Layers[i].diffuseTexture = World.TerrainTextureColor[i];
            Layers[i].normalMapTexture = World.TerrainTextureNorm[i];
            Layers[i].metallic = 0;
            Layers[i].smoothness = 0;
            Layers[i].tileOffset = new Vector2(0, 0);
            Layers[i].tileSize = new Vector2(1, 1);
        }

        Details = new DetailPrototype[World.TerrainDetailMeshes.Length];
        for(int i=0; i<Details.Length; i++)
        {
            Details[i] = new DetailPrototype();
            Details[i].prototype = World.TerrainDetailMeshes[i];
            Details[i].usePrototypeMesh = true;
            Details[i].minWidth = 0.02f;
            Details[i].maxWidth = 0.03f;
            Details[i].minHeight = 0.02f;
            Details[i].maxHeight = 0.03f;
            Details[i].healthyColor = Color.white;
            Details[i].dryColor = Color.white;
            Details[i].renderMode = DetailRenderMode.VertexLit;
        }
    }

    /// <summary>
    /// Drops the cached TerrainData and picks a new Seed; the next Generate reseeds random from it,
    /// so the map changes.
    /// </summary>
    public void Reset()
    {
        terrainData = null;
        Seed = random.Next();
    }

    private float RandomRange(float min, float max)
    {
        // Draws one of 100000 evenly spaced steps, so results lie in [min, max) with 0.00001
        // resolution; RandomRange(0.5, 1) gives 0.5 up to 0.999995.
        return min + ((float)random.Next(100000) / 100000f) * (max - min);
    }

    private int RandomRangeInt(int min, int max)
    {
        // Half-open [min, max); System.Random throws when max is less than min.
        return min + random.Next(max - min);
    }

    /// <summary>
    /// Offsets a scaled value by Seed; with Seed 1337, value 2 and scale 0.5 the result is 1338.
    /// </summary>
    protected float SeedScale(float value, float scale)
    {
        return Seed + value * scale;
    }

    /// <summary>
    /// Weighted average of octaves, each sampled at half the scale and half the weight of the last
    /// and shifted by Seed / 16777216. With 3 octaves the weights 1, 0.5 and 0.25 sum to 1.75, and
    /// the weighted sum is divided by that, keeping the result within Perlin's range. With zero
    /// octaves the result is 0/0, which is NaN.
    /// </summary>
    protected float PerlinNoiseOctaved(float x, float y, int octaves, float initialScale)
    {
        float totalWeight = 0;
        float curOctave = 1;
        float curScale = initialScale;
        float value = 0;

        for (int i = 0; i < octaves; ++i)
        {
            value += Mathf.PerlinNoise(Seed / 16777216f + x / curScale, Seed / 16777216f + y / curScale) * curOctave;
            totalWeight += curOctave;
            curOctave /= 2;
            curScale /= 2;
        }

        return value / totalWeight;
    }

    /// <summary>
    /// Square float grid whose indexer wraps coordinates modulo size, so a region running up to
    /// size reads and writes row and column 0, which makes generated terrain tile. Coordinates must
    /// be non-negative, because C# % keeps a negative sign and gives an out-of-range index.
    /// </summary>
    private class TilingGrid
    {
        internal int size;
        internal float[,] grid;

        internal TilingGrid(int size)
        {
            this.size = size;
            this.grid = new float[size, size];
        }

		internal float this[int x, int y]
		{
			get
			{
				// With size 2048, [2048, 5] reads [0, 5].
				return grid[x % size, y % size];
			}
			set
			{
				grid[x % size, y % size] = value;
			}
		}
	}

    public void Generate()
    {
        heightMap = new float[CellSize + 1, CellSize + 1];
        ratioMap = new float[CellSize, CellSize];
        splatMap = new float[CellSize, CellSize, Layers.Length];
        detailMap = new int[Details.Length][,];

        GenerateDiamondSquareMap(heightMap, ratioMap, splatMap, detailMap);

        Debug.Log(String.Format("Generated terrain for seed {0}", Seed));
    }
     
    /// <summary>
    /// Bitmask of the walls still standing around a maze cell; All is 15, all four bits set.
    /// </summary>
    [Flags]
    private enum MazeWall
    {
        None = 0,
        North = (1 << 0),
        East = (1 << 1),
        South = (1 << 2),
        West = (1 << 3),
        All = (1 << 4) - 1
    }

    private class MazeCell
    {
        public bool Passage;
        public bool Visited;
        public MazeWall Walls;
    }

    /// <summary>
    /// A frontier entry: one wall of cell (X, Y), with Wall holding a single direction bit.
    /// </summary>
    private class MazeWallRef
    {
        public int X;
        public int Y;
        public MazeWall Wall;

        public MazeWallRef(int x, int y, MazeWall wall)
        {
            X = x;
            Y = y;
            Wall = wall;
        }
    }

    /// <summary>
    /// Only single directions map to an opposite; a combined or empty mask gives None, which clears
    /// nothing when negated and masked.
    /// </summary>
    private MazeWall Opposite(MazeWall wall)
    {
        switch(wall)
        {
            case MazeWall.North: return MazeWall.South;
            case MazeWall.South: return MazeWall.North;
            case MazeWall.West: return MazeWall.East;
            case MazeWall.East: return MazeWall.West;
            default: return MazeWall.None;
        }
    }

    /// <summary>
    /// Corrects by one period only, so v must lie in [-max, 2·max); for example, Wrap(-1, 8) is 7
    /// and Wrap(16, 16) is 0.
    /// </summary>
    private int Wrap(int v, int max)
    {
        if (v < 0) return v + max;
        if (v >= max) return v - max;
        return v;
    }

    /// <summary>
    /// Randomized Prim's algorithm on a torus. Starting from a random cell, it repeatedly takes a
    /// random frontier wall and, if the cell beyond is unvisited, opens the wall on both sides and
    /// queues that cell's remaining walls. Neighbours wrap at the edges, so the maze connects
    /// across borders. When the list empties, every cell has been visited, because any wall facing
    /// an unvisited cell stays queued until taken, so the open walls form a tree linking all cells.
    /// </summary>
    private MazeCell[,] BuildMaze(int width, int height)
    {
        // setup maze base
        MazeCell[,] grid = new MazeCell[width, height];

        for(int y=0; y<height; y++)
        {
            for(int x=0; x<width; x++)
            {
                grid[x, y] = new MazeCell();
                grid[x, y].Passage = false;
                grid[x, y].Visited = false;
                grid[x, y].Walls = MazeWall.All;
            }
        }

        // choose random entry point
        var walls = new List<MazeWallRef>();
        // Next() is non-negative, so the modulus stays in range.
        int sx = random.Next() % width;
        int sy = random.Next() % height;

        // mark entry point as user-reachable
        grid[sx, sy].Passage = true;
        grid[sx, sy].Visited = true;

        // add starting point walls
        walls.Add(new MazeWallRef(sx, sy, MazeWall.West));
        walls.Add(new MazeWallRef(sx, sy, MazeWall.East));
        walls.Add(new MazeWallRef(sx, sy, MazeWall.North));
        walls.Add(new MazeWallRef(sx, sy, MazeWall.South));

        while(walls.Count > 0)
        {
            // choose new random wall
            int wi = random.Next() % walls.Count;
            var wall = walls[wi];
            walls.RemoveAt(wi);

            // calculate other side of wall
            int tx = Wrap(wall.X + (wall.Wall == MazeWall.West ? -1 : (wall.Wall == MazeWall.East ? 1 : 0)), width);
            int ty = Wrap(wall.Y + (wall.Wall == MazeWall.North ? -1 : (wall.Wall == MazeWall.South ? 1 : 0)), height);

            // skip if already visited
            if (grid[tx, ty].Visited) continue;

            // punch a hole through this two-sided wall
            grid[wall.X, wall.Y].Visited = true;
            grid[wall.X, wall.Y].Passage = true;
            // Clears the wall bit here and the opposite bit on the neighbour, so both cells agree
            // the wall is open.
            grid[wall.X, wall.Y].Walls = (grid[wall.X, wall.Y].Walls & ~wall.Wall);
            grid[tx, ty].Visited = true;
            grid[tx, ty].Passage = true;
            grid[tx, ty].Walls = (grid[tx, ty].Walls & ~Opposite(wall.Wall));

            // add next walls for the other side that aren't holes
            if ((grid[tx, ty].Walls & MazeWall.West) != 0) walls.Add(new MazeWallRef(tx, ty, MazeWall.West));
            if ((grid[tx, ty].Walls & MazeWall.East) != 0) walls.Add(new MazeWallRef(tx, ty, MazeWall.East));
            if ((grid[tx, ty].Walls & MazeWall.North) != 0) walls.Add(new MazeWallRef(tx, ty, MazeWall.North));
            if ((grid[tx, ty].Walls & MazeWall.South) != 0) walls.Add(new MazeWallRef(tx, ty, MazeWall.South));

        }

        return grid;
    }

    /// <summary>
    /// Allocates the detail layers, reseeds the random generator from Seed, draws Latitude and
    /// builds the tiling height grid. It then copies the grid transposed into heightMap and derives
    /// ratioMap, splat weights and optional detail counts from height differences.
    /// </summary>
    private void GenerateDiamondSquareMap(float[,] heightMap, float[,] ratioMap, float[,,] splatMap, int[][,] detailMap)
    {
        for(int l=0; l<Details.Length; l++)
        {
            detailMap[l] = new int[CellSize, CellSize];
        }

		var grid = new TilingGrid(CellSize);

		// Reseeding here makes every following draw depend only on Seed: Latitude first, then the
		// maze, the holes and the subdivision. Moving a draw changes every map for that seed.
		random = new System.Random(Seed);
        // Ranges from -65 to just under 65 in steps of 0.001.
        Latitude = random.Next(-65000, +65000) / 1000f;

        GenerateClassicGridMazeAndDiamondSquare(grid, 0.25f, 0.44f);

		// Runs to CellSize inclusive; index CellSize wraps to 0 in the TilingGrid, so the last
		// heightMap row and column copy the first. Writing [y, x] puts x in the second index, as
		// Unity's heightmap arrays expect.
		for (int x = 0; x < CellSize + 1; x++)
        {
            for(int y = 0; y < CellSize + 1; y++)
            {
				heightMap[y, x] = grid[x, y];
            }
        }
        
        for(int x=0; x<CellSize; x++)
        {
            for(int y=0; y<CellSize; y++)
            {
                float ratio;

                try
                {
                    int diff = 4;
                    // Points within 4 of any edge get ratio 0, since their 4-step neighbours would
                    // fall outside heightMap. x goes up to CellSize - 5 at most, so x + 4 stays
                    // below CellSize.
                    if (x < diff || y < diff || x > CellSize - (diff + 1) || y > CellSize - (diff + 1))
                    {
                        ratio = 0f;
                    }
                    else
                    {
                        // Averages the height difference to the 8 points 4 steps away in each
                        // direction, scales it by 8192 and clamps it. A point averaging 0.0001
                        // above its neighbours gets 0.82; one level with or below them gets 0.
                        ratio = Mathf.Clamp((
                            (heightMap[y,x] - heightMap[y-diff,x-diff]) + 
                            (heightMap[y,x] - heightMap[y+diff,x-diff]) + 
                            (heightMap[y,x] - heightMap[y-diff,x+diff]) + 
                            (heightMap[y,x] - heightMap[y+diff,x+diff]) + 
                            (heightMap[y,x] - heightMap[y-diff,x]) + 
                            (heightMap[y,x] - heightMap[y+diff,x]) + 
                            (heightMap[y,x] - heightMap[y,x-diff]) + 
                            (heightMap[y,x] - heightMap[y,x+diff])) / 8f * 32f * 256f, 0f, 1f);
                    }
                }
                catch
                {
                    // Any exception while sampling also yields ratio 0.
                    ratio = 0;
                }
                
                ratioMap[y,x] = ratio;
                // The two layers sum to 1 at every point; Layers needs at least two entries, or
                // index 1 is out of range.
                splatMap[y,x,0] = 1f - ratio;
                splatMap[y,x,1] = ratio;

                if(enableDetails)
                {
                    // Needs three detail prototypes when enabled.
                    detailMap[0][x,y] = (int)Common.Blend(0f, 16f, (ratio).ClampZero(0f, 0.1f, true));
                    detailMap[1][x,y] = (int)Common.Blend(0f, 16f, (ratio).ClampZero(0.1f, 0.2f, true));
                    detailMap[2][x,y] = (int)Common.Blend(0f, 16f, (ratio).ClampZero(0.2f, 1f, true));
                }
            }
        }
    }

    /// <summary>
    /// Converts an 8 × 8 torus maze into a 16 × 16 array of 1 (wall) and 0 (open). Cell (x, y) sits
    /// at (2x + 1, 2y + 1); an open North or West wall clears the even position before it, and an
    /// open South or East wall clears the wrapped even position after it. The South opening of cell
    /// row 7 lands at row 16, which wraps to 0, the same spot as the North opening of row 0.
    /// Even-even positions stay 1.
    /// </summary>
    private float[,] GenerateClassicGridMaze()
    {
        int NumMazeWidth = 8;
        int NumMazeHeight = 8;
        int MazeWidth = NumMazeWidth * 2;
        int MazeHeight = NumMazeHeight * 2;

        // setup maze grid
        var maze = new float[MazeHeight, MazeWidth];
        for(int y=0; y<MazeHeight; y++)
        {
            for (int x=0; x<MazeWidth; x++)
            {
                maze[x, y] = 1;
            }
        }

        var grid = BuildMaze(NumMazeWidth, NumMazeHeight);

        for(int y=0; y<NumMazeHeight; y++)
        {
            for(int x=0; x<NumMazeWidth; x++)
            {
                // Every maze cell itself is open.
                maze[x * 2 + 1, y * 2 + 1] = 0;
                if((grid[x, y].Walls & MazeWall.North) == 0) maze[x * 2 + 1, y * 2 + 0] = 0;
                if((grid[x, y].Walls & MazeWall.South) == 0) maze[x * 2 + 1, Wrap(y * 2 + 2, MazeHeight)] = 0;
                if((grid[x, y].Walls & MazeWall.West) == 0) maze[x * 2 + 0, y * 2 + 1] = 0;
                if((grid[x, y].Walls & MazeWall.East) == 0) maze[Wrap(x * 2 + 2, MazeWidth), y * 2 + 1] = 0;
            }
        }

        return maze;
    }

    private void GenerateClassicGridMazeAndDiamondSquare(TilingGrid grid, float range, float reduction)
    {
        // generate maze
        var maze = GenerateClassicGridMaze();

        float holeChance;

        // Levels 1 to 8 set the chance of opening each maze position, falling from 0.6 to 0.05;
        // any other level digs no holes.
        switch(World.GameState.CurrentLevel)
        {
            default: holeChance = 0f; break;
            case 1: holeChance = 0.6f; break;
            case 2: holeChance = 0.55f; break;
            case 3: holeChance = 0.5f; break;
            case 4: holeChance = 0.4f; break;
            case 5: holeChance = 0.3f; break;
            case 6: holeChance = 0.2f; break;
            case 7: holeChance = 0.1f; break;
            case 8: holeChance = 0.05f; break;
        }

        // dig random holes
        for(int y=0; y<16; y++)
        {
            for(int x=0; x<16; x++)
            {
                // Random holes can open walls and corners, adding routes beyond the tree-shaped
                // maze.
                if(RandomRange(0f, 1f) < holeChance) maze[x, y] = 0f;
            }
        }

        for(int y=0; y<16; y++)
        {
            for(int x=0; x<16; x++)
            {
                // Walls become heights from 0.5 to 1 and open positions heights from 0.1 to 0.3;
                // the 0.5 threshold separates the 1 and 0 values.
                if(maze[x, y] > 0.5f) maze[x, y] = RandomRange(0.5f, 1f);
                else maze[x, y] = RandomRange(0.1f, 0.3f);
            }
        }

        // copy maze to grid
        for(int y=0; y<16; y++)
        {
            for(int x=0; x<16; x++)
            {
                // A spacing of 128 spreads 16 points over 2048. This assumes CellSize is 2048;
                // otherwise the grid is only partly covered or blocks wrap over one another.
                grid[x * 128, y * 128] = maze[x, y];
            }
        }

        // fill gaps in maze corridors with diamond square
        for(int y=0; y<16; y++)
        {
            for(int x=0; x<16; x++)
            {
                // Each 128-square block fills in between four maze points. Blocks in the last row
                // and column reach 2048, which wraps to 0, so the terrain tiles. With
                // stepsUntilSecondVariation at 1, the first step pulls the centre and edge
                // midpoints down by up to 0.3. Later steps shift them by ±0.132, ±0.058 and so on,
                // each 0.44 of the last.
                DiamondSquare(grid, x * 128, y * 128, (x+1) * 128, (y+1) * 128, 0.3f, 0.44f, 0, 1, -1, +1, 1);
            }
        }

        for(int y=0; y<CellSize; y++)
        {
            for(int x=0; x<CellSize; x++)
            {
                // Passes heights through a sine that rises monotonically for inputs from -0.1 to
                // 1.1 and folds back outside that range. An input of 0.1 gives sin(2.0·π/1.2) =
                // -0.866, which becomes 0.067, and an input of 1 becomes about 0.983, pushing
                // corridors low and walls high.
                grid[x,y] = Mathf.Sin((grid[x,y] + 1.9f) * Mathf.PI / 1.2f) / 2f + 0.5f;
            }
        }

        for(int y=0; y<CellSize; y++)
        {
            for(int x=0; x<CellSize; x++)
            {
                // Maps [0, 1] to [0.125, 0.875]: 0.067 becomes 0.175 and 0.983 becomes 0.862.
                grid[x,y] = grid[x,y] * 0.75f + 0.125f;
            }
        }
    }

    /// <summary>
    /// Sets every point of the rectangle, both corners included, to height; coordinates wrap
    /// through the TilingGrid.
    /// </summary>
    private void FlatArea(TilingGrid grid, int x1, int y1, int x2, int y2, float height)
    {
        for(int x=x1; x<=x2; x++)
        {
            for(int y=y1; y<=y2; y++)
            {
                grid[x, y] = height;
            }
        }
    }

    /// <summary>
    /// Splits the rectangle into 4^subdivisionCount quadrants by recursive halving. In each leaf it
    /// gives still-zero corners a random height from 0.5 to 1 and runs DiamondSquare with variation
    /// 0.2 to 1 at every step, since int.MaxValue steps are never used up. Corners shared between
    /// leaves are set by the first leaf that reaches them.
    /// </summary>
    private void PreSubdivideAndDiamondSquare(int subdivisionCount, TilingGrid grid, int x1, int y1, int x2, int y2, float range, float reduction)
    {
        int w, h, w2, h2;

        w = x2 - x1;

        h = y2 - y1;

        w2 = w / 2;

        h2 = h / 2;

        if (subdivisionCount == 0)
        {
            if (grid[x1, y1] == 0) grid[x1, y1] = RandomRange(0.5f, 1f);
            if (grid[x2, y1] == 0) grid[x2, y1] = RandomRange(0.5f, 1f);
            if (grid[x1, y2] == 0) grid[x1, y2] = RandomRange(0.5f, 1f);
            if (grid[x2, y2] == 0) grid[x2, y2] = RandomRange(0.5f, 1f);

            DiamondSquare(grid, x1, y1, x2, y2, range, reduction, 0.2f, 1f, 0, 0, int.MaxValue);
        }
        else
        {
            PreSubdivideAndDiamondSquare(subdivisionCount - 1, grid, x1, y1, x1 + w2, y1 + h2, range, reduction);
            PreSubdivideAndDiamondSquare(subdivisionCount - 1, grid, x1 + w2, y1, x2, y1 + h2, range, reduction);
            PreSubdivideAndDiamondSquare(subdivisionCount - 1, grid, x1, y1 + h2, x1 + w2, y2, range, reduction);
            PreSubdivideAndDiamondSquare(subdivisionCount - 1, grid, x1 + w2, y1 + h2, x2, y2, range, reduction);
        }
    }

    /// <summary>
    /// One diamond-square step: the centre becomes the average of the four corners minus a random
    /// variation times range, and each edge midpoint the average of its two corners minus a
    /// variation. It then recurses into four quadrants with range scaled by reduction until the
    /// width is 2. Sides should be equal powers of two so halves align; the recursion checks only
    /// width.
    /// </summary>
    private void DiamondSquare(TilingGrid grid, int x1, int y1, int x2, int y2, float range, float reduction, float variationMin1, float variationMax1, float variationMin2, float variationMax2, int stepsUntilSecondVariation)
    {
        int w, h, w2, h2;

        w = x2 - x1;

        h = y2 - y1;

        w2 = w / 2;

        h2 = h / 2;

        // Variation range 1 applies while stepsUntilSecondVariation is positive and range 2
        // afterwards; the count drops by one per recursion level, so a value of 1 uses range 1
        // only at the top step.
        float variationMin = stepsUntilSecondVariation > 0 ? variationMin1 : variationMin2;
        float variationMax = stepsUntilSecondVariation > 0 ? variationMax1 : variationMax2;

        grid[x1 + w2, y1 + h2] = (grid[x1, y1] + grid[x2, y1] + grid[x1, y2] + grid[x2, y2]) / 4 - RandomRange(variationMin, variationMax) * range;

        // Zero marks a point as unset, so an edge midpoint already written by the neighbouring
        // square is kept and adjoining squares share the same seam heights. A height computed as
        // exactly 0 also counts as unset.
        if (grid[x1 + w2, y1] == 0) grid[x1 + w2, y1] = (grid[x1, y1] + grid[x2, y1]) / 2 - RandomRange(variationMin, variationMax) * range;
        if (grid[x1 + w2, y2] == 0) grid[x1 + w2, y2] = (grid[x1, y2] + grid[x2, y2]) / 2 - RandomRange(variationMin, variationMax) * range;
        if (grid[x1, y1 + h2] == 0) grid[x1, y1 + h2] = (grid[x1, y1] + grid[x1, y2]) / 2 - RandomRange(variationMin, variationMax) * range;
        if (grid[x2, y1 + h2] == 0) grid[x2, y1 + h2] = (grid[x2, y1] + grid[x2, y2]) / 2 - RandomRange(variationMin, variationMax) * range;

        // At width 2 the midpoints just written fill the last interior points, so recursion stops
        // there; a 128-wide square takes 7 levels.
        if (x2 - x1 > 2)
        {
            float nextRange = range * reduction;
            DiamondSquare(grid, x1, y1, x1 + w2, y1 + h2, nextRange, reduction, variationMin1, variationMax1, variationMin2, variationMax2, stepsUntilSecondVariation - 1);
            DiamondSquare(grid, x1 + w2, y1, x2, y1 + h2, nextRange, reduction, variationMin1, variationMax1, variationMin2, variationMax2, stepsUntilSecondVariation - 1);
            DiamondSquare(grid, x1, y1 + h2, x1 + w2, y2, nextRange, reduction, variationMin1, variationMax1, variationMin2, variationMax2, stepsUntilSecondVariation - 1);
            DiamondSquare(grid, x1 + w2, y1 + h2, x2, y2, nextRange, reduction, variationMin1, variationMax1, variationMin2, variationMax2, stepsUntilSecondVariation - 1);
        }
    }

    /// <summary>
    /// Renders the generated maps as grayscale images on the World's debug Image targets. It reads
    /// splat layers 0 to 3 and detail layers 0 to 2, so those must exist, and it must follow
    /// Generate.
    /// </summary>
    public void GenerateDebugTextures()
    {
        GenerateDebugTexTerrain(World.DebugRTexTerrainGen);
        GenerateDebugTexRatio(World.DebugRTexTerrainRatio);
        GenerateDebugTexSplat(World.DebugRTexTerrainSplatA, 0);
        GenerateDebugTexSplat(World.DebugRTexTerrainSplatB, 1);
        GenerateDebugTexSplat(World.DebugRTexTerrainSplatC, 2);
        GenerateDebugTexSplat(World.DebugRTexTerrainSplatD, 3);
        GenerateDebugTexDetail(World.DebugRTexTerrainDetailA, 0);
        GenerateDebugTexDetail(World.DebugRTexTerrainDetailB, 1);
        GenerateDebugTexDetail(World.DebugRTexTerrainDetailC, 2);
    }

    /// <summary>
    /// S-curve over [0, 1] that is flat at both ends: 0 gives 0, 0.5 gives 0.5 and 1 gives 1.
    /// </summary>
    private float Stretch(float v)
    {
        return Mathf.Cos((v + 1) * Mathf.PI) / 2 + 0.5f;
    }

    private void GenerateDebugTexTerrain(Image target)
    {
        Texture2D texture = new Texture2D(CellSize, CellSize);
        // Copies from the currently active render target first; every pixel is then overwritten
        // below.
        texture.ReadPixels(new Rect(0, 0, CellSize, CellSize), 0, 0);

        for (int y = 0; y < CellSize; y++)
        {
            for (int x = 0; x < CellSize; x++)
            {
                // Hue and saturation 0 with value h give gray level h.
                texture.SetPixel(x, y, Color.HSVToRGB(0, 0, heightMap[y, x]));
            }
        }

        texture.Apply();

        var material = target.material;
        // Setting null first makes the reassignment below a changed value, so the Image picks up
        // the new texture.
        target.material = null;
        material.mainTexture = texture;
        target.material = material;
    }

    private void GenerateDebugTexRatio(Image target)
    {
        Texture2D texture = new Texture2D(CellSize, CellSize);
        texture.ReadPixels(new Rect(0, 0, CellSize, CellSize), 0, 0);

        for (int y = 0; y < CellSize; y++)
        {
            for (int x = 0; x < CellSize; x++)
            {
                texture.SetPixel(x, y, Color.HSVToRGB(0, 0, ratioMap[y, x]));
            }
        }

        texture.Apply();

        var material = target.material;
        target.material = null;
        material.mainTexture = texture;
        target.material = material;
    }

    private void GenerateDebugTexSplat(Image target, int splat)
    {
        Texture2D texture = new Texture2D(CellSize, CellSize);
        texture.ReadPixels(new Rect(0, 0, CellSize, CellSize), 0, 0);

        for (int y = 0; y < CellSize; y++)
        {
            for (int x = 0; x < CellSize; x++)
            {
                texture.SetPixel(x, y, Color.HSVToRGB(0, 0, splatMap[y, x, splat]));
            }
        }

        texture.Apply();

        var material = target.material;
        target.material = null;
        material.mainTexture = texture;
        target.material = material;
    }

    private void GenerateDebugTexDetail(Image target, int detail)
    {
        Texture2D texture = new Texture2D(CellSize, CellSize);
        texture.ReadPixels(new Rect(0, 0, CellSize, CellSize), 0, 0);

        for (int y = 0; y < CellSize; y++)
        {
            for (int x = 0; x < CellSize; x++)
            {
                // Detail counts up to 16 are scaled to 0–1.
                texture.SetPixel(x, y, Color.HSVToRGB(0, 0, (float)detailMap[detail][y, x] / 16f));
            }
        }

        texture.Apply();

        var material = target.material;
        target.material = null;
        material.mainTexture = texture;
        target.material = material;
    }

    /// <summary>
    /// Builds the data on the first call and caches it; later calls return the same object until
    /// Reset or DestroyTerrain clears it, even if Generate has run since. All resolutions use
    /// CellSize, and heights, splat weights and detail layers are copied from the generated arrays.
    /// </summary>
    public TerrainData BuildTerrainData()
    {
        if (terrainData == null)
        {
            terrainData = new TerrainData();
            // The "gen" prefix plus the seed in 8 hex digits lets DestroyTerrain recognise
            // generated data.
            terrainData.name = "gen" + Seed.ToString("x8");

            terrainData.heightmapResolution = CellSize;
            terrainData.baseMapResolution = CellSize;
            terrainData.alphamapResolution = CellSize;
            // Detail resolution per patch is 8.
            terrainData.SetDetailResolution(CellSize, 8);
            terrainData.size = TerrainDimensions;
            terrainData.terrainLayers = Layers;
            terrainData.detailPrototypes = Details;

            terrainData.SetHeights(0, 0, heightMap);
            terrainData.SetAlphamaps(0, 0, splatMap);
            for(int d=0; d<Details.Length; d++)
            {
                terrainData.SetDetailLayer(0, 0, d, detailMap[d]);
            }
        }

        return terrainData;
    }

    /// <summary>
    /// Destroys the cached data, then any "gen"-named TerrainData still attached to the instances;
    /// each instance must have a Terrain component.
    /// </summary>
    private void DestroyTerrain(GameObject[] terrainInstances)
    {
        if(terrainData != null)
        {
            UnityEngine.Object.Destroy(terrainData);
            terrainData = null;
        }

        foreach(var inst in terrainInstances)
        {
            var terrain = inst.GetComponent<Terrain>();

            if(terrain.terrainData != null &&
                terrain.terrainData.name.StartsWith("gen"))
            {
                UnityEngine.Object.Destroy(terrain.terrainData);
            }
        }
    }

    /// <summary>
    /// Order matters: old data is destroyed first, then fresh data is built from the current arrays
    /// and assigned to each instance through World.TerrainGen.
    /// </summary>
    public void ApplyTerrain(GameObject[] terrainInstances)
    {
        DestroyTerrain(terrainInstances);

        BuildTerrainData();

        foreach(var inst in terrainInstances)
        {
            // If World.TerrainGen is this generator, every instance receives the same cached
            // TerrainData.
            World.TerrainGen.ApplyTerrainObject(inst);
        }
    }

    /// <summary>
    /// Applies fixed render settings and the World's material, then points the collider and the
    /// terrain at the same TerrainData so collisions match what is drawn. Requires Terrain and
    /// TerrainCollider components.
    /// </summary>
    private void ApplyTerrainObject(GameObject terrainObject)
    {
        var collider = terrainObject.GetComponent<TerrainCollider>();
        var terrain = terrainObject.GetComponent<Terrain>();

        terrain.materialTemplate = World.TerrainMaterial;
        terrain.treeDistance = 128;
        terrain.treeBillboardDistance = 5;
        terrain.detailObjectDistance = 16;
        terrain.detailObjectDensity = 0.1f;
        terrain.collectDetailPatches = true;
        terrain.treeCrossFadeLength = 10;
        terrain.drawTreesAndFoliage = enableDetails;
        terrain.reflectionProbeUsage = ReflectionProbeUsage.Off;
        terrain.freeUnusedRenderingResources = true;
        terrain.heightmapPixelError = 5;
        terrain.basemapDistance = 200;

        var data = BuildTerrainData();

        collider.terrainData = data;
        terrain.terrainData = data;
    }

    /// <summary>
    /// Links a 3 × 3 block using Unity's SetNeighbors(left, top, right, bottom) order so seams
    /// between neighbours match; outer sides get null. N names the top row and W the left column.
    /// </summary>
    public void StitchTerrains(Terrain terrainNW, Terrain terrainN, Terrain terrainNE, Terrain terrainW, Terrain terrainC, Terrain terrainE, Terrain terrainSW, Terrain terrainS, Terrain terrainSE)
    {
        terrainNW.SetNeighbors(null, null, terrainN, terrainW);
        terrainN.SetNeighbors(terrainNW, null, terrainNE, terrainC);
        terrainNE.SetNeighbors(terrainN, null, null, terrainE);
        terrainW.SetNeighbors(null, terrainNW, terrainC, terrainSW);
        terrainC.SetNeighbors(terrainW, terrainN, terrainE, terrainS);
        terrainE.SetNeighbors(terrainC, terrainNE, null, terrainSE);
        terrainSW.SetNeighbors(null, terrainW, terrainS, null);
        terrainS.SetNeighbors(terrainSW, terrainC, terrainSE, null);
        terrainSE.SetNeighbors(terrainS, terrainE, null, null);
    }
}
