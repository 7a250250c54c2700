/*
 * Startup generates the terrain, bakes the navigation mesh, creates one unit list and one building
 * list per tile, then spawns the player faction, launches vision and spawns the neutral and enemy
 * factions, in that order. Tiles are numbered from 1, so lookups into the per-tile lists and the
 * terrain's tile list subtract one. unitChangedTiles keeps the unit lists current as units cross
 * tiles and triggers territory and retreat reactions. The query methods and findPath read those
 * lists to decide which tiles hold other factions. The field i is a loop counter shared by Start
 * and findPath.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManagerScript : MonoBehaviour
{ 
	int i;
	private float dist;
	private RaycastHit hit;
	public proceduralScript Terrain;
	public GameObject WaterNavMeshLimiterCube;
	public GameObject PlayerFaction;
	public GameObject EnemyFaction;
	public GameObject NeutralFaction;
	public GameObject PlayerSpawnTile;
	public GameObject EnemySpawnTile;
	public GameObject PeakTowerTile;
	public List<GameObject> WolfTiles;
	public List<GameObject> BearTiles;
	public GameObject DungeonTile;
	public GameObject visionManager;
	/// <summary>
	/// Entry n-1 holds the units on tile n; findPath and the query methods rely on it being kept
	/// current by unitChangedTiles.
	/// </summary>
	public List<List<UnitStatusScript>> unitsInTile;
	public List<List<BuildingStatusScript>> buildingsInTile;
	public UIscript playerUI;
	public float cenasX;
	public float cenasY;

	// Start is called before the first frame update
	void Start()
	{
		Terrain.GenerateTerrain();
		GenerateNavMesh();
		// Allocated after GenerateTerrain because numberOfTiles is only read from the terrain
		// after generation, and before any faction is spawned.
		unitsInTile = new List<List<UnitStatusScript>>();
		buildingsInTile = new List<List<BuildingStatusScript>>();

		for (i = 0; i < Terrain.numberOfTiles; i++)
		{
			unitsInTile.Add(new List<UnitStatusScript>());
			buildingsInTile.Add(new List<BuildingStatusScript>());
		}
		PlayerFaction.GetComponent<PlayerFactionScript>().SpawnPlayerFaction();
		visionManager.GetComponent<visionManagerScript>().Launch();
		NeutralFaction.GetComponent<neutralFactionScript>().SpawnNeutralFaction();
		EnemyFaction.GetComponent<edraFactionScript>().SpawnEdraFaction();
		Debug.Log("Total Load time: " + Time.realtimeSinceStartup + " seconds");
	}
	/// <summary>
	/// The unit is added before it is removed, so when oldTile equals newTile the list still holds
	/// it once. Player units entering the enemy's protected territory alert the enemy. Any
	/// non-player unit, neutral included, entering a tile with a player building alerts the player
	/// only once, because of the break. In both branches, retreating units of the opposing side on
	/// the new tile get retreatOrder.
	/// </summary>
	public void unitChangedTiles(UnitStatusScript unit, int oldTile, int newTile)
	{
		unitsInTile[newTile-1].Add(unit);
		unitsInTile[oldTile-1].Remove(unit);
		if(unit.GetComponent<UnitStatusScript>().faction == PlayerFaction)
		{
			if(EnemyFaction.GetComponent<edraFactionScript>().protectedTerritory.Contains(newTile))
			{
				EnemyFaction.GetComponent<edraFactionScript>().enemyEnteredProtectedTile(newTile);
			}
			for(int i = 0; i < unitsInTile[newTile-1].Count; i++)
			{
				if(unitsInTile[newTile-1][i].faction == EnemyFaction && unitsInTile[newTile-1][i].isRetreating)
				{
					unitsInTile[newTile-1][i].retreatOrder();
				}
			}
		}
		else
		{
			for(int i = 0; i < buildingsInTile[newTile-1].Count; i++)
			{
				if(buildingsInTile[newTile-1][i].faction == PlayerFaction)
				{
					PlayerFaction.GetComponent<PlayerFactionScript>().enemyEnteredProtectedTile(newTile);
					break;
				}
			}
			for(int i = 0; i < unitsInTile[newTile-1].Count; i++)
			{
				if(unitsInTile[newTile-1][i].faction == PlayerFaction && unitsInTile[newTile-1][i].isRetreating)
				{
					unitsInTile[newTile-1][i].retreatOrder();
				}
			}

		}
	}
	void GenerateNavMesh()
	{
		// The limiter cube sits half a unit below the water surface only while the mesh is baked,
		// then is disabled so it has no effect on play.
		WaterNavMeshLimiterCube.transform.position = new Vector3(512, Terrain.waterLevel.transform.position.y - 0.5f, 512);
		GetComponent<UnityEngine.AI.NavMeshSurface>().BuildNavMesh();
		WaterNavMeshLimiterCube.SetActive(false);
	}
	/// <summary>
	/// Buildings are ignored; a unit counts when its faction differs from the one given, so neutral
	/// units count as enemies.
	/// </summary>
	public bool hasEnemyFightersAt(GameObject faction, int tile)
	{
		for(int i = 0; i < unitsInTile[tile-1].Count; i++)
		{
			if(unitsInTile[tile-1][i].GetComponent<UnitStatusScript>().faction != faction)
			{
				if(unitsInTile[tile-1][i].GetComponent<UnitStatusScript>().isFighter)
				{
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Any unit or building whose faction differs from the one given counts, whether or not it can
	/// fight.
	/// </summary>
	public bool hasEnemyTargetsAt(GameObject faction, int tile)
	{
		for(int i = 0; i < unitsInTile[tile-1].Count; i++)
		{
			if(unitsInTile[tile-1][i].GetComponent<UnitStatusScript>().faction != faction)
			{
				return true;
			}
		}
		for(int i = 0; i < buildingsInTile[tile-1].Count; i++)
		{
			if(buildingsInTile[tile-1][i].GetComponent<BuildingStatusScript>().faction != faction)
			{
				return true;
			}
		}
		return false;
	}
	public bool factionHasUnitsAt(GameObject faction, int tile)
	{
		for(int i = 0; i < unitsInTile[tile-1].Count; i++)
		{
			if(unitsInTile[tile-1][i].GetComponent<UnitStatusScript>().faction == faction)
			{
				return true;
			}
		}
		for(int i = 0; i < buildingsInTile[tile-1].Count; i++)
		{
			if(buildingsInTile[tile-1][i].GetComponent<BuildingStatusScript>().faction == faction)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Breadth-first search over tile borders that extends every partial route by one tile per
	/// round. Walled borders and neighbours numbered above numberOfTiles are skipped. Tiles holding
	/// another faction are entered only when they are the destination. connectedTiles is updated
	/// only after a round, so two routes can reach the same tile in one round. If origin equals
	/// destination, the result is that single tile.
	/// </summary>
	public List<int> findPath(int originTile, int destinationTile, Vector3 currentUnitPos, GameObject unitFaction)
	{
		List<int> tileList = new List<int>();
		if(originTile == destinationTile)
		{
			tileList.Add(originTile);
			return tileList;
		}
		bool foundPath = false;
		List<GameObject> tiles = new List<GameObject>(Terrain.tiles);
		tileList = new List<int>();
		List<int> connectedTiles = new List<int> { originTile };

		List<List<int>> possiblities = new List<List<int>>();
		List<int> originTileAsList = new List<int>();
		originTileAsList.Add(originTile);
		possiblities.Add(originTileAsList);
		int numberOfTries = 1;
		while (!foundPath)
		{
			numberOfTries += 1;
			// numberOfTries starts at 1 and is raised before this check, so at most 19 rounds run
			// before the navmesh fallback.
			if(numberOfTries > 20)
			{
				foundPath = true;
				break;
			}
			List<List<int>> nextPossiblities = new List<List<int>>();
			for(i = 0; i < possiblities.Count; i++)
			{
				int tilePossibilitiesEnd = possiblities[i][possiblities[i].Count - 1];
				for(int j = 0; j < tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith.Count; j++)
				{
					if(!tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().wallExistsList[j] && tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith[j] <= Terrain.numberOfTiles)
					{
						if(!hasEnemyTargetsAt(unitFaction, tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith[j]) || tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith[j] == destinationTile)
						{
							if(!connectedTiles.Contains(tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith[j]))
							{
								List<int> tileListTemp = possiblities[i].GetRange(0, possiblities[i].Count);
								tileListTemp.Add(tiles[tilePossibilitiesEnd-1].GetComponent<TileScript>().hasBorderWith[j]);
								nextPossiblities.Add(tileListTemp);
							}
						}
					}
				}
			}
			if(nextPossiblities.Count == 0)
			{
				foundPath = true;
				break;
			}
			possiblities.Clear();
			for(i = 0; i < nextPossiblities.Count; i++)
			{
				connectedTiles.Add(nextPossiblities[i][nextPossiblities[i].Count - 1]);
				possiblities.Add(new List<int>(nextPossiblities[i].GetRange(0, nextPossiblities[i].Count)));
			}
			// Routes not ending at the destination are dropped. Among those left, the route whose
			// first border box is nearest the unit wins. For routes [3,5,9] and [3,7,9], the
			// border box of tile 3 with tile 5 or with tile 7 is measured.
			if(connectedTiles.Contains(destinationTile))
			{
				for(i = 0; i < possiblities.Count; i++)
				{
					if(possiblities[i][possiblities[i].Count - 1] != destinationTile)
					{
						possiblities.RemoveAt(i);
						// Steps back so the element that shifts into slot i after RemoveAt is not
						// skipped.
						i--;
					}
				}
				float distToObj = 99999f;
				for(i = 0; i < possiblities.Count; i++)
				{
					for(int j = 0; j < tiles[possiblities[i][0]-1].GetComponent<TileScript>().borderBoxes.Count; j++)
					{
						if(tiles[possiblities[i][0]-1].GetComponent<TileScript>().borderBoxes[j].GetComponent<borderBoxScript>().tile1 == possiblities[i][1] || tiles[possiblities[i][0]-1].GetComponent<TileScript>().borderBoxes[j].GetComponent<borderBoxScript>().tile2 == possiblities[i][1])
						{
							dist = Vector3.Distance(currentUnitPos, tiles[possiblities[i][0]-1].GetComponent<TileScript>().borderBoxes[j].transform.position);
							if (dist<distToObj)
							{
								distToObj = dist;
								tileList = possiblities[i];
							}
						}
					}
				}
				if(possiblities.Count>0)
				{
					return tileList;
				}
			}
		}
		// Reached when the search stalls or runs out of rounds. The result starts with -1,
		// followed by the tiles sampled along a navmesh path.
		if(foundPath)
		{
			tileList = new List<int>();
			tileList.Add(-1);
			Vector3 unitPointNavmesh = new Vector3(0, 0, 0);
			Vector3 targetPointNavmesh = new Vector3(0, 0, 0);
			for (i = 0; i < 20; i++)
			{
				// Probes 20 points 18 degrees apart on a radius-15 circle around the tile centre,
				// casting down from height*600+10. It stops at the first ray that hits a
				// Terrain-tagged collider; if none does, the last probe point is used.
				// tilecentersy feeds world x and tilecentersx feeds world z.
				int additionX = Mathf.RoundToInt(Mathf.Cos(i * 18 * Mathf.Deg2Rad) * 15);
				int additionY = Mathf.RoundToInt(Mathf.Sin(i * 18 * Mathf.Deg2Rad) * 15);
				unitPointNavmesh = new Vector3(Terrain.tilecentersy[originTile-1] + additionY, Terrain.tiles[originTile-1].GetComponent<TileScript>().height * 600 + 10, Terrain.tilecentersx[originTile-1] + additionX);
				Physics.Raycast(unitPointNavmesh, Vector3.down, out hit, 100, LayerMask.GetMask("Terrain", "Building"));
				if (hit.collider != null && hit.collider.tag == "Terrain")
				{
					unitPointNavmesh = hit.point;
					break;
				}

			}
			for (i = 0; i < 20; i++)
			{
				int additionX2 = Mathf.RoundToInt(Mathf.Cos(i * 18 * Mathf.Deg2Rad) * 15);
				int additionY2 = Mathf.RoundToInt(Mathf.Sin(i * 18 * Mathf.Deg2Rad) * 15);
				targetPointNavmesh = new Vector3(Terrain.tilecentersy[destinationTile-1] + additionY2, Terrain.tiles[destinationTile-1].GetComponent<TileScript>().height * 600 + 10, Terrain.tilecentersx[destinationTile-1] + additionX2);
				Physics.Raycast(targetPointNavmesh, Vector3.down, out hit, 100, LayerMask.GetMask("Terrain", "Building"));
				if (hit.collider != null && hit.collider.tag == "Terrain")
				{
					targetPointNavmesh = hit.point;
					break;
				}

			}
			UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
   			UnityEngine.AI.NavMesh.CalculatePath(unitPointNavmesh, targetPointNavmesh, -1, path);
			// Each segment between corners is sampled every 5 units, and tilemap[z, x] is recorded
			// once per tile in the order it is met. With fewer than two corners nothing is added,
			// and the result stays [-1].
			for(i=0; i < path.corners.Length - 1; i++)
			{
				dist = Vector3.Distance(path.corners[i], path.corners[i+1]);
				for(float j=0; j < dist; j+=5f)
				{
					Vector3 tempPos = Vector3.MoveTowards(path.corners[i], path.corners[i+1], j);
					if(!tileList.Contains(Terrain.tilemap[(int)tempPos.z, (int)tempPos.x]))
					{
						tileList.Add(Terrain.tilemap[(int)tempPos.z, (int)tempPos.x]);
					}
				}
			}

		}
		return tileList;
	}
}
