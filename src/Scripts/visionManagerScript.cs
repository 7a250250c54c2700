/*
 * Tracks which tiles one player faction has seen and fades their fog. Launch creates one fog
 * particle per tile, then puts in sight every tile where the faction already has units. As units
 * move, enterTile, leaveTile and enterandleave keep tileVision current and show or hide what
 * stands on each tile. Tile indexes here are zero-based, while fog particles and hasBorderWith use
 * tile numbers one higher.
 */
using System.Collections.Generic;
using UnityEngine;

// The player's fog of war. tileVision[tile-1]: 0 never seen, 1 seen but not in sight now, 2 in sight.
public class visionManagerScript : MonoBehaviour
{
    int i;
    public GameObject fogParticleObj;
    public int[] tileVision;
    /// <summary>
    /// One list of fog objects per tile index; Launch puts a single particle in each.
    /// </summary>
    public List<List<GameObject>> fogParticlesList;

    PlayerFactionScript playerFaction;
    GameManagerScript GameManager;

    public void Launch()
    {
        playerFaction = transform.parent.GetComponent<PlayerFactionScript>();
        GameManager = playerFaction.GameManager;
        proceduralScript terrain = GameManager.Terrain;
        int tileCount = terrain.TileGroup.transform.childCount;

        // Every entry starts at 0 (never seen) until enterTile or explore raises it.
        tileVision = new int[tileCount];
        fogParticlesList = new List<List<GameObject>>();
        for (i = 0; i < tileCount; i++)
        {
            TileScript tile = terrain.tiles[i].GetComponent<TileScript>();
            GameObject fog = Instantiate(fogParticleObj, new Vector3(terrain.tilecentersy[i], tile.height * 600 + 15f, terrain.tilecentersx[i]), Quaternion.Euler(0, 0, 0), transform);
            fog.GetComponent<fogParticleScript>().tile = i + 1;
            fogParticlesList.Add(new List<GameObject>());
            fogParticlesList[i].Add(fog);
        }
        // unitsOnTileCount is read with the same index as the tiles, so any tile holding at least
        // one of the faction's units starts in sight.
        for (i = 0; i < playerFaction.unitsOnTileCount.Count; i++)
        {
            if (playerFaction.unitsOnTileCount[i] > 0)
            {
                enterTile(i);
            }
        }
    }

    public void enterandleave(int newTile, int oldTile)
    {
        enterTile(newTile);
        leaveTile(oldTile);
    }

    public void enterTile(int tile)
    {
        explore(tile);
        tileVision[tile] = 2;
        TileScript tileScript = GameManager.Terrain.tiles[tile].GetComponent<TileScript>();
        // wallExistsList runs parallel to hasBorderWith by index. A neighbour across a wall stays
        // fogged. The other neighbours are explored (at least state 1, fog fading) but not put in
        // sight, so their contents stay hidden.
        for (int j = 0; j < tileScript.hasBorderWith.Count; j++)
        {
            if (!tileScript.wallExistsList[j])
            {
                explore(tileScript.hasBorderWith[j] - 1);
            }
        }
        setShown(tile, true);
    }

    public void leaveTile(int tile)
    {
        tileVision[tile] = 1;
        setShown(tile, false);
    }

    void explore(int tile)
    {
        // This only raises 0 to 1, so a tile already in sight keeps its 2.
        if (tileVision[tile] == 0)
        {
            tileVision[tile] = 1;
        }
        for (int j = fogParticlesList[tile].Count - 1; j >= 0; j--)
        {
            fogParticlesList[tile][j].GetComponent<fogParticleScript>().startFadeOut();
        }
    }

    // reveals or hides the other factions' units and buildings and the environment on a land tile
    void setShown(int tile, bool shown)
    {
        // Tile indexes at or past numberOfTiles return here, before the per-tile lists are read.
        if (tile >= GameManager.Terrain.numberOfTiles)
        {
            return;
        }
        foreach (UnitStatusScript unit in GameManager.unitsInTile[tile])
        {
            // The player's own units and buildings are never hidden or revealed here.
            if (unit.faction != playerFaction.gameObject)
            {
                if (shown) { unit.revealUnit(); } else { unit.hideUnit(); }
            }
        }
        foreach (BuildingStatusScript building in GameManager.buildingsInTile[tile])
        {
            if (building.faction != playerFaction.gameObject)
            {
                if (shown) { building.revealBuilding(); } else { building.hideBuilding(); }
            }
        }
        foreach (GameObject environmentObject in GameManager.Terrain.environmentObjects[tile])
        {
            if (shown) { environmentObject.GetComponent<EnvironmentObjectScript>().show(); } else { environmentObject.GetComponent<EnvironmentObjectScript>().hide(); }
        }
    }
}
