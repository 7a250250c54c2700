/*
 * Builds a procedural island map on a Unity Terrain. It scatters numbered land tile markers
 * outward from the centre, gives every heightmap cell to its nearest marker, and fills the empty
 * space with water tiles. GenerateTerrain must run first because it sizes and clears the shared
 * arrays; it then calls five steps in a fixed order, and each step reads what the earlier ones
 * left in the fields. The border data found between tiles (the walllist arrays, wallExists and
 * wallmap) drives the beach, mineral and height choices, the spawns, the terrain painting, the
 * rock walls and the border objects. Grid cell [i, j] sits at world (x = j, z = i), and heights
 * are scaled by 600 into world y.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// A MonoBehaviour, so it can hold scene references set in the Inspector and can call Instantiate,
/// Destroy and Physics queries. GenerateTerrain is its only public method.
/// </summary>
public class proceduralScript : MonoBehaviour
{
    //tile map
    public Terrain terrain;
    /// <summary>
    /// Parent transform for every land and water tile marker.
    /// </summary>
    public GameObject TileGroup;
    /// <summary>
    /// Only indices 0 to 2 are drawn, through Random.Range(0, 3), so at least three prefabs are
    /// needed, and each needs a CapsuleCollider.
    /// </summary>
    public List<GameObject> rockWalls;
    /// <summary>
    /// Picked uniformly from the whole list; each prefab needs an EnvironmentObjectScript.
    /// </summary>
    public List<GameObject> stones;
    /// <summary>
    /// Indices 0 to 3 are used by the biome rules in insertEnvironmentObjects, so at least four
    /// prefabs are needed, each with an EnvironmentObjectScript.
    /// </summary>
    public List<GameObject> trees;
    /// <summary>
    /// Holds one list per land tile, indexed by tile number minus one, with the stones and trees
    /// whose cell falls on that tile; insertBorderColliderBoxes removes the entries it destroys.
    /// </summary>
    public List<List<GameObject>> environmentObjects = new List<List<GameObject>>();
    /// <summary>
    /// Rock wall objects created on closed-border cells. They are kept apart so that border boxes
    /// reshape them instead of destroying them, and so their colliders can be enlarged once
    /// placement is done.
    /// </summary>
    private List<GameObject> newRockWalls = new List<GameObject>();
    public GameObject borderParticles;
    /// <summary>
    /// Prefab that needs a BoxCollider and a borderBoxScript; one copy is made for every border.
    /// </summary>
    public GameObject borderColliderBox;
    public List<GameObject> TileHighlighterProjectors;
    /// <summary>
    /// Tile marker prefab. It needs a TileScript and a collider on tileLayer, because every tile
    /// lookup here uses Physics.OverlapSphere with tileLayer.
    /// </summary>
    public GameObject tileObj;
    public LayerMask tileLayer;
    /// <summary>
    /// Layer shared by rock walls, stones and trees; it is used both for spacing checks and for
    /// clearing open borders.
    /// </summary>
    public LayerMask RockAndEnvironmentObjectLayer;
    public GameObject waterLevel;
    /// <summary>
    /// Needs a GameManagerScript; it receives the peak tower, player, enemy, bear and wolf tiles.
    /// </summary>
    public GameObject GameManager;
    public GameObject VisualsObejct;
    /// <summary>
    /// Both are set to the heightmap resolution, so the grid is square. Several loops use xSize as
    /// the bound for both axes and rely on that.
    /// </summary>
    public int xSize;
    public int ySize;
    /// <summary>
    /// Scratch values. generateTileMap declares locals with the same names, so of these fields only
    /// l is written, as a random radius, in insertEnvironmentObjects.
    /// </summary>
    int k, l;
    private float highestDistanceFromCenter;
    private float dist;
    /// <summary>
    /// Tile numbers on a shortest open-border route from the player spawn tile to the enemy spawn
    /// tile, start tile first; bears and wolves are kept off it.
    /// </summary>
    public List<int> mainPath;

    /// <summary>
    /// When true, coloured spheres are dropped above the spawn tiles so they can be seen.
    /// </summary>
    private bool DEBUG_SPHERES = false;

    /// <summary>
    /// A fixed offset into Mathf.PerlinNoise, separate from the Random seed. Noise patterns are
    /// therefore the same on every run, while Random choices change.
    /// </summary>
    private int seed = 50;
    /// <summary>
    /// Count of land tiles. Tile numbers 1..numberOfTiles are land, and any higher number belongs
    /// to a water tile created later.
    /// </summary>
    public int numberOfTiles = 30;
    private int numberOfWolfTiles = 6;
    private int numberOfBearTiles = 2;
    /// <summary>
    /// This count includes tile 1, which is always Mineral, so at most three more tiles become
    /// Mineral.
    /// </summary>
    private int numberOfMineralTiles = 4;
    /// <summary>
    /// Height in the terrain's 0–1 heightmap units. Beach tiles sit at this height, water tiles
    /// 0.017 below it, and other land between it and highestTileHeight.
    /// </summary>
    private float beachTileHeight = 0.1f;
    /// <summary>
    /// The edge-ramp smoothing runs rampSize − 1 passes, each with a margin one cell wider than the
    /// last.
    /// </summary>
    private int rampSize = 60;
    /// <summary>
    /// When true, each new tile must lie within 60 units of at least two existing tiles, which
    /// packs the layout instead of letting it trail off in chains.
    /// </summary>
    private bool regularizeMap = true;
    /// <summary>
    /// Heightmap values indexed [i, j] (row = world z, column = world x), written back to the
    /// terrain with SetHeights.
    /// </summary>
    public float[,] pointmap;
    /// <summary>
    /// Owning tile number (1-based) of each grid cell.
    /// </summary>
    public int[,] tilemap;
    /// <summary>
    /// True on cells that lie on a closed border between two tiles; these become cliffs and rock
    /// walls.
    /// </summary>
    private bool[,] wallmap;
    /// <summary>
    /// Per-cell value: 0 for water, 2–4 for the tile's style, 5 for Mineral. The value doubles as
    /// the alphamap layer index.
    /// </summary>
    private int[,] tileStyleMap;
    /// <summary>
    /// Row of each tile centre; the array index is tile number minus one, and tilecentersy holds
    /// the matching column.
    /// </summary>
    public int[] tilecentersx;
    public int[] tilecentersy;
    /// <summary>
    /// Land tiles occupy indices 0..numberOfTiles−1 and water tiles follow them; the capacity of
    /// 500 covers both.
    /// </summary>
    public GameObject[] tiles;
    private float highestTileHeight;
    /// <summary>
    /// Number of used entries in the parallel wall arrays. Entry x describes one border between
    /// tile walllist1[x] and tile walllist2[x]; walllist1 always holds the smaller number, and that
    /// number is always a land tile.
    /// </summary>
    public int walllistLen;
    public int[] walllist1;  // inside tile in wall
    public int[] walllist2;  // other tile in wall
    /// <summary>
    /// Number of grid cells found on that border; the thresholds of 80, 50 and 25 elsewhere treat
    /// it as the border's length.
    /// </summary>
    public int[] walllistSize;
    /// <summary>
    /// True means a closed rock-wall border, false means an open border that can be crossed;
    /// indexed like the walllist arrays.
    /// </summary>
    public bool[] wallExists;
    /// <summary>
    /// While borders are being found these hold the sum of the cell rows and columns; afterwards
    /// they are divided down to the border's mean cell.
    /// </summary>
    public int[] wallcenterx;
    public int[] wallcentery;

    /// <summary>
    /// Entry point. It seeds Random, sizes and clears every shared array, and then runs the
    /// generation steps in a fixed order.
    /// </summary>
    public void GenerateTerrain()
    {
        // Random.Range with int arguments excludes the upper bound, so the seed falls in
        // 1000..9998; once it is logged and applied, every later Random call in this generation
        // follows from it.
        int rSeed = UnityEngine.Random.Range(1000, 9999);
        Debug.Log("Seed: " + rSeed);
        UnityEngine.Random.seed = rSeed;
        xSize = terrain.terrainData.heightmapResolution;
        ySize = terrain.terrainData.heightmapResolution;
        // The values read here are only used for the array's shape, since the loop below zeroes
        // them and generateTileMap overwrites every cell.
        pointmap = terrain.terrainData.GetHeights(0, 0, ySize, xSize);
        tilemap = new int[xSize, ySize]; // area belonging to centers
        wallmap = new bool[xSize, ySize];
        tileStyleMap = new int[xSize, ySize];

        // Fixed capacity of 300 borders. The map must not produce more tile pairs than that.
        walllist1 = new int[300]; // shared wall between tiles list 1
        walllist2 = new int[300]; // shared wall between tiles list 2
        walllistSize = new int[300];
        wallcenterx = new int[300];
        wallcentery = new int[300];
        // The inner bound is xSize as well, which works only because the grid is square.
        for (int i = 0; i < xSize; i++)
        {
            for (int j = 0; j < xSize; j++)
            {
                tilemap[i, j] = 0;
                pointmap[i, j] = 0;
                wallmap[i, j] = false;
            }
        }
        for (int i = 0; i < 300; i++)
        {
            walllistSize[i] = 0;
        }
        //init arrays
        tilecentersx = new int[500];
        tilecentersy = new int[500];
        tiles = new GameObject[500];
        //call tile map generating function
        generateTileMap();
        generateTileSpawns();
        colorAndDetailTerrain();
        insertEnvironmentObjects();
        insertBorderColliderBoxes();
        insertBorderParticles();
    }

    /// <summary>
    /// Places the tile markers and assigns every cell to a tile. It then finds the borders, picks
    /// beach and mineral tiles, opens or closes each border, gives each tile a style and a height,
    /// and writes a smoothed heightmap to the terrain. The locals k and l hold the candidate row
    /// and column while tiles are placed and are reused as scratch later.
    /// </summary>
    private void generateTileMap()
    {
        int i, j, k, l;
        int tileChoice = 0;
        int tilenum = 0;
        // Starts at 2 so the branching test always passes when regularizeMap is false.
        int branching = 2;
        k = xSize / 2;
        l = ySize / 2;
        //tile 0
        tilecentersx[tilenum] = k;
        tilecentersy[tilenum] = l;
        // Markers are placed at world (column, 0, row), which matches the grid convention [i, j] →
        // (x = j, z = i).
        GameObject tile = Instantiate(tileObj, new Vector3(l, 0, k), Quaternion.Euler(0, 0, 0), TileGroup.transform);
        tile.GetComponent<TileScript>().tileNum = tilenum + 1;
        tile.GetComponent<TileScript>().type = "Normal";
        // Tile 1 records itself as its origin; every later tile records its parent's number.
        tile.GetComponent<TileScript>().originatedFrom = 1;
        tile.name = "Tile " + (tilenum + 1);
        tiles[tilenum] = tile;
        tilenum++;
        // choose tiles
        i = 0;
        // Adds numberOfTiles − 1 more tiles, one per outer iteration.
        while (i < numberOfTiles - 1)
        {
            // The first test uses the previous tile's position (k, l). The 32.5 radius keeps tile
            // centres at least that far apart.
            Collider[] closeTiles = Physics.OverlapSphere(new Vector3(l, 0, k), 32.5f, tileLayer); // spawn new tiles some range far from the center
            if (regularizeMap)
            {
                // Counts the existing tiles within 60 units. The retry loop keeps going until this
                // count reaches 2, so a new tile always sits close to two others.
                branching = Physics.OverlapSphere(new Vector3(l, 0, k), 60f, tileLayer).Length;
                if (i == 0)
                {
                    branching = 2; // so it can randomly branch to any tile
                }
            }
            // Retries random candidates until a candidate is at least 32.5 from every tile, lies
            // within rows and columns 150..874, and has at least two tiles within 60.
            while (closeTiles.Length != 0 || k < 150 || k > 874 || l < 150 || l > 874 || branching < 2)
            {
                // Random.Range(2, tilenum) picks a parent index from 2 up to the newest tile. The
                // overrides make tile 2 grow from tile 1 and tile 3 from tile 2, and later tiles
                // only grow from tile 3 or later.
                tileChoice = UnityEngine.Random.Range(2, tilenum);
                if (i == 0 || i == 1)
                {
                    tileChoice = i;
                }
                int angle = UnityEngine.Random.Range(-180, 180);
                if (i == 0)
                {
                    // Tile 2's angle stays within ±60°, so cos is at least 0.5 and its row grows
                    // by about 30 to 89 cells, putting it on the higher-row side of the centre.
                    angle = UnityEngine.Random.Range(-60, 60);
                }
                int radius = UnityEngine.Random.Range(60, 90);
                // Polar offset from the parent: row + cos·r, column + sin·r. For example, a parent
                // at (512, 512) with angle 90 and radius 70 gives a candidate at (512, 582).
                k = tilecentersx[tileChoice] + Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * radius);
                l = tilecentersy[tileChoice] + Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * radius);
                closeTiles = Physics.OverlapSphere(new Vector3(l, 0, k), 40f - 7.5f, tileLayer); // spawn new tiles some range far from the center
                if (regularizeMap)
                {
                    branching = Physics.OverlapSphere(new Vector3(l, 0, k), 60f, tileLayer).Length;
                    if (i == 0)
                    {
                        branching = 2; // so it can randomly branch to any tile
                    }
                }
            }
            //tile
            tilecentersx[tilenum] = k;
            tilecentersy[tilenum] = l;
            tile = Instantiate(tileObj, new Vector3(l, 0, k), Quaternion.Euler(0, 0, 0), TileGroup.transform);
            tile.GetComponent<TileScript>().tileNum = tilenum + 1;
            tile.GetComponent<TileScript>().type = "Normal";
            // The parent link is used later to force the border between parent and child open.
            tile.GetComponent<TileScript>().originatedFrom = tileChoice + 1;
            tile.name = "Tile " + (tilenum + 1);
            tiles[tilenum] = tile;
            tilenum++;
            i++;
        }
        for (i = 3; i < numberOfTiles; i++)
        {
            dist = Vector2.Distance(new Vector2(tilecentersx[0], tilecentersx[0]), new Vector2(tilecentersx[i], tilecentersy[i]));
            if (dist > highestDistanceFromCenter)
            {
                highestDistanceFromCenter = dist;
            }
        }
        // Water tiles go on a 5-cell grid wherever no tile lies within 65 units. Their numbers
        // continue after the land tiles, so any tile number above numberOfTiles is water.
        for(i = 0; i < xSize; i += 5)
        {
            for(j = 0; j < xSize; j += 5)
            {
                Collider[] closeTiles = Physics.OverlapSphere(new Vector3(j, 0, i), 65f, tileLayer);
                if (closeTiles.Length == 0)
                {
                    tile = Instantiate(tileObj, new Vector3(j, 0, i), Quaternion.Euler(0, 0, 0), TileGroup.transform);
                    tile.GetComponent<TileScript>().tileNum = tilenum + 1;
                    tile.name = "Water Tile " + (tilenum + 1);
                    tile.GetComponent<TileScript>().type = "Water";
                    // Water tiles sit 0.017 below beach height.
                    tile.GetComponent<TileScript>().height = beachTileHeight - 0.017f;
                    tiles[tilenum] = tile;
                    tilecentersx[tilenum] = i;
                    tilecentersy[tilenum] = j;
                    tilenum++;
                }
            }
        }
        Vector3 tilePos;
        float shortestDist;
        int shortestDistTile = 1;
        for(i = 0; i < xSize; i++)
        {
            for(j = 0; j < xSize; j++)
            {
                tilePos = new Vector3(j, 0, i);
                // The 7.5 query finds the tile whose centre is at this cell. Centres are at least
                // 32.5 apart, so at most one land tile fits inside it; otherwise a 75 query
                // collects the nearby candidates.
                Collider[] closeTiles = Physics.OverlapSphere(tilePos, 7.5f, tileLayer);
                if(closeTiles.Length == 0)
                {
                    closeTiles = Physics.OverlapSphere(tilePos, 75f, tileLayer);
                }
                // A cell with nothing within 75 is given number numberOfTiles + 1, the first water
                // tile. The 0 written to pointmap is replaced when heights are copied from the
                // tiles further down.
                if (closeTiles.Length == 0)
                {
                    tilemap[i, j] = numberOfTiles + 1;
                    pointmap[i, j] = 0;
                }
                else if (closeTiles.Length == 1)
                {
                    tilemap[i, j] = closeTiles[0].GetComponent<TileScript>().tileNum;
                }
                else
                {
                    // The start value of 999 is larger than the 75 query radius, so the first
                    // candidate always wins the first comparison and shortestDistTile is always
                    // reassigned here.
                    shortestDist = 999f;
                    for(k = 0; k < closeTiles.Length; k++)
                    {
                        if (Vector3.Distance(tilePos, closeTiles[k].transform.position) < shortestDist)
                        {
                            shortestDist = Vector3.Distance(tilePos, closeTiles[k].transform.position);
                            shortestDistTile = k;
                        }
                    }
                    tilemap[i, j] = closeTiles[shortestDistTile].GetComponent<TileScript>().tileNum;
                }
            }
        }
        // A cell is on a border when its left and right neighbours, or its upper and lower
        // neighbours, belong to different tiles. The left/right pair is checked first and wins
        // where both pairs differ.
        for (i = 1; i < xSize - 1; i++)
        {
            for (j = 1; j < ySize - 1; j++)
            {
                if (tilemap[i, j - 1] != tilemap[i, j + 1] || tilemap[i - 1, j] != tilemap[i + 1, j])
                {
                    if (tilemap[i, j - 1] != tilemap[i, j + 1])
                    {
                        k = tilemap[i, j - 1];
                        l = tilemap[i, j + 1];
                    }
                    else
                    {
                        k = tilemap[i - 1, j];
                        l = tilemap[i + 1, j];
                    }
                    // Orders the pair so the smaller number comes first. For example, neighbours 7
                    // and 3 become (3, 7), so each border has one entry whichever side is met
                    // first.
                    if (l < k)
                    {
                        int temp = k;
                        k = l;
                        l = temp;
                    }
                    // Pairs whose smaller number is already a water tile are water-to-water edges
                    // and are not recorded.
                    if (k < numberOfTiles + 1)
                    {
                        bool flag = false;
                        // Linear search for an existing entry. Setting x to walllistLen ends the
                        // loop after a match.
                        for (int x = 0; x < walllistLen; x++)
                        {
                            if (walllist1[x] == k)
                            {
                                if (walllist2[x] == l)
                                {
                                    flag = true; // checks if wall added or not
                                    walllistSize[x]++;
                                    wallcenterx[x] += i;
                                    wallcentery[x] += j;
                                    x = walllistLen;
                                }
                            }
                        }
                        // First cell seen for this pair, so a new entry starts with one cell and
                        // that cell's coordinates as the running sums.
                        if (!flag)
                        {
                            walllist1[walllistLen] = k; // else add the new wall to list
                            walllist2[walllistLen] = l;
                            walllistSize[walllistLen] = 1;
                            wallcenterx[walllistLen] = i;
                            wallcentery[walllistLen] = j;
                            walllistLen++;
                        }
                    }
                }
            }
        }
        // Integer division gives the mean cell. For example, three cells in rows 100, 101 and 102
        // sum to 303, so the centre row is 101.
        for (i = 0; i < walllistLen; i++)
        {
            wallcenterx[i] = wallcenterx[i] / walllistSize[i];
            wallcentery[i] = wallcentery[i] / walllistSize[i];
        }
        // beach generation ------------------------------
        bool isBorderingWithWaterTile;
        bool hasBeachBeforeItAndIsBorderingBeachTile;
        List<int> beachTileList = new List<int>();
        // Tiles 1 and 2 are skipped, so they never become beaches. Tiles are visited in increasing
        // number, so every lower-numbered neighbour has already been decided.
        for (i = 2; i < numberOfTiles; i++)
        {
            isBorderingWithWaterTile = false;
            hasBeachBeforeItAndIsBorderingBeachTile = false;
            for (k = 0; k < walllistLen; k++)
            {
                // This tile is the larger number in the pair. If the smaller neighbour is already
                // a beach, this tile cannot become one.
                if (walllist2[k] == i + 1)
                {
                    if (tiles[walllist1[k] - 1].GetComponent<TileScript>().type == "Beach")
                    {
                        hasBeachBeforeItAndIsBorderingBeachTile = true;
                        break;
                    }
                }
                else if (walllist1[k] == i + 1)
                {
                    // A water neighbour counts only when the shared border is longer than 80
                    // cells.
                    if (walllist2[k] >= numberOfTiles + 1)
                    {
                        if (walllistSize[k] > 80)
                        {
                            isBorderingWithWaterTile = true;
                        }
                    }
                }
            }
            // Because of the check above, no two beach tiles ever share a recorded border.
            if (isBorderingWithWaterTile)
            {
                if (!hasBeachBeforeItAndIsBorderingBeachTile)
                {
                    tiles[i].GetComponent<TileScript>().type = "Beach";
                    beachTileList.Add(i + 1);
                }
            }
        }
        // Decides for each border whether it is open (false) or closed (true).
        wallExists = new bool[walllistLen];
        int[] tilesBorderingBeachList = new int[numberOfTiles];
        int tilesBorderingBeachListSize = 0;
        for (k = 0; k < walllistLen; k++)
        {
            // Borders with water are open for beach tiles, so beaches reach the sea; they are
            // closed for every other land tile.
            if (walllist2[k] >= numberOfTiles + 1)
            {
                if (tiles[walllist1[k] - 1].GetComponent<TileScript>().type == "Beach")
                {
                    wallExists[k] = false;
                }
                else
                {
                    wallExists[k] = true;
                }
            }
            else
            {
                if (walllist1[k] == 1)
                {
                    // Tile 1 is always the smaller number, so it is always walllist1. Only its
                    // border with tile 2 opens, which makes tile 2 the only open way to reach tile
                    // 1.
                    if(walllist2[k] == (walllist1[k] + 1))
                    {
                        wallExists[k] = false;
                    }
                    else
                    {
                        wallExists[k] = true;
                        tilesBorderingBeachList[tilesBorderingBeachListSize] = walllist2[k];
                        tilesBorderingBeachListSize++;
                    }
                }
                else if (tiles[walllist2[k] - 1].GetComponent<TileScript>().originatedFrom == walllist1[k])
                {
                    wallExists[k] = false;
                }
                else if (walllistSize[k] < 50)
                {
                    wallExists[k] = true;
                }
                else
                {
                    if (UnityEngine.Random.Range(0f, 1f) <= 0.4f)
                    {
                        wallExists[k] = true;
                    }
                    else
                    {
                        wallExists[k] = false;
                    }
                }
            }
        }
        // Copies each border into both tiles' TileScript lists. hasBorderWith and wallExistsList
        // are parallel, and water tiles receive entries too.
        for (k = 0; k < walllistLen; k++)
        {
            tiles[walllist1[k] - 1].GetComponent<TileScript>().hasBorderWith.Add(walllist2[k]);
            tiles[walllist2[k] - 1].GetComponent<TileScript>().hasBorderWith.Add(walllist1[k]);
            tiles[walllist1[k] - 1].GetComponent<TileScript>().wallExistsList.Add(wallExists[k]);
            tiles[walllist2[k] - 1].GetComponent<TileScript>().wallExistsList.Add(wallExists[k]);
        }
        bool isBorderingWithMineralAtFarEnd;
        bool isBorderingWithBeach;
        bool isDirectlyWaterSourced;
        int mineralCount = 1;
        // Tile 1 is always Mineral and counts as the first mineral tile.
        tiles[0].GetComponent<TileScript>().type = "Mineral";
        for (i = 1; i < numberOfTiles; i++)
        {
            isBorderingWithMineralAtFarEnd = false;
            isBorderingWithBeach = false;
            isDirectlyWaterSourced = false;
            for (k = 0; k < walllistLen; k++)
            {
                // A tile is disqualified if a lower-numbered Mineral tile shares an open border
                // with it, so open mineral neighbours never form in that direction.
                if (walllist2[k] == i + 1)
                {
                    if (tiles[walllist1[k] - 1].GetComponent<TileScript>().type == "Mineral")
                    {
                        if (wallExists[k] == false)
                        {
                            isBorderingWithMineralAtFarEnd = true;
                            break;
                        }
                    }
                }
                else if (walllist1[k] == i + 1)
                {
                    // Any border with water disqualifies a tile, so beach tiles never become
                    // Mineral.
                    if (walllist2[k] >= numberOfTiles + 1)
                    {
                        isBorderingWithBeach = true;
                        break;
                    }
                }
                // A tile must have at least one closed border to become Mineral.
                if (walllist1[k] == i + 1 || walllist2[k] == i + 1)
                {
                    if (wallExists[k])
                    {
                        isDirectlyWaterSourced = true;
                    }
                }
            }
            if (!isBorderingWithMineralAtFarEnd && !isBorderingWithBeach)
            {
                if (isDirectlyWaterSourced)
                {
                    tiles[i].GetComponent<TileScript>().type = "Mineral";
                    mineralCount++;
                }
            }
            // Ends once the count reaches numberOfMineralTiles, so there are never more than four
            // mineral tiles, tile 1 included.
            if (mineralCount >= numberOfMineralTiles)
            {
                break; // out of the tiles loop
            }
        }
        // Marks closed-border cells, choosing the neighbour pair the same way as the border
        // search, with left/right first. Pairs not in the list, such as water–water pairs, are
        // never marked.
        for (i = 1; i < xSize - 1; i++)
        {
            for (j = 1; j < ySize - 1; j++)
            {
                if (tilemap[i, j - 1] != tilemap[i, j + 1])
                {
                    k = tilemap[i, j - 1];
                    l = tilemap[i, j + 1];
                    if (l < k)
                    {
                        int temp = k;
                        k = l;
                        l = temp;
                    }
                    for (int x = 0; x < walllistLen; x++)
                    {
                        if (walllist1[x] == k)
                        {
                            if (walllist2[x] == l)
                            {
                                if (wallExists[x])
                                {
                                    wallmap[i, j] = true;
                                    x = walllistLen;
                                }
                            }
                        }
                    }
                }
                else if (tilemap[i - 1, j] != tilemap[i + 1, j])
                {
                    k = tilemap[i - 1, j];
                    l = tilemap[i + 1, j];
                    if (l < k)
                    {
                        int temp = k;
                        k = l;
                        l = temp;
                    }
                    for (int x = 0; x < walllistLen; x++)
                    {
                        if (walllist1[x] == k)
                        {
                            if (walllist2[x] == l)
                            {
                                if (wallExists[x])
                                {
                                    wallmap[i, j] = true;
                                    x = walllistLen;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Gives Normal and Beach tiles the style that is least used by their neighbours, so
        // adjacent tiles tend to differ. Tiles are visited in index order, and neighbours further
        // on still hold their TileScript default style.
        for (i = 0; i < numberOfTiles; i++)
        {
            TileScript newTile = tiles[i].GetComponent<TileScript>();
            if (newTile.type.Equals("Normal") || newTile.type.Equals("Beach"))
            {
                // Neighbours only add multiples of 0.5, so the 0.1 and 0.2 offsets keep the three
                // sums from ever being equal, and exactly one of the three branches below always
                // runs.
                float countTileStyle2 = 0.1f;
                float countTileStyle3 = 0f;
                float countTileStyle4 = 0.2f;
                for (j = 0; j < newTile.hasBorderWith.Count; j++)
                {
                    // An open neighbour adds 1 + 0.5 = 1.5 to its style's sum, and a closed one
                    // adds 0.5, so open neighbours weigh three times as much.
                    if (newTile.wallExistsList[j] == false)
                    {
                        if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 2)
                        {
                            countTileStyle2 += 1f;
                        }
                        else if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 3)
                        {
                            countTileStyle3 += 1f;
                        }
                        else if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 4)
                        {
                            countTileStyle4 += 1f;
                        }
                    }
                    if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 2)
                    {
                        countTileStyle2 += 0.5f;
                    }
                    else if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 3)
                    {
                        countTileStyle3 += 0.5f;
                    }
                    else if (tiles[newTile.hasBorderWith[j]-1].GetComponent<TileScript>().style == 4)
                    {
                        countTileStyle4 += 0.5f;
                    }
                }
                // For example, with one open style-3 neighbour and nothing else, the sums are 0.1,
                // 1.5 and 0.2, so the tile gets style 2; with no styled neighbours they are 0.1, 0
                // and 0.2, giving style 3.
                if (countTileStyle2 < countTileStyle3 && countTileStyle2 < countTileStyle4)
                {
                    newTile.style = 2;
                }
                else if (countTileStyle3 < countTileStyle2 && countTileStyle3 < countTileStyle4)
                {
                    newTile.style = 3;
                }
                else if (countTileStyle4 < countTileStyle2 && countTileStyle4 < countTileStyle3)
                {
                    newTile.style = 4;
                }
            }
        }
        // terrain change
        for (i = 0; i < xSize; i++)
        {
            for (j = 0; j < ySize; j++)
            {
                // Converts each cell's owner into a layer index: Mineral → 5, Water → 0, Normal
                // and Beach → their style 2–4.
                if (tiles[tilemap[i, j] - 1].GetComponent<TileScript>().type.Equals("Mineral"))
                {
                    tileStyleMap[i, j] = 5;
                }
                else if (tiles[tilemap[i, j] - 1].GetComponent<TileScript>().type.Equals("Water"))
                {
                    tileStyleMap[i, j] = 0;
                }
                else if (tiles[tilemap[i, j] - 1].GetComponent<TileScript>().type.Equals("Normal"))
                {
                    tileStyleMap[i, j] = tiles[tilemap[i, j] - 1].GetComponent<TileScript>().style;
                }
                else if (tiles[tilemap[i, j] - 1].GetComponent<TileScript>().type.Equals("Beach"))
                {
                    tileStyleMap[i, j] = tiles[tilemap[i, j] - 1].GetComponent<TileScript>().style;
                }
            }
        }
        // The first breadth-first search runs from tile 1 over open borders to set the height of
        // the peak.
        int balance = 0; // mountain/beach side tiles
        int found = 0;
        int rinc = 1;
        int originalRinc = 0;
        int oldRincStartingPoint = 0;
        int oldRincEndingPoint = 1;
        // reachedTiles holds tile numbers in the order they are found. The slice
        // [oldRincStartingPoint, oldRincEndingPoint) is the current ring, and rinc is that ring's
        // depth.
        List<int> reachedTiles = new List<int>();
        reachedTiles.Add(1);
        // Stops when the event below fires, or when a ring adds no new tiles.
        while (found == 0 && oldRincStartingPoint < oldRincEndingPoint)
        {
            for (j = oldRincStartingPoint; j < oldRincEndingPoint; j++)
            {
                for (int u = 0; u < tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith.Count; u++)
                {
                    if (tiles[reachedTiles[j] - 1].GetComponent<TileScript>().wallExistsList[u] == false)
                    {
                        // Water tiles are never expanded, although a beach's open coast can add
                        // them to reachedTiles.
                        if (tiles[reachedTiles[j] - 1].GetComponent<TileScript>().type != "Water")
                        {
                            if (!reachedTiles.Contains(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]))
                            {
                                reachedTiles.Add(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]);
                            }
                            else if (beachTileList.Contains(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]))
                            {
                                if (found == 0)
                                {
                                    originalRinc = rinc;
                                    found = 1;
                                }
                            }
                        }
                    }
                }
                if (found != 0)
                {
                    break;
                }
            }
            // The tiles added during this ring become the next ring.
            oldRincStartingPoint = oldRincEndingPoint;
            oldRincEndingPoint = reachedTiles.Count;
            rinc++;
        }
        // For example, if the event fires at ring 4, the peak height is 0.1 + 4·0.0075 = 0.13. If
        // it never fires, the peak stays at beach height.
        highestTileHeight = beachTileHeight + (originalRinc * 0.0075f);
        tiles[0].GetComponent<TileScript>().height = highestTileHeight; // center tile
        for (i = 1; i < numberOfTiles; i++)
        {
            if (tiles[i].GetComponent<TileScript>().type == "Beach")
            {
                tiles[i].GetComponent<TileScript>().height = beachTileHeight;
            }
            else
            {
                // For every other land tile, a search from that tile records balance, the ring
                // where tile 1 is first seen, and found, the ring where any beach is first seen.
                balance = 0;
                found = 0;
                rinc = 1;
                reachedTiles = new List<int>();
                reachedTiles.Add(i + 1);
                oldRincStartingPoint = 0;
                oldRincEndingPoint = 1;
                while ((found == 0 || balance == 0) && oldRincStartingPoint < oldRincEndingPoint)
                {
                    for (j = oldRincStartingPoint; j < oldRincEndingPoint; j++)
                    {
                        for (int u = 0; u < tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith.Count; u++)
                        {
                            if (tiles[reachedTiles[j] - 1].GetComponent<TileScript>().wallExistsList[u] == false)
                            {
                                if (tiles[reachedTiles[j] - 1].GetComponent<TileScript>().type != "Water")
                                {
                                    if (!reachedTiles.Contains(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]))
                                    {
                                        reachedTiles.Add(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]);
                                    }
                                    // Tile 1 is checked before beaches, so a border to tile 1
                                    // never sets found.
                                    if (tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u] == 1)
                                    {
                                        if (balance == 0)
                                        {
                                            balance = rinc;
                                        }
                                    }
                                    else if (beachTileList.Contains(tiles[reachedTiles[j] - 1].GetComponent<TileScript>().hasBorderWith[u]))
                                    {
                                        if (found == 0)
                                        {
                                            found = rinc;
                                        }
                                    }
                                }
                            }
                        }
                        // Both distances are known, so the ring can stop early; the while
                        // condition then ends the search as well.
                        if (found != 0 && balance != 0)
                        {
                            break;
                        }
                    }
                    oldRincStartingPoint = oldRincEndingPoint;
                    oldRincEndingPoint = reachedTiles.Count;
                    rinc++;
                }
                // Height is interpolated by how far the tile is from beaches relative to the peak.
                // For example, balance 2 and found 3 with a peak of 0.13 give 0.1 + (3/5)·0.03 =
                // 0.118. A tile that reaches tile 1 but no beach keeps found at 0 and gets beach
                // height.
                tiles[i].GetComponent<TileScript>().height = beachTileHeight + ( (found * 1f) / (balance + found)) * (highestTileHeight - beachTileHeight);
            }
        }
        for (i = 0; i < xSize; i++)
        {
            for (j = 0; j < ySize; j++)
            {
                // Land cells take their tile's height. Water cells go a further 0.01 below their
                // water tile, so 0.1 − 0.017 − 0.01 = 0.073.
                if(tilemap[i, j] < (numberOfTiles+1))
                {
                    pointmap[i, j] = tiles[tilemap[i, j] - 1].GetComponent<TileScript>().height;
                }
                else
                {
                    pointmap[i, j] = tiles[tilemap[i, j] - 1].GetComponent<TileScript>().height - 0.01f;
                }
            }
        }
        // Averages each cell with its four direct neighbours, in place, over 59 passes whose
        // margin grows by one cell each time. Wall cells are skipped, so closed borders stay steep
        // cliffs while open borders spread into ramps.
        int ramp = 1;
        k = 1;
        while (k < rampSize)
        {
            for (i = k; i < xSize - k; i++)
            {
                for (j = k; j < xSize - k; j++)
                {
                    if (wallmap[i, j] == false)
                    {
                        pointmap[i, j] = (pointmap[i, j - ramp] + pointmap[i, j + ramp] + pointmap[i - ramp, j] + pointmap[i + ramp, j]) / 4f;
                    }
                }
            }
            k++;
        }
        // Four more passes also cover wall cells, softening the cliff edges slightly.
        for (k = 1; k < 5; k++)
        {
            for (i = k; i < xSize - k; i++)
            {
                for (j = k; j < xSize - k; j++)
                {
                    pointmap[i, j] = (pointmap[i, j - 1] + pointmap[i, j + 1] + pointmap[i - 1, j] + pointmap[i + 1, j]) / 4f;
                }
            }
        }
        terrain.terrainData.SetHeights(0, 0, pointmap);
    }

    /// <summary>
    /// Uses the tile types, borders and heights from generateTileMap to place the peak tower,
    /// player spawn, enemy spawn, bears and wolves, writing each choice to TileScript.spawn and to
    /// GameManagerScript. usedTiles is indexed by tile index, not by tile number.
    /// </summary>
    void generateTileSpawns()
    {
        int i, j;
        bool[] usedTiles = new bool[numberOfTiles];
        int newTile = 0;
        for (i = 0; i < numberOfTiles; i++)
        {
            usedTiles[i] = false;
        }
        // Reserving tiles 1 and 2 keeps bears and wolves off the tower tile and its only open
        // neighbour.
        usedTiles[0] = true;
        usedTiles[1] = true;
        // player tower
        tiles[0].GetComponent<TileScript>().spawn = "Peak Tower";
        GameManager.GetComponent<GameManagerScript>().PeakTowerTile = tiles[0];
        if(DEBUG_SPHERES)
        {
            GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[0], (tiles[0].GetComponent<TileScript>().height * 600) + 5, tilecentersx[0]), Quaternion.Euler(0f, 0f, 0f));
            DEBUG_TILE.transform.localScale = new Vector3(45, 45, 45);
            DEBUG_TILE.GetComponent<Renderer>().material.color = Color.cyan;
        }
        // player spawn
        int farthestTile = 0;
        float dist;
        float farthestTileDist = 0f;
        // The player spawn is the beach tile farthest from tile 1 among those whose centre row is
        // above 512. Tiles 1 and 2 are never beaches, so the loop starts at index 2.
        for (i = 2; i < numberOfTiles; i++)
        {
            if (tiles[i].GetComponent<TileScript>().type == "Beach")
            {
                if (tilecentersx[i] > 512)
                {
                    dist = Vector2.Distance(new Vector2(tilecentersx[i], tilecentersy[i]), new Vector2(tilecentersx[0], tilecentersy[0]));
                    if (dist > farthestTileDist)
                    {
                        farthestTile = i;
                        farthestTileDist = dist;
                    }
                }
            }
        }
        // If no beach qualifies on that side, the farthest beach anywhere is used.
        if (farthestTile == 0)
        {
            farthestTileDist = 0f;
            for (i = 2; i < numberOfTiles; i++)
            {
                if (tiles[i].GetComponent<TileScript>().type == "Beach")
                {
                    dist = Vector2.Distance(new Vector2(tilecentersx[i], tilecentersy[i]), new Vector2(tilecentersx[0], tilecentersy[0]));
                    if (dist > farthestTileDist)
                    {
                        farthestTile = i;
                        farthestTileDist = dist;
                    }
                }
            }
        }
        usedTiles[farthestTile] = true;
        tiles[farthestTile].GetComponent<TileScript>().spawn = "Player Spawn";
        GameManager.GetComponent<GameManagerScript>().PlayerSpawnTile = tiles[farthestTile];
        if(DEBUG_SPHERES)
        {
            GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[farthestTile], (tiles[farthestTile].GetComponent<TileScript>().height * 600) + 5, tilecentersx[farthestTile]), Quaternion.Euler(0f, 0f, 0f));
            DEBUG_TILE.transform.localScale = new Vector3(45, 45, 45);
            DEBUG_TILE.GetComponent<Renderer>().material.color = Color.blue;
        }

        int enemySpawnTile = -1;
        int beachTile;

        List<int> usedTileNumbers;
        List<List<int>> tileList;
        List<int> tileListSub;
        List<List<int>> tileListNew;
        int longestPath = 0;
        // For each beach, finds a shortest open-border route from the player spawn; the beach with
        // the longest such route becomes the enemy spawn.
        for (beachTile = 0; beachTile < numberOfTiles; beachTile++)
        {
            if (tiles[beachTile].GetComponent<TileScript>().type == "Beach")
            {
                mainPath = new List<int>();
                // The start tile is marked used from the beginning, so no path loops back through
                // it.
                usedTileNumbers = new List<int> { farthestTile+1 };
                tileList = new List<List<int>>();
                tileListSub = new List<int>();
                tileListSub.Add(farthestTile+1);
                tileList.Add(tileListSub);
                // Breadth-first search where each entry is a whole path and each pass extends
                // every path by one tile.
                while (tileList.Count > 0)
                {
                    tileListNew = new List<List<int>>();
                    for (i = 0; i < tileList.Count; i++)
                    {
                        newTile = tileList[i][tileList[i].Count - 1];
                        for (j = 0; j < tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith.Count; j++)
                        {
                            if (tiles[newTile - 1].GetComponent<TileScript>().wallExistsList[j] == false)
                            {
                                // Only land tiles are stepped onto, so routes never pass through
                                // water tiles.
                                if (tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j] <= numberOfTiles)
                                {
                                    if (!usedTileNumbers.Contains(tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j]))
                                    {
                                        // Copies the path so that each branch gets its own list.
                                        tileListSub = tileList[i].GetRange(0, tileList[i].Count);
                                        tileListSub.Add(tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j]);
                                        tileListNew.Add(tileListSub);
                                    }
                                }
                            }
                        }
                    }
                    // Tiles are marked used only after the whole ring is built. A tile reached by
                    // two paths in the same ring therefore appears twice, but both paths have the
                    // same length.
                    tileList.Clear();
                    for (i = 0; i < tileListNew.Count; i++)
                    {
                        usedTileNumbers.Add(tileListNew[i][tileListNew[i].Count - 1]);
                        tileList.Add(new List<int>(tileListNew[i].GetRange(0, tileListNew[i].Count)));
                    }
                    // The search stops in the first ring that reaches the beach, so the stored
                    // path is a shortest one. An unreachable beach, or the player's own tile,
                    // leaves mainPath empty.
                    if (usedTileNumbers.Contains(beachTile+1))
                    {
                        bool tempFlag = false;
                        for (i = 0; i < tileList.Count; i++)
                        {
                            if (tileList[i][tileList[i].Count - 1] == (beachTile + 1))
                            {
                                mainPath = tileList[i];
                                tempFlag = true;
                                break;
                            }
                        }
                        if (tempFlag)
                        {
                            break;
                        }
                    }
                }
                // Strictly greater, so on equal lengths the lower-numbered beach is kept. The
                // count includes the start tile; for example, [5, 9, 12] counts 3.
                if (mainPath.Count > longestPath)
                {
                    longestPath = mainPath.Count;
                    enemySpawnTile = beachTile;
                }
            }
        }
        newTile = enemySpawnTile;
        usedTiles[newTile] = true;
        tiles[newTile].GetComponent<TileScript>().spawn = "Enemy Spawn";

        GameManager.GetComponent<GameManagerScript>().EnemySpawnTile = tiles[newTile];
        if(DEBUG_SPHERES)
        {
            GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[newTile], (tiles[newTile].GetComponent<TileScript>().height * 600) + 5, tilecentersx[newTile]), Quaternion.Euler(0f, 0f, 0f));
            DEBUG_TILE.transform.localScale = new Vector3(45, 45, 45);
            DEBUG_TILE.GetComponent<Renderer>().material.color = Color.red;
        }


        // Repeats the search for the chosen enemy tile to keep its route in mainPath. That tile
        // was picked because a route to it exists, so this loop finds it.
        mainPath = new List<int>();
        usedTileNumbers = new List<int>(farthestTile + 1);
        tileList = new List<List<int>>();
        tileListSub = new List<int>();
        tileListSub.Add(farthestTile + 1);
        tileList.Add(tileListSub);
        while (true)
        {
            tileListNew = new List<List<int>>();
            for (i = 0; i < tileList.Count; i++)
            {
                newTile = tileList[i][tileList[i].Count - 1];
                for (j = 0; j < tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith.Count; j++)
                {
                    if (tiles[newTile - 1].GetComponent<TileScript>().wallExistsList[j] == false)
                    {
                        if (tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j] <= numberOfTiles)
                        {
                            if (!usedTileNumbers.Contains(tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j]))
                            {
                                tileListSub = tileList[i].GetRange(0, tileList[i].Count);
                                tileListSub.Add(tiles[newTile - 1].GetComponent<TileScript>().hasBorderWith[j]);
                                tileListNew.Add(tileListSub);
                            }
                        }
                    }
                }
            }
            tileList.Clear();
            for (i = 0; i < tileListNew.Count; i++)
            {
                usedTileNumbers.Add(tileListNew[i][tileListNew[i].Count - 1]);
                tileList.Add(new List<int>(tileListNew[i].GetRange(0, tileListNew[i].Count)));
            }
            if (usedTileNumbers.Contains(enemySpawnTile + 1))
            {
                bool tempFlag = false;
                for (i = 0; i < tileList.Count; i++)
                {
                    if (tileList[i][tileList[i].Count - 1] == (enemySpawnTile + 1))
                    {
                        mainPath = tileList[i];
                        tempFlag = true;
                        break;
                    }
                }
                if (tempFlag)
                {
                    break;
                }
            }
        }

        // Bear candidates must be unused, off mainPath, and have no open border with the player or
        // enemy spawn; mineral tiles are tried first. The list holds tile indices, so mainPath is
        // checked with i + 1.
        List<int> wolfSpawnTilesList = new List<int>();
        for (i = 0; i < numberOfTiles; i++)
        {
            if (!usedTiles[i] && !mainPath.Contains(i + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(farthestTile + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(enemySpawnTile + 1))
            {
                if (tiles[i].GetComponent<TileScript>().type == "Mineral")
                {
                    wolfSpawnTilesList.Add(i);
                }
            }
        }
        // Draws without replacement until the bear count is met or the candidates run out.
        int spawnedBears = 0;
        while (spawnedBears < numberOfBearTiles && wolfSpawnTilesList.Count > 0)
        {
            spawnedBears++;
            newTile = wolfSpawnTilesList[UnityEngine.Random.Range(0, wolfSpawnTilesList.Count)];
            wolfSpawnTilesList.Remove(newTile);

            usedTiles[newTile] = true;
            tiles[newTile].GetComponent<TileScript>().spawn = "Bear Spawn";
            GameManager.GetComponent<GameManagerScript>().BearTiles.Add(tiles[newTile]);

            if (DEBUG_SPHERES)
            {
                GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[newTile], (tiles[newTile].GetComponent<TileScript>().height * 600) + 5, tilecentersx[newTile]), Quaternion.Euler(0f, 0f, 0f));
                DEBUG_TILE.transform.localScale = new Vector3(30, 30, 30);
                DEBUG_TILE.GetComponent<Renderer>().material.color = Color.black;
            }
        }
        // If too few mineral tiles qualified, the remaining bears are drawn from every eligible
        // tile.
        if (spawnedBears < numberOfBearTiles)
        {
            wolfSpawnTilesList = new List<int>();
            for (i = 0; i < numberOfTiles; i++)
            {
                if (!usedTiles[i] && !mainPath.Contains(i + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(farthestTile + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(enemySpawnTile + 1))
                {
                    wolfSpawnTilesList.Add(i);
                }
            }
            while (spawnedBears < numberOfBearTiles && wolfSpawnTilesList.Count > 0)
            {
                spawnedBears++;
                newTile = wolfSpawnTilesList[UnityEngine.Random.Range(0, wolfSpawnTilesList.Count)];
                wolfSpawnTilesList.Remove(newTile);

                usedTiles[newTile] = true;
                tiles[newTile].GetComponent<TileScript>().spawn = "Bear Spawn";
                GameManager.GetComponent<GameManagerScript>().BearTiles.Add(tiles[newTile]);
                if (DEBUG_SPHERES)
                {
                    GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[newTile], (tiles[newTile].GetComponent<TileScript>().height * 600) + 5, tilecentersx[newTile]), Quaternion.Euler(0f, 0f, 0f));
                    DEBUG_TILE.transform.localScale = new Vector3(30, 30, 30);
                    DEBUG_TILE.GetComponent<Renderer>().material.color = Color.black;
                }
            }
        }

        // Wolves are drawn from whatever eligible tiles are left after the bears.
        wolfSpawnTilesList = new List<int>();
        for (i = 0; i < numberOfTiles; i++)
        {
            if (!usedTiles[i] && !mainPath.Contains(i + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(farthestTile + 1) && !tiles[i].GetComponent<TileScript>().hasOpenBorderWith(enemySpawnTile + 1))
            {
                wolfSpawnTilesList.Add(i);
            }
        }
        int spawnedWolves = 0;
        while (spawnedWolves < numberOfWolfTiles && wolfSpawnTilesList.Count > 0)
        {
            spawnedWolves++;
            newTile = wolfSpawnTilesList[UnityEngine.Random.Range(0, wolfSpawnTilesList.Count)];
            wolfSpawnTilesList.Remove(newTile);

            usedTiles[newTile] = true;
            tiles[newTile].GetComponent<TileScript>().spawn = "Wolf Spawn";
            GameManager.GetComponent<GameManagerScript>().WolfTiles.Add(tiles[newTile]);

            if (DEBUG_SPHERES)
            {
                GameObject DEBUG_TILE = Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(tilecentersy[newTile], (tiles[newTile].GetComponent<TileScript>().height * 600) + 5, tilecentersx[newTile]), Quaternion.Euler(0f, 0f, 0f));
                DEBUG_TILE.transform.localScale = new Vector3(30, 30, 30);
                DEBUG_TILE.GetComponent<Renderer>().material.color = Color.grey;
            }
        }
    }

    /// <summary>
    /// Paints the splat map and the grass and plant detail layers. Alphamap cell [2i, 2j] mirrors
    /// grid cell [i, j], the odd cells are filled by interpolation, and every layer is normalised
    /// before writing. The alphamap must be at least 2·xSize − 2 cells on each side, and
    /// detailResolution must not exceed it.
    /// </summary>
    void colorAndDetailTerrain()
    {
        // algorithm to add mountains around the border of tiles and valleys in the center of tiles
        float PERLIN_RANGE = 100f;
        int MOUNTAIN_RANGE = 20;
        float threshold, mountainThreshold;
        // 1/√(20² + 20²) ≈ 0.0354, the inverse of the distance to a corner of the 41×41 mountain
        // window.
        mountainThreshold = 1f / Mathf.Sqrt((MOUNTAIN_RANGE * MOUNTAIN_RANGE) * 2);
        int wwidth, wheight;
        TerrainData terrainData = terrain.terrainData;
        float[,,] alphaMap = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];
        int[,] grassDetail = new int[terrainData.detailResolution, terrainData.detailResolution];
        int[,] grass2Detail = new int[terrainData.detailResolution, terrainData.detailResolution];
        int[,] grass3Detail = new int[terrainData.detailResolution, terrainData.detailResolution];
        int[,] wheatDetail = new int[terrainData.detailResolution, terrainData.detailResolution];
        int[,] grassFlowersDetail = new int[terrainData.detailResolution, terrainData.detailResolution];
        // Gives weight 1 to the cell's own style layer, leaving a 30-cell margin that the border
        // strips fill.
        for (wwidth = 30; wwidth < xSize - 30; wwidth++)
        {
            for (wheight = 30; wheight < ySize - 30; wheight++)
            {
                alphaMap[wwidth*2, wheight*2, tileStyleMap[wwidth,wheight]] += 1f;
            }
        }
        for (wwidth = 30; wwidth < xSize - 30; wwidth++)
        {
            for (wheight = 30; wheight < ySize - 30; wheight++)
            {
                // Classifies the cell: layer 6 for closed-border cells, a pair of layers where two
                // styles meet, or -1 inside a tile.
                int currLayer = -1;
                int otherLayer = -1;
                if (wallmap[wwidth, wheight] == true)
                {
                    currLayer = 6;
                }
                else
                {
                    // Left/right neighbours take priority over up/down, as in the border search.
                    if (tileStyleMap[wwidth, wheight-1] != tileStyleMap[wwidth, wheight+1])
                    {
                        currLayer = tileStyleMap[wwidth, wheight-1];
                        otherLayer = tileStyleMap[wwidth, wheight+1];
                    }
                    else if (tileStyleMap[wwidth - 1, wheight] != tileStyleMap[wwidth + 1, wheight])
                    {
                        currLayer = tileStyleMap[wwidth - 1, wheight];
                        otherLayer = tileStyleMap[wwidth + 1, wheight];
                    }
                    else
                    {
                        currLayer = -1;
                    }
                }
                if (currLayer == 6)
                {
                    //mountain ranges:
                    for (int i = wwidth - MOUNTAIN_RANGE; i <= wwidth + MOUNTAIN_RANGE; i++)
                    {
                        for (int j = wheight - MOUNTAIN_RANGE; j <= wheight + MOUNTAIN_RANGE; j++)
                        {
                            if (tileStyleMap[i, j] != 0)
                            {
                                // Distance minus one, with anything at or below 0 set to 1, so the
                                // wall cell and its direct neighbours share the strongest weight.
                                float distThingy = Vector2.Distance(new Vector2(i, j), new Vector2(wwidth, wheight)) - 1;
                                if (distThingy <= 0f)
                                {
                                    distThingy = 1f;
                                }
                                // Perlin value divided by the distance. For example, noise 0.5 at
                                // distance 5 gives 0.1, which adds (0.1 − 0.0354)·5 ≈ 0.32 of
                                // rock; water cells are skipped.
                                threshold = Mathf.PerlinNoise((float)(i) / xSize * PERLIN_RANGE + seed, (float)(j) / ySize * PERLIN_RANGE + seed)/ distThingy;
                                if (threshold > mountainThreshold)
                                {
                                    alphaMap[i*2, j*2, currLayer] += (threshold - mountainThreshold) * 5;
                                }
                            }
                        }
                    }
                }
                else if (currLayer == 0 || otherLayer == 0)
                {
                    // valley
                    for (int i = wwidth - 20; i <= wwidth + 20; i++)
                    {
                        for (int j = wheight - 20; j <= wheight + 20; j++)
                        {
                            if (tileStyleMap[i, j] != 0)
                            {
                                float distThingy = Vector2.Distance(new Vector2(i, j), new Vector2(wwidth, wheight));
                                if (distThingy <= 1f)
                                {
                                    distThingy = 1f;
                                }
                                threshold = Mathf.PerlinNoise((float)(i) / xSize * PERLIN_RANGE + seed, (float)(j) / ySize * PERLIN_RANGE + seed);
                                // Falls off with the cube of the distance. For example, noise 0.5
                                // at distance 3 gives 75/27 − 0.006 ≈ 2.77, and at distance 20 it
                                // gives 75/8000 − 0.006 ≈ 0.003.
                                threshold = (threshold * 150f / distThingy / distThingy / distThingy) - 0.006f;
                                if (threshold > 0f)
                                {
                                    alphaMap[i * 2, j * 2, 0] += threshold;
                                }
                            }
                        }
                    }
                }
                else if (currLayer != -1)
                {
                    // Blends two land styles within 10 cells. 1/d² − 0.01 stays positive only
                    // below distance 10; distance 2 adds 0.24 to both layers.
                    for (int i = wwidth - 10; i <= wwidth + 10; i++)
                    {
                        for (int j = wheight - 10; j <= wheight + 10; j++)
                        {
                            if (tileStyleMap[i, j] != 0)
                            {
                                float distThingy = Vector2.Distance(new Vector2(i, j), new Vector2(wwidth, wheight));
                                if (distThingy <= 1f)
                                {
                                    distThingy = 1f;
                                }
                                threshold = (1f / distThingy / distThingy) - 0.01f;
                                if (threshold > 0f)
                                {
                                    alphaMap[i * 2, j * 2, currLayer] += threshold;
                                    alphaMap[i * 2, j * 2, otherLayer] += threshold;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Four strips paint a 30-cell frame with layer 1 at weight 1, covering each 2×2 alphamap
        // block; the strips do not overlap.
        for (wwidth = 0; wwidth < 30; wwidth++)
        {
            for (wheight = 0; wheight < ySize-1; wheight++)
            {
                alphaMap[wwidth * 2, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2+1, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2, wheight * 2+1, 1] += 1f;
                alphaMap[wwidth * 2+1, wheight * 2+1, 1] += 1f;
            }
        }
        for (wwidth = xSize - 30; wwidth < xSize - 1; wwidth++)
        {
            for (wheight = 0; wheight < ySize-1; wheight++)
            {
                alphaMap[wwidth * 2, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2 + 1, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2, wheight * 2 + 1, 1] += 1f;
                alphaMap[wwidth * 2 + 1, wheight * 2 + 1, 1] += 1f;
            }
        }
        for (wwidth = 30; wwidth < xSize-30; wwidth++)
        {
            for (wheight = 0; wheight < 30; wheight++)
            {
                alphaMap[wwidth * 2, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2 + 1, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2, wheight * 2 + 1, 1] += 1f;
                alphaMap[wwidth * 2 + 1, wheight * 2 + 1, 1] += 1f;
            }
        }
        for (wwidth = 30; wwidth < xSize-30; wwidth++)
        {
            for (wheight = ySize-30; wheight < ySize-1; wheight++)
            {
                alphaMap[wwidth * 2, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2 + 1, wheight * 2, 1] += 1f;
                alphaMap[wwidth * 2, wheight * 2 + 1, 1] += 1f;
                alphaMap[wwidth * 2+1, wheight * 2+1, 1] += 1f;
            }
        }
        /////////////////////////////////////////////////////////
        for (wwidth = 30; wwidth < xSize-30; wwidth++)
        {
            for (wheight = 30; wheight < ySize - 30; wheight++)
            {
                for (int j = 0; j < terrainData.alphamapLayers - 1; j++)
                {
                    alphaMap[wwidth * 2 + 1, wheight * 2, j] = alphaMap[wwidth * 2, wheight * 2, j] + alphaMap[wwidth * 2 + 2, wheight * 2, j];
                    alphaMap[wwidth * 2, wheight * 2 + 1, j] = alphaMap[wwidth * 2, wheight * 2, j] + alphaMap[wwidth * 2, wheight * 2 + 2, j];
                    alphaMap[wwidth * 2 + 1, wheight * 2 + 1, j] = alphaMap[wwidth * 2, wheight * 2, j] + alphaMap[wwidth * 2 + 2, wheight * 2 + 2, j];
                }
            }
        }
        // Divides every layer by the cell's total so the weights sum to 1. This uses an
        // alphamap-cell margin of 30, which is half as wide in grid cells.
        for (wwidth = 30; wwidth < terrainData.alphamapWidth-30; wwidth++)
        {
            for (wheight = 30; wheight < terrainData.alphamapWidth - 30; wheight++)
            {
                float totalValue = 0f;
                for (int k = 0; k < terrainData.alphamapLayers; k++)
                {
                    totalValue += alphaMap[wwidth, wheight, k];
                }
                for (int k = 0; k < terrainData.alphamapLayers; k++)
                {
                    alphaMap[wwidth, wheight, k] = alphaMap[wwidth, wheight, k] / totalValue;
                }
            }
        }
        // Finally assign the new splatmap to the terrainData:
        terrainData.SetAlphamaps(0, 0, alphaMap);

        // detailing
        for (wwidth = 0; wwidth < terrainData.detailResolution;  wwidth++)
        {
            for (wheight = 0; wheight < terrainData.detailResolution; wheight++)
            {
                grassDetail[wwidth, wheight] = (int)(alphaMap[wwidth, wheight, 2] * 5);
                grass2Detail[wwidth, wheight] = (int)(alphaMap[wwidth, wheight, 3] * 4);
                // The +400 offset samples a different part of the noise, so this extra grass on
                // mineral ground does not line up with the wheat and flower patches.
                threshold = Mathf.PerlinNoise((float)(wwidth) / xSize * PERLIN_RANGE + seed + 400, (float)(wheight) / ySize * PERLIN_RANGE + seed + 400) * alphaMap[wwidth, wheight, 5];
                if (threshold > 0.7f)
                {
                    grass2Detail[wwidth, wheight] = (int)(threshold * 5f);
                }
                grass3Detail[wwidth, wheight] = (int)(alphaMap[wwidth, wheight, 4] * 3);
                threshold = Mathf.PerlinNoise((float)(wwidth) / xSize * PERLIN_RANGE + seed, (float)(wheight) / ySize * PERLIN_RANGE + seed) * alphaMap[wwidth, wheight, 2];
                if (threshold > 0.8f)
                {
                    wheatDetail[wwidth, wheight] = (int)(threshold * 5f);
                }
                threshold = Mathf.PerlinNoise((float)(wwidth) / xSize * PERLIN_RANGE + seed, (float)(wheight) / ySize * PERLIN_RANGE + seed) * (alphaMap[wwidth, wheight, 4] + alphaMap[wwidth, wheight, 5]);
                // (int)(t·2 − 0.5) is 0 until t reaches 0.75, so flowers only appear where the
                // product is at least that; t = 0.9 gives 1.
                if (threshold > 0.5f)
                {
                    grassFlowersDetail[wwidth, wheight] = (int)(threshold * 2 - 0.5f);
                }
            }
        }
        terrainData.SetDetailLayer(0, 0, 0, grassDetail);
        terrainData.SetDetailLayer(0, 0, 1, grass2Detail);
        terrainData.SetDetailLayer(0, 0, 2, grass3Detail);
        terrainData.SetDetailLayer(0, 0, 3, wheatDetail);
        terrainData.SetDetailLayer(0, 0, 4, grassFlowersDetail);
    }

    /// <summary>
    /// Places rock walls on closed borders, stones on walls, coasts and mineral ground, and trees
    /// by biome. Each stone and tree is recorded with its land tile. Runs after
    /// colorAndDetailTerrain because it reads the painted alphamap back.
    /// </summary>
    void insertEnvironmentObjects()
    {
        // insert enviornment inside tiles
        float enviornmentNoiseThreshold;
        float rockThreshold = 0.03f;
        float stoneThreshold = 0.05f;
        float forestThreshold = 0.4f;
        int spotI;
        int rockCount = 1;
        int treeCount = 1;
        int spotJ = 1;
        int highestI = 1;
        int highestJ = 1;
        int randomAngle;
        GameObject newEnvironmentObject;
        float tempFloat;
        float lowestHeight;
        float highestHeight;
        // These are the normalised weights written by SetAlphamaps, indexed at twice the grid
        // resolution.
        float[,,] alphaMap = terrain.terrainData.GetAlphamaps(0, 0, terrain.terrainData.alphamapWidth, terrain.terrainData.alphamapHeight);

        // One list per land tile, added to whatever the field already holds.
        for (int i = 0; i < numberOfTiles; i++)
        {
            environmentObjects.Add(new List<GameObject>());
        }

        for (int i = 1; i < xSize - 1; i++)
        {
            for (int j = 1; j < ySize - 1; j++)
            {
                if (wallmap[i, j] == true)
                {
                    // Skips the cell if a rock or object already lies within 1 unit of its surface
                    // point (height × 600); this check is what spaces the rocks along a wall.
                    if (Physics.OverlapSphere(new Vector3(j, pointmap[i,j] * 600, i), 1f, RockAndEnvironmentObjectLayer).Length == 0)
                    {
                        lowestHeight = 999999f;
                        highestHeight = -1f;
                        // Samples 36 points on a radius-6 circle, every 10°, to find the lowest
                        // and highest ground and where the high point is.
                        for (int degree = -180; degree < 180; degree += 10)
                        {
                            tempFloat = pointmap[Mathf.RoundToInt(i + Mathf.Cos(degree * Mathf.Deg2Rad) * 6), Mathf.RoundToInt(j + Mathf.Sin(degree * Mathf.Deg2Rad) * 6)];
                            if (tempFloat < lowestHeight)
                            {
                                lowestHeight = tempFloat;
                            }
                            if (tempFloat > highestHeight)
                            {
                                highestHeight = tempFloat;
                                highestI = Mathf.RoundToInt(i + Mathf.Cos(degree * Mathf.Deg2Rad) * 6);
                                highestJ = Mathf.RoundToInt(j + Mathf.Sin(degree * Mathf.Deg2Rad) * 6);
                            }
                        }
                        // A rise above 0.04 heightmap units, which is 24 world units at ×600, gets
                        // a second rock on the upper side.
                        if (highestHeight - lowestHeight > 0.04f)
                        {
                            // The base rock sits at the low point. For example, a rise of 0.05
                            // scales its height by 0.4 + 0.4 = 0.8 of the random size and gives a
                            // collider radius of 7 − 2 = 5.
                            newEnvironmentObject = Instantiate(rockWalls[UnityEngine.Random.Range(0, 3)], new Vector3(j, lowestHeight * 600, i), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                            tempFloat = UnityEngine.Random.Range(0.8f, 1f);
                            newEnvironmentObject.transform.localScale = new Vector3(tempFloat * 0.8f, tempFloat * (0.4f + ((highestHeight - lowestHeight) * 8)), tempFloat * 0.8f);
                            newEnvironmentObject.GetComponent<CapsuleCollider>().radius = 7f - ((highestHeight - lowestHeight) * 40f);
                            newEnvironmentObject.name = "RockWall" + rockCount;
                            newRockWalls.Add(newEnvironmentObject);
                            rockCount++;
                            // A smaller rock is placed two thirds of the way up, at the high
                            // sample point; its collider radius of 0 stops it from blocking later
                            // placement.
                            newEnvironmentObject = Instantiate(rockWalls[UnityEngine.Random.Range(0, 3)], new Vector3(highestJ, (lowestHeight + ((highestHeight - lowestHeight) * 2f / 3f)) * 600, highestI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                            tempFloat = UnityEngine.Random.Range(0.4f, 0.45f);
                            newEnvironmentObject.transform.localScale = new Vector3(tempFloat * 1.2f, tempFloat * (0.7f + ((highestHeight - lowestHeight) * 8)), tempFloat * 1.2f);
                            newEnvironmentObject.GetComponent<CapsuleCollider>().radius = 0f;
                            newEnvironmentObject.name = "RockWall" + rockCount;
                            newRockWalls.Add(newEnvironmentObject);
                            rockCount++;
                        }
                        else
                        {
                            // On gentler slopes one rock is enough, scaled a little more by the
                            // rise.
                            newEnvironmentObject = Instantiate(rockWalls[UnityEngine.Random.Range(0, 3)], new Vector3(j, lowestHeight * 600, i), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                            tempFloat = UnityEngine.Random.Range(0.8f, 1f);
                            newEnvironmentObject.transform.localScale = new Vector3(tempFloat * 0.6f, tempFloat * (0.4f + ((highestHeight - lowestHeight) * 10)), tempFloat * 0.6f);
                            newEnvironmentObject.GetComponent<CapsuleCollider>().radius = 7f - ((highestHeight - lowestHeight) * 40f);
                            newEnvironmentObject.name = "RockWall" + rockCount;
                            newRockWalls.Add(newEnvironmentObject);
                            rockCount++;
                        }
                    }
                }
            }
        }
        for (int i = 1; i < xSize - 1; i++)
        {
            for (int j = 1; j < ySize - 1; j++)
            {
                enviornmentNoiseThreshold = rockThreshold;
                bool flag = false;
                // Wall cells get a 0.3 chance of a stone and land–water coast cells a 0.03 chance;
                // other cells get none.
                if (wallmap[i, j] == true)
                {
                    flag = true;
                    enviornmentNoiseThreshold = rockThreshold * 10f;
                }
                else
                {
                    // Rows are checked first, then columns; exactly one side must be a land tile
                    // number and the other a water number.
                    if (tilemap[i-1, j] != tilemap[i+1, j])
                    {
                        if (tilemap[i - 1, j] <= numberOfTiles && tilemap[i + 1, j] > numberOfTiles)
                        {
                            flag = true;
                        }
                        else if (tilemap[i - 1, j] > numberOfTiles && tilemap[i + 1, j] <= numberOfTiles)
                        {                      
                            flag = true;
                        }
                    }
                    else if (tilemap[i, j-1] != tilemap[i, j+1])
                    {
                        if (tilemap[i, j - 1] <= numberOfTiles && tilemap[i, j + 1] > numberOfTiles)
                        {
                            flag = true;
                        }
                        else if (tilemap[i, j - 1] > numberOfTiles && tilemap[i, j + 1] <= numberOfTiles)
                        {
                            flag = true;
                        }
                    }

                }
                if(flag == true)
                {
                    if (UnityEngine.Random.Range(0f, 1f) < enviornmentNoiseThreshold)
                    {
                        randomAngle = UnityEngine.Random.Range(-180, 180);
                        // Uses the field l as a random radius of 8 to 11 cells, pushing the stone
                        // off the border line.
                        l = UnityEngine.Random.Range(8, 12);
                        spotI = Mathf.RoundToInt(i + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * l);
                        spotJ = Mathf.RoundToInt(j + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * l);
                        // Needs 4 units of clearance from other rocks, stones and trees.
                        if (Physics.OverlapSphere(new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), 4f, RockAndEnvironmentObjectLayer).Length == 0)
                        {
                            newEnvironmentObject = Instantiate(stones[UnityEngine.Random.Range(0, stones.Count)], new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                            tempFloat = UnityEngine.Random.Range(1f, 1.2f);
                            newEnvironmentObject.transform.localScale = new Vector3(tempFloat, tempFloat, tempFloat);
                            newEnvironmentObject.name = "stone" + rockCount;
                            // Stones on land are listed under their tile (number minus one), so
                            // border boxes can remove them later; others get tile -1.
                            if (tilemap[spotI, spotJ] <= numberOfTiles)
                            {
                                environmentObjects[tilemap[spotI, spotJ]-1].Add(newEnvironmentObject);
                                newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = tilemap[spotI, spotJ];
                            }
                            else
                            {
                                newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = -1; // not part of any tile, could be water or a tile that is part of a different tile group that is not connected to the peak tower or player spawn.
                            }
                            rockCount++;
                        }
                    }
                }
            }
        }
        // Trees are tried every 5 cells, using coarser noise (×30) to make patches; only noise
        // between 0.3 and forestThreshold grows trees on styles 2 to 4.
        for (int i = 1; i < xSize - 1; i+=5)
        {
            for (int j = 1; j < ySize - 1; j+=5)
            {
                enviornmentNoiseThreshold = Mathf.PerlinNoise((float)(i) / xSize * 30f + seed, (float)(j) / ySize * 30f + seed);
                if (enviornmentNoiseThreshold > 0.3f)
                {
                    if (tileStyleMap[i, j] == 2) // evergreen forest biome
                    {
                        if (enviornmentNoiseThreshold < forestThreshold)
                        {
                            randomAngle = UnityEngine.Random.Range(-180, 180);
                            l = UnityEngine.Random.Range(1, 5);
                            spotI = Mathf.RoundToInt(i + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * l);
                            spotJ = Mathf.RoundToInt(j + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * l);
                            // Skips any spot with a layer-0 weight, which keeps trees off water
                            // and valley edges.
                            if (alphaMap[spotI * 2, spotJ * 2, 0] == 0f)
                            {
                                // Style 2 picks tree 0 with 80% chance, tree 1 with 10% (0.2 ×
                                // 0.5) and tree 2 with 10%.
                                if (UnityEngine.Random.Range(0f, 1f) < 0.8f)
                                {
                                    highestI = 0;
                                }
                                else if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                                {
                                    highestI = 1;
                                }
                                else
                                {
                                    highestI = 2;
                                }

                                // Clearance 10/(4·noise) is about 6.3 to 8.3 units for noise
                                // 0.3–0.4, so this biome is the densest.
                                if (Physics.OverlapSphere(new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), 10f / (enviornmentNoiseThreshold * 4), RockAndEnvironmentObjectLayer).Length == 0)
                                {
                                    tempFloat = UnityEngine.Random.Range(0.1f, 0.2f);
                                    newEnvironmentObject = Instantiate(trees[highestI], new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                                    newEnvironmentObject.transform.localScale = new Vector3(tempFloat, tempFloat * 1.5f, tempFloat);
                                    newEnvironmentObject.name = "tree" + treeCount;
                                    if (tilemap[spotI, spotJ] <= numberOfTiles)
                                    {
                                        environmentObjects[tilemap[spotI, spotJ] - 1].Add(newEnvironmentObject);
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = tilemap[spotI, spotJ];
                                    }
                                    else
                                    {
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = -1; // not part of any tile, could be water or a tile that is part of a different tile group that is not connected to the peak tower or player spawn.
                                    }
                                    treeCount++;
                                }
                            }
                        }
                    }
                    else if (tileStyleMap[i, j] == 3) // wheat biome
                    {
                        if (enviornmentNoiseThreshold < forestThreshold)
                        {
                            randomAngle = UnityEngine.Random.Range(-180, 180);
                            l = UnityEngine.Random.Range(1, 5);
                            spotI = Mathf.RoundToInt(i + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * l);
                            spotJ = Mathf.RoundToInt(j + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * l);
                            if (alphaMap[spotI * 2, spotJ * 2, 0] == 0f)
                            {
                                if (UnityEngine.Random.Range(0f, 1f) < 0.7f)
                                {
                                    highestI = 0;
                                }
                                else
                                {
                                    highestI = 3;
                                }
                                // Clearance 10/(2·noise) is about 12.5 to 16.7 units.
                                if (Physics.OverlapSphere(new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), 10f / (enviornmentNoiseThreshold * 2), RockAndEnvironmentObjectLayer).Length == 0)
                                {
                                    tempFloat = UnityEngine.Random.Range(0.1f, 0.2f);
                                    newEnvironmentObject = Instantiate(trees[highestI], new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                                    newEnvironmentObject.transform.localScale = new Vector3(tempFloat, tempFloat * 1.5f, tempFloat);
                                    newEnvironmentObject.name = "tree" + treeCount;
                                    if (tilemap[spotI, spotJ] <= numberOfTiles)
                                    {
                                        environmentObjects[tilemap[spotI, spotJ] - 1].Add(newEnvironmentObject);
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = tilemap[spotI, spotJ];
                                    }
                                    else
                                    {
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = -1; // not part of any tile, could be water or a tile that is part of a different tile group that is not connected to the peak tower or player spawn.
                                    }
                                    treeCount++;
                                }
                            }
                        }
                    }
                    else if (tileStyleMap[i, j] == 4) // apple and oak forest biome
                    {
                        if (enviornmentNoiseThreshold < forestThreshold)
                        {
                            randomAngle = UnityEngine.Random.Range(-180, 180);
                            l = UnityEngine.Random.Range(1, 5);
                            spotI = Mathf.RoundToInt(i + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * l);
                            spotJ = Mathf.RoundToInt(j + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * l);
                            if (alphaMap[spotI * 2, spotJ * 2, 0] == 0f)
                            {
                                // Trees 1 and 2 each have a 40% chance and tree 3 a 20% chance.
                                if (UnityEngine.Random.Range(0f, 1f) < 0.8f)
                                {
                                    if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                                    {
                                        highestI = 1;
                                    }
                                    else
                                    {
                                        highestI = 2;
                                    }
                                }
                                else
                                {
                                    highestI = 3;
                                }
                                // Clearance 10/noise is about 25 to 33 units, the sparsest of the
                                // three biomes.
                                if (Physics.OverlapSphere(new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), 10f / (enviornmentNoiseThreshold), RockAndEnvironmentObjectLayer).Length == 0)
                                {
                                    tempFloat = UnityEngine.Random.Range(0.1f, 0.2f);
                                    newEnvironmentObject = Instantiate(trees[highestI], new Vector3(spotJ, pointmap[spotI, spotJ] * 600, spotI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                                    newEnvironmentObject.transform.localScale = new Vector3(tempFloat, tempFloat * 1.5f, tempFloat);
                                    newEnvironmentObject.name = "tree" + treeCount;
                                    if (tilemap[spotI, spotJ] <= numberOfTiles)
                                    {
                                        environmentObjects[tilemap[spotI, spotJ] - 1].Add(newEnvironmentObject);
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = tilemap[spotI, spotJ];
                                    }
                                    else
                                    {
                                        newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = -1; // not part of any tile, could be water or a tile that is part of a different tile group that is not connected to the peak tower or player spawn.
                                    }
                                    treeCount++;
                                }
                            }
                        }
                    }
                    else if (tileStyleMap[i, j] == 5) // mountian
                    {
                        // On mineral ground the noise only gates entry. A fresh roll below 0.05
                        // places a stone 0.5 units above the ground, with no clearance check.
                        enviornmentNoiseThreshold = UnityEngine.Random.Range(0f, 1f);
                        if (enviornmentNoiseThreshold < stoneThreshold)
                        {
                            randomAngle = UnityEngine.Random.Range(-180, 180);
                            l = UnityEngine.Random.Range(1, 5);
                            spotI = Mathf.RoundToInt(i + Mathf.Cos(randomAngle * Mathf.Deg2Rad) * l);
                            spotJ = Mathf.RoundToInt(j + Mathf.Sin(randomAngle * Mathf.Deg2Rad) * l);
                            newEnvironmentObject = Instantiate(stones[UnityEngine.Random.Range(0, stones.Count)], new Vector3(spotJ, (pointmap[spotI, spotJ] * 600) + 0.5f, spotI), Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), VisualsObejct.transform);
                            tempFloat = UnityEngine.Random.Range(0.5f, 1f);
                            newEnvironmentObject.transform.localScale = new Vector3(tempFloat, tempFloat * 1.5f, tempFloat);
                            newEnvironmentObject.name = "stone" + rockCount;
                            if (tilemap[spotI, spotJ] <= numberOfTiles)
                            {
                                environmentObjects[tilemap[spotI, spotJ] - 1].Add(newEnvironmentObject);
                                newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = tilemap[spotI, spotJ];
                            }
                            else
                            {
                                newEnvironmentObject.GetComponent<EnvironmentObjectScript>().tile = -1; // not part of any tile, could be water or a tile that is part of a different tile group that is not connected to the peak tower or player spawn.
                            }
                            rockCount++;
                        }
                    }
                }
            }
        }
        // Radii are enlarged only after every stone and tree is placed, so the smaller radii
        // governed spacing, and the border box queries that follow see the larger ones.
        for (int i = 0; i < newRockWalls.Count; i++)
        {
            newRockWalls[i].GetComponent<CapsuleCollider>().radius = newRockWalls[i].GetComponent<CapsuleCollider>().radius * 2.5f;
        }
    }


    /// <summary>
    /// Puts a trigger box on every border, labels it RockWall, Beach or Open, and registers it with
    /// both tiles. Along open borders it clears or reshapes the objects in the way.
    /// </summary>
    void insertBorderColliderBoxes()
    {
        int i, j;
        for (i = 0; i < walllistLen; i++) // border collider box
        {
            // Ends with tileHeight1 as the lower of the two tile heights and tileHeight2 as their
            // absolute difference.
            float tileHeight1 = tiles[walllist1[i] - 1].GetComponent<TileScript>().height;
            float tileHeight2 = tiles[walllist2[i] - 1].GetComponent<TileScript>().height - tiles[walllist1[i] - 1].GetComponent<TileScript>().height;
            if ((tiles[walllist2[i] - 1].GetComponent<TileScript>().height) < tileHeight1)
            {
                tileHeight1 = tiles[walllist2[i] - 1].GetComponent<TileScript>().height;
                tileHeight2 = -tileHeight2;
            }
            float borderAngle;
            // Euler Y by this angle turns the box's local z toward tile walllist1's centre as seen
            // from walllist2's. Nearest-centre borders run across that line, so the box's local x
            // lies along the border.
            borderAngle = (float)System.Math.Atan2(tilecentersy[walllist1[i] - 1] - tilecentersy[walllist2[i] - 1], tilecentersx[walllist1[i] - 1] - tilecentersx[walllist2[i] - 1]) * Mathf.Rad2Deg;
            // For example, heights 0.1 and 0.13 give 0.03·500 + 0.1·600 = 75, a little below the
            // higher side's 78.
            GameObject newObject = Instantiate(borderColliderBox, new Vector3(wallcentery[i], (tileHeight2 * 500) + (tileHeight1 * 600), wallcenterx[i]), Quaternion.Euler(0f, borderAngle, 0f), VisualsObejct.transform);
            // Width is a third of the border's cell count, so a 90-cell border gives a 30-unit
            // box.
            newObject.GetComponent<BoxCollider>().size = new Vector3(walllistSize[i] / 3f, 10f, 2);
            if (wallExists[i])
            {
                newObject.name = "RockWallBorder" + i;
                newObject.GetComponent<borderBoxScript>().type = "RockWall";
            }
            else
            {
                // An open border whose larger number is water is a beach coast.
                if (walllist2[i] > numberOfTiles)
                {
                    newObject.name = "BeachBorder" + i;
                    newObject.GetComponent<borderBoxScript>().type = "Beach";
                }
                else
                {
                    newObject.name = "OpenBorder" + i;
                    newObject.GetComponent<borderBoxScript>().type = "Open";
                }
            }
            newObject.GetComponent<borderBoxScript>().tile1 = walllist1[i];
            newObject.GetComponent<borderBoxScript>().tile2 = walllist2[i];

            tiles[walllist1[i] - 1].GetComponent<TileScript>().borderBoxes.Add(newObject);
            tiles[walllist2[i] - 1].GetComponent<TileScript>().borderBoxes.Add(newObject);

            if (newObject.GetComponent<borderBoxScript>().type == "Open")
            {
                // OverlapBox takes half extents, so the query reaches 0.8 of the box width to each
                // side and twice its depth.
                Collider[] rockWallsToBeRemoved = Physics.OverlapBox(newObject.transform.position, new Vector3(newObject.GetComponent<BoxCollider>().size.x * 0.8f, newObject.GetComponent<BoxCollider>().size.y, newObject.GetComponent<BoxCollider>().size.z * 2f), newObject.transform.rotation, RockAndEnvironmentObjectLayer);
                if (rockWallsToBeRemoved.Length != 0)
                {
                    for(j = 0; j < rockWallsToBeRemoved.Length; j++)
                    {
                        if (newRockWalls.Contains(rockWallsToBeRemoved[j].gameObject))
                        {
                            // Only on openings narrower than 25 units (fewer than 75 cells) are
                            // rock walls turned to face the border centre and thinned to 0.6
                            // depth; wider openings leave them as they are.
                            if (newObject.GetComponent<BoxCollider>().size.x < 25f)
                            {
                                rockWallsToBeRemoved[j].name = rockWallsToBeRemoved[j].name + " CHANGED BY " + newObject.name;
                                rockWallsToBeRemoved[j].transform.LookAt(new Vector3(wallcentery[i], rockWallsToBeRemoved[j].transform.position.y, wallcenterx[i]));
                                rockWallsToBeRemoved[j].transform.localScale = new Vector3(rockWallsToBeRemoved[j].transform.localScale.x, rockWallsToBeRemoved[j].transform.localScale.y, rockWallsToBeRemoved[j].transform.localScale.z * 0.6f);
                            }
                        }
                        else
                        {
                            // Objects sit at world (x = column, z = row), so the tilemap lookup
                            // uses [z, x].
                            if(tilemap[(int)rockWallsToBeRemoved[j].transform.position.z, (int)rockWallsToBeRemoved[j].transform.position.x] <= numberOfTiles)
                            {
                                environmentObjects[tilemap[(int)rockWallsToBeRemoved[j].transform.position.z, (int)rockWallsToBeRemoved[j].transform.position.x]-1].Remove(rockWallsToBeRemoved[j].gameObject);
                            }
                            // Destroy only takes effect at the end of the frame, so a later box in
                            // this loop can still find the same object.
                            Destroy(rockWallsToBeRemoved[j].gameObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a selection particle effect on each border longer than 50 cells and gives both tiles a
    /// reference and a facing angle for it.
    /// </summary>
    void insertBorderParticles()
    {
        int i;
        for (i = 0; i < walllistLen; i++)
        {
            if (walllistSize[i] > 50)
            {
                float tileHeight1 = tiles[walllist1[i] - 1].GetComponent<TileScript>().height;
                float tileHeight2 = tiles[walllist2[i] - 1].GetComponent<TileScript>().height - tiles[walllist1[i] - 1].GetComponent<TileScript>().height;
                if ((tiles[walllist2[i] - 1].GetComponent<TileScript>().height) < tileHeight1)
                {
                    tileHeight1 = tiles[walllist2[i] - 1].GetComponent<TileScript>().height;
                    tileHeight2 = -tileHeight2;
                }
                float borderAngle;
                borderAngle = (float)System.Math.Atan2(tilecentersy[walllist1[i] - 1] - tilecentersy[walllist2[i] - 1], tilecentersx[walllist1[i] - 1] - tilecentersx[walllist2[i] - 1]) * Mathf.Rad2Deg;
                // Uses the same position and angle as the collider boxes. The parent is found by
                // the scene name "TileHighlighters", so that object must exist.
                GameObject newObject = Instantiate(borderParticles, new Vector3(wallcentery[i], (tileHeight2 * 500) + (tileHeight1 * 600), wallcenterx[i]), Quaternion.Euler(0f, borderAngle, 0f), GameObject.Find("TileHighlighters").transform);
                // Both scale and emission grow with the border length. For example, 100 cells
                // gives a scale of 0.5 and 4 particles per second.
                newObject.transform.localScale = new Vector3(walllistSize[i] / 200f, 1, walllistSize[i] / 200f);
                newObject.GetComponent<ParticleSystem>().emissionRate = walllistSize[i] / 25f;
                tiles[walllist1[i] - 1].GetComponent<TileScript>().borderSelectionParticles.Add(newObject);
                tiles[walllist2[i] - 1].GetComponent<TileScript>().borderSelectionParticles.Add(newObject);
                tiles[walllist1[i] - 1].GetComponent<TileScript>().borderSelectionParticlesRotation.Add(borderAngle);
                // The angle's forward points from walllist2 toward walllist1, so adding 180° gives
                // the second tile the opposite facing, toward itself.
                tiles[walllist2[i] - 1].GetComponent<TileScript>().borderSelectionParticlesRotation.Add(borderAngle + 180f);
            }
        }
    }
}
