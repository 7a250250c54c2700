/*
 * Runs one player faction's economy, units and buildings. SpawnPlayerFaction must run first: it
 * builds the per-tile counters, places the starting port, spawns one hero per player controller
 * and three workers. Each frame, Update adds expedition XP and raises levels. Every 0.1 s it
 * recomputes gold and steel income, then has workerTaskDistribution send workers to build, repair
 * or staff buildings. It also tracks the last-stand balance against the enemy faction and drops
 * guarded tiles once they hold no enemies. Tile numbers are 1-based, so every per-tile list is
 * indexed with tile - 1. SpawnUnit, DeleteUnit, unitChangedTiles and DeleteBuilding keep
 * unitsOnTileCount in step with GameManager's per-tile lists and the vision manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PlayerFactionScript : MonoBehaviour
{
    /// <summary>
    /// Shared loop counters used by several methods. A loop that runs on the field i must not call
    /// another method of this class that also loops on the field i, or both loops would move the
    /// same counter.
    /// </summary>
    int i; int j;
    /// <summary>
    /// Shared raycast result, overwritten by every raycast in SpawnPlayerFaction, SpawnUnit and
    /// TEMP_SPAWN_HERO. Whichever call ran last decides what hit.point holds.
    /// </summary>
    RaycastHit hit;

    /// <summary>
    /// Rises in Update by goldIncome * 0.05 on each 0.1 s tick and falls by a building's gold cost
    /// in PlaceBuilding.
    /// </summary>
    public float gold;
    public float steel;
    public float mithril;
    /// <summary>
    /// Grows by 0.6 per second in Update. It is spent 250 at a time for level 2 and 500 at a time
    /// for each later level.
    /// </summary>
    public float expeditionXP;
    public int expeditionLevel;

    public GameObject HeroObject;
    public GameObject PortObj;
    public GameObject WorkshopObj, ArmoryObj, HeroAltarObj, BlacksmithObj, TowerObj, ArcaneOrbObj, 
        RangersCampObj, CastleObj;
    public GameObject MineObj;
    public GameObject ProspectorObject;
    public GameObject WorkerObject;
    public GameObject GuardObject;
    public GameObject WarriorObject, KnightObject, MarksmanObject, SpecialistObject, HealerObject, MageObject;
    public GameManagerScript GameManager;

    

    /// <summary>
    /// Each entry receives a hero in SpawnPlayerFaction. DeleteUnit and DeleteBuilding also scrub
    /// it so no controller keeps a selection of a destroyed object.
    /// </summary>
    public List<GameObject> PlayerControllerObjects;
    /// <summary>
    /// Occupancy per tile, indexed tile - 1. It is raised for spawned units and for the starting
    /// port, and lowered on unit deletion and on deletion of a ready building. The 0 and 1 values
    /// drive the vision manager's enter and leave calls.
    /// </summary>
    public List<int> unitsOnTileCount;
    /// <summary>
    /// Tile numbers with no duplicates, added in enemyEnteredProtectedTile. Update removes each one
    /// as soon as GameManager reports no enemy targets on it.
    /// </summary>
    public List<int> guardsTasksTile = new List<int>();

    /// <summary>
    /// Parent of every building this faction instantiates. Scans over its children read
    /// BuildingStatusScript from each child, so every child needs that component.
    /// </summary>
    public Transform buildings;
    /// <summary>
    /// Parent of every unit this faction instantiates. Scans read UnitStatusScript from each child,
    /// and worker scans also read WorkerScript.
    /// </summary>
    public Transform units;

    /// <summary>
    /// Gets one 0 appended per tile in SpawnPlayerFaction. Unlike unitsOnTileCount it is not
    /// recreated there, so any entries it already holds stay in front.
    /// </summary>
    public List<float> tileProspectionProgress;

    public int upgradeEdraCost = 50;

    /// <summary>
    /// Lowered by one in RevertUnitToWorker each time an armory unit is turned back into a worker.
    /// </summary>
    public int currentArmoryUnits;
    public int maxArmoryUnits;

    public bool blacksmithExists;
    public bool rangersCampExists;
    public bool arcaneOrbExists;

    public bool warriorUpgradeUnlocked1 = false;
    public bool marksmanUpgradeUnlocked1 = false;
    public bool healerUpgradeUnlocked1 = false;
    public bool knightUpgradeUnlocked1 = false;
    public bool mageUpgradeUnlocked1 = false;
    public bool specialistUpgradeUnlocked1 = false;
    public bool warriorUpgradeUnlocked2 = false;
    public bool marksmanUpgradeUnlocked2 = false;
    public bool healerUpgradeUnlocked2 = false;
    public bool knightUpgradeUnlocked2 = false;
    public bool mageUpgradeUnlocked2 = false;
    public bool specialistUpgradeUnlocked2 = false;

    public bool warriorUpgradeActive1;
    public bool marksmanUpgradeActive1;
    public bool healerUpgradeActive1;
    public bool knightUpgradeActive1;
    public bool mageUpgradeActive1;
    public bool specialistUpgradeActive1;
    public bool warriorUpgradeActive2;
    public bool marksmanUpgradeActive2;
    public bool healerUpgradeActive2;
    public bool knightUpgradeActive2;
    public bool mageUpgradeActive2;
    public bool specialistUpgradeActive2;

    /// <summary>
    /// Set by checkForLastStand when this faction's fighting strength drops below 30% of the
    /// enemy's. Cleared in Update once its share of the combined strength climbs to 40%.
    /// </summary>
    public bool lastStand = false;

    float dist;
    /// <summary>
    /// Rebuilt from scratch three times per frame inside workerTaskDistribution: once for
    /// construction, once for repair and once for staffing.
    /// </summary>
    public List<GameObject> needWorkerList;

    public visionManagerScript visionManager;

    /// <summary>
    /// Sets up the faction at match start. It sizes the per-tile lists, positions the starting port
    /// against a wall of the spawn tile, then spawns heroes and three workers with random looks.
    /// Those lists must exist before SpawnUnit or any tile bookkeeping indexes them.
    /// </summary>
    public void SpawnPlayerFaction()
    {
        unitsOnTileCount = new List<int>();
        // One entry per tile, so tile number n maps to index n - 1 everywhere below.
        for (i = 0; i < GameManager.Terrain.numberOfTiles; i++)
        {
            unitsOnTileCount.Add(0);
            tileProspectionProgress.Add(0f);
        }

        GameObject spawnPortTile = GameManager.PlayerSpawnTile;

        // If no wall passes the filter below, wall 0 is used as the default.
        int spawnWall = 0;
        int longestWallSize = 0;

        // Keeps the longest wall whose first side is the spawn tile and whose second side index
        // exceeds numberOfTiles. The comparison is strict, so the first wall of a tied size is
        // kept.
        for (i = 0; i < GameManager.Terrain.walllistLen; i++)
        {
            if (GameManager.Terrain.walllist1[i] == spawnPortTile.GetComponent<TileScript>().tileNum)
            {
                if (GameManager.Terrain.walllist2[i] > GameManager.Terrain.numberOfTiles)
                {
                    if (GameManager.Terrain.walllistSize[i] > longestWallSize)
                    {
                        spawnWall = i;
                        longestWallSize = GameManager.Terrain.walllistSize[i];
                    }
                }
            }
        }

        // Difference of the two sides' centers, second to first, as an x/y direction. The wall
        // sides are tile numbers, hence the - 1 on each index.
        float wallDirx = GameManager.Terrain.tilecentersx[GameManager.Terrain.walllist1[spawnWall] - 1] -
            GameManager.Terrain.tilecentersx[GameManager.Terrain.walllist2[spawnWall] - 1];
        float wallDiry = GameManager.Terrain.tilecentersy[GameManager.Terrain.walllist1[spawnWall] - 1] -
            GameManager.Terrain.tilecentersy[GameManager.Terrain.walllist2[spawnWall] - 1];

        // Heading of that direction in degrees. For example, wallDirx 0 and wallDiry 1 give
        // Atan2(1, 0) = 90 degrees.
        float rotation = (float)Math.Atan2(wallDiry, wallDirx) * Mathf.Rad2Deg;

        // Drops a ray from height 500 onto the Terrain layer above the wall center. The wall's y
        // value feeds world x and its x value feeds world z, the same swap as the tilemap[z, x]
        // lookups elsewhere.
        Physics.Raycast(new Vector3(GameManager.Terrain.wallcentery[spawnWall], 500f,
            GameManager.Terrain.wallcenterx[spawnWall]), Vector3.down, out hit, Mathf.Infinity,
            LayerMask.GetMask("Terrain"));

        // The extra 180 degrees turns the port to face opposite the wall direction. The next line
        // then pulls it 14 units back along its own forward axis.
        GameObject spawnPort = Instantiate(PortObj, hit.point,
            Quaternion.Euler(0, rotation + 180, 0), buildings);
        spawnPort.transform.position -= spawnPort.transform.forward * 14f;

        // Replaces the raycast height with the spawn tile's height * 600 - 1. For example, a tile
        // height of 0.5 puts the port at y = 299.
        spawnPort.transform.position = new Vector3(spawnPort.transform.position.x,
            spawnPortTile.GetComponent<TileScript>().height * 600 - 1f, spawnPort.transform.position.z);

        spawnPort.GetComponent<BuildingStatusScript>().faction = gameObject;
        spawnPort.GetComponent<BuildingStatusScript>().HP = spawnPort.GetComponent<BuildingStatusScript>().max_HP;
        spawnPort.GetComponent<BuildingStatusScript>().status = "ready";
        spawnPort.GetComponent<BuildingStatusScript>().currentTile = spawnPortTile.GetComponent<TileScript>().tileNum;
        // Called after faction, HP, status and tile are filled in, so startingPort runs on a fully
        // set up building.
        spawnPort.GetComponent<PortScript>().startingPort();

        // The port counts as an occupant of its tile, so the tile already reads as occupied when
        // the first unit moves off it.
        unitsOnTileCount[spawnPort.GetComponent<BuildingStatusScript>().currentTile - 1] += 1;
        GameManager.buildingsInTile[spawnPort.GetComponent<BuildingStatusScript>().currentTile - 1].Add
            (spawnPort.GetComponent<BuildingStatusScript>());

        // One hero per player controller, each dropped at the same point 12 units along z from the
        // spawn tile. TEMP_SPAWN_HERO snaps it to the ground.
        for (i = 0; i < PlayerControllerObjects.Count; i++)
        {
            GameObject makeshiftHero = TEMP_SPAWN_HERO("doesntmatterBITCH", spawnPortTile.transform.position + new Vector3(0, 300f, 12));

            // Camera anchor parented to the hero, 9 up and 8.5 behind, pitched 30 degrees down, so
            // it follows the hero's movement.
            GameObject HeroCam = new GameObject("HeroCam");
            HeroCam.transform.parent = makeshiftHero.transform;
            HeroCam.transform.localPosition = new Vector3(0f, 9f, -8.5f);
            HeroCam.transform.localRotation = Quaternion.Euler(30f, 0,0);

            PlayerControllerObjects[i].GetComponent<PlayerController>().Hero = makeshiftHero;
            // hit here holds the hero's ground raycast, because TEMP_SPAWN_HERO overwrote the port
            // raycast. The camera is therefore set up at the hero's landing point.
            PlayerControllerObjects[i].transform.Find("Player Camera").GetComponent<CameraControllerScript>().SetupCamera(hit.point);
        }

        // Five offsets from the spawn tile's position; the loop below uses the first three.
        List<Vector3> workerSpawnPos = new List<Vector3>
        {
            {new Vector3(0,300,15) },
            {new Vector3(4,300,14) },
            {new Vector3(-4,300,14) },
            {new Vector3(8,300,13) },
            {new Vector3(-8,300,13) }
        };

        for (i = 0; i < 3; i++)
        {
            GameObject newWorker = SpawnUnit("Worker", spawnPortTile.transform.position + workerSpawnPos[i]);
            // randomizeAppearance returns values in the order skin, hair, hair style, beard,
            // moustache, which is the argument order applyAppearance takes.
            List<int> randomized = randomizeAppearance();
            newWorker.GetComponent<UnitStatusScript>().applyAppearance(randomized[0], randomized[1],
             randomized[2], randomized[3], randomized[4]);
        }
    }
    // Update is called once per frame
    private float goldCalcTimer = 0.11f;
    /// <summary>
    /// Per-frame driver. It handles income and XP, the no-money slot cutback, leveling, worker
    /// assignment, last-stand tracking and cleanup of guarded tiles, in that order.
    /// </summary>
    void Update()
    {
        // Local counter that shadows the field i, so the calls in this method's loops cannot
        // disturb it.
        int i;
        expeditionXP += Time.deltaTime * 0.6f;

        goldCalcTimer += Time.deltaTime;
        // Runs fixed 0.1 s income ticks. Subtracting 0.1 instead of zeroing keeps the leftover
        // time, but only one tick runs per frame even if deltaTime spans several.
        if (goldCalcTimer > 0.1f)
        {
            goldCalcTimer -= 0.1f;
            // Steel income is 2/3 per worker whose onAnvil is not -1. For example, three such
            // workers give 2.
            steelIncome = 0;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker")
                {
                    if (units.GetChild(i).GetComponent<WorkerScript>().onAnvil != -1)
                    {
                        steelIncome += 2f/3;
                    }
                }
            }

            // Gold income is 3 base plus 3 per ready port.
            goldIncome = 3;
            for (i = 0; i < buildings.childCount; i++)
            {
                if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Port")
                {
                    if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready")
                    {
                        goldIncome += 3;
                    }
                }
            }

            // Adds 2 per expedition level and subtracts steel income plus (Units child count - 1)
            // / 1.5. Example with one ready port, level 1, steel income 2 and 4 units: 6 + 2 - 2 -
            // 3 / 1.5 = 4.
            goldIncome += 2 * expeditionLevel - steelIncome - 
                (transform.Find("Units").transform.childCount - 1) / 1.5f;

            // Each tick applies 5% of the income. Ten ticks per second give 0.5 * income per
            // second, the rate goldPerSecond reports.
            gold += goldIncome * 0.05f;

            steel += steelIncome * 0.05f;
        }
        
        // When gold is gone and income is not positive, each workshop and mine loses three enabled
        // worker slots. This repeats on every frame the condition holds.
        if (gold <= 0 && goldIncome <= 0)
        {
            for (i = 0; i < buildings.childCount; i++)
            {
                if(buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Workshop")
                {
                    buildings.GetChild(i).GetComponent<workshopScript>().decreaseEnabledWorkerSlots(); 
                    buildings.GetChild(i).GetComponent<workshopScript>().decreaseEnabledWorkerSlots();
                    buildings.GetChild(i).GetComponent<workshopScript>().decreaseEnabledWorkerSlots();
                } else if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Mine")
                {
                    buildings.GetChild(i).GetComponent<mineScript>().decreaseEnabledWorkerSlots();
                    buildings.GetChild(i).GetComponent<mineScript>().decreaseEnabledWorkerSlots();
                    buildings.GetChild(i).GetComponent<mineScript>().decreaseEnabledWorkerSlots();
                }

            }
        }

        // Level 1 needs 250 XP and later levels need 500. At most one level is gained per frame,
        // and surplus XP carries over.
        if (expeditionLevel == 1 && expeditionXP >= 250)
        {
            expeditionXP -= 250;
            expeditionLevel = 2;
            GameManager.playerUI.moveToExpeditionLevel(expeditionLevel);
        } else if (expeditionXP >= 500)
        {
            expeditionXP -= 500;
            expeditionLevel++;
            GameManager.playerUI.moveToExpeditionLevel(expeditionLevel);
        }

        workerTaskDistribution();

        // Recomputes the last-stand balance every frame. Unlike checkForLastStand, retreating
        // fighters of this faction count here.
        if (lastStand)
        {
            float points = 0;
            float enemyPoints = 0;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    // A fighter's weight is its experienceValue scaled by its remaining HP
                    // fraction. For example, a 400-value hero at half HP adds 200.
                    points += units.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (units.GetChild(i).GetComponent<UnitStatusScript>().HP /
                        units.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            Transform EnemyUnits = GameManager.EnemyFaction.transform.Find("Units");
            for (i = 0; i < EnemyUnits.childCount; i++)
            {
                if (EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    enemyPoints += EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().HP /
                        EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            // Share of the combined strength. For example, 60 own points against 240 enemy points
            // give 0.2, which neither ends nor resolves the last stand.
            float pointFraction = points / (points + enemyPoints);

            GameManager.playerUI.LastStandBar.fillAmount = pointFraction;

            // At a share of 0.4 or more the last stand ends and its UI is hidden. At 0.1 or less
            // only a log line is written.
            if (pointFraction >= 0.4f)
            {
                lastStand = false;
                GameManager.playerUI.hideLastStand();
            }
            else if (pointFraction <= 0.1f)
            {
                Debug.Log("DEFEAT");
            }
        }

        // Stepping i back after RemoveAt keeps the element that slid into the freed index from
        // being skipped.
        for (i = 0; i < guardsTasksTile.Count; i++)
        {
            if (!GameManager.hasEnemyTargetsAt(gameObject, guardsTasksTile[i]))
            {
                guardsTasksTile.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Assigns workers in three passes per frame: construction sites, damaged ready buildings, then
    /// workshops and mines with open slots. Each pass lists buildings whose tile has no enemy
    /// targets and collects eligible workers. It scores every building-worker pair by path, then
    /// greedily gives each worker at most one order until the pairs run out.
    /// </summary>
    void workerTaskDistribution()
    {
        int i; int j;
        needWorkerList = new List<GameObject>();
        for (i = 0; i < buildings.childCount; i++)
        {
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "construction")
            {
                // A site takes workers only while it has fewer than 3 and no enemy targets are on
                // its tile.
                if (!GameManager.hasEnemyTargetsAt(gameObject, buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile) &&
                    buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count < 3)
                {
                    needWorkerList.Add(buildings.GetChild(i).gameObject);
                }
            }
        }

        if (needWorkerList.Count > 0)
        {
            List<GameObject> workersSelected = new List<GameObject>();
            for (i = 0; i < units.childCount; i++)
            {
                // Workers with status "none" that are idle or working qualify here. This lets the
                // construction and repair passes pull workers away from workshops and mines.
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker" && units.GetChild(i).GetComponent<UnitStatusScript>().status == "none")
                {
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().action == "idle" || units.GetChild(i).GetComponent<UnitStatusScript>().action == "work")
                    {
                        workersSelected.Add(units.GetChild(i).gameObject);
                    }
                }
            }

            List<List<int>> routes = new List<List<int>>();
            List<float> distances = new List<float>();
            for (i = 0; i < needWorkerList.Count; i++)
            {
                for (j = 0; j < workersSelected.Count; j++)
                {
                    // Each route holds [building index, worker index, path tiles...], so its Count
                    // is 2 plus the path length.
                    List<int> toAdd = new List<int> { };
                    toAdd.Add(i);
                    toAdd.Add(j);
                    toAdd.AddRange(findPath(workersSelected[j].GetComponent<UnitStatusScript>().currentTile,
                        needWorkerList[i].GetComponent<BuildingStatusScript>().currentTile,
                        workersSelected[j].transform.position));
                    // distances runs parallel to routes, so every removal below must drop the same
                    // index from both lists.
                    distances.Add(Vector3.Distance(workersSelected[j].transform.position,
                        needWorkerList[i].transform.position));
                    routes.Add(toAdd);
                }
            }

            for (i = 0; i < routes.Count; i++)
            {
                // A path whose first tile is -1 means findPath found no way there, so that pair is
                // discarded.
                if (routes[i][2] == -1)
                {
                    routes.RemoveAt(i);
                    distances.RemoveAt(i);
                    i--;
                }
            }

            while (routes.Count > 0)
            {
                // Fewest path tiles wins first, with straight-line distance breaking ties. For
                // example, a 2-tile path at distance 90 beats a 3-tile path at distance 40.
                int minLen = 99;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count < minLen) { minLen = routes[i].Count; }
                }
                int nearestPath = -1;
                float nearestSoFar = 9999;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count == minLen)
                    {
                        if (distances[i] < nearestSoFar)
                        {
                            nearestSoFar = distances[i];
                            nearestPath = i;
                        }
                    }
                }

                // Routes hold list indices, so these map back into workersSelected and
                // needWorkerList.
                int workerIndex = routes[nearestPath][1];
                int needsWorkerIndex = routes[nearestPath][0];
                workersSelected[workerIndex].GetComponent<WorkerScript>().buildOrder(needWorkerList[needsWorkerIndex]);

                // Once a worker has an order, all of its other pairs are dropped, so it receives
                // at most one order per pass.
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i][1] == workerIndex)
                    {
                        routes.RemoveAt(i);
                        distances.RemoveAt(i);
                        i--;
                    }
                }

                // The count is read right after the order. The site stops receiving workers once
                // it reports 3.
                if (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count == 3)
                {
                    for (i = 0; i < routes.Count; i++)
                    {
                        if (routes[i][0] == needsWorkerIndex)
                        {
                            routes.RemoveAt(i);
                            distances.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        }


        // Repair pass, using HP tiers. Below 1/3 of max HP up to 3 workers are wanted, below 2/3
        // up to 2, and any damage wants 1. With max 300: HP 90 wants 3, HP 150 wants 2, HP 250
        // wants 1.
        needWorkerList = new List<GameObject>();
        for (i = 0; i < buildings.childCount; i++)
        {
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready")
            {
                if (!GameManager.hasEnemyTargetsAt(gameObject, buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile))
                {
                    if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().HP < 
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().max_HP / 3f &&
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count < 3)
                    {
                        needWorkerList.Add(buildings.GetChild(i).gameObject);
                    }

                    else if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().HP <
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().max_HP * 2f / 3f &&
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count < 2)
                    {
                        needWorkerList.Add(buildings.GetChild(i).gameObject);
                    }

                    else if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().HP < 
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().max_HP &&
                        buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count < 1)
                    {
                        needWorkerList.Add(buildings.GetChild(i).gameObject);
                    }
                }
            }
        }

        if (needWorkerList.Count > 0)
        {
            // Same selection as the construction pass, so a worker may receive a construction
            // order and then a repair order in the same frame.
            List<GameObject> workersSelected = new List<GameObject>();
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker" && units.GetChild(i).GetComponent<UnitStatusScript>().status == "none")
                {
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().action == "idle" || units.GetChild(i).GetComponent<UnitStatusScript>().action == "work")
                    {
                        workersSelected.Add(units.GetChild(i).gameObject);
                    }
                }
            }
            List<List<int>> routes = new List<List<int>>();
            List<float> distances = new List<float>();
            for (i = 0; i < needWorkerList.Count; i++)
            {
                for (j = 0; j < workersSelected.Count; j++)
                {
                    List<int> toAdd = new List<int> { };
                    toAdd.Add(i);
                    toAdd.Add(j);
                    toAdd.AddRange(findPath(workersSelected[j].GetComponent<UnitStatusScript>().currentTile,
                        needWorkerList[i].GetComponent<BuildingStatusScript>().currentTile,
                        workersSelected[j].transform.position));
                    distances.Add(Vector3.Distance(workersSelected[j].transform.position,
                        needWorkerList[i].transform.position));
                    routes.Add(toAdd);
                }
            }

            for (i = 0; i < routes.Count; i++)
            {
                if (routes[i][2] == -1)
                {
                    routes.RemoveAt(i);
                    distances.RemoveAt(i);
                    i--;
                }
            }

            while (routes.Count > 0)
            {
                int minLen = 99;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count < minLen) { minLen = routes[i].Count; }
                }
                int nearestPath = -1;
                float nearestSoFar = 9999;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count == minLen)
                    {
                        if (distances[i] < nearestSoFar)
                        {
                            nearestSoFar = distances[i];
                            nearestPath = i;
                        }
                    }
                }

                int workerIndex = routes[nearestPath][1];
                int needsWorkerIndex = routes[nearestPath][0];
                // Repairs are issued through buildOrder, the same call used for construction.
                workersSelected[workerIndex].GetComponent<WorkerScript>().buildOrder(needWorkerList[needsWorkerIndex]);

                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i][1] == workerIndex)
                    {
                        routes.RemoveAt(i);
                        distances.RemoveAt(i);
                        i--;
                    }
                }

                // Closes the building to further workers when its tier is met. Examples with max
                // 300: HP above 200 with at least 1 worker, HP above 100 with at least 2, or any
                // building with 3.
                if ((needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().HP >
                    needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().max_HP * 2f / 3f &&
                    needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count >= 1) ||
                    (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().HP >
                    needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().max_HP / 3f &&
                    needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count >= 2) ||
                    needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count == 3)
                {
                    for (i = 0; i < routes.Count; i++)
                    {
                        if (routes[i][0] == needsWorkerIndex)
                        {
                            routes.RemoveAt(i);
                            distances.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        }


        // Staffing pass: ready workshops and mines whose enabled slot count exceeds their current
        // worker count.
        needWorkerList = new List<GameObject>();
        for (i = 0; i < buildings.childCount; i++)
        {
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready")
            {
                if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Workshop" ||
                   buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Mine")
                {
                    if (!GameManager.hasEnemyTargetsAt(gameObject, buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile))
                    {
                        if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Workshop")
                        {
                            if (buildings.GetChild(i).GetComponent<workshopScript>().enabledWorkerSlots > 
                                buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count)
                            {
                                needWorkerList.Add(buildings.GetChild(i).gameObject);
                            }
                        }
                        else if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Mine")
                        {
                            if (buildings.GetChild(i).GetComponent<mineScript>().enabledWorkerSlots >
                                buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count)
                            {
                                needWorkerList.Add(buildings.GetChild(i).gameObject);
                            }
                        }
                    }
                }
            }
        }

        if (needWorkerList.Count > 0)
        {
            List<GameObject> workersSelected = new List<GameObject>();
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker" && units.GetChild(i).GetComponent<UnitStatusScript>().status == "none")
                {
                    // Only idle workers qualify here, so workers already working are never moved
                    // between workshops and mines.
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().action == "idle")
                    {
                        workersSelected.Add(units.GetChild(i).gameObject);
                    }
                }
            }

            List<List<int>> routes = new List<List<int>>();
            List<float> distances = new List<float>();
            for (i = 0; i < needWorkerList.Count; i++)
            {
                for (j = 0; j < workersSelected.Count; j++)
                {
                    List<int> toAdd = new List<int> { };
                    toAdd.Add(i);
                    toAdd.Add(j);
                    toAdd.AddRange(findPath(workersSelected[j].GetComponent<UnitStatusScript>().currentTile,
                        needWorkerList[i].GetComponent<BuildingStatusScript>().currentTile,
                        workersSelected[j].transform.position));
                    distances.Add(Vector3.Distance(workersSelected[j].transform.position,
                        needWorkerList[i].transform.position));
                    routes.Add(toAdd);
                }
            }

            for (i = 0; i < routes.Count; i++)
            {
                if (routes[i][2] == -1)
                {
                    routes.RemoveAt(i);
                    distances.RemoveAt(i);
                    i--;
                }
            }

            while (routes.Count > 0)
            {
                int minLen = 99;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count < minLen) { minLen = routes[i].Count; }
                }
                int nearestPath = -1;
                float nearestSoFar = 9999;
                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i].Count == minLen)
                    {
                        if (distances[i] < nearestSoFar)
                        {
                            nearestSoFar = distances[i];
                            nearestPath = i;
                        }
                    }
                }

                int workerIndex = routes[nearestPath][1];
                int needsWorkerIndex = routes[nearestPath][0];
                // Staffing uses workOrder, unlike the two passes above.
                workersSelected[workerIndex].GetComponent<WorkerScript>().workOrder(needWorkerList[needsWorkerIndex]);

                for (i = 0; i < routes.Count; i++)
                {
                    if (routes[i][1] == workerIndex)
                    {
                        routes.RemoveAt(i);
                        distances.RemoveAt(i);
                        i--;
                    }
                }

                // The building is closed once its workers fill its enabled slots. Workshops and
                // mines keep that count in different components.
                if (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().buildingType == "Workshop")
                {
                    if (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count >=
                        needWorkerList[needsWorkerIndex].GetComponent<workshopScript>().enabledWorkerSlots)
                    {
                        for (i = 0; i < routes.Count; i++)
                        {
                            if (routes[i][0] == needsWorkerIndex)
                            {
                                routes.RemoveAt(i);
                                distances.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
                else if (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().buildingType == "Mine")
                {
                    if (needWorkerList[needsWorkerIndex].GetComponent<BuildingStatusScript>().workersOnBuilding.Count >=
                        needWorkerList[needsWorkerIndex].GetComponent<mineScript>().enabledWorkerSlots)
                    {
                        for (i = 0; i < routes.Count; i++)
                        {
                            if (routes[i][0] == needsWorkerIndex)
                            {
                                routes.RemoveAt(i);
                                distances.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Income values are per 0.05 share of a 0.1 s tick, so ten ticks per second times 0.05 gives
    /// the 0.5 factor.
    /// </summary>
    public float goldPerSecond()
    {
        return goldIncome * 0.5f;
    } 
    public float steelPerSecond()
    {
        return steelIncome * 0.5f;
    }

    /// <summary>
    /// Instantiates a unit of the given type under the units parent, ground-snapped. It registers
    /// the unit in its tile's counter and GameManager list, sets its faction and makes the spawn
    /// tile its defended tile.
    /// </summary>
    public GameObject SpawnUnit(string type, Vector3 spawnPos)
    {
        // Casts down from 100 above the requested point, up to 1000 long, onto the Terrain layer.
        // The unit stands on the hit point.
        Physics.Raycast(spawnPos + new Vector3(0, 100f, 0), Vector3.down, out hit, 1000f, LayerMask.GetMask("Terrain"));
        spawnPos = hit.point;

        GameObject unit;      
        // Any type string not matched below spawns a worker.
        GameObject unitUsed = WorkerObject;
        if (type == "Worker")                { unitUsed = WorkerObject; }
        else if (type == "Warrior")          { unitUsed = WarriorObject; }
        else if (type == "Guard")            { unitUsed = GuardObject; }
        else if (type == "Prospector")       { unitUsed = ProspectorObject; }
        else if (type == "Healer")           { unitUsed = HealerObject; }
        else if (type == "Marksman")         { unitUsed = MarksmanObject; }
        else if (type == "Knight")           { unitUsed = KnightObject; }
        else if (type == "Specialist")       { unitUsed = SpecialistObject; }
        else if (type == "Mage")             { unitUsed = MageObject; }

        unit = Instantiate(unitUsed, 
            spawnPos, Quaternion.Euler(0, 0, 0), units);
        // tilemap is indexed [z, x] by the truncated world coordinates. For example, position
        // (37.8, y, 12.2) reads tilemap[12, 37].
        unit.GetComponent<UnitStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)spawnPos.z,
            (int)spawnPos.x];

        // Only the counter is raised here; no vision enter call is made, unlike in
        // unitChangedTiles.
        unitsOnTileCount[unit.GetComponent<UnitStatusScript>().currentTile - 1] += 1;
       
        GameManager.unitsInTile[unit.GetComponent<UnitStatusScript>().currentTile - 1].Add(unit.GetComponent<UnitStatusScript>());

        unit.GetComponent<UnitStatusScript>().faction = gameObject;

        unit.GetComponent<UnitStatusScript>().defendingTile = unit.GetComponent<UnitStatusScript>().currentTile;

        return unit;
    }

    /// <summary>
    /// Ignores type and always spawns the warrior prefab as a hero. It scales the body by 1.3,
    /// applies the warrior's hero buffs and doubles HP. It adds a marker 5 units behind the unit,
    /// then gives the hero to the army area and starts it.
    /// </summary>
    public GameObject TEMP_SPAWN_HERO(string type, Vector3 spawnPos)
    {
        Physics.Raycast(spawnPos + new Vector3(0, 100f, 0), Vector3.down, out hit, 1000f, LayerMask.GetMask("Terrain"));
        spawnPos = hit.point;

        GameObject unit;
        GameObject unitUsed = WorkerObject;

        unitUsed = WarriorObject;

        unit = Instantiate(unitUsed,
            spawnPos, Quaternion.Euler(0, 0, 0), units);
        unit.GetComponent<UnitStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)spawnPos.z,
            (int)spawnPos.x];

        unitsOnTileCount[unit.GetComponent<UnitStatusScript>().currentTile - 1] += 1;

        GameManager.unitsInTile[unit.GetComponent<UnitStatusScript>().currentTile - 1].Add
        (unit.GetComponent<UnitStatusScript>());

        unit.GetComponent<UnitStatusScript>().faction = gameObject;
        unit.GetComponent<UnitStatusScript>().isHero = true;
        unit.transform.Find("Body").localScale = new Vector3(1.3f, 1.3f, 1.3f);
        unit.GetComponent<warriorScript>().TEMP_GET_HERO_BUFFS();

        // max_HP is doubled and truncated to an int, and HP is doubled on its own line. For
        // example, 150/150 becomes 300/300.
        unit.GetComponent<UnitStatusScript>().max_HP = (int)(unit.GetComponent<UnitStatusScript>().max_HP*2f);
        unit.GetComponent<UnitStatusScript>().HP *= 2;
        // A value of 400 makes the hero weigh heavily in the last-stand point sums.
        unit.GetComponent<UnitStatusScript>().experienceValue = 400;

        GameObject backOfUnit = new GameObject("backOfUnit");
        backOfUnit.transform.parent = unit.transform;
        backOfUnit.transform.localPosition = new Vector3(0, 0, -5f);

        // The hero is assigned before StartArmyArea, so the army area is started with its hero in
        // place.
        armyArea.GetComponent<armyAreaScript>().hero = unit;

        armyArea.GetComponent<armyAreaScript>().StartArmyArea();

        return unit;
    }

    /// <summary>
    /// Replaces a unit with a unit of another type at the same spot. It keeps the HP fraction and
    /// appearance, then calls rally on the new unit.
    /// </summary>
    public void ConvertUnit(string type, GameObject convertedUnit)
    {
        // HP ratio read before deletion. For example, 30/60 gives 0.5, and if the new type has max
        // 120 it spawns with 60 HP.
        float HPratio = (convertedUnit.GetComponent<UnitStatusScript>().HP / convertedUnit.GetComponent<UnitStatusScript>().max_HP);
        Vector3 spawnPos = convertedUnit.transform.position;

        int hairStyle = convertedUnit.GetComponent<UnitStatusScript>().hairStyle;
        int beardStyle = convertedUnit.GetComponent<UnitStatusScript>().beardStyle;
        int moustacheStyle = convertedUnit.GetComponent<UnitStatusScript>().moustacheStyle;
        int hairColor = convertedUnit.GetComponent<UnitStatusScript>().hairColor;
        int skinColor = convertedUnit.GetComponent<UnitStatusScript>().skinColor;

        // Deleting before spawning lowers the tile count before SpawnUnit raises it, so a
        // conversion on the same tile leaves the count unchanged overall.
        DeleteUnit(convertedUnit);


        GameObject newUnit = SpawnUnit(type, spawnPos);

        // Full-health units keep the prefab's HP, and the overhead HP display is shown only for
        // damaged ones.
        if (HPratio != 1f)
        {
            newUnit.GetComponent<UnitStatusScript>().HP = newUnit.GetComponent<UnitStatusScript>().max_HP * HPratio;
            newUnit.transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();
        }

        newUnit.GetComponent<UnitStatusScript>().applyAppearance(skinColor, hairColor, hairStyle, beardStyle, moustacheStyle);

        newUnit.GetComponent<UnitStatusScript>().rally();

    }

    /// <summary>
    /// Turns an armory unit back into a worker at the same position. It keeps the HP fraction and
    /// looks, and lowers the armory unit count by one.
    /// </summary>
    public void RevertUnitToWorker(GameObject convertedUnit)
    {
        float HPratio = (convertedUnit.GetComponent<UnitStatusScript>().HP / convertedUnit.GetComponent<UnitStatusScript>().max_HP);
        Vector3 spawnPos = convertedUnit.transform.position;
        
        currentArmoryUnits--;

        int hairStyle = convertedUnit.GetComponent<UnitStatusScript>().hairStyle;
        int beardStyle = convertedUnit.GetComponent<UnitStatusScript>().beardStyle;
        int moustacheStyle = convertedUnit.GetComponent<UnitStatusScript>().moustacheStyle;
        int hairColor = convertedUnit.GetComponent<UnitStatusScript>().hairColor;
        int skinColor = convertedUnit.GetComponent<UnitStatusScript>().skinColor;

        DeleteUnit(convertedUnit);


        GameObject newWorker = SpawnUnit("Worker", spawnPos);

        if (HPratio != 1f)
        {
            newWorker.GetComponent<UnitStatusScript>().HP = newWorker.GetComponent<UnitStatusScript>().max_HP * HPratio;
            newWorker.transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();
        }

        newWorker.GetComponent<UnitStatusScript>().applyAppearance(skinColor, hairColor, hairStyle, beardStyle, moustacheStyle);

    }

    /// <summary>
    /// Removes a unit from every controller's selection, from its tile counter and from
    /// GameManager's tile list, then destroys it. The vision manager is told the tile was left when
    /// the counter reaches 0.
    /// </summary>
    public void DeleteUnit(GameObject deletedUnit)
    {
        for (i = 0; i < PlayerControllerObjects.Count; i++)
        {
            PlayerControllerObjects[i].GetComponent<PlayerController>().selectedUnits.Remove(deletedUnit);
        }

        // The count drops before the check, so leaving a tile that held one occupant triggers
        // leaveTile.
        unitsOnTileCount[deletedUnit.GetComponent<UnitStatusScript>().currentTile - 1] -= 1;
        if (unitsOnTileCount[deletedUnit.GetComponent<UnitStatusScript>().currentTile - 1] == 0)
        {
            visionManager.leaveTile(deletedUnit.GetComponent<UnitStatusScript>().currentTile - 1);
        }

        GameManager.unitsInTile[deletedUnit.GetComponent<UnitStatusScript>().currentTile - 1].Remove(deletedUnit.GetComponent<UnitStatusScript>());

        Destroy(deletedUnit);
    }

    /// <summary>
    /// Instantiates a building of the named type, with Armory for any unlisted name. It registers
    /// the building in its tile's GameManager list, shows its HP display and subtracts its gold and
    /// steel costs from the faction's stock.
    /// </summary>
    public void PlaceBuilding(string newBuildingType, Vector3 newBuildingLocation, Quaternion newBuildingRotation)
    {
        GameObject buildingUsed;
        if (newBuildingType == "Port") { buildingUsed = PortObj; }
        else if (newBuildingType == "Mine") { buildingUsed = MineObj; }
        else if (newBuildingType == "Workshop") { buildingUsed = WorkshopObj; }
        else if (newBuildingType == "Hero Altar") { buildingUsed = HeroAltarObj; }
        else if (newBuildingType == "Blacksmith") { buildingUsed = BlacksmithObj; }
        else if (newBuildingType == "Tower") { buildingUsed = TowerObj; }
        else if (newBuildingType == "Arcane Orb") { buildingUsed = ArcaneOrbObj; }
        else if (newBuildingType == "Rangers Camp") { buildingUsed = RangersCampObj; }
        else if (newBuildingType == "Castle") { buildingUsed = CastleObj; }
        else { buildingUsed = ArmoryObj; }


        GameObject newBuilding = Instantiate(buildingUsed, newBuildingLocation, newBuildingRotation, buildings);

        newBuilding.GetComponent<BuildingStatusScript>().faction = gameObject;

        // Same [z, x] tile lookup from truncated world coordinates as SpawnUnit. Unlike SpawnUnit,
        // unitsOnTileCount is not raised here.
        newBuilding.GetComponent<BuildingStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)newBuildingLocation.z,
            (int)newBuildingLocation.x];
        GameManager.buildingsInTile[newBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].Add
            (newBuilding.GetComponent<BuildingStatusScript>());
        newBuilding.transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();

        gold -= newBuilding.GetComponent<BuildingStatusScript>().goldCost;
        steel -= newBuilding.GetComponent<BuildingStatusScript>().steelCost;
    }

    /// <summary>
    /// Clears any controller's selection of the building and removes it from its tile's GameManager
    /// list. Only a ready building lowers the tile counter, and the vision manager is told the tile
    /// was left whenever the counter reads 0 afterwards.
    /// </summary>
    public void DeleteBuilding(GameObject deletedBuilding)
    {
        for (i = 0; i < PlayerControllerObjects.Count; i++)
        {
            if (PlayerControllerObjects[i].GetComponent<PlayerController>().selectedBuilding == deletedBuilding)
            {
                PlayerControllerObjects[i].GetComponent<PlayerController>().selectedBuilding = null;
            }
        }

        GameManager.buildingsInTile[deletedBuilding.GetComponent<BuildingStatusScript>().currentTile - 1].
            Remove(deletedBuilding.GetComponent<BuildingStatusScript>());

        if (deletedBuilding.GetComponent<BuildingStatusScript>().status == "ready")
        {
            unitsOnTileCount[deletedBuilding.GetComponent<BuildingStatusScript>().currentTile - 1] -= 1;
        }
        if (unitsOnTileCount[deletedBuilding.GetComponent<BuildingStatusScript>().currentTile - 1] == 0)
        {
            visionManager.leaveTile(deletedBuilding.GetComponent<BuildingStatusScript>().currentTile - 1);
        }

        Destroy(deletedBuilding);
    }

    /// <summary>
    /// Moves a unit's bookkeeping from oldTile to newTile. A newTile number above the tile count
    /// deletes the unit instead. The vision call is chosen from the counts before they change.
    /// </summary>
    public void unitChangedTiles(UnitStatusScript unit, int oldTile, int newTile)
    {
        if (newTile > GameManager.Terrain.numberOfTiles)
        {
            DeleteUnit(unit.gameObject);
            return;
        }

        GameManager.unitChangedTiles(unit, oldTile, newTile);

        // Example: the old tile holds only this unit and the new tile is empty, so one combined
        // enter-and-leave call replaces separate calls. Afterwards the new tile counts 1 and the
        // old tile 0.
        if (unitsOnTileCount[newTile - 1] == 0 && unitsOnTileCount[oldTile - 1] == 1)
        {
            visionManager.enterandleave(newTile - 1, oldTile - 1);
        } else if (unitsOnTileCount[newTile - 1] == 0)
        {
            visionManager.enterTile(newTile - 1);
        } else if(unitsOnTileCount[oldTile - 1] == 1)
        {
            visionManager.leaveTile(oldTile - 1);
        }
        unitsOnTileCount[newTile - 1] += 1;
        unitsOnTileCount[oldTile - 1] -= 1;
    }

    /// <summary>
    /// Refreshes the UI buttons only for controller objects that are currently active.
    /// </summary>
    public void updatePlayersUI()
    {
        for (i = 0; i < PlayerControllerObjects.Count; i++)
        {
            if (PlayerControllerObjects[i].activeSelf)
            {
                PlayerControllerObjects[i].transform.Find("UI").GetComponent<UIscript>().updateButtons();
            }
        }
    }

    /// <summary>
    /// Counts this faction's buildings whose currentTile equals the given 1-based tile number, by
    /// scanning every child of buildings.
    /// </summary>
    public int numberOfBuildingsOnTile(int til)
    {
        int retval = 0;
        for (i = 0; i < buildings.childCount; i++)
        {
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile == til)
            {
                retval++;
            }
        }
        return retval;
    }

    /// <summary>
    /// Pathfinding is delegated to GameManager with this faction passed along. The first element -1
    /// is treated as no path in workerTaskDistribution.
    /// </summary>
    public List<int> findPath(int originTile, int destinationTile, Vector3 currentUnitPos)
    {
        return GameManager.findPath(originTile, destinationTile, currentUnitPos, gameObject);
    }

    /// <summary>
    /// Starts a last stand when this faction's non-retreating fighters total less than 30% of the
    /// enemy's fighter points. Starting it cancels every retreat and shows the bar.
    /// </summary>
    public void checkForLastStand()
    {
        if (!lastStand)
        {
            float points = 0;
            float enemyPoints = 0;
            for (i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter && !units.GetChild(i).GetComponent<UnitStatusScript>().isRetreating)
                {
                    points += units.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (units.GetChild(i).GetComponent<UnitStatusScript>().HP /
                        units.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            Transform EnemyUnits = GameManager.EnemyFaction.transform.Find("Units");
            for (i = 0; i < EnemyUnits.childCount; i++)
            {
                if (EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                {
                    enemyPoints += EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().experienceValue * (EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().HP /
                        EnemyUnits.GetChild(i).GetComponent<UnitStatusScript>().max_HP);
                }
            }

            float pointFraction = points / (points + enemyPoints);

            // Example: 100 points against 400 gives 100 < 120, so the last stand starts with the
            // bar at 0.2. The start line of 0.3 times the enemy equals a share of about 0.23,
            // while Update ends the stand only at a share of 0.4.
            if (points < enemyPoints * 0.3)
            {
                lastStand = true;
                for (i = 0; i < units.childCount; i++)
                {
                    if (units.GetChild(i).GetComponent<UnitStatusScript>().isFighter &&
                        units.GetChild(i).GetComponent<UnitStatusScript>().isRetreating)
                    {
                        units.GetChild(i).GetComponent<UnitStatusScript>().cancelRetreat();
                    }
                }
                GameManager.playerUI.showLastStand();
                GameManager.playerUI.LastStandBar.fillAmount = pointFraction;
            }
        }
    }

    /// <summary>
    /// Records the invaded tile for guarding and pulls every worker off this faction's buildings on
    /// that tile.
    /// </summary>
    public void enemyEnteredProtectedTile(int invadedTile)
    {
        if (!guardsTasksTile.Contains(invadedTile))
        {
            guardsTasksTile.Add(invadedTile);
        }

        for (int i = 0; i < buildings.childCount; i++)
        {
            if(buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile == invadedTile)
            {
                // The loop always takes worker 0 again, so it only advances if
                // cancelInteractionWithBuildings takes that worker out of workersOnBuilding.
                while (buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count > 0) {
                    UnitStatusScript fleeing = buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding[0].GetComponent<UnitStatusScript>();

                    fleeing.cancelInteractionWithBuildings();
                    // Orders the worker to move to its own current tile, so it stays on the tile
                    // instead of returning to the building.
                    fleeing.moveToTile(fleeing.currentTile);
                }
            }
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound. Skin and hair are indices into the
    /// material lists below, hair style is 0 to 5, beard 0 to 3 and moustache 0 to 2.
    /// </summary>
    public List<int> randomizeAppearance()//Skin,Hair,HairStyle, BeardStyle,MoustacheStyle
    {
        List<int> toReturn = new List<int>();
        toReturn.Add(UnityEngine.Random.Range(0, skinColors.Count));
        toReturn.Add(UnityEngine.Random.Range(0, hairColors.Count));
        toReturn.Add(UnityEngine.Random.Range(0, 6));
        toReturn.Add(UnityEngine.Random.Range(0, 4));
        toReturn.Add(UnityEngine.Random.Range(0, 3));
        return toReturn;
    }


    /// <summary>
    /// Their counts set the ranges for the random hair color and skin color indices.
    /// </summary>
    public List<Material> hairColors;
    public List<Material> skinColors;

    /// <summary>
    /// Receives each spawned hero and is started from TEMP_SPAWN_HERO.
    /// </summary>
    public GameObject armyArea;
    /// <summary>
    /// Recomputed on every 0.1 s tick in Update. It is read by goldPerSecond and by the no-money
    /// slot cutback.
    /// </summary>
    float goldIncome;
    float steelIncome;
}
