/*
 * Runs a computer-controlled faction. SpawnEdraFaction places a starting shrine and spawns the
 * first units. It then fills a long build order of unit types and roles, and ranks the tiles where
 * later shrines or obelisks will go by NavMesh path length from the spawn tile. Each frame Update
 * adds power, pays for the current build-order entry through an idle geomancer, and calls
 * findNextToBuild to choose the next entry and its cost. Units are sorted into army, guard and
 * flanker lists. The army works through a queue of tasks and walks tile by tile along
 * armyCurrentPath, while the guard and flanker routines keep their own states.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System;
using UnityEngine.AI;

public class edraFactionScript : MonoBehaviour
{
    /// <summary>
    /// Loop counters and scratch values shared by most methods. Methods that loop while calling
    /// another method that also loops declare their own local counters instead.
    /// </summary>
    int i, j, k, x, y;
    float dist;
    Collider[] hitColliders;
    RaycastHit hit;

    /// <summary>
    /// Spendable resource. Update raises it over time and DeleteUnit adds refunds. A purchase goes
    /// through only when this value exceeds nextToBuildCost.
    /// </summary>
    public float power = 100f;
    /// <summary>
    /// Divisor for the refund DeleteUnit pays when a unit is removed. A unit with powerCost 40
    /// gives back 40 / 2 = 20 power.
    /// </summary>
    float deathRefundValue = 2f;

    public GameObject reaverObject;
    public GameObject gravelerObject;
    public GameObject geomancerObject;
    public GameObject rubbleHoundObject;
    public GameObject revenantObject;
    public GameObject shrineObject;
    public GameObject obeliskObject;
    public Transform buildings;
    public Transform units;

    /// <summary>
    /// Tile object the faction starts on, taken from GameManager in SpawnEdraFaction. Later code
    /// measures distances and paths from it and uses it as the fallback army tile.
    /// </summary>
    GameObject edraSpawnTile;

    /// <summary>
    /// Tile numbers where shrines or obelisks will be raised, in build order. Index 0 is the spawn
    /// tile, and the rest are sorted by NavMesh path length from it.
    /// </summary>
    public List<int> buildableTiles;
    /// <summary>
    /// Tile numbers that hold one of this faction's buildings, with no duplicates. splitGuards and
    /// armySplit spread units across this list, starting from its last entry.
    /// </summary>
    public List<int> protectedTerritory;
    /// <summary>
    /// Candidate hold tiles for flankers. flankersHold rebuilds the list, and Update reads it when
    /// deciding whether flankers should strike.
    /// </summary>
    public List<int> flankingTiles;
    /// <summary>
    /// Set when this faction's weighted fighter strength falls below 30% of the player's. While it
    /// is set, Update refreshes the last-stand bar every frame.
    /// </summary>
    public bool lastStand = false;

    public GameManagerScript GameManager;

    /// <summary>
    /// Build order stored as three parallel lists. Entry n has its type here, its spawned object
    /// (or null while unbuilt) in BuildOrderObject, and its CPU role in BuildOrderRole. All three
    /// must stay the same length and stay aligned.
    /// </summary>
    public List<string> BuildOrder = new List<string>();
    public List<GameObject> BuildOrderObject = new List<GameObject>();
    public List<string> BuildOrderRole = new List<string>();
    /// <summary>
    /// Index into the build-order lists of the entry Update will pay for next. findNextToBuild sets
    /// it.
    /// </summary>
    int nextToBuild = 0;
    /// <summary>
    /// Starts very high so nothing is bought until findNextToBuild has set a real cost.
    /// </summary>
    public float nextToBuildCost = 999999f;

    /// <summary>
    /// Units grouped by CPU role. DeleteUnit removes a dead unit from whichever list holds it.
    /// </summary>
    public List<GameObject> armyUnits = new List<GameObject>();
    public List<GameObject> guardUnits = new List<GameObject>();
    public List<GameObject> flankerUnits = new List<GameObject>();

    /// <summary>
    /// Tile the army as a group is counted as standing on. It advances only once every army unit
    /// has reached the next tile of armyCurrentPath.
    /// </summary>
    public int armyCurrentTile;
    /// <summary>
    /// Final tile of the army's current move. Update checks it for enemies to decide whether a task
    /// is done.
    /// </summary>
    public int armyTargetTile;

    /// <summary>
    /// Queue of pending army tasks, paired by index with armyTasksTile. Attack tasks are stored
    /// with tile -1.
    /// </summary>
    public List<string> armyTasks = new List<string>();
    public List<int> armyTasksTile = new List<int>();
    /// <summary>
    /// Current army state. The values used are "split", "guard", "clear tile", "attack" and
    /// "retreat", and Update branches on them each frame.
    /// </summary>
    public string armyCurrentTask = "split";

    /// <summary>
    /// Queue of invaded protected tiles that the guards still have to visit. Entry 0 is handled
    /// first.
    /// </summary>
    public List<int> guardsTasksTile = new List<int>();
    /// <summary>
    /// Guard state: "split", "defend tile" or "assist army".
    /// </summary>
    public string guardsCurrentTask = "split";

    /// <summary>
    /// Peak HP-weighted strength of the army during the current fight. If the current strength
    /// drops below half of this, Update considers retreating.
    /// </summary>
    public float MaximumArmyStrength = 0f;
    /// <summary>
    /// Tiles still to walk. Entry 0 is the tile every army unit heads for next, and the entry is
    /// removed once all of them stand on it.
    /// </summary>
    public List<int> armyCurrentPath = new List<int>();
    List<List<int>> flankingUnitPaths = new List<List<int>>();

    /// <summary>
    /// Seconds between attack orders. The first is set in SpawnEdraFaction and later ones are
    /// rolled when the counter runs out.
    /// </summary>
    public float timerUntilNextAttack;
    public float timerUntilNextAttackCounter = 0f;
    /// <summary>
    /// Seconds the army's target tile has been free of enemies during a clear-tile or attack task.
    /// Reaching 5 ends or redirects the task.
    /// </summary>
    public float targetClearCounter = 0f;

    /// <summary>
    /// Seconds since the last flanker check. Update runs that check every 5 seconds.
    /// </summary>
    float flankersSpottedCheckCounter = 0f;

    public GameObject DEBUGCUBE;


    //first function that gets run once the game decides to spawn this faction
    public void SpawnEdraFaction()
    {
        // Territory starts as just the spawn tile, because the starting shrine is placed there
        // below.
        edraSpawnTile = GameManager.EnemySpawnTile;
        protectedTerritory = new List<int>();
        protectedTerritory.Add(edraSpawnTile.GetComponent<TileScript>().tileNum);

        armyCurrentPath = new List<int>();
        // The army starts idle on the spawn tile: target and current tile are equal and the path
        // is empty.
        armyTargetTile = GameManager.EnemySpawnTile.GetComponent<TileScript>().tileNum;
        armyCurrentTile = armyTargetTile;

        // The first attack comes 60 to 180 seconds in. Update rolls 120 to 240 seconds for each
        // later one.
        timerUntilNextAttack = UnityEngine.Random.Range(60f, 180f);

        //first thing is first, spawning the shrine
        Physics.Raycast(new Vector3(edraSpawnTile.transform.position.x, 500, edraSpawnTile.transform.position.z), Vector3.down, out hit, Mathf.Infinity, LayerMask.GetMask("Terrain"));
        // The shrine is created here rather than through PlaceBuilding. It therefore starts at
        // max_HP with status "ready" and is registered in buildingsInTile by hand. Tile numbers
        // are 1-based, so the list index is tile number minus 1.
        GameObject newBuilding = Instantiate(shrineObject, hit.point, Quaternion.Euler(0, 0, 0), buildings);
        newBuilding.GetComponent<BuildingStatusScript>().faction = this.gameObject;
        newBuilding.GetComponent<BuildingStatusScript>().HP = newBuilding.GetComponent<BuildingStatusScript>().max_HP;
        newBuilding.GetComponent<BuildingStatusScript>().status = "ready";
        newBuilding.GetComponent<BuildingStatusScript>().currentTile = edraSpawnTile.GetComponent<TileScript>().tileNum;

        GameManager.buildingsInTile[newBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].Add(newBuilding.GetComponent<BuildingStatusScript>());

        // Every collider on the environment layers inside the shrine's radius is expected to carry
        // EnvironmentObjectScript, and each of those objects is destroyed.
        Collider[] allColliders = Physics.OverlapSphere(newBuilding.transform.position, newBuilding.GetComponent<BuildingStatusScript>().radius, LayerMask.GetMask("Environment", "EnvironmentHidden"));

        newBuilding.GetComponent<BuildingStatusScript>().hideBuildingUnrevealed();
        for (i = 0; i < allColliders.Length; i++)
        {
            allColliders[i].GetComponent<EnvironmentObjectScript>().destroyObject();
        }

        // The first seven entries are fixed: three Geomancers, three Reavers and a Graveler.
        // addRoleToRoleList appends one role per call, so BuildOrderRole[n] matches BuildOrder[n].
        BuildOrder.Add("Geomancer"); addRoleToRoleList("Geomancer");
        BuildOrder.Add("Geomancer"); addRoleToRoleList("Geomancer");
        BuildOrder.Add("Geomancer"); addRoleToRoleList("Geomancer");
        BuildOrder.Add("Reaver"); addRoleToRoleList("Reaver");
        BuildOrder.Add("Reaver"); addRoleToRoleList("Reaver");
        BuildOrder.Add("Reaver"); addRoleToRoleList("Reaver");
        BuildOrder.Add("Graveler"); addRoleToRoleList("Graveler");
        // The starting units are spawned at once and stored in BuildOrderObject, so
        // findNextToBuild treats them as already built. The 300 height offset is dropped to the
        // ground by SpawnUnit's raycast.
        GameObject babyUnit = SpawnUnit("Geomancer", edraSpawnTile.transform.position + new Vector3(8, 300, 16), BuildOrderRole[0]);
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit();
        babyUnit = SpawnUnit("Geomancer", edraSpawnTile.transform.position + new Vector3(-8, 300, 16), BuildOrderRole[1]);
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit();
        babyUnit = SpawnUnit("Geomancer", edraSpawnTile.transform.position + new Vector3(-10, 300, 16), BuildOrderRole[2]);
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit();
        babyUnit = SpawnUnit("Reaver", edraSpawnTile.transform.position + new Vector3(4, 300, 14), BuildOrderRole[3]);
        // CPUrole is overwritten to "army" after SpawnUnit's random roll, so the starting Reavers
        // and Graveler always join the army. The geomancers keep the "geomancer" role.
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit(); babyUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
        babyUnit = SpawnUnit("Reaver", edraSpawnTile.transform.position + new Vector3(4, 300, 14), BuildOrderRole[4]);
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit(); babyUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
        // Index 5 is therefore the first null slot, which makes it the first entry findNextToBuild
        // picks.
        BuildOrderObject.Add(null); //the third Reaver is summoned later
        babyUnit = SpawnUnit("Graveler", edraSpawnTile.transform.position + new Vector3(8, 300, 13), BuildOrderRole[6]);
        BuildOrderObject.Add(babyUnit); babyUnit.GetComponent<UnitStatusScript>().hideUnit();babyUnit.GetComponent<UnitStatusScript>().CPUrole = "army";

        // Sorts the children of units by CPUrole. Units with the "geomancer" role match none of
        // the three lists.
        for (i = 0; i < units.childCount; i++)
        {
            if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "army")
            {
                armyUnits.Add(units.GetChild(i).gameObject);
            }
            else if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "guard")
            {
                guardUnits.Add(units.GetChild(i).gameObject);
            }
            else if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "flanker")
            {
                flankerUnits.Add(units.GetChild(i).gameObject);
            }
        }

        //specifies what units can go into the army/guard/flanker roles
        int numberOfArmyUnits = UnityEngine.Random.Range(15, 30);
        int numberOfGuardUnits = UnityEngine.Random.Range(3, 15);
        int numberOfFlankerUnits = UnityEngine.Random.Range(4, 6);
        int numberOfRevenantUnits = UnityEngine.Random.Range(2, 5);

        // The integer Random.Range above excludes its upper bound, giving 15–29 Reaver, 3–14
        // Graveler, 4–5 Rubble Hound and 2–4 Revenant slots. These counts only weight the pool.
        // With 20, 10, 5 and 3 slots, each draw is a Reaver with chance 20/38.
        List<string> possibleUnits = new List<string>();
        for (i = 0; i < numberOfArmyUnits; i++)
        {
            possibleUnits.Add("Reaver");
        }
        for (i = 0; i < numberOfGuardUnits; i++)
        {
            possibleUnits.Add("Graveler");
        }
        for (i = 0; i < numberOfFlankerUnits; i++)
        {
            possibleUnits.Add("Rubble Hound");
        }
        for (i = 0; i < numberOfRevenantUnits; i++)
        {
            possibleUnits.Add("Revenant");
        }

        // Appends 200 random draws, each with a null object and a freshly rolled role, giving a
        // 207-entry build order before the shrine slots are inserted.
        for (i = 0; i < 200; i++)
        {
            string type = possibleUnits[UnityEngine.Random.Range(0, possibleUnits.Count)];
            BuildOrder.Add(type); BuildOrderObject.Add(null); addRoleToRoleList(type);
        }

        //this is all for going through the entire map and finding the next tile to be a shrine
        //specifically, it finds the first (arbitrarily) tile that it can build on first
        //then you insert "Shrine/Obelisk" and "Geomancer" until all buildableTiles are consumed
        buildableTiles = new List<int>();
        // The spawn tile is always the first buildable tile, even though the starting shrine
        // already stands on it.
        buildableTiles.Add(edraSpawnTile.GetComponent<TileScript>().tileNum);
        Vector3 mineralTileDirectionPos = edraSpawnTile.transform.position;
        float mineralDist = 999999;
        // Scans every tile, where tile number = child index + 1. A Mineral tile becomes buildable
        // unless it shares an open (wall-free) border with the spawn tile. The nearest qualifying
        // mineral tile by straight-line distance is kept in mineralTileDirectionPos.
        for (i = 0; i < GameObject.Find("Terrain").GetComponent<proceduralScript>().numberOfTiles; i++)
        {
            if (GameObject.Find("Tiles").transform.GetChild(i).GetComponent<TileScript>().type == "Mineral")
            {
                bool gotBorderTile = false;
                for (j = 0; j < edraSpawnTile.GetComponent<TileScript>().hasBorderWith.Count; j++)
                {
                    if (edraSpawnTile.GetComponent<TileScript>().hasBorderWith[j] == i + 1 && !edraSpawnTile.GetComponent<TileScript>().wallExistsList[j])
                    {
                        gotBorderTile = true;
                        break;
                    }
                }
                if (!gotBorderTile)
                {
                    buildableTiles.Add(i + 1);
                    dist = Vector3.Distance(edraSpawnTile.transform.position, GameObject.Find("Tiles").transform.GetChild(i).position);
                    if (dist < mineralDist)
                    {
                        mineralTileDirectionPos = GameObject.Find("Tiles").transform.GetChild(i).position;
                        mineralDist = dist;
                    }
                }
            }
        }
        // Adds three entries per buildable tile known at this point. Each pass moves 7 places on
        // and inserts at the same index, so the three end up in the order Shrine/Obelisk,
        // Geomancer, Geomancer. With three buildable tiles the groups land at 10, 17 and 24, with
        // four original entries between consecutive groups.
        int insertionIndex = 3;
        for (i = 0; i < buildableTiles.Count; i++)
        {
            insertionIndex += 7;
            BuildOrder.Insert(insertionIndex, "Geomancer"); BuildOrder.Insert(insertionIndex, "Geomancer"); BuildOrder.Insert(insertionIndex, "Shrine/Obelisk");
            // Every inserted slot is at index 10 or later, past the seven starting entries. Since
            // every object from there on is null, appending nulls keeps BuildOrderObject aligned
            // with the lists that use Insert.
            BuildOrderObject.Add(null); BuildOrderObject.Add(null); BuildOrderObject.Add(null);
            BuildOrderRole.Insert(insertionIndex, "geomancer"); BuildOrderRole.Insert(insertionIndex, "geomancer"); BuildOrderRole.Insert(insertionIndex, "building");
        }
        // The build order is now complete, so this picks the first affordable entry and sets
        // nextToBuildCost.
        findNextToBuild();
        Vector3 middleVector = new Vector3((edraSpawnTile.transform.position.x + mineralTileDirectionPos.x) / 2f, 0, (edraSpawnTile.transform.position.z + mineralTileDirectionPos.z) / 2f);

        // Candidates are tile numbers 3 and up that are not already buildable, each paired with
        // its straight-line distance from the spawn tile.
        List<int> remainingTiles = new List<int>();
        List<float> remainingDistances = new List<float>();
        for (i = 2; i < GameObject.Find("Terrain").GetComponent<proceduralScript>().numberOfTiles; i++)
        {
            if (!buildableTiles.Contains(i + 1))
            {
                remainingTiles.Add(i + 1);
                remainingDistances.Add(Vector3.Distance(GameObject.Find("Tiles").transform.GetChild(i).position, edraSpawnTile.transform.position));
            }
        }

        // Takes candidates nearest-first. A tile becomes buildable only if none of its open in-map
        // borders touch an already buildable tile. For example, tile 7 bordering the spawn tile is
        // skipped, after which a tile 9 bordering only tile 7 can still be taken.
        while (remainingTiles.Count > 0)
        {
            int closestTile = -1;
            float closestDist = 100000000f;
            int closestTileIndex = -1;
            for (i = 0; i < remainingTiles.Count; i++)
            {
                if (remainingDistances[i] < closestDist)
                {
                    closestTile = remainingTiles[i];
                    closestDist = remainingDistances[i];
                    closestTileIndex = i;
                }
            }
            bool hasBorder = false;
            TileScript closeTileScript = GameObject.Find("Tiles").transform.GetChild(closestTile - 1).GetComponent<TileScript>();
            for (i = 0; i < closeTileScript.hasBorderWith.Count; i++)
            {
                // Border entries above numberOfTiles are ignored. Setting i to 999 ends the loop
                // once one open border to a buildable tile is found.
                if (closeTileScript.hasBorderWith[i] <= GameObject.Find("Terrain").GetComponent<proceduralScript>().numberOfTiles && !closeTileScript.wallExistsList[i] && buildableTiles.Contains(closeTileScript.hasBorderWith[i]))
                {
                    hasBorder = true;
                    i = 999;
                }
            }
            if (!hasBorder)
            {
                buildableTiles.Add(closeTileScript.tileNum);
            }
            remainingTiles.RemoveAt(closestTileIndex);
            remainingDistances.RemoveAt(closestTileIndex);
        }

        // Rebuilds buildableTiles in path order. The spawn tile goes first, and each pass appends
        // the remaining tile with the shortest NavMesh route from the spawn tile. All routes start
        // at the spawn, so the result is a sort by path length.
        List<int> remainingBuildTiles = new List<int>();
        for (i = 0; i < buildableTiles.Count; i++)
        {
            remainingBuildTiles.Add(buildableTiles[i]);
        }
        buildableTiles = new List<int>();
        remainingBuildTiles.Remove(edraSpawnTile.GetComponent<TileScript>().tileNum);
        buildableTiles.Add(edraSpawnTile.GetComponent<TileScript>().tileNum);
        // Each pass picks some tile, because any summed length below 999999 replaces closestDist.
        // A path with fewer than two corners sums to 0 and ranks as the nearest.
        int lastAddedTile = -1;
        while (remainingBuildTiles.Count > 0)
        {
            float closestDist = 999999;
            for (i = 0; i < remainingBuildTiles.Count; i++)
            {
                NavMeshPath path = new NavMeshPath();
                // Both ends use the tile's height scaled by 600 as the Y value, and the target is
                // shifted 15 units in z from the tile centre. The area mask -1 allows every
                // NavMesh area.
                NavMesh.CalculatePath(new Vector3(edraSpawnTile.transform.position.x, edraSpawnTile.GetComponent<TileScript>().height * 600, edraSpawnTile.transform.position.z), new Vector3(GameObject.Find("Tiles").transform.GetChild(remainingBuildTiles[i] - 1).position.x, GameObject.Find("Tiles").transform.GetChild(remainingBuildTiles[i] - 1).GetComponent<TileScript>().height * 600, GameObject.Find("Tiles").transform.GetChild(remainingBuildTiles[i] - 1).position.z - 15), -1, path);
                float dist = 0;
                for (j = 0; j < path.corners.Length - 1; j++)
                {
                    dist += Vector3.Distance(path.corners[j], path.corners[j + 1]);
                }
                if (dist < closestDist)
                {
                    closestDist = dist;
                    lastAddedTile = remainingBuildTiles[i];
                }
            }
            remainingBuildTiles.Remove(lastAddedTile);
            buildableTiles.Add(lastAddedTile);
        }
    }
    /// <summary>
    /// Walks BuildOrder from the start and stops at the first unbuilt entry that may be bought now,
    /// setting nextToBuild and nextToBuildCost. Setting i to 999 is how the loop stops. If no entry
    /// qualifies, both fields keep their previous values.
    /// </summary>
    void findNextToBuild()
    {
        for (int i = 0; i < BuildOrder.Count; i++)
        {
            if (BuildOrderObject[i] == null)
            {
                // Reaver, Graveler and Rubble Hound entries are always eligible and only need
                // their prefab's powerCost looked up.
                if (BuildOrder[i] != "Shrine/Obelisk" && BuildOrder[i] != "Geomancer" && BuildOrder[i] != "Revenant")
                {
                    if (BuildOrder[i] == "Reaver")
                    {
                        nextToBuildCost = reaverObject.GetComponent<UnitStatusScript>().powerCost;
                    }
                    else if (BuildOrder[i] == "Graveler")
                    {
                        nextToBuildCost = gravelerObject.GetComponent<UnitStatusScript>().powerCost;
                    }
                    else if (BuildOrder[i] == "Rubble Hound")
                    {
                        nextToBuildCost = rubbleHoundObject.GetComponent<UnitStatusScript>().powerCost;
                    }
                    nextToBuild = i;
                    i = 999;
                }
                else if (BuildOrder[i] == "Revenant")
                {
                    // A Revenant waits until the faction owns more than one building.
                    if (buildings.childCount > 1)
                    {
                        nextToBuildCost = revenantObject.GetComponent<UnitStatusScript>().powerCost;
                        nextToBuild = i;
                        i = 999;
                    }
                }
                else if (BuildOrder[i] == "Geomancer")
                {
                    int numberOfGeomancers = 0;
                    for (int j = 0; j < units.childCount; j++)
                    {
                        if (units.GetChild(j).GetComponent<UnitStatusScript>().type == "Geomancer")
                        {
                            numberOfGeomancers += 1;
                        }
                    }
                    // Geomancers are capped at twice the building count plus one. With two
                    // buildings, a geomancer entry is eligible only while fewer than five
                    // geomancers exist.
                    if (numberOfGeomancers < buildings.childCount * 2 + 1)
                    {
                        nextToBuildCost = geomancerObject.GetComponent<UnitStatusScript>().powerCost;
                        nextToBuild = i;
                        i = 999;
                    }
                }
                else //building
                {
                    // Finds the first tile in buildableTiles with no building of this faction on
                    // it, and leaves the value at -1 if every tile is taken.
                    int nextToBuildTile = -1;
                    for (int j = 0; j < buildableTiles.Count; j++)
                    {
                        bool foundAvailableTile = true;
                        for (int k = 0; k < buildings.childCount; k++)
                        {
                            if (buildings.GetChild(k).GetComponent<BuildingStatusScript>().currentTile == buildableTiles[j])
                            {
                                foundAvailableTile = false;
                            }
                        }
                        if (foundAvailableTile)
                        {
                            nextToBuildTile = buildableTiles[j];
                            break;
                        }
                    }
                    // The shrine slot is taken only if findPath from the spawn tile does not start
                    // with -1 and the target tile holds no enemy targets. Otherwise the scan
                    // continues to later entries.
                    List<int> possiblePath = findPath(edraSpawnTile.GetComponent<TileScript>().tileNum, nextToBuildTile, edraSpawnTile.transform.position);
                    if (possiblePath[0] != -1 && !GameManager.hasEnemyTargetsAt(this.gameObject, nextToBuildTile))
                    {
                        nextToBuild = i;
                        nextToBuildCost = shrineObject.GetComponent<BuildingStatusScript>().powerCost;
                        i = 999;
                    }
                    else
                    {
                        Debug.Log(nextToBuildTile + " is occupied");
                        if (possiblePath[0] == -1)
                        {
                            possiblePath.RemoveAt(0);
                        }
                        // Queues a "clear tile" army task for each tile on the route that holds
                        // enemy targets. createArmyTask ignores tiles already queued or already
                        // targeted.
                        for (int j = 0; j < possiblePath.Count; j++)
                        {
                            if (GameManager.hasEnemyTargetsAt(this.gameObject, possiblePath[j]))
                            {
                                createArmyTask("clear tile", possiblePath[j]);
                            }
                        }
                    }
                }
            }
        }
        //since the shrine is so expensive/resource intensive, make sure the memory of the shrine's path is still held by the time it comes to building it
        if (BuildOrder[nextToBuild + 1] == "Shrine/Obelisk")
        {
            // Repeats the free-tile search for a shrine slot directly after the chosen entry. Here
            // every enemy-held tile on the route is queued whether or not the route is open.
            // BuildOrder must contain an entry at nextToBuild + 1.
            int nextToBuildTile = -1;
            for (int j = 0; j < buildableTiles.Count; j++)
            {
                bool foundAvailableTile = true;
                for (int k = 0; k < buildings.childCount; k++)
                {
                    if (buildings.GetChild(k).GetComponent<BuildingStatusScript>().currentTile == buildableTiles[j])
                    {
                        foundAvailableTile = false;
                    }
                }
                if (foundAvailableTile)
                {
                    nextToBuildTile = buildableTiles[j];
                    break;
                }
            }
            List<int> possiblePath = findPath(edraSpawnTile.GetComponent<TileScript>().tileNum, nextToBuildTile, edraSpawnTile.transform.position + new Vector3(0, 0, 10));
            // findPath can put -1 in front of the tile list. It is stripped so only real tile
            // numbers are checked for enemies.
            if (possiblePath[0] == -1)
            {
                possiblePath.RemoveAt(0);
            }
            for (int j = 0; j < possiblePath.Count; j++)
            {
                if (GameManager.hasEnemyTargetsAt(this.gameObject, possiblePath[j]))
                {
                    createArmyTask("clear tile", possiblePath[j]);
                }
            }
        }
    }
    /// <summary>
    /// Appends exactly one role for each recognised type, keeping BuildOrderRole aligned with
    /// BuildOrder. Shrine/Obelisk slots get their "building" role from the insertion loop in
    /// SpawnEdraFaction instead.
    /// </summary>
    void addRoleToRoleList(string type)
    {
        if (type == "Building")
        {
            BuildOrderRole.Add("building");
        }
        else if (type == "Geomancer")
        {
            BuildOrderRole.Add("geomancer");
        }
        else if (type == "Reaver")
        {
            // A Reaver becomes army with chance 0.6 + 0.4 × 0.5 = 0.8 and flanker with chance 0.4
            // × 0.5 = 0.2.
            if (UnityEngine.Random.Range(0f, 1f) > 0.4f)
            {
                BuildOrderRole.Add("army");
            }
            else
            {
                if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                {
                    BuildOrderRole.Add("flanker");
                }
                else
                {
                    BuildOrderRole.Add("army");
                }
            }
        }
        else if (type == "Graveler")
        {
            if (UnityEngine.Random.Range(0f, 1f) > 0.2f)
            {
                BuildOrderRole.Add("army");
            }
            else
            {
                BuildOrderRole.Add("army");
            }
        }
        else if (type == "Rubble Hound")
        {
            // A Rubble Hound is split evenly between the flanker and guard roles. A Graveler
            // always gets army.
            if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                BuildOrderRole.Add("flanker");
            }
            else
            {
                BuildOrderRole.Add("guard");
            }
        }
        else if (type == "Revenant")
        {
            BuildOrderRole.Add("army");
        }
    }

    /// <summary>
    /// Creates a unit of the named type on the ground below spawnPos, registers it with
    /// GameManager, hides it on unseen tiles and rolls its CPUrole. An unrecognised type falls back
    /// to the Reaver prefab.
    /// </summary>
    public GameObject SpawnUnit(String type, Vector3 spawnPos, string role)
    {
        // Casts down from 100 above the requested point for up to 1000 units on the Terrain layer,
        // so the unit is placed on the ground surface.
        Physics.Raycast(spawnPos + new Vector3(0, 100, 0), Vector3.down, out hit, 1000, LayerMask.GetMask("Terrain"));
        spawnPos = hit.point;
        GameObject newUnit;
        GameObject unitObject = reaverObject;
        if (type == "Reaver")
        {
            unitObject = reaverObject;
        }
        else if (type == "Graveler")
        {
            unitObject = gravelerObject;
        }
        else if (type == "Geomancer")
        {
            unitObject = geomancerObject;
        }
        else if (type == "Rubble Hound")
        {
            unitObject = rubbleHoundObject;
        }
        else if (type == "Revenant")
        {
            unitObject = revenantObject;
        }
        newUnit = Instantiate(unitObject, spawnPos, Quaternion.Euler(0, 0, 0), units);
        // tilemap is indexed [z, x], with the world coordinates truncated to int. The tile number
        // it returns is 1-based, hence the -1 when indexing unitsInTile.
        newUnit.GetComponent<UnitStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)spawnPos.z, (int)spawnPos.x];
        GameManager.unitsInTile[newUnit.GetComponent<UnitStatusScript>().currentTile - 1].Add(newUnit.GetComponent<UnitStatusScript>());
        newUnit.GetComponent<UnitStatusScript>().faction = this.gameObject;
        // A tileVision value of 1 or less hides the unit. unitChangedTiles reveals it once the
        // tile's value is above 1.
        if (GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[newUnit.GetComponent<UnitStatusScript>().currentTile - 1] <= 1)
        {
            newUnit.GetComponent<UnitStatusScript>().hideUnit();
        }
        // CPUrole is rolled here with the same odds addRoleToRoleList uses.
        if (type == "Geomancer")
        {
            newUnit.GetComponent<UnitStatusScript>().CPUrole = "geomancer";
        }
        else if (type == "Reaver")
        {
            if (UnityEngine.Random.Range(0f, 1f) > 0.4f)
            {
                newUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
            }
            else
            {
                if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                {
                    newUnit.GetComponent<UnitStatusScript>().CPUrole = "flanker";
                }
                else
                {
                    newUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
                }
            }
        }
        else if (type == "Graveler")
        {
            if (UnityEngine.Random.Range(0f, 1f) > 0.2f)
            {
                newUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
            }
            else
            {
                newUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
            }
        }
        else if (type == "Rubble Hound")
        {
            if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                newUnit.GetComponent<UnitStatusScript>().CPUrole = "flanker";
            }
            else
            {
                newUnit.GetComponent<UnitStatusScript>().CPUrole = "guard";
            }
        }
        else if (type == "Revenant")
        {
            newUnit.GetComponent<UnitStatusScript>().CPUrole = "army";
        }
        return newUnit;
    }
    /// <summary>
    /// Spawns the unit in a summoning state: HP 25, status "being summoned" and not attackable.
    /// armySplit and the army join step in Update skip units with this status.
    /// </summary>
    public GameObject summonUnit(String type, Vector3 spawnPos, string role)
    {
        GameObject newUnit = SpawnUnit(type, spawnPos, role);
        newUnit.GetComponent<UnitStatusScript>().HP = 25;
        newUnit.GetComponent<UnitStatusScript>().status = "being summoned";
        newUnit.GetComponent<UnitStatusScript>().isAttackable = false;
        newUnit.transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();
        return newUnit;
    }
    /// <summary>
    /// Removes the unit from whichever role lists hold it and from its tile's list in GameManager,
    /// refunds half its cost, then destroys it.
    /// </summary>
    public void DeleteUnit(GameObject deletedUnit)
    {
        if (armyUnits.Contains(deletedUnit))
        {
            armyUnits.Remove(deletedUnit);
        }
        if (guardUnits.Contains(deletedUnit))
        {
            guardUnits.Remove(deletedUnit);
        }
        if (flankerUnits.Contains(deletedUnit))
        {
            flankerUnits.Remove(deletedUnit);
        }
        GameManager.unitsInTile[deletedUnit.GetComponent<UnitStatusScript>().currentTile - 1].Remove(deletedUnit.GetComponent<UnitStatusScript>());
        // For example, a unit with powerCost 30 returns 15 power.
        power += deletedUnit.GetComponent<UnitStatusScript>().powerCost / deathRefundValue;
        Destroy(deletedUnit);
    }
    /// <summary>
    /// Any type other than "Shrine" creates an obelisk. The building is tied to this faction and
    /// its tile, added to protectedTerritory, hidden if the tile is unseen, and cleared of nearby
    /// environment objects.
    /// </summary>
    public GameObject PlaceBuilding(string newBuildingType, Vector3 newBuildingLocation, Quaternion newBuildingRotation)
    {
        GameObject newBuilding;
        if (newBuildingType == "Shrine")
        {
            newBuilding = Instantiate(shrineObject, newBuildingLocation, newBuildingRotation, buildings);
        }
        else //Obelisk
        {
            newBuilding = Instantiate(obeliskObject, newBuildingLocation, newBuildingRotation, buildings);
        }
        newBuilding.GetComponent<BuildingStatusScript>().faction = this.gameObject;
        newBuilding.GetComponent<BuildingStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)newBuildingLocation.z, (int)newBuildingLocation.x];
        GameManager.buildingsInTile[newBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].Add(newBuilding.GetComponent<BuildingStatusScript>());
        // Territory stays free of duplicates, so two buildings on one tile still count as one
        // guard post.
        if (!protectedTerritory.Contains(newBuilding.GetComponent<BuildingStatusScript>().currentTile))
        {
            protectedTerritory.Add(newBuilding.GetComponent<BuildingStatusScript>().currentTile);
        }
        if (GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[newBuilding.GetComponent<BuildingStatusScript>().currentTile - 1] <= 1)
        {
            newBuilding.GetComponent<BuildingStatusScript>().hideBuildingUnrevealed();
        }
        // Guards and army that are spread out are redistributed so the new tile gets its share.
        if (guardsCurrentTask == "split")
        {
            splitGuards();
        }
        if (armyCurrentTask == "split")
        {
            armySplit();
        }
        // Sets isOnMineral on the building's shrineObeliskScript when the tile type is Mineral.
        if (newBuildingType == "Shrine" || newBuildingType == "Obelisk")
        {
            if (GameManager.Terrain.tiles[newBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].GetComponent<TileScript>().type == "Mineral")
            {
                newBuilding.GetComponent<shrineObeliskScript>().isOnMineral = true;
            }
        }
        newBuilding.transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();

        //clear of environment
        Collider[] allColliders = Physics.OverlapSphere(newBuilding.transform.position, newBuilding.GetComponent<BuildingStatusScript>().radius, LayerMask.GetMask("Environment", "EnvironmentHidden"));
        for (i = 0; i < allColliders.Length; i++)
        {
            allColliders[i].GetComponent<EnvironmentObjectScript>().destroyObject();
        }
        return newBuilding;
    }
    /// <summary>
    /// Unregisters the building, then rebuilds protectedTerritory from the buildings that remain.
    /// </summary>
    public void DeleteBuilding(GameObject deletedBuilding)
    {
        GameManager.buildingsInTile[deletedBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].Remove(deletedBuilding.GetComponent<BuildingStatusScript>());
        Destroy(deletedBuilding);
        // Destroy only takes effect at the end of the frame, so the building is still a child of
        // buildings here. That is why it is skipped explicitly.
        protectedTerritory = new List<int>();
        for (j = 0; j < buildings.childCount; j++)
        {
            if (buildings.GetChild(j).gameObject != deletedBuilding && !protectedTerritory.Contains(buildings.GetChild(j).GetComponent<BuildingStatusScript>().currentTile))
            {
                protectedTerritory.Add(buildings.GetChild(j).GetComponent<BuildingStatusScript>().currentTile);
            }
        }
    }
    /// <summary>
    /// Keeps unit visibility and GameManager's tile bookkeeping in step with a unit's movement.
    /// </summary>
    public void unitChangedTiles(UnitStatusScript unit, int oldTile, int newTile)
    {
        // A tile number above numberOfTiles counts as leaving the map, and the unit is removed
        // with a refund.
        if (newTile > GameManager.Terrain.numberOfTiles) //falls off map
        {
            DeleteUnit(unit.gameObject);
        }
        else
        {
            //send to game manager
            GameManager.unitChangedTiles(unit, oldTile, newTile);
            //decides if revealed or hidden from view
            if (GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[newTile - 1] > 1)
            {
                unit.revealUnit();
            }
            else
            {
                unit.hideUnit();
            }
        }
    }
    /// <summary>
    /// Delegates to GameManager with this faction. Callers treat a leading -1 in the result as a
    /// marker and strip it or test for it.
    /// </summary>
    public List<int> findPath(int originTile, int destinationTile, Vector3 currentUnitPos)
    {
        return GameManager.findPath(originTile, destinationTile, currentUnitPos, this.gameObject);
    }

    /// <summary>
    /// Breadth-first search from originTile over open borders, never entering a visited tile or one
    /// holding NeutralFaction units. The returned path starts with originTile and ends on a tile
    /// with player units. The result is [-2] when no new tile can be reached or after 19 layers,
    /// since index starts at 1 and returns at 21.
    /// </summary>
    public List<int> findAttackPath(int originTile)
    {
        int i, j, k; // its own counters: flankersHold loops over the class's i around this call
        bool foundPath = false;
        GameObject[] allTiles = GameManager.Terrain.tiles;

        List<int> result = new List<int>();
        // A tile enters visitedTiles when it is first reached, so each tile ends at most one path
        // and the search cannot loop.
        List<int> visitedTiles = new List<int>() { originTile };
        List<List<int>> remainingPaths = new List<List<int>>();

        List<int> newLayer = new List<int>();
        newLayer.Add(originTile);
        remainingPaths.Add(newLayer);

        // Counts layers. A path grows by one tile per layer.
        int index = 1;
        while (!foundPath)
        {
            index++;
            if (index > 20)
            {
                foundPath = true;
                result.Add(-2);
                return result;
            }
            List<List<int>> calcPaths = new List<List<int>>();
            for (i = 0; i < remainingPaths.Count; i++)
            {
                int lastTileOfPath = remainingPaths[i][remainingPaths[i].Count - 1];
                // Border entries above numberOfTiles are skipped, as are walled borders.
                for (j = 0; j < allTiles[lastTileOfPath - 1].GetComponent<TileScript>().hasBorderWith.Count; j++)
                {
                    //cannot include paths that go through other faction fighters
                    if (!allTiles[lastTileOfPath - 1].GetComponent<TileScript>().wallExistsList[j] && allTiles[lastTileOfPath - 1].GetComponent<TileScript>().hasBorderWith[j] <= GameManager.Terrain.numberOfTiles && !GameManager.factionHasUnitsAt(GameManager.NeutralFaction, allTiles[lastTileOfPath - 1].GetComponent<TileScript>().hasBorderWith[j]) && !visitedTiles.Contains(allTiles[lastTileOfPath - 1].GetComponent<TileScript>().hasBorderWith[j]))
                    {
                        List<int> newList = remainingPaths[i].GetRange(0, remainingPaths[i].Count);
                        newList.Add(allTiles[lastTileOfPath - 1].GetComponent<TileScript>().hasBorderWith[j]);
                        calcPaths.Add(newList);
                    }
                }
            }
            // No path could grow, so every reachable tile has been searched.
            if (calcPaths.Count == 0)
            {
                foundPath = true;
                result.Add(-2);
                return result;
            }
            // Only paths ending on tiles reached in this layer carry on to the next layer.
            remainingPaths.Clear();
            for (i = 0; i < calcPaths.Count; i++)
            {
                visitedTiles.Add(calcPaths[i][calcPaths[i].Count - 1]);
                remainingPaths.Add(new List<int>(calcPaths[i].GetRange(0, calcPaths[i].Count)));
            }
            // Once any visited tile holds player units, only paths ending on player-occupied tiles
            // are kept. Removing entries and then decrementing i makes the loop revisit the entry
            // that shifted into that slot.
            for (k = 0; k < visitedTiles.Count; k++)
            {
                if (GameManager.factionHasUnitsAt(GameManager.PlayerFaction, visitedTiles[k]))
                {
                    for (i = 0; i < remainingPaths.Count; i++)
                    {
                        if (!GameManager.factionHasUnitsAt(GameManager.PlayerFaction, remainingPaths[i][remainingPaths[i].Count - 1]))
                        {
                            remainingPaths.RemoveAt(i); i--;
                        }
                    }
                    // Among the kept paths, picks the one whose border box between path[0] and
                    // path[1] lies nearest the army's current tile. For example, from origin 4
                    // with neighbours 5 and 6, and only tile 6 holding player units, the result is
                    // [4, 6].
                    float distance2 = 99999;
                    for (i = 0; i < remainingPaths.Count; i++)
                    {
                        for (j = 0; j < allTiles[remainingPaths[i][0] - 1].GetComponent<TileScript>().borderBoxes.Count; j++)
                        {
                            if (allTiles[remainingPaths[i][0] - 1].GetComponent<TileScript>().borderBoxes[j].GetComponent<borderBoxScript>().tile1 == remainingPaths[i][1] || allTiles[remainingPaths[i][0] - 1].GetComponent<TileScript>().borderBoxes[j].GetComponent<borderBoxScript>().tile2 == remainingPaths[i][1])
                            {
                                dist = Vector3.Distance(allTiles[armyCurrentTile - 1].transform.position, allTiles[remainingPaths[i][0] - 1].GetComponent<TileScript>().borderBoxes[j].transform.position);
                                if (dist < distance2)
                                {
                                    distance2 = dist;
                                    result = remainingPaths[i];
                                }
                            }
                        }
                    }
                    if (remainingPaths.Count > 0)
                    {
                        return result;
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Called when an enemy enters a protected tile. The tile joins the guard queue once, and the
    /// army is called in if the guards are outmatched.
    /// </summary>
    public void enemyEnteredProtectedTile(int invadedTile)
    {
        if (!guardsTasksTile.Contains(invadedTile))
        {
            guardsTasksTile.Add(invadedTile);
        }
        // Strength here is a plain sum of experienceValue, with no HP weighting. Three guards
        // worth 10 each (30) against invaders worth 35 bring in the army.
        int guardStrength = 0;
        for (int i = 0; i < guardUnits.Count; i++)
        {
            guardStrength += guardUnits[i].GetComponent<UnitStatusScript>().experienceValue;
        }
        int invaderStrength = 0;
        for (int i = 0; i < GameManager.unitsInTile[invadedTile - 1].Count; i++)
        {
            if (GameManager.unitsInTile[invadedTile - 1][i].GetComponent<UnitStatusScript>().faction != this.gameObject)
            {
                invaderStrength += GameManager.unitsInTile[invadedTile - 1][i].GetComponent<UnitStatusScript>().experienceValue;
            }
        }
        //guards can't handle it alone, so the army comes to help
        if (invaderStrength > guardStrength)
        {
            // Sets the army's state directly instead of going through the task queue. If no army
            // units exist, only the state changes.
            armyCurrentTask = "guard";
            if (armyUnits.Count > 0)
            {
                sendArmyToTile(invadedTile);
            }
        }
    }
    /// <summary>
    /// Assigns guards round-robin to protected tiles starting from the last entry. With tiles [A,
    /// B, C] and four guards, the orders go to C, B, A, C. A guard whose targetTile already matches
    /// its tile gets no new order. protectedTerritory needs at least one entry.
    /// </summary>
    void splitGuards()
    {
        int index = protectedTerritory.Count - 1;
        for (int i = 0; i < guardUnits.Count; i++)
        {
            if (guardUnits[i].GetComponent<UnitStatusScript>().targetTile != protectedTerritory[index])
            {
                guardUnits[i].GetComponent<UnitStatusScript>().moveOrder(protectedTerritory[index]);
            }
            index--;
            if (index == -1)
            {
                index = protectedTerritory.Count - 1;
            }
        }
        guardsCurrentTask = "split";
    }
    /// <summary>
    /// Moves every guard to one tile and marks the guards as defending it.
    /// </summary>
    void sendGuardsToTile(int targetTile)
    {
        //for going back and assisting the group
        for (i = 0; i < guardUnits.Count; i++)
        {
            guardUnits[i].GetComponent<UnitStatusScript>().moveOrder(targetTile);
        }
        guardsCurrentTask = "defend tile";
    }
    /// <summary>
    /// Plans a path for the army from its averaged position and sends it on. This needs at least
    /// one unit in armyUnits, because the average divides by that count.
    /// </summary>
    void sendArmyToTile(int targetTile)
    {
        armyTargetTile = targetTile;
        float avgXPos = 0f;
        float avgZPos = 0f;
        for (i = 0; i < armyUnits.Count; i++)
        {
            avgXPos += armyUnits[i].transform.position.x;
            avgZPos += armyUnits[i].transform.position.z;
        }
        avgXPos /= armyUnits.Count;
        avgZPos /= armyUnits.Count;
        // A leading -1 from findPath is stripped, leaving armyCurrentPath[0] as the first tile to
        // walk to.
        armyCurrentPath = findPath(armyCurrentTile, armyTargetTile, new Vector3(avgXPos, 0, avgZPos));
        if (armyCurrentPath[0] == -1) { armyCurrentPath.RemoveAt(0); }
        // Listed army units only aim at the first step, and Update moves them on tile by tile.
        // Army-role units not yet in the list get a direct move order to the final tile. Guards
        // assisting the army follow the first step.
        for (i = 0; i < units.childCount; i++)
        {
            if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "army")
            {
                if (armyUnits.Contains(units.GetChild(i).gameObject))
                {
                    units.GetChild(i).GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                }
                else
                {
                    units.GetChild(i).GetComponent<UnitStatusScript>().moveOrder(armyTargetTile);
                }
            }
            else if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "guard" && guardsCurrentTask == "assist army")
            {
                units.GetChild(i).GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
            }
        }
    }
    //this function functions almost exactly the same as sendArmyToTile, but it uses findAttackPath instead of findPath, and passes unit limits onto every individual unit
    void sendArmyAttackTask()
    {
        // The path comes from findAttackPath, so its last tile is the nearest player-occupied tile
        // found.
        armyCurrentPath = findAttackPath(armyCurrentTile);
        if (armyCurrentPath[0] == -2) { armyCurrentPath = new List<int>() { armyCurrentTile }; } // no path to the player: the army holds
        armyTargetTile = armyCurrentPath[armyCurrentPath.Count - 1];
        // Army-role units outside armyUnits each get their own path from their current position to
        // the attack target, and are ordered to its first tile.
        for (i = 0; i < units.childCount; i++)
        {
            if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "army")
            {
                if (armyUnits.Contains(units.GetChild(i).gameObject))
                {
                    units.GetChild(i).GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                }
                else
                {
                    units.GetChild(i).GetComponent<UnitStatusScript>().tilePath = findPath(units.GetChild(i).GetComponent<UnitStatusScript>().currentTile, armyTargetTile, units.GetChild(i).transform.position);
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().tilePath[0] == -1) { units.GetChild(i).GetComponent<UnitStatusScript>().tilePath.RemoveAt(0); }
                    units.GetChild(i).GetComponent<UnitStatusScript>().moveOrder(units.GetChild(i).GetComponent<UnitStatusScript>().tilePath[0]);
                }
            }
            else if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "guard" && guardsCurrentTask == "assist army")
            {
                units.GetChild(i).GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
            }
        }
    }


    /// <summary>
    /// Queues a task unless its tile is already queued or is the army's current target. Attack
    /// tasks all use tile -1, so only one attack can wait in the queue at a time.
    /// </summary>
    void createArmyTask(string taskType, int tile)
    {
        if (!armyTasksTile.Contains(tile) && armyTargetTile != tile)
        {
            armyTasks.Add(taskType);
            armyTasksTile.Add(tile);
        }
    }
    /// <summary>
    /// Sends the army to the building it can reach in the fewest tiles and sets the state to
    /// "retreat". If no building can be reached, the current task is left unchanged.
    /// </summary>
    void armyRetreat()
    {
        // A retreat also ends the player's last stand, clearing the flag and hiding its UI.
        if (GameObject.Find("PlayerFaction").GetComponent<PlayerFactionScript>().lastStand)
        {
            GameObject.Find("PlayerFaction").GetComponent<PlayerFactionScript>().lastStand = false;
            GameManager.playerUI.hideLastStand();
        }

        // The army's average x and z serve as the path start. Only routes that do not start with
        // -1 are compared, by tile count.
        int shortestPath = 999;
        List<int> targetList = new List<int>();
        float xPos = 0f;
        float zPos = 0f;
        for (i = 0; i < armyUnits.Count; i++)
        {
            xPos += armyUnits[i].transform.position.x;
            zPos += armyUnits[i].transform.position.z;
        }
        xPos /= armyUnits.Count;
        zPos /= armyUnits.Count;
        for (i = 0; i < buildings.childCount; i++)
        {
            List<int> pathList = findPath(armyCurrentTile, buildings.transform.GetChild(i).GetComponent<BuildingStatusScript>().currentTile, new Vector3(xPos, 0, zPos));

            if (pathList[0] != -1 && pathList.Count < shortestPath)
            {
                shortestPath = pathList.Count;
                targetList = pathList;
            }
        }
        if (targetList.Count != 0)
        {
            armyCurrentTask = "retreat";
            sendArmyToTile(targetList[targetList.Count - 1]);
        }
    }
    /// <summary>
    /// Spreads the army over protected territory. If no army unit exists, only armyCurrentTile is
    /// reset, to the first building's tile or else the spawn tile. The state always ends as
    /// "split".
    /// </summary>
    void armySplit()
    {
        // The army first counts as standing at the building tile with the shortest reachable
        // route, so later paths start from there.
        if (armyUnits.Count > 0)
        {
            int shortestPath = 999;
            List<int> targetList = new List<int>();
            float xPos = 0f;
            float zPos = 0f;
            for (i = 0; i < armyUnits.Count; i++)
            {
                xPos += armyUnits[i].transform.position.x;
                zPos += armyUnits[i].transform.position.z;
            }
            xPos /= armyUnits.Count;
            zPos /= armyUnits.Count;
            for (i = 0; i < buildings.childCount; i++)
            {
                List<int> pathList = findPath(armyCurrentTile, buildings.transform.GetChild(i).GetComponent<BuildingStatusScript>().currentTile, new Vector3(xPos, 0, zPos));

                if (pathList[0] != -1 && pathList.Count < shortestPath)
                {
                    shortestPath = pathList.Count;
                    targetList = pathList;
                }
            }
            if (targetList.Count > 0)
            {
                armyCurrentTile = targetList[targetList.Count - 1];
                // Army-role units that are not being summoned join armyUnits and are spread
                // round-robin from the last protected tile. With two tiles and three units, the
                // order is tile 2, tile 1, tile 2.
                int index = protectedTerritory.Count - 1;
                for (i = 0; i < units.childCount; i++)
                {
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "army" && units.GetChild(i).GetComponent<UnitStatusScript>().status != "being summoned")
                    {
                        if (!armyUnits.Contains(units.GetChild(i).gameObject))
                        {
                            armyUnits.Add(units.GetChild(i).gameObject);
                        }
                        units.GetChild(i).GetComponent<UnitStatusScript>().moveToTile(protectedTerritory[index]);
                        index--;
                        if (index == -1)
                        {
                            index = protectedTerritory.Count - 1;
                        }
                    }
                }
            }
        }
        else if (buildings.childCount > 0)
        {
            armyCurrentTile = buildings.transform.GetChild(0).GetComponent<BuildingStatusScript>().currentTile;
        }
        else
        {
            armyCurrentTile = edraSpawnTile.GetComponent<TileScript>().tileNum;
        }
        armyCurrentTask = "split";
    }
    /// <summary>
    /// Starts queued task taskIndex, makes it the current task, removes it from both queues and
    /// restarts the target-clear timer.
    /// </summary>
    void armyExecuteTask(int taskIndex)
    {
        //"balance out" the maximum army strength after each battle won in order to do a more accurate check on whether the army should retreat or not
        if (armyTasks[taskIndex] == "clear tile" || armyTasks[taskIndex] == "attack")
        {
            // Before a clear-tile or attack task, the peak strength is reset to the army's current
            // HP-weighted strength. The retreat check in Update then compares against strength at
            // the start of this task. A unit worth 10 at 50 of 100 HP adds 5.
            MaximumArmyStrength = 0f;
            for (int i = 0; i < armyUnits.Count; i++)
            {
                MaximumArmyStrength += armyUnits[i].GetComponent<UnitStatusScript>().experienceValue * armyUnits[i].GetComponent<UnitStatusScript>().HP / armyUnits[i].GetComponent<UnitStatusScript>().max_HP;
            }
        }
        if (armyTasks[taskIndex] == "attack")
        {
            sendArmyAttackTask();
        }
        else
        {
            sendArmyToTile(armyTasksTile[taskIndex]);
        }
        // The task type is read before RemoveAt, since removing it shifts both queues.
        armyCurrentTask = armyTasks[taskIndex];
        armyTasks.RemoveAt(taskIndex);
        armyTasksTile.RemoveAt(taskIndex);
        targetClearCounter = 0f;
    }

    /// <summary>
    /// Compares HP-weighted fighter strength on both sides and starts the last stand when this
    /// faction's strength is below 30% of the player's. Once started, it is ended only by Update or
    /// by armyRetreat.
    /// </summary>
    public void checkForLastStand()
    {
        if (!lastStand)
        {
            float edraXP = 0f;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    edraXP += units.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (units.GetChild(i).GetComponent<UnitStatusScript>().HP / units.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }
            GameObject playerUnits = GameManager.PlayerFaction.transform.Find("Units").gameObject;

            float playerXP = 0f;
            for (i = 0; i < playerUnits.transform.childCount; i++)
            {
                if (playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    playerXP += playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().HP / playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            // The player's share of total strength fills the last-stand bar. With edra 20 and
            // player 100, last stand starts and the bar is 100 / 120 ≈ 0.83.
            float lastStandProgress = playerXP / (playerXP + edraXP);

            if (edraXP < playerXP * 0.3)
            {
                lastStand = true;
                //immediately cancels the retreat of fighters that are currently retreating
                for (i = 0; i < units.childCount; i++)
                {
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter && units.GetChild(i).GetComponent<UnitStatusScript>().isRetreating)
                    {
                        units.GetChild(i).GetComponent<UnitStatusScript>().cancelRetreat();
                    }
                }
                // Retreating fighters have already been turned back just above. The bar is shown
                // with its first value, and Update keeps it current from here on.
                GameManager.playerUI.showLastStand();
                GameManager.playerUI.LastStandBar.fillAmount = lastStandProgress;
            }
        }
    }
    /// <summary>
    /// Picks hold points for flankers: tiles within two open steps of the player's buildings that
    /// are unseen, free of enemy targets and have an attack path. Tiles off the main path are
    /// preferred, and flankers are spread across the result.
    /// </summary>
    public void flankersHold()
    {
        List<int> refTiles = new List<int>();
        flankingTiles = new List<int>();

        // Collects the tiles holding player buildings, each once, as the starting ring.
        for (i = 0; i < GameManager.PlayerFaction.transform.Find("Buildings").childCount; i++)
        {
            if (!refTiles.Contains(GameManager.PlayerFaction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile))
            {
                refTiles.Add(GameManager.PlayerFaction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile);
            }
        }
        flankingTiles.AddRange(refTiles);
        /*
        We want to find all tiles two tiles out from the player shrines.
        We can do a recursion search: calculate tiles from origin that are 1 tile out, then calculate tiles from all tiles 1 tile out that are 2 tiles out
        */
        int count = flankingTiles.Count;
        // count is fixed before the pass, so tiles added during the pass are not expanded until
        // the next one. One building on tile 10 with open neighbours 11 and 12 gives [10, 11, 12]
        // after this pass. The second pass then adds their neighbours.
        for (i = 0; i < count; i++)
        {
            for (j = 0; j < GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith.Count; j++)
            {
                if (!GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().wallExistsList[j] && !flankingTiles.Contains(GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j]) && GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j] <= GameManager.Terrain.numberOfTiles)
                {
                    flankingTiles.Add(GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j]);
                }
            }
        }
        // The second ring repeats the same expansion from everything found so far. Walled borders
        // and entries above numberOfTiles are skipped.
        count = flankingTiles.Count;
        for (i = 0; i < count; i++)
        {
            for (j = 0; j < GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith.Count; j++)
            {
                if (!GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().wallExistsList[j] && !flankingTiles.Contains(GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j]) && GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j] <= GameManager.Terrain.numberOfTiles)
                {
                    flankingTiles.Add(GameManager.Terrain.tiles[flankingTiles[i] - 1].GetComponent<TileScript>().hasBorderWith[j]);
                }
            }
        }
        // We need to make sure that two things happen:
        // 1) Select only the checked tiles that the player has not revealed
        // 2) Select only the checked tiles that can be traversed by the player
        // and also only tiles that are not occupied by player units
        for (i = 0; i < flankingTiles.Count; i++)
        {
            // A tileVision of 2 or more counts as seen, and such tiles are dropped along with
            // tiles holding enemy targets.
            if (GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[flankingTiles[i] - 1] >= 2 || GameManager.hasEnemyTargetsAt(this.gameObject, flankingTiles[i]))
            {
                flankingTiles.RemoveAt(i); i--;
            }
        }
        // A tile is dropped if findAttackPath from it finds no player-occupied tile, so every
        // remaining tile has a route to attack from.
        for (i = 0; i < flankingTiles.Count; i++)
        {
            if (findAttackPath(flankingTiles[i])[0] == -2)
            {
                flankingTiles.RemoveAt(i); i--;
            }
        }
        //if there is at least one tile within the "flanking radius" is not on the main path, then that tile must also not be on the main path
        bool foundClosePath = false;
        // Main-path tiles are removed only if at least one candidate lies off the main path.
        // Otherwise the main-path tiles are kept, so flankers still get somewhere to hold.
        for (i = 0; i < flankingTiles.Count; i++)
        {
            if (!GameManager.Terrain.mainPath.Contains(flankingTiles[i]))
            {
                foundClosePath = true;
                break;
            }
        }
        if (foundClosePath)
        {
            for (i = 0; i < flankingTiles.Count; i++)
            {
                if (GameManager.Terrain.mainPath.Contains(flankingTiles[i]))
                {
                    flankingTiles.RemoveAt(i);
                    i--;
                }
            }
        }

        //actual sending flankers to their hold points
        if (flankingTiles.Count > 0)
        {
            // Flankers are assigned in order, wrapping around. Three flankers and two tiles give
            // tile 0, tile 1, tile 0.
            int holdTileIndex = 0;
            for (i = 0; i < flankerUnits.Count; i++)
            {
                flankerUnits[i].GetComponent<UnitStatusScript>().moveOrder(flankingTiles[holdTileIndex]);
                holdTileIndex++;
                if (holdTileIndex == flankingTiles.Count)
                {
                    holdTileIndex = 0;
                }
            }
        }
    }
    /// <summary>
    /// Flankers standing on their target tile with an attack path are sent to the path's last tile.
    /// They are then removed from flankerUnits, so flankersHold stops repositioning them.
    /// </summary>
    void flankersAttack()
    {
        for (int i = 0; i < flankerUnits.Count; i++)
        {
            if (flankerUnits[i].GetComponent<UnitStatusScript>().currentTile == flankerUnits[i].GetComponent<UnitStatusScript>().targetTile)
            {
                List<int> targetPath = findAttackPath(flankerUnits[i].GetComponent<UnitStatusScript>().currentTile);
                if (targetPath[0] != -2)
                {
                    flankerUnits[i].GetComponent<UnitStatusScript>().moveOrder(targetPath[targetPath.Count - 1]);
                    flankerUnits.RemoveAt(i); i--;
                }
            }
        }
    }

    float DEBUGTIMER = 0;
    int DEBUGFIGHTERCOUNT = 0;
    void Update()
    {
        // Every 3 seconds, logs the fighter count when it reaches a new maximum.
        DEBUGTIMER += Time.deltaTime;
        if (DEBUGTIMER > 3f)
        {
            DEBUGTIMER = 0f;
            int fighters = 0;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    fighters++;
                }
            }
            if (DEBUGFIGHTERCOUNT < fighters)
            {
                DEBUGFIGHTERCOUNT = fighters;
                Debug.Log("EDRA HAS " + DEBUGFIGHTERCOUNT + " ENEMIES");
            }
        }
        // During the last stand, the player's share of HP-weighted strength is recomputed every
        // frame.
        if (lastStand)
        {
            float edraXP = 0f;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    edraXP += units.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (units.GetChild(i).GetComponent<UnitStatusScript>().HP / units.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }
            GameObject playerUnits = GameManager.PlayerFaction.transform.Find("Units").gameObject;

            float playerXP = 0f;
            for (i = 0; i < playerUnits.transform.childCount; i++)
            {
                if (playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    playerXP += playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().HP / playerUnits.transform.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            float lastStandProgress = playerXP / (edraXP + playerXP);

            GameManager.playerUI.LastStandBar.fillAmount = lastStandProgress;
            // The last stand ends once the player's share falls to 0.6. Player 60 against edra 40
            // gives exactly 0.6 and ends it. At 0.9 or more, only a log line is written.
            if (lastStandProgress <= 0.6f)
            {
                lastStand = false;
                GameManager.playerUI.hideLastStand();
            }
            else if (lastStandProgress >= 0.9f)
            {
                Debug.Log("VICTORY");
                //the dawn of Edra is over.... or has it?
            }
        }
        // Base income is 1 per second, plus 5 − 0.6 × unit count per second while power is
        // positive. Five units give 1 + 2 = 3 per second, ten units give 1 − 1 = 0, and twelve
        // give 1 − 2.2 = −1.2. A large force therefore drains positive power toward zero.
        power += Time.deltaTime;
        if (power > 0)
        {
            power += Time.deltaTime * (5f - units.childCount * 0.6f);
        }
        // The attack timer only runs while no attack is queued or under way. When it expires, an
        // attack task with tile -1 is queued and the next interval is rolled.
        if (!armyTasks.Contains("attack") && armyCurrentTask != "attack")
        {
            timerUntilNextAttackCounter += Time.deltaTime;
        }
        if (timerUntilNextAttackCounter >= timerUntilNextAttack)
        {
            timerUntilNextAttackCounter = 0f;
            timerUntilNextAttack = UnityEngine.Random.Range(120f, 240f);
            createArmyTask("attack", -1);
        }
        // A purchase needs power above the cost and at least one idle geomancer. Idle means type
        // Geomancer, action not summoning, healing or moveToTile, status "none", and standing on
        // its target tile.
        if (nextToBuildCost < power)
        {
            List<GameObject> geomancers = new List<GameObject>();
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Geomancer" && units.GetChild(i).GetComponent<UnitStatusScript>().action != "summoning" && units.GetChild(i).GetComponent<UnitStatusScript>().action != "healing" && units.GetChild(i).GetComponent<UnitStatusScript>().action != "moveToTile" && units.GetChild(i).GetComponent<UnitStatusScript>().status == "none" && units.GetChild(i).GetComponent<UnitStatusScript>().currentTile == units.GetChild(i).GetComponent<UnitStatusScript>().targetTile)
                {
                    geomancers.Add(units.GetChild(i).gameObject);
                }
            }
            if (geomancers.Count > 0)
            {
                GameObject whichGeo = geomancers[0];
                power -= nextToBuildCost;
                // The cost is paid up front. A unit summon that finds no spot refunds it below.
                if (BuildOrder[nextToBuild] != "Shrine/Obelisk")
                {
                    bool unitReady = false;
                    int tries = 0;
                    // Each of up to 100 tries picks a random idle geomancer and a whole-degree
                    // angle from -180 to 179, and tests the point 6 units away. x holds the
                    // rounded z coordinate and y the rounded x, matching tilemap's [z, x] order.
                    while (!unitReady && tries < 100)
                    {
                        tries++;
                        whichGeo = geomancers[UnityEngine.Random.Range(0, geomancers.Count)];
                        int angle = UnityEngine.Random.Range(-180, 180);
                        x = Mathf.RoundToInt(whichGeo.transform.position.z + Mathf.Cos(angle * Mathf.Deg2Rad) * 6);
                        y = Mathf.RoundToInt(whichGeo.transform.position.x + Mathf.Sin(angle * Mathf.Deg2Rad) * 6);
                        hitColliders = Physics.OverlapSphere(new Vector3(y, this.transform.position.y, x), 2f, LayerMask.GetMask("Rock", "Environment", "EnvironmentHidden", "Building"));
                        // The spot is accepted when a 2-unit sphere there overlaps nothing on the
                        // rock, environment or building layers, the spot lies on the geomancer's
                        // own tile, and a downward ray hits terrain.
                        if (hitColliders.Length == 0 && GameObject.Find("Terrain").GetComponent<proceduralScript>().tilemap[x, y] == whichGeo.GetComponent<UnitStatusScript>().currentTile)
                        {
                            if (Physics.Raycast(new Vector3(y, this.transform.position.y + 100f, x), Vector3.down, out hit, 10000, LayerMask.GetMask("Terrain")))
                            {
                                GameObject newbie = summonUnit(BuildOrder[nextToBuild], hit.point, BuildOrderRole[nextToBuild]);
                                whichGeo.GetComponent<geomancerScript>().summonOrder(newbie);
                                BuildOrderObject[nextToBuild] = newbie;
                                unitReady = true;
                            }
                        }
                    }
                    if (!unitReady) //no free spot beside the geomancers: the power is kept for the next try
                    {
                        power += nextToBuildCost;
                    }
                }
                else
                {
                    // Shrine slot: the target is the first buildableTiles entry with no building
                    // of this faction, and the closest idle geomancer is chosen to raise it.
                    int nextToBuildTile = -1;
                    for (j = 0; j < buildableTiles.Count; j++)
                    {
                        bool foundAvailableTile = true;
                        for (k = 0; k < buildings.childCount; k++)
                        {
                            if (buildings.GetChild(k).GetComponent<BuildingStatusScript>().currentTile == buildableTiles[j])
                            {
                                foundAvailableTile = false;
                            }
                        }
                        if (foundAvailableTile)
                        {
                            nextToBuildTile = buildableTiles[j];
                            break;
                        }
                    }
                    GameObject nextToBuildTileObject = GameObject.Find("Tiles").transform.GetChild(nextToBuildTile - 1).gameObject;
                    whichGeo = geomancers[0];
                    float closestDist = 100000000f;
                    for (i = 0; i < geomancers.Count; i++)
                    {
                        dist = Vector3.Distance(geomancers[i].transform.position, nextToBuildTileObject.transform.position);
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            whichGeo = geomancers[i];
                        }
                    }

                    GameObject newbuilding;
                    // Mineral tiles get an obelisk and all other tiles a shrine, placed at the
                    // tile centre with the tile height scaled by 600. The geomancer's summonOrder
                    // then takes over the building.
                    if (nextToBuildTileObject.GetComponent<TileScript>().type == "Mineral")
                    {
                        newbuilding = PlaceBuilding("Obelisk", new Vector3(nextToBuildTileObject.transform.position.x, nextToBuildTileObject.GetComponent<TileScript>().height * 600, nextToBuildTileObject.transform.position.z), Quaternion.Euler(0, 0, 0));
                    }
                    else
                    {
                        newbuilding = PlaceBuilding("Shrine", new Vector3(nextToBuildTileObject.transform.position.x, nextToBuildTileObject.GetComponent<TileScript>().height * 600, nextToBuildTileObject.transform.position.z), Quaternion.Euler(0, 0, 0));
                    }

                    whichGeo.GetComponent<geomancerScript>().summonOrder(newbuilding);
                    BuildOrderObject[nextToBuild] = newbuilding;
                }

                // Runs after every purchase attempt, including a refunded one, so nextToBuild and
                // its cost always reflect the current state.
                findNextToBuild();
            }
        }
        // While idle ("guard" or "split") with a clear target tile, the army takes on queued work.
        // "guard" tasks come first. Next comes the first "clear tile" task, taken only when the
        // army is clearly stronger. Otherwise the oldest task runs.
        if (armyCurrentTask == "guard" || armyCurrentTask == "split")
        {
            if (!GameManager.hasEnemyTargetsAt(this.gameObject, armyTargetTile))
            {
                if (armyTasks.Count > 0)
                {
                    int defenseIndex = -1;
                    for (j = 0; j < armyTasks.Count; j++)
                    {
                        if (armyTasks[j] == "guard")
                        {
                            defenseIndex = j;
                            break;
                        }
                    }
                    if (defenseIndex != -1)
                    {
                        armyExecuteTask(defenseIndex);
                    }
                    else
                    {
                        int clearTileIndex = -1;
                        for (j = 0; j < armyTasks.Count; j++)
                        {
                            if (armyTasks[j] == "clear tile")
                            {
                                clearTileIndex = j;
                                break;
                            }
                        }
                        if (clearTileIndex != -1)
                        {
                            // Strength is plain experienceValue. Guards count too while they are
                            // spread out, and the target must be beaten by 1.5×. Army 40 plus
                            // guards 20 is 60, which beats 1.5 × 38 = 57, so the task starts.
                            int myStrength = 0;
                            for (i = 0; i < armyUnits.Count; i++)
                            {
                                myStrength += armyUnits[i].GetComponent<UnitStatusScript>().experienceValue;
                            }
                            if (guardsCurrentTask == "split")
                            {
                                for (i = 0; i < guardUnits.Count; i++)
                                {
                                    myStrength += guardUnits[i].GetComponent<UnitStatusScript>().experienceValue;
                                }
                            }
                            int targetStrength = 0;
                            for (i = 0; i < GameManager.unitsInTile[armyTasksTile[clearTileIndex] - 1].Count; i++)
                            {
                                if (GameManager.unitsInTile[armyTasksTile[clearTileIndex] - 1][i].GetComponent<UnitStatusScript>().faction != this.gameObject)
                                {
                                    targetStrength += GameManager.unitsInTile[armyTasksTile[clearTileIndex] - 1][i].GetComponent<UnitStatusScript>().experienceValue;
                                }
                            }
                            // When the guards' strength was counted, they are switched to "assist
                            // army" and pointed at the army's tile, so they travel with it.
                            if (myStrength > targetStrength * 1.5f)
                            {
                                if (guardsCurrentTask == "split")
                                {
                                    guardsCurrentTask = "assist army";
                                    for (i = 0; i < guardUnits.Count; i++)
                                    {
                                        guardUnits[i].GetComponent<UnitStatusScript>().targetTile = armyCurrentTile;
                                    }
                                }
                                armyExecuteTask(clearTileIndex);
                            }
                        }
                        else
                        {
                            armyExecuteTask(0);
                        }
                    }
                }
                //otherwise we idle, thought we could just decide to run everytimes there's no tasks left, but the army fails to rejoin with the guards otherwise
            }
            else
            {
                // Enemies on the target while the army is spread out make it regroup there under
                // the "guard" state.
                if (armyCurrentTask == "split")
                {
                    armyCurrentTask = "guard";
                    sendArmyToTile(armyTargetTile);
                }
            }
        }
        else
        {
            //just in case army derps out in the road
            if (armyCurrentTask == "clear tile" || armyCurrentTask == "attack")
            {
                // If the target stays free of enemies for 5 seconds, a clear-tile task ends with
                // the army spreading out again, while an attack is redirected to a fresh attack
                // path.
                if (!GameManager.hasEnemyTargetsAt(this.gameObject, armyTargetTile))
                {
                    targetClearCounter += Time.deltaTime;
                    if (targetClearCounter >= 5)
                    {
                        if (armyCurrentTask == "clear tile")
                        {
                            armySplit();
                        }
                        else if (armyCurrentTask == "attack")
                        {
                            sendArmyAttackTask();
                        }
                    }
                }
                else
                {
                    // With enemies present, the peak HP-weighted strength is tracked. A drop below
                    // half the peak triggers a comparison with the enemy fighters on the army's
                    // current tile.
                    targetClearCounter = 0f;
                    float currentMyStrength = 0f;
                    for (i = 0; i < armyUnits.Count; i++)
                    {
                        currentMyStrength += armyUnits[i].GetComponent<UnitStatusScript>().experienceValue * armyUnits[i].GetComponent<UnitStatusScript>().HP / armyUnits[i].GetComponent<UnitStatusScript>().max_HP;
                    }
                    if (MaximumArmyStrength < currentMyStrength)
                    {
                        MaximumArmyStrength = currentMyStrength;
                    }
                    else if (currentMyStrength < MaximumArmyStrength / 2)
                    {
                        float currentStrengthEnemy = 0f;
                        for (i = 0; i < GameManager.unitsInTile[armyCurrentTile - 1].Count; i++)
                        {
                            if (GameManager.unitsInTile[armyCurrentTile - 1][i].GetComponent<UnitStatusScript>().faction != this.gameObject && GameManager.unitsInTile[armyCurrentTile - 1][i].GetComponent<UnitStatusScript>().isFighter)
                            {
                                currentStrengthEnemy += GameManager.unitsInTile[armyCurrentTile - 1][i].GetComponent<UnitStatusScript>().experienceValue * GameManager.unitsInTile[armyCurrentTile - 1][i].GetComponent<UnitStatusScript>().HP / GameManager.unitsInTile[armyCurrentTile - 1][i].GetComponent<UnitStatusScript>().max_HP;
                            }
                        }
                        // The army retreats when the enemy is worth more than 1.5 times its own
                        // strength. A peak of 100, current strength 45 and enemy strength 70 gives
                        // 67.5 < 70, so it retreats.
                        if (currentMyStrength * 1.5f < currentStrengthEnemy)
                        {
                            armyRetreat();
                        }
                    }
                }
            }
            else if (armyCurrentTask == "retreat")
            {
                // A retreat ends only when the army has reached the target and every army unit
                // stands on that tile. The army then spreads out again.
                if (armyCurrentTile == armyTargetTile)
                {
                    bool allGotHome = true;
                    for (i = 0; i < armyUnits.Count; i++)
                    {
                        if (armyUnits[i].GetComponent<UnitStatusScript>().currentTile != armyCurrentTile)
                        {
                            allGotHome = false;
                            break;
                        }
                    }
                    if (allGotHome)
                    {
                        //we got home, split the group up again somewhere in the territory
                        armySplit();
                    }
                }
            }
        }
        // Moves the army along its path. While the current tile holds no enemies, or during a
        // retreat, every army unit and every assisting guard aims at the next tile of the path. If
        // enemies hold the current tile, everyone is ordered back to it instead.
        if (armyCurrentPath.Count > 0)
        {
            if (!GameManager.hasEnemyTargetsAt(this.gameObject, armyCurrentTile) || armyCurrentTask == "retreat")
            {
                for (i = 0; i < armyUnits.Count; i++)
                {
                    // Entries that compare equal to null, which in Unity includes destroyed
                    // objects, are removed. Decrementing i makes the loop revisit the entry that
                    // shifted into that slot.
                    if (armyUnits[i] != null)
                    {
                        armyUnits[i].GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                    }
                    else
                    {
                        Debug.Log("yes whatever the fuck this bug is, it happened again");
                        armyUnits.RemoveAt(i); i--;
                    }
                }
                if (guardsCurrentTask == "assist army")
                {
                    for (i = 0; i < guardUnits.Count; i++)
                    {
                        guardUnits[i].GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                    }
                }
                //move on
                bool allAtPath = true;
                // The army advances only when every unit stands on the next tile. With path [12,
                // 15, 18], once all units are on 12 it becomes armyCurrentTile and the path
                // becomes [15, 18].
                for (i = 0; i < armyUnits.Count; i++)
                {
                    if (armyUnits[i].GetComponent<UnitStatusScript>().currentTile != armyCurrentPath[0])
                    {
                        allAtPath = false;
                        break;
                    }
                }
                if (allAtPath && armyCurrentPath.Count > 0)
                {
                    armyCurrentTile = armyCurrentPath[0];
                    armyCurrentPath.RemoveAt(0);
                    if (armyCurrentPath.Count > 0)
                    {
                        for (i = 0; i < armyUnits.Count; i++)
                        {
                            armyUnits[i].GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                        }
                        if (guardsCurrentTask == "assist army")
                        {
                            for (i = 0; i < guardUnits.Count; i++)
                            {
                                guardUnits[i].GetComponent<UnitStatusScript>().targetTile = armyCurrentPath[0];
                            }
                        }

                        // Army-role units already standing on the new current tile that are not in
                        // the army, and not being summoned, join armyUnits and are ordered to the
                        // next tile.
                        for (i = 0; i < units.childCount; i++)
                        {
                            if (units.GetChild(i).GetComponent<UnitStatusScript>().CPUrole == "army" && units.GetChild(i).GetComponent<UnitStatusScript>().status != "being summoned" && !armyUnits.Contains(units.GetChild(i).gameObject) && units.GetChild(i).GetComponent<UnitStatusScript>().currentTile == armyCurrentTile)
                            {
                                armyUnits.Add(units.GetChild(i).gameObject);
                                units.GetChild(i).GetComponent<UnitStatusScript>().moveOrder(armyCurrentPath[0]);
                            }
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < armyUnits.Count; i++)
                {
                    armyUnits[i].GetComponent<UnitStatusScript>().moveOrder(armyCurrentTile);

                }
                if (guardsCurrentTask == "assist army")
                {
                    for (i = 0; i < guardUnits.Count; i++)
                    {
                        guardUnits[i].GetComponent<UnitStatusScript>().moveOrder(armyCurrentTile);
                    }
                }
            }
        }
        // Guard state machine. "defend tile" works through the invaded-tile queue. When it
        // empties, the guards assist an army that is clearing a tile or else spread out again.
        // "sendGuardsToTile" always enters this state with at least one tile queued.
        if (guardsCurrentTask == "defend tile")
        {
            // The front tile is finished once no enemy targets remain on it.
            if (!GameManager.hasEnemyTargetsAt(this.gameObject, guardsTasksTile[0]))
            {
                guardsTasksTile.RemoveAt(0);
                if (guardsTasksTile.Count > 0)
                {
                    sendGuardsToTile(guardsTasksTile[0]);
                }
                else
                {
                    if (armyCurrentTask == "clear tile")
                    {
                        guardsCurrentTask = "assist army";
                        for (i = 0; i < guardUnits.Count; i++)
                        {
                            guardUnits[i].GetComponent<UnitStatusScript>().moveToTile(armyCurrentTile);
                        }
                    }
                    else //tilelist is 0 and guard is defending, so just call for them to split back again
                    {
                        splitGuards();
                    }
                }
            }
        }
        else if (guardsCurrentTask == "assist army")
        {
            // Assisting guards go back to spreading out unless the army is still clearing a tile.
            // A queued invaded tile then takes priority in either case.
            if (armyCurrentTask != "clear tile")
            {
                splitGuards();
            }
            if (guardsTasksTile.Count > 0)
            {
                sendGuardsToTile(guardsTasksTile[0]);
            }
        }
        else if (guardsCurrentTask == "split")
        {
            // Spread-out guards answer the first queued invasion.
            if (guardsTasksTile.Count > 0)
            {
                sendGuardsToTile(guardsTasksTile[0]);
            }
        }

        // Flankers join an attack once the army has one path tile or fewer left, as long as
        // flanking tiles and flankers both exist.
        if (armyCurrentTask == "attack" && armyCurrentPath.Count <= 1 && flankingTiles.Count > 0 && flankerUnits.Count > 0)
        {
            flankersAttack();
        }

        // Every 5 seconds, each flanking tile is checked for an attack path whose end holds no
        // enemy fighters. Each such tile triggers flankersAttack, which only acts on flankers
        // still in the list.
        flankersSpottedCheckCounter += Time.deltaTime;
        if (flankersSpottedCheckCounter > 5f)
        {
            flankersSpottedCheckCounter = 0f;
            for (i = 0; i < flankingTiles.Count; i++)
            {
                List<int> attackPath = findAttackPath(flankingTiles[i]);
                if (attackPath[0] != -2 && !GameManager.hasEnemyFightersAt(this.gameObject, attackPath[attackPath.Count - 1]))
                {
                    flankersAttack();

                }
            }
            // The hold points are rebuilt after the check, so the check above uses the previous
            // set of flanking tiles.
            flankersHold();
        }
    }
}
