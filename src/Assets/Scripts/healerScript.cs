/*
 * Runs a support unit that switches between healing injured units of its own faction and refilling
 * its mana at the faction's Arcane Orb buildings. Update is a state machine over
 * UnitStatusScript.action. While the unit stands idle on its target tile, its mana level decides
 * whether checkForHealingTarget or checkForRefillTarget runs first. Each of these picks a target
 * by shortest tile path from PlayerFactionScript.findPath, then healOrder or RefillManaOrder
 * switches the action and speed. In the healing and refillMana states the unit walks to its target
 * and moves HP or MP each frame until a stop condition returns it to idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class healerScript : MonoBehaviour
{
    int i = 0;
    /// <summary>
    /// HP restored to the target per second while in range.
    /// </summary>
    float healingSpeed = 20;
    /// <summary>
    /// Distance within which healing applies.
    /// </summary>
    float healingRange = 10;
    /// <summary>
    /// Healer MP spent per second of healing; with healingSpeed 20, each MP buys 4 HP.
    /// </summary>
    float healingManaCost = 5;
    /// <summary>
    /// MP moved per second from the orb to the healer.
    /// </summary>
    float manaRefillSpeed = 5;
    /// <summary>
    /// The units container this unit sits in, scanned for heal targets.
    /// </summary>
    Transform factionUnits;
    /// <summary>
    /// The faction's Buildings container, a sibling of the units container, scanned for orbs.
    /// </summary>
    Transform factionBuildings;
    proceduralScript terrain;
    float minDist = 99999f;
    float dist = 0;

    /// <summary>
    /// The two upgrade flags are mutually exclusive and are set only by the enable methods.
    /// </summary>
    bool ancientRitesUpgrade = false;
    bool revitalizationUpgrade = false;

    void Start()
    {
        factionUnits = transform.parent;
        factionBuildings = transform.parent.parent.Find("Buildings");
        terrain = GameObject.Find("Terrain").GetComponent<proceduralScript>();

        // If both faction upgrades are active, Ancient Rites wins.
        if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive1)
        {
            enableUpgradeAncientRites();
        }
        else if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive2)
        {
            enableUpgradeRevitalization();
        }

        // One third of max MP, the same threshold Update uses to choose between healing first and
        // refilling first.
        GetComponent<UnitStatusScript>().minimumMP = GetComponent<UnitStatusScript>().max_MP / 3;
    }

    public void healerBehaviour()
    {
        // Only repositions, with argument 20; healing and refilling are driven from Update.
        GetComponent<UnitStatusScript>().reposition(20);
    }

    void Update()
    {
        // A rallied, non-retreating healer that is off the army area's tile drops its task so it
        // can follow the army.
        if (GetComponent<UnitStatusScript>().action == "refillMana" || GetComponent<UnitStatusScript>().action == "healing")
        {
            if (GetComponent<UnitStatusScript>().isRallied && !GetComponent<UnitStatusScript>().isRetreating && GetComponent<UnitStatusScript>().currentTile != transform.parent.parent.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().currentTile)
            {
                GetComponent<UnitStatusScript>().action = "idle";
            }
        }

        // The state changes only while the unit is settled: no status, no pending tile path, and
        // standing on its target tile.
        if (GetComponent<UnitStatusScript>().status == "none" && GetComponent<UnitStatusScript>().tilePath.Count == 0 && GetComponent<UnitStatusScript>().targetTile == GetComponent<UnitStatusScript>().currentTile)
        {
            if (GetComponent<UnitStatusScript>().action == "idle")
            {
                // Idle rules: at zero mana it only refills, at full mana it only heals. Above a
                // third it heals first and refills if nothing needs healing; below a third it does
                // the reverse. MP exactly at max_MP/3 (e.g. 20 of 60) matches no branch, so the
                // unit stays idle.
                if (GetComponent<UnitStatusScript>().MP == 0)
                {
                    checkForRefillTarget();
                    return;
                }
                else if (GetComponent<UnitStatusScript>().MP >= GetComponent<UnitStatusScript>().max_MP)
                {
                    checkForHealingTarget();
                    return;
                }
                else if (GetComponent<UnitStatusScript>().MP > GetComponent<UnitStatusScript>().max_MP / 3)
                {
                    checkForHealingTarget();

                    if (GetComponent<UnitStatusScript>().action == "idle")
                    {
                        checkForRefillTarget();
                        return;
                    }
                }
                else if (GetComponent<UnitStatusScript>().MP < GetComponent<UnitStatusScript>().max_MP / 3)
                {
                    checkForRefillTarget();

                    if (GetComponent<UnitStatusScript>().action == "idle")
                    {
                        checkForHealingTarget();
                        return;
                    }
                }
            }
            else if (GetComponent<UnitStatusScript>().action == "healing")
            {
                // Healing stops on a missing target, a target at full HP, enemy fighters on the
                // target's tile, or no mana. The speed raised in healOrder is restored and the
                // path is cleared. The null check comes first, before any of the target's
                // components are read.
                if (GetComponent<UnitStatusScript>().target == null || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP >= GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().max_HP || GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyFightersAt(GetComponent<UnitStatusScript>().faction, GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().currentTile) || GetComponent<UnitStatusScript>().MP <= 0)
                {
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<UnitStatusScript>().action = "idle";
                    GetComponent<UnitStatusScript>().tilePath = new List<int>();
                    return;
                }

                if (GetComponent<UnitStatusScript>().currentTile == GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().currentTile)
                {
                    if (Vector3.Distance(transform.position, GetComponent<UnitStatusScript>().target.transform.position) < healingRange)
                    {
                        GetComponent<NavMeshAgent>().destination = transform.position;
                        // Each frame adds 20·dt HP to the target and takes 5·dt MP from the
                        // healer; for example, 2 s heals 40 HP for 10 MP.
                        GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP += Time.deltaTime * healingSpeed;
                        GetComponent<UnitStatusScript>().MP -= Time.deltaTime * healingManaCost;

                        // An idle, settled target is stopped where it stands so it stays within
                        // range.
                        if (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().action == "idle" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().status == "none")
                        {
                            GetComponent<UnitStatusScript>().target.GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                        }
                    }
                    else
                    {
                        GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                        return;
                    }
                }
                else
                {
                    // The target is on another tile, so the order is reissued toward its
                    // targetTile.
                    healOrder(GetComponent<UnitStatusScript>().target);
                    return;
                }
            }
            else if (GetComponent<UnitStatusScript>().action == "refillMana")
            {
                // Refilling stops on a missing orb, enemy fighters at the orb's tile, full mana,
                // or an orb whose MP is below zero.
                if (GetComponent<UnitStatusScript>().target == null || GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyFightersAt(GetComponent<UnitStatusScript>().faction, GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().currentTile) || GetComponent<UnitStatusScript>().MP >= GetComponent<UnitStatusScript>().max_MP || GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().MP < 0)
                {
                    GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
                    GetComponent<UnitStatusScript>().action = "idle";
                    GetComponent<UnitStatusScript>().tilePath = new List<int>();
                    return;
                }

                // Inside the orb's radius, MP flows at 5 per second from the orb to the healer;
                // otherwise the healer walks toward the orb.
                if (Vector3.Distance(transform.position, GetComponent<UnitStatusScript>().target.transform.position) < GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().radius)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                    GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().MP -= Time.deltaTime * manaRefillSpeed;
                    GetComponent<UnitStatusScript>().MP += Time.deltaTime * manaRefillSpeed;
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }
                else
                {
                    GetComponent<NavMeshAgent>().destination = GetComponent<UnitStatusScript>().target.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Candidates are faction units below max HP with no enemy fighters at their targetTile. A
    /// rallied, non-retreating healer considers only units on its own tile. A path whose first
    /// entry is -1 means the unit cannot be reached, so it is skipped. The survivors are narrowed
    /// to the shortest path, and among those the one missing the most HP wins. For example, path
    /// lengths 3, 2, 2 with 10 and 25 HP missing on the two short ones picks the 25. The healer
    /// itself can be a candidate.
    /// </summary>
    void checkForHealingTarget()
    {
        List<GameObject> targetUnit = new List<GameObject>();
        List<List<int>> pathToTargetUnit = new List<List<int>>();

        for (int i = 0; i < factionUnits.childCount; i++)
        {
            if (factionUnits.GetChild(i).GetComponent<UnitStatusScript>().HP < factionUnits.GetChild(i).GetComponent<UnitStatusScript>().max_HP && GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyFightersAt(GetComponent<UnitStatusScript>().faction, factionUnits.GetChild(i).GetComponent<UnitStatusScript>().targetTile) == false)
            {
                if (GetComponent<UnitStatusScript>().currentTile == factionUnits.GetChild(i).GetComponent<UnitStatusScript>().currentTile || (GetComponent<UnitStatusScript>().isRetreating || !GetComponent<UnitStatusScript>().isRallied))
                {
                    List<int> path = transform.parent.parent.GetComponent<PlayerFactionScript>().findPath(GetComponent<UnitStatusScript>().currentTile, factionUnits.GetChild(i).GetComponent<UnitStatusScript>().targetTile, transform.position);
                    if (path[0] != -1)
                    {
                        targetUnit.Add(factionUnits.GetChild(i).gameObject);
                        pathToTargetUnit.Add(path);
                    }
                }
            }
        }

        if (targetUnit.Count > 0)
        {
            int minDistance = 99;
            for (int i = 0; i < targetUnit.Count; i++)
            {
                if ((pathToTargetUnit[i].Count) < minDistance)
                {
                    minDistance = (pathToTargetUnit[i].Count);
                }
            }

            // Removing an entry shifts later ones down, so i steps back to recheck the same index.
            for (int i = 0; i < targetUnit.Count; i++)
            {
                if (pathToTargetUnit[i].Count > minDistance)
                {
                    targetUnit.RemoveAt(i);
                    pathToTargetUnit.RemoveAt(i);
                    i--;
                }

            }

            // Tracks the largest missing HP. Every candidate is missing some HP, so the strict
            // comparison lets the first remaining candidate set minIndex.
            float minHealthDiff = 0;
            int minIndex = -1;
            for (int i = 0; i < targetUnit.Count; i++)
            {
                float healthDiff = targetUnit[i].GetComponent<UnitStatusScript>().max_HP - targetUnit[i].GetComponent<UnitStatusScript>().HP;
                if (minHealthDiff < healthDiff)
                {
                    minIndex = i;
                    minHealthDiff = healthDiff;
                }
            }
            healOrder(targetUnit[minIndex]);
        }
    }

    /// <summary>
    /// Candidates are Arcane Orb buildings holding more than a twentieth of their max MP, limited
    /// to the healer's own tile when it is rallied and not retreating. The loops use the shared
    /// field i as their index. An orb whose path is the single entry -1 cannot be reached and is
    /// dropped. Among orbs with the shortest path, the nearest in straight-line distance is chosen;
    /// nothing happens if no orb remains.
    /// </summary>
    void checkForRefillTarget()
    {
        List<GameObject> targetArcaneOrb = new List<GameObject>();

        for (i = 0; i < factionBuildings.childCount; i++)
        {
            if (factionBuildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Arcane Orb" && factionBuildings.GetChild(i).GetComponent<BuildingStatusScript>().MP > factionBuildings.GetChild(i).GetComponent<BuildingStatusScript>().max_MP / 20)
            {
                if ((GetComponent<UnitStatusScript>().currentTile == factionBuildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile || (GetComponent<UnitStatusScript>().isRetreating || !GetComponent<UnitStatusScript>().isRallied)))
                {
                    targetArcaneOrb.Add(factionBuildings.GetChild(i).gameObject);
                }
            }
        }

        if (targetArcaneOrb.Count > 0)
        {
            List<List<int>> pathToTargetArcaneOrb = new List<List<int>>();
            for (i = 0; i < targetArcaneOrb.Count; i++)
            {
                pathToTargetArcaneOrb.Add(transform.parent.parent.GetComponent<PlayerFactionScript>().findPath(GetComponent<UnitStatusScript>().currentTile, targetArcaneOrb[i].GetComponent<BuildingStatusScript>().currentTile, transform.position));
                if (pathToTargetArcaneOrb[i].Count == 1 && pathToTargetArcaneOrb[i][0] == -1) { pathToTargetArcaneOrb.RemoveAt(i); targetArcaneOrb.RemoveAt(i); i--; } //no path to that orb
            }

            float minDistance = 999;
            for (i = 0; i < targetArcaneOrb.Count; i++)
            {
                if ((pathToTargetArcaneOrb[i].Count) < minDistance)
                {
                    minDistance = (pathToTargetArcaneOrb[i].Count);
                }
            }


            // This local minDist hides the field of the same name, and the field dist is reused as
            // scratch space.
            float minDist = 9999;
            int minIndex = -1;
            for (i = 0; i < targetArcaneOrb.Count; i++)
            {
                if ((pathToTargetArcaneOrb[i].Count) == minDistance)
                {
                    dist = Vector3.Distance(transform.position, targetArcaneOrb[i].transform.position);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minIndex = i;
                    }
                }
            }

            if (minIndex != -1) { RefillManaOrder(targetArcaneOrb[minIndex]); }
        }
    }

    /// <summary>
    /// Heads for the tile the target is moving to rather than its current tile, and raises the
    /// agent to movementSpeed; the stop branches in Update set it back to walkSpeed.
    /// </summary>
    void healOrder(GameObject healTarget)
    {
        GetComponent<UnitStatusScript>().moveOrder(healTarget.GetComponent<UnitStatusScript>().targetTile);
        GetComponent<UnitStatusScript>().target = healTarget;
        GetComponent<UnitStatusScript>().action = "healing";
        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
    }

    /// <summary>
    /// Works like healOrder but heads for the orb's tile, and also clears isDefending.
    /// </summary>
    void RefillManaOrder(GameObject targetArcaneOrb)
    {
        GetComponent<UnitStatusScript>().moveOrder(targetArcaneOrb.GetComponent<BuildingStatusScript>().currentTile);
        GetComponent<UnitStatusScript>().target = targetArcaneOrb;
        GetComponent<UnitStatusScript>().action = "refillMana";
        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
        GetComponent<UnitStatusScript>().isDefending = false;
    }

    /// <summary>
    /// Called from Start or from outside; enabling one upgrade clears the other.
    /// </summary>
    public void enableUpgradeAncientRites()
    {
        ancientRitesUpgrade = true;
        revitalizationUpgrade = false;
    }

    public void enableUpgradeRevitalization()
    {
        ancientRitesUpgrade = false;
        revitalizationUpgrade = true;
    }
}
