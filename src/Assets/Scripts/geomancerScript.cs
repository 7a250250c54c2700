/*
 * Controls a floating geomancer that heals allies in its tile, raises the HP of units and
 * buildings being summoned, and works at shrines and obelisks. healOrder, summonOrder and
 * workOrder set the action and target in UnitStatusScript, and Update acts on them only once tile
 * movement has finished. While idle or working, the geomancer scans its tile every 3 seconds for
 * the ally missing the most HP and switches to healing it. If it is still idle after that scan, it
 * takes the nearest ready shrine or obelisk with fewer than two workers. getGeomancerFrenzy starts
 * a timer that multiplies healing and summoning on units.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class geomancerScript : MonoBehaviour
{
    int i, j, k, x, y;
    float dist;
    int targetTile;
    /// <summary>
    /// HP per second added to a summoned unit. Buildings being summoned get 1.5 times this amount.
    /// </summary>
    float summonSpeed = 8f;

    //healing variables
    float healingSpeed = 8f;
    float healingRange = 5f;

    /// <summary>
    /// Distance at which summoning starts: 6 for units and 10 for buildings, set by the order
    /// methods.
    /// </summary>
    float summonTargetRadius;

    proceduralScript terrain;
    Collider[] hitColliders;
    RaycastHit hit;

    edraFactionScript faction;

    Transform body;
    float waveMovementAngle;

    float checkForHealingTimer;

    float geomancerFrenzyTimer;

    // Start is called before the first frame update
    void Start()
    {
        terrain = GameObject.Find("Terrain").GetComponent<proceduralScript>();
        // Read once at Start, so the unit must already belong to a faction object that has an
        // edraFactionScript.
        faction = GetComponent<UnitStatusScript>().faction.GetComponent<edraFactionScript>();
        body = transform.Find("Body");

        // Random starting phase and scan timer keep geomancers spawned together from bobbing or
        // scanning in step.
        waveMovementAngle = Random.Range(0f, 5f);
        checkForHealingTimer = Random.Range(0f, 3f);
        
    }

    // Update is called once per frame
    void Update()
    {
        //geomancerFrenzy
        if(geomancerFrenzyTimer > 0)
        {
            geomancerFrenzyTimer -= Time.deltaTime;
        }
        


        //wave movement
        waveMovementAngle += Time.deltaTime;
        // Wrapping keeps the angle within one period, so it never grows without bound.
        if(waveMovementAngle > 2*Mathf.PI)
        {
            waveMovementAngle -= 2*Mathf.PI;
        }
        // The body floats between 2.5 and 3.5 units above the unit's origin.
        body.localPosition = new Vector3(0, 3 + Mathf.Sin(waveMovementAngle)/2f, 0);


        if (GetComponent<UnitStatusScript>().status == "none" && GetComponent<UnitStatusScript>().tilePath.Count == 0 && GetComponent<UnitStatusScript>().targetTile == GetComponent<UnitStatusScript>().currentTile) //idle behaviour
        {
            if (GetComponent<UnitStatusScript>().action == "idle")
            {
                checkForHealingTimer += Time.deltaTime;
                if (checkForHealingTimer >= 3)
                {
                    checkForHealingTarget();
                    checkForHealingTimer = 0f;
                }


                // checkForHealingTarget may just have switched the action to "healing".
                if (GetComponent<UnitStatusScript>().action == "idle") //check if unit is still idle
                {
                    //look for shrines/obelisks
                    float closestBuildingDistance = 9999999f;
                    for (i = 0; i < faction.buildings.childCount; i++)
                    {
                        if ((faction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Shrine" && faction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready") || (faction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Obelisk" && faction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready"))
                        {
                            if (faction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().workersOnBuilding.Count < 2)
                            {
                                dist = Vector3.Distance(transform.position, faction.buildings.GetChild(i).transform.position);
                                if (dist < closestBuildingDistance)
                                {
                                    closestBuildingDistance = dist;
                                    // Each closer candidate gets a new workOrder straight away.
                                    // workOrder first removes the worker from the previous
                                    // candidate's list, so only the nearest building keeps it. The
                                    // first call already changes the action to "work", but the
                                    // loop still runs to the end.
                                    workOrder(faction.buildings.GetChild(i).gameObject);
                                }
                            }

                        }
                    }

                }
            }


            if (GetComponent<UnitStatusScript>().action == "summoning")
            {
                // Summoning ends when the target is gone, when a unit is no longer "being
                // summoned", or when a building has become "ready".
                if (GetComponent<UnitStatusScript>().target == null || (GetComponent<UnitStatusScript>().target.tag == "Unit" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().status != "being summoned") || (GetComponent<UnitStatusScript>().target.tag == "Building" && GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().status == "ready"))
                {
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<UnitStatusScript>().action = "idle";

                    //check for healing opportunity
                    checkForHealingTarget();

                }
                else
                {
                    // Measured to the target's centre in 3D, against 6 for units or 10 for
                    // buildings.
                    if (Vector3.Distance(transform.position, GetComponent<UnitStatusScript>().target.transform.position) < summonTargetRadius) //if close enoght summon
                    {

                        //stop moving
                        GetComponent<NavMeshAgent>().destination = transform.position;
                        GetComponent<UnitStatusScript>().rotateToTarget(3f);

                        if (GetComponent<UnitStatusScript>().target.tag == "Unit")
                        {
                            GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP += Time.deltaTime * summonSpeed;
                            if (geomancerFrenzyTimer > 0f)
                            {
                                // Frenzy adds 56 HP per second on top of the base 8, for 64 in
                                // total. One second of frenzy therefore gives a summoned unit 64
                                // HP.
                                GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP += Time.deltaTime * summonSpeed * 7; //extra 7 times healing! FRENZYYYYYYYY!
                            }

                        } else
                        {
                            // Buildings get 12 HP per second, and frenzy does not apply to them.
                            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().HP += Time.deltaTime * summonSpeed * 1.5f;
                        }
                       

                    }
                    else //keep trying to move towards the target
                    {
                        GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                    }


                }

               
            }

            else if (GetComponent<UnitStatusScript>().action == "healing")
            {
                // Healing ends when the target is gone, at full HP, or on a different tile,
                // because checkForHealingTarget only searches the geomancer's own tile.
                if (GetComponent<UnitStatusScript>().target == null || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP >= GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().max_HP || GetComponent<UnitStatusScript>().currentTile != GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().currentTile)
                {
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<UnitStatusScript>().action = "idle";

                    //check for healing opportunity
                    checkForHealingTarget();
                }
                else
                {
                    // Uses healingRange (5), not summonTargetRadius.
                    if (Vector3.Distance(transform.position, GetComponent<UnitStatusScript>().target.transform.position) < healingRange) //if close enought, heal
                    {
                        GetComponent<NavMeshAgent>().destination = transform.position;
                        if (GetComponent<UnitStatusScript>().target.tag == "Unit") //no healing for buildings
                        {
                            GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP += Time.deltaTime * healingSpeed;
                            if (geomancerFrenzyTimer > 0f)
                            {
                                GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP += Time.deltaTime * healingSpeed * 7; //extra 7 times healing! FRENZYYYYYYYY!
                            }

                            //if target has no tile path but its not exactly in the right target in case its not a unit summoned by this geo
                            if (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().action == "idle" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().status == "none")
                            {
                                // Stops an idle, unordered target's agent where it stands.
                                GetComponent<UnitStatusScript>().target.GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                            }
                        }
                        
                    }
                    else //if further than healing range, move towards target
                    {
                        GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                    }
                }
            }
            else if (GetComponent<UnitStatusScript>().action == "work")
            {
                checkForHealingTimer += Time.deltaTime;
                if (checkForHealingTimer >= 3)
                {
                    checkForHealingTarget();
                    checkForHealingTimer = 0f;
                }

                // The 3-second scan just above may have replaced the work order with healing.
                if (GetComponent<UnitStatusScript>().action == "work") //check if unit is still working after checking for healing target
                {
                    if (GetComponent<UnitStatusScript>().target == null)
                    {
                        GetComponent<UnitStatusScript>().action = "idle";
                        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                        GetComponent<NavMeshAgent>().destination = transform.position;
                        GetComponent<UnitStatusScript>().target = null;
                    }
                    else
                    {
                        // Distance is measured on the XZ plane only, against the building's
                        // radius, so the height difference between the two is ignored.
                        if (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(GetComponent<UnitStatusScript>().target.transform.position.x, GetComponent<UnitStatusScript>().target.transform.position.z)) < GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().radius)
                        {
                            GetComponent<NavMeshAgent>().destination = transform.position;
                            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workContributionTimer += Time.deltaTime;
                        }
                        else
                        {
                            GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                        }
                    }
                }
            }
        }
    }

    void checkForHealingTarget()
    {
        //check if there is any damaged allies needing healing within the current tile
        List<UnitStatusScript> unitsInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[GetComponent<UnitStatusScript>().currentTile - 1];

        GameObject newHealTarget = null;
        float mostMissingHealth = 0;

        for (i = 0; i < unitsInTile.Count; i++)
        {
            // A unit qualifies when it shares this faction, is below max_HP, is not being
            // summoned, and is missing more HP than the best found so far. The comparison is
            // strict, so on a tie the earlier unit in the list is kept.
            if (faction.gameObject == unitsInTile[i].faction && unitsInTile[i].HP < unitsInTile[i].max_HP && unitsInTile[i].status != "being summoned" && mostMissingHealth < unitsInTile[i].max_HP - unitsInTile[i].HP)
            {
                //make sure no other object is currently healing this unit
                bool otherGeomancerHealing = false;
                // A unit that any Geomancer in this tile already targets is skipped, so two
                // geomancers do not pick the same patient.
                for(j = 0; j < unitsInTile.Count; j++)
                {
                    if(unitsInTile[j].type == "Geomancer" && unitsInTile[j].target == unitsInTile[i].gameObject)
                    {
                        otherGeomancerHealing = true;
                        break;

                    }
                }
                if (!otherGeomancerHealing)
                {
                    newHealTarget = unitsInTile[i].gameObject;
                    mostMissingHealth = unitsInTile[i].max_HP - unitsInTile[i].HP;
                }
                
            }                            
        }

        if(newHealTarget != null)
        {
            // When no one qualifies, the current action and target are left unchanged.
            healOrder(newHealTarget);
        }
    }

    /// <summary>
    /// Leaves any building's worker list first, which frees a shrine or obelisk slot. Unlike
    /// workOrder it calls no moveOrder, so the agent walks straight to the target within the
    /// current tile.
    /// </summary>
    public void healOrder(GameObject healTarget)
    {
        if (GetComponent<UnitStatusScript>().target != null && GetComponent<UnitStatusScript>().target.tag == "Building")
        {
            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Remove(gameObject);
            GetComponent<UnitStatusScript>().target = null;
        }

        GetComponent<UnitStatusScript>().target = healTarget;
        GetComponent<UnitStatusScript>().action = "healing";
        GetComponent<NavMeshAgent>().speed = (GetComponent<UnitStatusScript>().movementSpeed);
        summonTargetRadius = 6f;
    }

    public void summonOrder(GameObject summon)
    {

        if (GetComponent<UnitStatusScript>().target != null && GetComponent<UnitStatusScript>().target.tag == "Building")
        {
            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Remove(gameObject);
            GetComponent<UnitStatusScript>().target = null;
        }

        if (summon.tag == "Unit")
        {
            // An empty tile path lets Update's summoning branch run at once, with the agent
            // walking straight to the unit.
            GetComponent<UnitStatusScript>().tilePath = new List<int>();
            GetComponent<UnitStatusScript>().action = "summoning";
            GetComponent<NavMeshAgent>().speed = (GetComponent<UnitStatusScript>().movementSpeed);
            summonTargetRadius = 6f;
        }
        else //if summon target is a building
        {
            // Buildings are reached with tile movement first, then approached to within 10.
            GetComponent<UnitStatusScript>().moveOrder(summon.GetComponent<BuildingStatusScript>().currentTile);
            GetComponent<UnitStatusScript>().action = "summoning";
            GetComponent<NavMeshAgent>().speed = (GetComponent<UnitStatusScript>().movementSpeed);
            summonTargetRadius = 10;
        }
        
        GetComponent<UnitStatusScript>().target = summon;
    }

    public void workOrder(GameObject targetWorkshop)
    {
        if (GetComponent<UnitStatusScript>().target != null && GetComponent<UnitStatusScript>().target.tag == "Building")
        {
            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Remove(gameObject);
            GetComponent<UnitStatusScript>().target = null;
        }

        GetComponent<UnitStatusScript>().moveOrder(targetWorkshop.GetComponent<BuildingStatusScript>().currentTile);
        GetComponent<UnitStatusScript>().action = "work";
        GetComponent<NavMeshAgent>().speed = (GetComponent<UnitStatusScript>().movementSpeed);
        GetComponent<UnitStatusScript>().target = targetWorkshop;

        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Add(gameObject); //add worker onto building workers list

    }

    public void getGeomancerFrenzy()
    {
        // Sets 10 seconds of frenzy. A repeated call restarts the timer rather than adding to it.
        geomancerFrenzyTimer = 10;
    }
}
