/*
 * Drives a worker unit through three orders set by its public methods: build a site, work at a
 * building, or walk to a building to be converted into another unit type. Each order method stores
 * an action string and a target in the unit's UnitStatusScript and starts tile movement with
 * moveOrder. Update does nothing for an order until that tile movement has finished, then uses the
 * NavMeshAgent to close the last few meters and act on the target. A conversion order takes its
 * cost from the faction when it is given and keeps the amounts in the reserved fields. Update
 * hands those amounts back as soon as the action stops being "moveToConvert".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class WorkerScript : MonoBehaviour
{
    PlayerFactionScript playerFaction;
    int i, j, k, l, x, y;
    float dist, mindist;
    private RaycastHit hit, hit1, hit2, hit3, hit4;
    Transform buildings;
    Collider[] hitColliders;

    string convertingToType = "";
    float interactRange = 5f;
    /// <summary>
    /// -1 means the worker is not on an anvil. While it stays -1, the work branch calls
    /// placeWorkerOnAnvil again on every frame the worker is in range of a workshop.
    /// </summary>
    public int onAnvil = -1;

    //variables for refunding lost resources when stopping convert order during moveing
    float reservedGold;
    float reservedSteel;
    int reservedArmoryUnits;
    /// <summary>
    /// True from the end of convertIntoOrder until the reservation is returned, either by Update or
    /// by the next convertIntoOrder. Clearing it stops the same amounts from being refunded twice.
    /// </summary>
    bool hasReservedResources;


    // Start is called before the first frame update
    void Start()
    {
        // Found by scene name "PlayerFaction". The ConvertUnit call and the checks that a required
        // building exists go through this reference, while costs and refunds go through the unit's
        // own faction object.
        playerFaction = GameObject.Find("PlayerFaction").GetComponent<PlayerFactionScript>();
        if (DEBUG_GOD_MODE)
        {
            GetComponent<UnitStatusScript>().movementSpeed = 50;
        }
    }

    //temporary bool for testing
    bool DEBUG_GOD_MODE = false;
    void Update()
    {
        if (hasReservedResources) //if a convertion order was issued resources will be reserved, however if the order is stopped, the reserver resources should be refunded
        {
            // Any action other than "moveToConvert" counts as a cancelled order. This includes the
            // idle set by the conversion branch below when the target or its required building
            // disappears, so the refund lands on the next frame.
            if (GetComponent<UnitStatusScript>().action != "moveToConvert") //if unit is not currently moving to a building to workin in
            {
                hasReservedResources = false;
                GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().gold += reservedGold; //refund reserved resources
                GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().steel += reservedSteel;
                // reservedArmoryUnits is 0 or 1, so this undoes at most the one armory slot that
                // convertIntoOrder added.
                GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits -= reservedArmoryUnits; //deduct the armory unit reserved, if any, from armory current units used
                GetComponent<UnitStatusScript>().isRetreating = true; //run to refund resource location to deposit it, dont deposit them immediatelly
            }
        }

        // Order logic runs only after tile-level movement has finished: status "none", an empty
        // tilePath and the target tile reached. Until then UnitStatusScript's pathing owns the
        // agent, and this script leaves it alone.
        if (GetComponent<UnitStatusScript>().status == "none" && GetComponent<UnitStatusScript>().tilePath.Count == 0 && GetComponent<UnitStatusScript>().targetTile == GetComponent<UnitStatusScript>().currentTile)
        {
            if (GetComponent<UnitStatusScript>().action == "building")
            {
                
                // Building stops when the site is gone or has reached max_HP. The worker is
                // removed from workersOnBuilding only if the site still exists to hold that list.
                if (GetComponent<UnitStatusScript>().target == null || GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().HP >= GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().max_HP)
                {
                    GetComponent<UnitStatusScript>().action = "idle";
                    if (GetComponent<UnitStatusScript>().target != null)
                    {
                        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Remove(gameObject); //remove object form workersOnBuilding list
                    }
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    // Setting the destination to the worker's own position halts the agent where
                    // it stands.
                    GetComponent<NavMeshAgent>().destination = transform.position;
                    GetComponent<UnitStatusScript>().target = null;
                }
                else 
                {
                    // Distance is taken to the building's closest point rather than its centre, so
                    // a large footprint counts as reached at its edge.
                    Vector3 target = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
                    if (Vector3.Distance(transform.position, target) < 2f) //build building if it is 2 meters away
                    {
                        // In Unity a lower avoidancePriority is more important, so a worker that
                        // is building (71) gives way to workers still walking in (70).
                        GetComponent<NavMeshAgent>().avoidancePriority = 71;
                        GetComponent<NavMeshAgent>().destination = transform.position;
                        // Adds 30 HP per second per worker in range. For example, one worker
                        // raises a 300 max_HP site from 0 in 10 seconds, and two workers do it in
                        // 5.
                        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().HP += 30*Time.deltaTime;

                        if (DEBUG_GOD_MODE)
                        {
                            GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().HP += 30 * Time.deltaTime * 50;
                        }

                    }
                    else //move towards target if further than 2 meters from it
                    {
                        GetComponent<NavMeshAgent>().avoidancePriority = 70;
                        GetComponent<NavMeshAgent>().destination = target;
                    }
                    
                }
                
               
            }
            else if (GetComponent<UnitStatusScript>().action == "work")
            {
                
                // The building was destroyed, so there is no workersOnBuilding list left to leave.
                if (GetComponent<UnitStatusScript>().target == null)
                {
                    GetComponent<UnitStatusScript>().action = "idle";
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<NavMeshAgent>().destination = transform.position;
                    GetComponent<UnitStatusScript>().target = null;
                }
                else
                {
                    Vector3 target = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
                    if (Vector3.Distance(transform.position, target) < 2f)
                    {
                        // Each worker within 2 meters adds its own frame time, so the timer grows
                        // by the number of workers in range times the seconds that pass.
                        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workContributionTimer += Time.deltaTime;
                        if (GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().buildingType == "Workshop" && onAnvil == -1) //if wprkshop then try go on an empty anvil
                        {
                            GetComponent<UnitStatusScript>().target.GetComponent<workshopScript>().placeWorkerOnAnvil(gameObject);
                            // The agent stays off until one of the order methods in this class
                            // enables it again.
                            GetComponent<NavMeshAgent>().enabled = false; //disable nav mesh agent because moving on it will be controlled by the animation instead
                        }
                    }
                    else
                    {
                        GetComponent<NavMeshAgent>().destination = target;
                    }

                }
                
                             
            }
            else if (GetComponent<UnitStatusScript>().action == "moveToConvert")
            {
                
                if (GetComponent<UnitStatusScript>().target == null)
                {
                    Debug.Log("o target é null e nao devia");

                }
                // The conversion walk uses full movementSpeed and heads for the target's transform
                // position, not its closest point.
                GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
                if (GetComponent<UnitStatusScript>().target != null) { GetComponent<NavMeshAgent>().SetDestination(GetComponent<UnitStatusScript>().target.transform.position); }
                

                //check if target found reaches building... if has finaly reached, instantiate new units and destoy current one
                hitColliders = Physics.OverlapSphere(transform.position, interactRange, LayerMask.GetMask("Building"));
                for(i = 0; i < hitColliders.Length; i++)
                {
                    if (hitColliders[i].gameObject == GetComponent<UnitStatusScript>().target)
                    {
                        playerFaction.ConvertUnit(convertingToType, gameObject);
                    }
                }
            
                //if target destroyed interrupt order
                if(GetComponent<UnitStatusScript>().target == null)
                {
                    // Going idle here triggers the refund block at the top of Update on the
                    // following frame.
                    GetComponent<UnitStatusScript>().action = "idle";
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<UnitStatusScript>().idleMoveTimer = 0;
                  
                } else //if the building type required for the conversion no longer exists
                {
                    // Each type needs a building to still exist: Warrior and Knight a blacksmith,
                    // Marksman and Specialist a rangers camp, Healer and Mage an arcane orb. Guard
                    // and Prospector are never interrupted by this check.
                    if (((convertingToType == "Warrior" || convertingToType == "Knight") && !playerFaction.blacksmithExists) || ((convertingToType == "Marksman" || convertingToType == "Specialist") && !playerFaction.rangersCampExists) || ((convertingToType == "Healer" || convertingToType == "Mage") && !playerFaction.arcaneOrbExists))
                    {
                        GetComponent<UnitStatusScript>().action = "idle";
                        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                        GetComponent<UnitStatusScript>().idleMoveTimer = 0;
                    }
                }
            }  
            
            
        }

    }

    /// <summary>
    /// Sends the worker to the site's tile and adds it to the site's workersOnBuilding. Enabling
    /// the agent undoes any anvil placement that turned it off.
    /// </summary>
    public void buildOrder(GameObject newBuilding)
    {
        GetComponent<UnitStatusScript>().cancelInteractionWithBuildings();
        GetComponent<NavMeshAgent>().enabled = true;
        GetComponent<UnitStatusScript>().moveOrder(newBuilding.GetComponent<BuildingStatusScript>().currentTile);
        GetComponent<UnitStatusScript>().action = "building";
        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
        // The target must be set before the Add below, because the list is reached through it.
        GetComponent<UnitStatusScript>().target = newBuilding;

        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Add(gameObject); //add worker onto building workers list

    }

    /// <summary>
    /// Follows the same steps as buildOrder with the action "work". The workshop anvil handling
    /// happens later in Update, once the worker is within 2 meters.
    /// </summary>
    public void workOrder(GameObject targetWorkshop)
    {
        GetComponent<UnitStatusScript>().cancelInteractionWithBuildings();
        GetComponent<NavMeshAgent>().enabled = true;
        GetComponent<UnitStatusScript>().moveOrder(targetWorkshop.GetComponent<BuildingStatusScript>().currentTile);
        GetComponent<UnitStatusScript>().action = "work";
        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
        GetComponent<UnitStatusScript>().target = targetWorkshop;

        GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().workersOnBuilding.Add(gameObject); //add worker onto building workers list
    }

    /// <summary>
    /// Reserves the conversion cost and armory slot first, then starts the walk. The order of the
    /// steps matters because the old reservation is refunded before the reserved fields are
    /// overwritten.
    /// </summary>
    public void convertIntoOrder(GameObject targetBuilding, string unitType) //prepare unit to be converted into another
    {
        GetComponent<UnitStatusScript>().cancelInteractionWithBuildings();
        GetComponent<NavMeshAgent>().enabled = true;
        if (hasReservedResources) //a convertion order still in progress is replaced: refund what it reserved
        {
            GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().gold += reservedGold;
            GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().steel += reservedSteel;
            GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits -= reservedArmoryUnits;
        }
        // Reset only after the refund above, so that the refund subtracts the previous order's
        // slot and not this one's.
        reservedArmoryUnits = 0;
        // Only armory conversions take a slot. For example, currentArmoryUnits goes from 3 to 4
        // and reservedArmoryUnits becomes 1, ready to be subtracted again on cancel.
        if(targetBuilding.GetComponent<BuildingStatusScript>().buildingType == "Armory") //if using an armory count this unit in current armory used units, so it can be deducted if this operation is stopped
        {
            GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits++;
            reservedArmoryUnits = 1;
        }

        float newGoldCost = 0, newSteelCost = 0;

        // The steel cost is read from the faction's prefab for the requested type. For example,
        // "Knight" reads KnightObject's UnitStatusScript.steelCost.
        if(unitType == "Guard")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().GuardObject.GetComponent<UnitStatusScript>().steelCost;
        } else if (unitType == "Warrior")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().WarriorObject.GetComponent<UnitStatusScript>().steelCost;
        } else if (unitType == "Prospector")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().ProspectorObject.GetComponent<UnitStatusScript>().steelCost;
        } else if (unitType == "Healer")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().HealerObject.GetComponent<UnitStatusScript>().steelCost;
        } else if (unitType == "Marksman")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().MarksmanObject.GetComponent<UnitStatusScript>().steelCost;
        } else if (unitType == "Knight")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().KnightObject.GetComponent<UnitStatusScript>().steelCost;
        }
        else if (unitType == "Mage")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().MageObject.GetComponent<UnitStatusScript>().steelCost;
        }
        else if (unitType == "Specialist")
        {
            newSteelCost = GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().SpecialistObject.GetComponent<UnitStatusScript>().steelCost;
        } else
        {
            // An unrecognised type only logs and leaves both costs at 0, so the only thing
            // reserved is a possible armory slot.
            Debug.Log("Cost in convertIntoOrder in WorkerScript not set!");
        }


        // Paid when the order is given rather than on arrival. The reserved fields below record
        // exactly this amount so it can be returned.
        GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().gold -= newGoldCost; //deduct required resources
        GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().steel -= newSteelCost;

        reservedGold = newGoldCost; //save cost to go back in case of stop convertion sequence while moving to the building
        reservedSteel = newSteelCost;

        GetComponent<UnitStatusScript>().moveOrder(targetBuilding.GetComponent<BuildingStatusScript>().currentTile);
        GetComponent<UnitStatusScript>().action = "moveToConvert";
        convertingToType = unitType;
        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
        GetComponent<UnitStatusScript>().target = targetBuilding;
        // Clears the isRetreating flag that an earlier refund may have set.
        GetComponent<UnitStatusScript>().isRetreating = false;
        // Set last, once every reserved field holds this order's values. Update's refund check
        // reads this flag together with the action.
        hasReservedResources = true;
    }


}
