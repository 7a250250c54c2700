/*
 * Runs a prospecting unit's own task loop. When idle on a tile, it searches outward for the
 * nearest tile its faction has not fully prospected, walks there, raises that tile's faction-wide
 * progress over time, and earns expedition XP at 100. Tile numbers are 1-based, while the faction
 * and terrain lists are indexed by number minus one. The search expands in rings of bordering
 * tiles: it takes the first ring holding any usable tile and, within that ring, the shortest
 * navmesh path. While prospecting, the unit wanders to random nearby points that stay inside the
 * same tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class prospectorScript : MonoBehaviour
{
    /// <summary>
    /// The 1-based tile this prospector is working on. Other prospectors read it so they avoid
    /// choosing the same tile.
    /// </summary>
    public int targetTile;
    /// <summary>
    /// Scratch counters and samples shared by Update's loops.
    /// </summary>
    int i, j, k;
    int l, x, y;
    float idleMoveTimerMax = 10f;
    float idleMoveTimer;
    RaycastHit hit, hit1, hit2, hit3, hit4;
    /// <summary>
    /// XP added to faction.expeditionXP for finishing a tile: 400 for a "Mineral" tile, 200
    /// otherwise.
    /// </summary>
    int normalTileXPvalue = 200, mineralTileXPvalue = 400;
    /// <summary>
    /// Progress points gained per second, so going from 0 to 100 takes about 143 seconds.
    /// </summary>
    float prospectionSpeed = 0.7f;
    /// <summary>
    /// Starts at 3, above the 1 second threshold, so the first idle frame searches at once.
    /// </summary>
    float prospectCheckCooldown = 3f;
    PlayerFactionScript faction;
    void Start()
    {
        // Each prospector gets its own wander interval, between 6 and 10 seconds.
        idleMoveTimerMax = UnityEngine.Random.Range(6, 10f);
        // Assumes the unit sits two levels below the faction object in the hierarchy.
        faction = transform.parent.parent.GetComponent<PlayerFactionScript>();
    }

    void Update()
    {
        // Acts only when UnitStatusScript reports no status, no queued path, and arrival at its
        // own target tile.
        if (GetComponent<UnitStatusScript>().status == "none" && GetComponent<UnitStatusScript>().tilePath.Count == 0 && GetComponent<UnitStatusScript>().targetTile == GetComponent<UnitStatusScript>().currentTile)
        {
            #region IDLE/WAITING
            if (GetComponent<UnitStatusScript>().action == "idle")
            {
                prospectCheckCooldown += Time.deltaTime;
                // waiting for task
                if (prospectCheckCooldown >= 1f)
                {
                    prospectCheckCooldown = 0f;
                    float minDist = 9999999;
                    int minDistTarget = -1;
                    int currTile = -1;
                    // calculate closest unprospected tile, prospectable by no other prospector
                    List<int> visited = new List<int>();
                    int startIndex = 0;
                    // visited doubles as the search queue, and startIndex marks where the current
                    // ring begins.
                    visited.Add(GetComponent<UnitStatusScript>().currentTile);
                    bool exit = false;
                    while (minDistTarget == -1 && exit != true)
                    {
                        for (i = startIndex; i < visited.Count; i++)
                        {
                            // valid tile
                            currTile = visited[i] - 1;
                            // A candidate tile must be below 100 percent progress.
                            if (faction.tileProspectionProgress[currTile] < 100f)
                            {
                                bool currTileIsOk = true;
                                for (j = 0; j < faction.GameManager.unitsInTile[currTile].Count; j++)
                                {
                                    // By operator precedence, the tile is rejected if any unit on
                                    // it is a prospector already targeting it, or belongs to
                                    // another faction. Setting j = 99 ends the scan for any tile
                                    // holding fewer than 100 units.
                                    if (faction.GameManager.unitsInTile[currTile][j].type == "Prospector" && (faction.GameManager.unitsInTile[currTile][j].GetComponent<prospectorScript>().targetTile == currTile + 1) || faction.GameManager.unitsInTile[currTile][j].faction != GetComponent<UnitStatusScript>().faction)
                                    {
                                        currTileIsOk = false;
                                        j = 99;
                                    }
                                }
                                if (currTileIsOk) // if no prospector on tile check distance
                                {
                                    NavMeshPath path = new NavMeshPath();
                                    // Tile centre: world x comes from tilecentersy, world z from
                                    // tilecentersx, and height is the tile height times 600.
                                    NavMesh.CalculatePath(transform.position, new Vector3(faction.GameManager.Terrain.tilecentersy[currTile], faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().height * 600f, faction.GameManager.Terrain.tilecentersx[currTile]), -1, path);

                                    float pathDist = 0f;
                                    // Path length is the sum of the corner-to-corner segments.
                                    for (j = 0; j < path.corners.Length - 1; j++)
                                    {
                                        pathDist += Vector3.Distance(path.corners[j], path.corners[j + 1]);
                                    }
                                    // A path with no corners sums to 0 and would otherwise always
                                    // win, so it is skipped.
                                    if (pathDist < minDist && path.corners.Length > 0)
                                    {
                                        minDist = pathDist;
                                        minDistTarget = currTile + 1;
                                    }
                                }
                            }
                        }
                        // After the loop, i equals visited.Count, so the next ring starts where
                        // this one ended.
                        int layerStart = startIndex;
                        startIndex = i;
                        exit = true;
                        // If no tile in the ring qualified, the unvisited bordering tiles become
                        // the next ring. exit stays true when none are added, which stops the
                        // loop.
                        if (minDistTarget == -1) // add the borders of this layer's tiles
                        {
                            for (int layerTile = layerStart; layerTile < startIndex; layerTile++)
                            {
                                currTile = visited[layerTile] - 1;
                                for (i = 0; i < faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().hasBorderWith.Count; i++)
                                {
                                    // Neighbours numbered above numberOfTiles and borders with a
                                    // wall are skipped. For example, if tile 5 is done and borders
                                    // 4, 6 and 9 with a wall toward 9, the next ring is 4 and 6.
                                    if (!visited.Contains(faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().hasBorderWith[i]) && faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().hasBorderWith[i] <= faction.GameManager.Terrain.numberOfTiles && faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().wallExistsList[i] == false)
                                    {
                                        visited.Add(faction.GameManager.Terrain.tiles[currTile].GetComponent<TileScript>().hasBorderWith[i]);
                                        exit = false;
                                    }
                                }
                            }
                        }
                    }

                    // order action
                    if (minDistTarget != -1)
                    {
                        targetTile = minDistTarget;
                        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
                        GetComponent<UnitStatusScript>().moveOrder(targetTile);
                        GetComponent<UnitStatusScript>().action = "prospecting";
                        idleMoveTimer = 0f;
                    }
                    else
                    {
                        GetComponent<UnitStatusScript>().retreatOrder();
                    }
                }

            }
            #endregion
            #region PROSPECTING
            // Works only while standing on the tile being prospected. Anywhere else, the else
            // branch zeroes MP.
            if (GetComponent<UnitStatusScript>().action == "prospecting" && GetComponent<UnitStatusScript>().currentTile == targetTile)
            {
                // MP mirrors the tile's progress as read before this frame's increase.
                GetComponent<UnitStatusScript>().MP = faction.tileProspectionProgress[targetTile - 1];
                faction.tileProspectionProgress[targetTile - 1] += Time.deltaTime * prospectionSpeed;
                // Progress is clamped to 100 and the unit drops back to idle, so the next search
                // runs on a later frame.
                if (faction.tileProspectionProgress[targetTile - 1] > 100f) // prospection done
                {
                    faction.tileProspectionProgress[targetTile - 1] = 100f;
                    GetComponent<UnitStatusScript>().action = "idle";
                    // get XP
                    if (faction.GameManager.Terrain.tiles[targetTile - 1].GetComponent<TileScript>().type == "Mineral")
                    {
                        faction.expeditionXP += mineralTileXPvalue;
                    }
                    else
                    {
                        faction.expeditionXP += normalTileXPvalue;
                    }
                }
                // Wandering uses the slower walkSpeed.
                GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                // check for timer, then move around randomly
                idleMoveTimer += Time.deltaTime;
                if (idleMoveTimer > idleMoveTimerMax)
                {
                    // Subtracting the interval keeps any leftover time for the next cycle.
                    idleMoveTimer -= idleMoveTimerMax;
                    l = 0;
                    // Picks a random whole-degree angle and a point 5 units away in that
                    // direction, rounded to whole coordinates.
                    k = UnityEngine.Random.Range(-180, 180);
                    x = Mathf.RoundToInt(transform.position.x + Mathf.Cos(k * Mathf.Deg2Rad) * 5);
                    y = Mathf.RoundToInt(transform.position.z + Mathf.Sin(k * Mathf.Deg2Rad) * 5);
                    // get positions of corners
                    Physics.Raycast(new Vector3(x, transform.position.y + 20f, y), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
                    Physics.Raycast(new Vector3(x + 10, transform.position.y + 20f, y), Vector3.down, out hit1, 100f, LayerMask.GetMask("Terrain"));
                    Physics.Raycast(new Vector3(x - 10, transform.position.y + 20f, y), Vector3.down, out hit2, 100f, LayerMask.GetMask("Terrain"));
                    Physics.Raycast(new Vector3(x, transform.position.y + 20f, y + 10), Vector3.down, out hit3, 100f, LayerMask.GetMask("Terrain"));
                    Physics.Raycast(new Vector3(x, transform.position.y + 20f, y - 10), Vector3.down, out hit4, 100f, LayerMask.GetMask("Terrain"));
                    // Retries while any ray misses or any of the four side hits lies in another
                    // tile per tilemap, which is indexed [z, x]. The centre hit only has to exist.
                    // There are at most ten retries.
                    while ((hit.collider == null || hit1.collider == null || hit2.collider == null || hit3.collider == null || hit4.collider == null || GetComponent<UnitStatusScript>().currentTile != faction.GameManager.Terrain.tilemap[(int)hit1.point.z, (int)hit1.point.x] || GetComponent<UnitStatusScript>().currentTile != faction.GameManager.Terrain.tilemap[(int)hit2.point.z, (int)hit2.point.x] || GetComponent<UnitStatusScript>().currentTile != faction.GameManager.Terrain.tilemap[(int)hit3.point.z, (int)hit3.point.x] || GetComponent<UnitStatusScript>().currentTile != faction.GameManager.Terrain.tilemap[(int)hit4.point.z, (int)hit4.point.x]) && l < 10)
                    {
                        l++;
                        k = UnityEngine.Random.Range(-180, 180);
                        x = Mathf.RoundToInt(transform.position.x + Mathf.Cos(k * Mathf.Deg2Rad) * 5);
                        y = Mathf.RoundToInt(transform.position.z + Mathf.Sin(k * Mathf.Deg2Rad) * 5);
                        // get positions of corners
                        Physics.Raycast(new Vector3(x, transform.position.y + 20f, y), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
                        Physics.Raycast(new Vector3(x + 10, transform.position.y + 20f, y), Vector3.down, out hit1, 100f, LayerMask.GetMask("Terrain"));
                        Physics.Raycast(new Vector3(x - 10, transform.position.y + 20f, y), Vector3.down, out hit2, 100f, LayerMask.GetMask("Terrain"));
                        Physics.Raycast(new Vector3(x, transform.position.y + 20f, y + 10), Vector3.down, out hit3, 100f, LayerMask.GetMask("Terrain"));
                        Physics.Raycast(new Vector3(x, transform.position.y + 20f, y - 10), Vector3.down, out hit4, 100f, LayerMask.GetMask("Terrain"));
                    }
                    // Reaching ten retries always takes the fallback, even if the last sample
                    // passed.
                    if (l < 10)
                    {
                        GetComponent<NavMeshAgent>().SetDestination(hit.point);
                    }
                    else
                    {
                        // Fallback target: the tile's own object under "Tiles" at index
                        // currentTile - 1, projected onto the terrain from 600 units above.
                        Vector3 target = GameObject.Find("Tiles").transform.GetChild(GetComponent<UnitStatusScript>().currentTile - 1).transform.position;
                        Physics.Raycast(new Vector3(target.x, target.y + 600, target.z), Vector3.down, out hit, 10000f, LayerMask.GetMask("Terrain"));
                        GetComponent<NavMeshAgent>().SetDestination(hit.point);
                    }
                }
            }
            else
            {
                GetComponent<UnitStatusScript>().MP = 0f;
            }
            #endregion
        }

    }
}
