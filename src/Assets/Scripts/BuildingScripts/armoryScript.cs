/*
 * Lets a finished armory turn the faction's workers into combat units and adjusts the faction's
 * shared armory unit cap. When the building becomes ready it adds 3 to the cap and shows the addon
 * models for support buildings the faction already has. It removes those 3 again when a ready
 * armory is destroyed. Button presses are checked against steel, the cap and the matching
 * support-building flag before convertWorkerTo picks one healthy, nearby worker and hands it a
 * conversion order that names this armory and the unit type.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using System.Collections.Generic;
using TMPro;
using UnityEngine.VFX;


public class armoryScript : MonoBehaviour {

    /// <summary>
    /// Loop counter kept as a field and reused by both loops in convertWorkerTo.
    /// </summary>
    int i;


    /// <summary>
    /// Raises the faction-wide cap by 3, so each ready armory or blacksmith adds its own 3 slots.
    /// Each addon child is switched on only if its flag is already set, and the child must exist
    /// under this transform or Find returns null. Support buildings finished later turn on the
    /// armory addons themselves, as blacksmithScript does for "Blacksmith Addons".
    /// </summary>
    public void onBuildingIsReady() {
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits += 3;

        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().blacksmithExists == true) {
            transform.Find("Blacksmith Addons").gameObject.SetActive(value:true);
        }

        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().rangersCampExists == true) {
            transform.Find("Rangers Camp Addons").gameObject.SetActive(true);
        }

        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().arcaneOrbExists == true) {
            transform.Find("Arcane Orb Addons").gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Takes back the 3 slots only when status is "ready", which matches the +3 added in
    /// onBuildingIsReady.
    /// </summary>
    public void onBuildingIsDestroyed() {
        if (GetComponent<BuildingStatusScript>().status == "ready") {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits -= 3;
        }  
    }


    /// <summary>
    /// Maps buttons to unit types: 1 Guard, 2 Warrior, 3 Knight, 4 Marksman, 5 Specialist, 6
    /// Healer, 7 Mage. Presses are ignored unless this armory is "ready", and unknown button names
    /// do nothing.
    /// </summary>
    public void ButtonPressed(string button) {
        if (GetComponent<BuildingStatusScript>().status == "ready") {
            if (button == "Button1") {
                // The cost is read from the steelCost on the faction's Guard prefab object. This
                // method only gates the order and changes no steel or unit count itself. Guards
                // need no support building, only steel and a free slot, so currentArmoryUnits must
                // be below maxArmoryUnits.
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().GuardObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Guard");
                    // The UI refresh runs whenever the checks pass, even if convertWorkerTo finds
                    // no suitable worker and gives no order.
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button2") {
                // Warriors, like Knights on Button3, also require the faction's blacksmithExists
                // flag.
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().WarriorObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().blacksmithExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Warrior");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button3") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().KnightObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().blacksmithExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Knight");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button4") {
                // Marksmen and Specialists on Button5 require rangersCampExists.
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().MarksmanObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().rangersCampExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Marksman");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button5") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().SpecialistObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().rangersCampExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Specialist");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button6") {
                // Healers and Mages on Button7 require arcaneOrbExists.
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().HealerObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().arcaneOrbExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Healer");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }

            else if (button == "Button7") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().steel >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().MageObject.GetComponent<UnitStatusScript>().steelCost && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().arcaneOrbExists == true && GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().currentArmoryUnits < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits) {
                    convertWorkerTo("Mage");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }
        }
    }


    /// <summary>
    /// Picks the worker that is healthiest first and closest second, then calls convertIntoOrder on
    /// it with this armory and the unit type. Every child of the faction's units transform must
    /// carry a UnitStatusScript, and a Worker must also carry a WorkerScript. A missing component
    /// throws a NullReferenceException here.
    /// </summary>
    void convertWorkerTo(string type) {
        int j = -1;
        float closestDistance = 9999;
        Transform myUnits = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units;
        List<WorkerScript> healthyWorkers = new List<WorkerScript>();
        float healthTracker = 0;

        // Skips workers already marked "moveToConvert", so a repeated press does not send the same
        // worker twice. It also skips workers at or below their retreat threshold.
        for (i = 0; i < myUnits.childCount; i++) {
            if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker") {
                if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().action != "moveToConvert") {
                    // Example: max_HP 50 with retreatValue 0.3 gives a threshold of 15, so a
                    // worker with HP 15 is skipped and one with 16 passes.
                    if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().HP > myUnits.GetChild(i).GetComponent<UnitStatusScript>().retreatValue * myUnits.GetChild(i).GetComponent<UnitStatusScript>().max_HP) {
                        // Keeps only workers tied at the highest HP seen so far. With HP values
                        // 40, 50, 50 in child order, the list becomes [40], then it is cleared to
                        // [first 50], then it is [first 50, second 50].
                        if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().HP > healthTracker) {
                            healthyWorkers.Clear();
                            healthyWorkers.Add(myUnits.GetChild(i).GetComponent<WorkerScript>());
                            healthTracker = myUnits.GetChild(i).GetComponent<UnitStatusScript>().HP;
                        } else if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().HP == healthTracker) {
                            healthyWorkers.Add(myUnits.GetChild(i).GetComponent<WorkerScript>());
                        }
                    }
                }
            }
        }

        // Among the equally healthiest workers, chooses the one nearest this building. Ties in
        // distance keep the earlier one, and a worker 9999 units or farther away is never chosen.
        for (i = 0; i < healthyWorkers.Count; i++) {
            if (Vector3.Distance(transform.position, healthyWorkers[i].transform.position) < closestDistance) {
                closestDistance = Vector3.Distance(transform.position, healthyWorkers[i].transform.position);
                j = i;
            }
        }

        // j stays -1 when no worker passed the filters, and then no order is given.
        if (j != -1) {
            healthyWorkers[j].convertIntoOrder(gameObject, type);
        }
    }

}
