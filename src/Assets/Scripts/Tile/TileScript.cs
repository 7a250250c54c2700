/*
 * Stores one tile's settings and its borders, and answers whether another tile is walled off or
 * openly reachable. hasBorderWith and wallExistsList act as parallel lists: index i pairs a
 * neighbour tile number with whether a wall stands on that border.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileScript : MonoBehaviour
{
    int i;

    public float height;
    public int tileNum;
    public string type;
    public int originatedFrom;

    public string spawn = "none";

    public int style = -1;

    public bool hasWallWith(int tileN)
    {
        // A tile that is not a listed neighbour counts as walled.
        if (hasBorderWith.IndexOf(tileN) == -1)
        {
            return true;
        }
        return wallExistsList[hasBorderWith.IndexOf(tileN)];
    }

    public bool hasOpenBorderWith(int tileN)
    {
        // Tile numbers above the Terrain object's numberOfTiles are never open.
        if (tileN > GameObject.Find("Terrain").GetComponent<proceduralScript>().numberOfTiles)
        {
            return false;
        }

        for (i = 0; i < hasBorderWith.Count; i++)
        {
            if (tileN == hasBorderWith[i] && !wallExistsList[i])
            { return true; }
        }
        return false;
    }

    public List<int> hasBorderWith = new List<int>();
    public List<bool> wallExistsList = new List<bool>();

    public List<GameObject> borderSelectionParticles = new List<GameObject>();
    public List<float> borderSelectionParticlesRotation = new List<float>();

    public List<GameObject> borderBoxes = new List<GameObject>();
}
