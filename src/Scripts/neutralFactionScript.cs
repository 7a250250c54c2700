/*
 * Spawns and moves the neutral wolf and bear units. SpawnNeutralFaction walks each terrain tile
 * once. It places six wolves on wolf spawns, two bears on bear spawns and three on peak towers,
 * and gives each wolf tile its own emigration timer. Update advances those timers and, after the
 * interval, moves a tile's idle wolves to a free neighbouring tile. The other methods keep
 * GameManager's per-tile unit lists and unit visibility in step with where units are.
 */
using System.Collections.Generic;
using UnityEngine;

public class neutralFactionScript : MonoBehaviour
{
    public GameManagerScript GameManager;
    public GameObject wolfObj;
    public GameObject bearObj;
    private int i;
    private int j;
    RaycastHit hit;
    public Transform units;
    public Transform buildings;
    float wolfEmigrationInterval = 300f;
    /// <summary>
    /// currentWolfTiles and WolfEmigrationTimer are parallel lists: entry k of each belongs to the
    /// same pack, and tile numbers are 1-based.
    /// </summary>
    public List<int> currentWolfTiles;
    public List<float> WolfEmigrationTimer;


    public void SpawnNeutralFaction(){

        currentWolfTiles = new List<int>();
        for(i=0;i<GameManager.Terrain.numberOfTiles;i++){
            if(GameManager.Terrain.tiles[i].GetComponent<TileScript>().spawn == "Wolf Spawn"){
                // The random 0–60 s starting value staggers when packs first move.
                currentWolfTiles.Add(i+1);
                WolfEmigrationTimer.Add(Random.Range(0f,60f));
                // Spawn points are 300 units up; SpawnUnit drops them onto the terrain.
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(0,300,15));
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(0,300,12));
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(4,300,14));
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(-4,300,14));
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(8,300,13));
                SpawnUnit("Wolf",GameManager.Terrain.tiles[i].transform.position+new Vector3(-8,300,13));
            }else if(GameManager.Terrain.tiles[i].GetComponent<TileScript>().spawn == "Bear Spawn"){
                SpawnUnit("Bear",GameManager.Terrain.tiles[i].transform.position+new Vector3(0,300,15));
                SpawnUnit("Bear",GameManager.Terrain.tiles[i].transform.position+new Vector3(4,300,14));
            }else if(GameManager.Terrain.tiles[i].GetComponent<TileScript>().spawn == "Peak Tower"){
                SpawnUnit("Bear",GameManager.Terrain.tiles[i].transform.position+new Vector3(0,300,15));
                SpawnUnit("Bear",GameManager.Terrain.tiles[i].transform.position+new Vector3(4,300,14));
                SpawnUnit("Bear",GameManager.Terrain.tiles[i].transform.position+new Vector3(-4,300,14));
            }

        }
    }

    private void Update() {

        for(i=0;i<currentWolfTiles.Count;i++){
            WolfEmigrationTimer[i] = WolfEmigrationTimer[i]+Time.deltaTime;

            // If no pack member is found or one is fighting, the timer is not reset, so this check
            // repeats every frame.
            if(WolfEmigrationTimer[i]>wolfEmigrationInterval){

                List<UnitStatusScript> unitList = new List<UnitStatusScript>();
                for(j=0;j<units.childCount;j++){
                    if(units.GetChild(j).GetComponent<UnitStatusScript>().currentTile == currentWolfTiles[i]){
                        if(units.GetChild(j).GetComponent<UnitStatusScript>().action == "fighting"){
                            unitList.Clear();
                            // Setting j past the child count ends the scan, so one fighting wolf
                            // cancels the whole move.
                            j=999;
                        }else{
                            unitList.Add(units.GetChild(j).GetComponent<UnitStatusScript>());
                        }
                    }
                }

                if(unitList.Count>0){

                    // Reset here, so a pack with no free neighbour waits a full interval again.
                    WolfEmigrationTimer[i]=0f;

                List<int> availableList = new List<int>();
                for(j=0;j<GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith.Count;j++){
                    // A neighbour qualifies only if no wall separates it, its number is within the
                    // map, it holds no units, has no enemy targets for this faction, and is not on
                    // the main path.
                    if( !GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().wallExistsList[j] && GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith[j] <= GameManager.Terrain.numberOfTiles && GameManager.unitsInTile[GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith[j]-1].Count == 0 && !GameManager.hasEnemyTargetsAt(this.gameObject,GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith[j])  && !GameManager.Terrain.mainPath.Contains(GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith[j])  ){
                        availableList.Add(GameManager.Terrain.tiles[currentWolfTiles[i]-1].GetComponent<TileScript>().hasBorderWith[j]);
                    }
                }

                if(availableList.Count>0){
                    int selectedTile = availableList[Random.Range(0,availableList.Count)];

                    for(j=0;j<unitList.Count;j++){
                        unitList[j].moveOrder(selectedTile);
                    }             

                    // The pack's tile is updated at once, before the units arrive.
                    currentWolfTiles[i] = selectedTile;

                }

                }
            }
        }
    }

    public void SpawnUnit(string type, Vector3 spawnPos){//spawned in a vector 3 above their spawn tile
        
        // Casts down 1000 units from 100 above the given point, hitting only the Terrain layer,
        // and uses the hit as the spawn position.
        Physics.Raycast(spawnPos+new Vector3(0,100,0), Vector3.down, out hit, 1000f, LayerMask.GetMask("Terrain"));
        spawnPos = hit.point;

        GameObject newUnit;
        // Any type other than Bear falls back to the wolf prefab.
        GameObject prefab = wolfObj;
        if(type=="Wolf"){
            prefab = wolfObj;    
        }else if(type == "Bear"){
            prefab = bearObj;
        }
        newUnit = Instantiate(prefab, spawnPos, Quaternion.Euler(0, 0, 0), units);
        // tilemap is indexed [z, x] with the position truncated to ints and yields a 1-based tile
        // number.
        newUnit.GetComponent<UnitStatusScript>().currentTile = GameManager.Terrain.tilemap[(int)spawnPos.z,(int)spawnPos.x];
        GameManager.unitsInTile[newUnit.GetComponent<UnitStatusScript>().currentTile-1].Add(newUnit.GetComponent<UnitStatusScript>());
        newUnit.GetComponent<UnitStatusScript>().faction = this.gameObject;        
        // Units start hidden on tiles whose vision value is 1 or less.
        if(GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[newUnit.GetComponent<UnitStatusScript>().currentTile-1]<=1){
            newUnit.GetComponent<UnitStatusScript>().hideUnit();
        }
    }

    public void unitChangedTiles(UnitStatusScript unit, int oldTile, int newTile){
        // Tile numbers above numberOfTiles mean the unit left the map, so it is removed instead of
        // registered.
        if(newTile>GameManager.Terrain.numberOfTiles){//this is the code that deletes units that go out of bounds
            DeleteUnit(unit.gameObject);
            return;
        }
        // GameManager updates its bookkeeping first; visibility then follows the new tile's vision
        // value, revealed above 1.
        GameManager.unitChangedTiles(unit, oldTile, newTile);
            if(GameManager.visionManager.GetComponent<visionManagerScript>().tileVision[newTile-1]>1){
                unit.revealUnit();
            }else{
                unit.hideUnit();
            }       
        
        return;
    }

    public void DeleteUnit(GameObject deletedUnit){
        // The unit leaves its tile's list before it is destroyed, so unitsInTile holds no
        // destroyed units.
        GameManager.unitsInTile[deletedUnit.GetComponent<UnitStatusScript>().currentTile-1].Remove(deletedUnit.GetComponent<UnitStatusScript>());
        Destroy(deletedUnit);
    }

}
