/*
 * Runs a mine that turns accumulated work time into faction mithril and manages how many worker
 * slots it allows. Update converts each 3 units of the building's workContributionTimer into 0.5
 * mithril. The buttons raise or lower the enabled slot count between 0 and 3, and lowering it
 * releases one worker when the slots are exceeded. callClosestBuilders sends up to three of the
 * nearest suitable workers to this mine.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using TMPro;
using UnityEngine.VFX;


public class mineScript : MonoBehaviour {
    void Update() {
        // Converts at most one 3-unit step per frame and keeps the remainder. A timer of 7.2 gives
        // +0.5 mithril and drops to 4.2, and the next frame gives another +0.5 and drops to 1.2,
        // if nothing else raised the timer in between.
        if (GetComponent<BuildingStatusScript>().workContributionTimer > 3) {
            GetComponent<BuildingStatusScript>().workContributionTimer -= 3;
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril += 0.5f;
        }
    }


    /// <summary>
    /// Number of workers allowed on the mine, always kept between 0 and 3 by the increase and
    /// decrease methods.
    /// </summary>
    public int enabledWorkerSlots = 3;
    int i;


    /// <summary>
    /// Unlike the other buildings, these buttons work in any status, and the UI refreshes even when
    /// the slot count was already at its limit.
    /// </summary>
    public void ButtonPressed(string button) {
        if (button == "Button1") {
            increaseEnabledWorkerSlots();
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
        }
        if (button == "Button2") {
            decreaseEnabledWorkerSlots();
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
        }
    }
    public void increaseEnabledWorkerSlots() {
        if (enabledWorkerSlots < 3) {
            enabledWorkerSlots++;
        }
    }
    public void decreaseEnabledWorkerSlots() {
        if (enabledWorkerSlots > 0) {
            enabledWorkerSlots--;
        }
        if (GetComponent<BuildingStatusScript>().status == "ready") {
            // Releases only the last worker in workersOnBuilding, so one call removes at most one
            // worker, and only once the mine is ready.
            if (GetComponent<BuildingStatusScript>().workersOnBuilding.Count > enabledWorkerSlots) {
                GetComponent<BuildingStatusScript>().workersOnBuilding[GetComponent<BuildingStatusScript>().workersOnBuilding.Count - 1].GetComponent<UnitStatusScript>().cancelInteractionWithBuildings();
            }
        }
    }

    /// <summary>
    /// Runs up to three searches over all faction units. Each search finds the nearest Worker that
    /// is idle or already building this mine and gives it a workOrder for this mine. The loop stops
    /// early if a search finds no candidate.
    /// </summary>
    public void callClosestBuilders() {
        int builtCount = 0;
        float closestDistance = 999999;
        float distance;
        int j = -1;
        for (i = 0; i < GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units.childCount; i++) {
            // Checked at the top of each iteration, so the loop exits right after the third order
            // is given.
            if (builtCount >= 3) {break;}
            
            UnitStatusScript unit = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units.GetChild(i).GetComponent<UnitStatusScript>();
            // If unit is a Worker...
            if (unit.type == "Worker") {
                // And unit is idling or constructing this mine...
                if (unit.action == "idle" || (unit.action == "building" && unit.target == gameObject)) {
                    distance = Vector3.Distance(unit.transform.position, transform.position);
                    // And unit is the closest to target position so far... Update closest distance and new found index j
                    if (distance < closestDistance) {
                        j = i;
                        closestDistance = distance;
                    }
                }
            }
            // After the last unit is checked, send the closest worker and restart the search from the first unit
            if (i == GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units.childCount - 1 && j != -1) {
                GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units.GetChild(j).GetComponent<WorkerScript>().workOrder(gameObject);
                builtCount += 1;
                // Setting i to -1 makes the for-increment restart at child 0. Each order is
                // therefore followed by a full rescan that also resets the best distance and
                // index.
                i = -1;
                closestDistance = 999999;
                j = -1;
            }
        }
    }
}
