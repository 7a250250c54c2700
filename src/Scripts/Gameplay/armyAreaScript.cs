/*
 * Arranges a hero's accompanying units in rows behind the hero and tells each unit where to stand.
 * StartArmyArea must run first, since it creates the 30 child pivot points and the three category
 * lists and picks the starting tile from the faction's spawn tile. addUnit and removeUnit update
 * the front, mid or back list and re-lay out the pivots. Update moves the whole area onto the
 * hero's "backOfUnit" point so the pivots follow. getPositionInArmy maps a unit to its pivot and
 * checks that the pivot lies on the hero's tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class armyAreaScript : MonoBehaviour
{
    /// <summary>
    /// Loop counters kept as fields and shared by every loop in this class.
    /// </summary>
    private int i, j;
    private RaycastHit hit;
    public GameObject hero;
    /// <summary>
    /// Tile number the army stands on. A value of 0 counts as unset and stops Update.
    /// </summary>
    public int currentTile;
    private List<Transform> armyPositionPoint;//pivot points for units standing around hero
    private List<GameObject> frontUnits, midUnits, backUnits;


    public void StartArmyArea()
    {
        frontUnits = new List<GameObject>();
        midUnits = new List<GameObject>();
        backUnits = new List<GameObject>();

        armyPositionPoint = new List<Transform>();
        // The layout has thirty pivot points in all, and each one also gets a child instance of
        // the Cube resource.
        for (i=0;i<30;i++)
        {
            GameObject newEmpty = new GameObject("armyPoint"+ (i + 1));
            newEmpty.transform.parent = transform;
            armyPositionPoint.Add(newEmpty.transform);

            Instantiate(Resources.Load("Cube"), new Vector3(0, 0, 0), Quaternion.Euler(0,0,0), newEmpty.transform);
        }

        // Only parents named PlayerFaction or EnemyFaction set a spawn tile. Any other parent
        // leaves currentTile at 0, so Update never moves the area.
        if (transform.parent.name == "PlayerFaction")
        {
            currentTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().PlayerSpawnTile.GetComponent<TileScript>().tileNum;
        }else if (transform.parent.name == "EnemyFaction")
        {
            currentTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().EnemySpawnTile.GetComponent<TileScript>().tileNum;
        }
    }

    void Update()
    {
        if (currentTile != 0 && hero != null)
        {

            //if unit moves to new tile, change currentTile
            if (currentTile != hero.GetComponent<UnitStatusScript>().currentTile)
            {
                currentTile = hero.GetComponent<UnitStatusScript>().currentTile;
            }



            //armyArea same pos and rota as the back of hero's model
            transform.position = hero.transform.Find("backOfUnit").position;
            transform.rotation = hero.transform.Find("backOfUnit").rotation;
            

        }

    }
    public void addUnit(GameObject addedUnit)
    {
        // A unit already in any list is ignored, so adding it twice does not take two pivots.
        if (!frontUnits.Contains(addedUnit) && !midUnits.Contains(addedUnit) && !backUnits.Contains(addedUnit))
        {
            if (unitCategory(addedUnit)==1)
            {
                frontUnits.Add(addedUnit);
                
            }else if(unitCategory(addedUnit) == 2)
            {
                midUnits.Add(addedUnit);
                
            }else if (unitCategory(addedUnit) == 3)
            {
                backUnits.Add(addedUnit);

            }
            buildArmyPoints();
        }
    }

    public void removeUnit(GameObject removedUnit)
    {
        // Units in no list are ignored. Otherwise the list is chosen by the unit's current
        // category.
        if (frontUnits.Contains(removedUnit) || midUnits.Contains(removedUnit) || backUnits.Contains(removedUnit))
        {
            if (unitCategory(removedUnit) == 1)
            {
                frontUnits.Remove(removedUnit);
            }
            else if (unitCategory(removedUnit) == 2)
            {
                midUnits.Remove(removedUnit);
            }
            else if (unitCategory(removedUnit) == 3)
            {
                backUnits.Remove(removedUnit);

            }
            buildArmyPoints();
        }
    }


    /// <summary>
    /// Groups units into rows of at most five, with front units first, then mid, then back, and
    /// each category starting a new row. Pivots are assigned in that same order, which the index
    /// arithmetic in getPositionInArmy relies on.
    /// </summary>
    private void buildArmyPoints()
    {
        List<List<GameObject>> units = new List<List<GameObject>>();
        int unitLine = 0;
        units.Add(new List<GameObject>());
        //for evey unit
        for (i=0;i< frontUnits.Count; i++)
        {
            //add it to the current lin
            units[unitLine].Add(frontUnits[i]);
            //if line is full put next unit on next line
            if (units[unitLine].Count == 5)
            {
                unitLine++;
                units.Add(new List<GameObject>());
            }
        }
        //if the last line is not empty move to next line
        if (units[unitLine].Count > 0)
        {
            unitLine++;
            units.Add(new List<GameObject>());
        }
        for (i = 0; i < midUnits.Count; i++)
        {
            units[unitLine].Add(midUnits[i]);
            if (units[unitLine].Count == 5)
            {
                unitLine++;
                units.Add(new List<GameObject>());
            }
        }
        if (units[unitLine].Count > 0)
        {
            unitLine++;
            units.Add(new List<GameObject>());
        }
        for (i = 0; i < backUnits.Count; i++)
        {
            units[unitLine].Add(backUnits[i]);
            if (units[unitLine].Count == 5)
            {
                unitLine++;
                units.Add(new List<GameObject>());
            }
        }
        //give evey unit a position
        int unitCount = 0;
        for (i = 0; i< units.Count; i++)
        {
            for (j=0;j< units[i].Count; j++)
            {
                // x centres the row, so three units get -5, 0 and 5. z steps back 3 per row and
                // pulls units forward by |x|/3, so in row 0 the outer two sit at about 1.67 and
                // the middle one at 0, forming a shallow V.
                armyPositionPoint[unitCount].localPosition = new Vector3(j*5-2.5f* (units[i].Count-1),
                   0 ,
                    -i*3+ Mathf.Abs(j * 5 - 2.5f * (units[i].Count - 1))/3);
                unitCount++;
            }

        }

    }

    public Vector3 getPositionInArmy(GameObject unit)
    {
        Vector3 unitMovmentPos;

        if (unitCategory(unit) == 1)
        {
            unitMovmentPos = armyPositionPoint[frontUnits.IndexOf(unit)].transform.position;

        }
        else if (unitCategory(unit) == 2)
        {
            // The pivot index is the count of earlier categories plus the unit's place in its own
            // list. With 6 front units, the second mid unit uses pivot 7.
            unitMovmentPos = armyPositionPoint[frontUnits.Count + midUnits.IndexOf(unit)].transform.position;
        }
        else
        {
            unitMovmentPos = armyPositionPoint[frontUnits.Count + midUnits.Count + backUnits.IndexOf(unit)].transform.position;
        }


        // Casts down from 10 units above the pivot, for up to 30 units, on the Terrain layer. On a
        // miss, hit.collider is null.
        Physics.Raycast(unitMovmentPos + new Vector3(0, 10, 0), Vector3.down, out hit, 30, LayerMask.GetMask("Terrain"));
        // The tilemap is indexed by truncated z, then x. If the pivot is off the terrain or on
        // another tile, the unit instead goes 2, 4 or 6 units from the hero toward where it stands
        // now, by category, or to its own spot if that is nearer.
        if (hit.collider == null || GameObject.Find("Terrain").GetComponent<proceduralScript>().tilemap[(int)hit.point.z, (int)hit.point.x] != currentTile)
        {

            if (unitCategory(unit) == 1)
            {
                return Vector3.MoveTowards(hero.transform.position, unit.transform.position, 2);

            }
            else if (unitCategory(unit) == 2)
            {
                return Vector3.MoveTowards(hero.transform.position, unit.transform.position, 4);
            }
            else
            {
                return Vector3.MoveTowards(hero.transform.position, unit.transform.position, 6);
            }
        }

        return unitMovmentPos;
    }

    private int unitCategory(GameObject unit)
    {
        if (unit.GetComponent<UnitStatusScript>().type == "Warrior"|| unit.GetComponent<UnitStatusScript>().type == "Guard" || unit.GetComponent<UnitStatusScript>().type == "Knight"
            || unit.GetComponent<UnitStatusScript>().type == "Reaver")
        {
            return 1;
        }else if (unit.GetComponent<UnitStatusScript>().type == "Marksman" || unit.GetComponent<UnitStatusScript>().type == "Specialist"
            || unit.GetComponent<UnitStatusScript>().type == "Rubble hound" || unit.GetComponent<UnitStatusScript>().type == "Graveler")
        {
            return 2;
        }else if (unit.GetComponent<UnitStatusScript>().type == "Mage" || unit.GetComponent<UnitStatusScript>().type == "Healer"
            || unit.GetComponent<UnitStatusScript>().type == "Revenant")
        {
            return 3;
        }

        // Any type not listed above is logged and placed in the front line.
        Debug.Log("unit type not registed");
        return 1;
    }

    public void setHeroOf(GameObject heroObj)
    {
        hero = heroObj;
    }
}
