/*
 * Once at start, links nine terrains laid out as a 3×3 grid around the centre tile, so their edges
 * join.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class TerrainStitcher : MonoBehaviour
{
    public Terrain TerrainC;
    public Terrain TerrainNW;
    public Terrain TerrainN;
    public Terrain TerrainNE;
    public Terrain TerrainW;
    public Terrain TerrainE;
    public Terrain TerrainSW;
    public Terrain TerrainS;
    public Terrain TerrainSE;

    void Start()
    {
        // SetNeighbors takes left, top, right, bottom; edge tiles pass null where the grid ends,
        // e.g. the north-west corner has only N to its right and W below.
        TerrainNW.SetNeighbors(null, null, TerrainN, TerrainW);
        TerrainN.SetNeighbors(TerrainNW, null, TerrainNE, TerrainC);
        TerrainNE.SetNeighbors(TerrainN, null, null, TerrainE);
        TerrainW.SetNeighbors(null, TerrainNW, TerrainC, TerrainSW);
        TerrainC.SetNeighbors(TerrainW, TerrainN, TerrainE, TerrainS);
        TerrainE.SetNeighbors(TerrainC, TerrainNE, null, TerrainSE);
        TerrainSW.SetNeighbors(null, TerrainW, TerrainS, null);
        TerrainS.SetNeighbors(TerrainSW, TerrainC, TerrainSE, null);
        TerrainSE.SetNeighbors(TerrainS, TerrainE, null, null);
    }
}
