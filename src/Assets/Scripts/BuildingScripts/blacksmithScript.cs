/*
 * Runs a blacksmith that forges warrior and knight upgrades one at a time from a queue and paces
 * them by frame time. ButtonPressed takes mithril on a first purchase, raises a cost shared by all
 * four upgrades and queues the upgrade. Update dequeues the next upgrade, advances the shared
 * production value to 100, then sets the faction's unlock and active flags and tells existing
 * units to switch to the new upgrade. Becoming ready or being destroyed also adjusts the armory
 * unit cap, the faction's blacksmithExists flag and the blacksmith addon models on every armory.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.VFX;


public class blacksmithScript : MonoBehaviour {
    // Queue warrior or knight upgrades
    string forging = "none";
    /// <summary>
    /// Pending upgrade names waiting behind the one in forging. "none" in forging means nothing is
    /// in progress. An upgrade name appears at most once across forging and queue together.
    /// </summary>
    List<string> queue = new List<string>();


    /// <summary>
    /// Only one upgrade is forged at a time. A new one is taken from the front of the queue only on
    /// a frame where forging is "none".
    /// </summary>
    void Update() {
        if (forging != "none") {
            // Adds 1000/60 ≈ 16.67 points per second, so any upgrade takes 100 / 16.67 = 6 seconds
            // regardless of frame rate.
            GetComponent<BuildingStatusScript>().production += Time.deltaTime * 1000 / 60;
            if (GetComponent<BuildingStatusScript>().production >= 100) {
                // Units are found by the child name "Units" under the faction object. Every child
                // is expected to have a UnitStatusScript, and each matching Warrior or Knight
                // needs its own script.
                Transform myUnits = GetComponent<BuildingStatusScript>().faction.transform.Find("Units");
                GetComponent<BuildingStatusScript>().production = 0;
                // Each unit type has two upgrades whose active flags exclude each other. Finishing
                // upgrade1 turns Active1 on and Active2 off, and the reverse happens for upgrade2,
                // with the same pattern for the knight pair.
                if (forging == "upgrade1") {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive2 = false;
                    for (i = 0; i < myUnits.childCount; i++) {
                        // Hero warriors are left out of the warrior upgrades, but the knight loops
                        // below apply to every Knight.
                        if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().type == "Warrior" && !myUnits.GetChild(i).GetComponent<UnitStatusScript>().isHero) {
                            myUnits.GetChild(i).GetComponent<warriorScript>().enableUpgradeShield();
                        }
                    }
                }
                else if (forging == "upgrade2") {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive1 = false;
                    for (i = 0; i < myUnits.childCount; i++) {
                        if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().type == "Warrior" && !myUnits.GetChild(i).GetComponent<UnitStatusScript>().isHero) {
                            myUnits.GetChild(i).GetComponent<warriorScript>().enableUpgradeEnchantedAmulet();
                        }
                    }
                }
                else if (forging == "upgrade3") {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive2 = false;
                    for (i = 0; i < myUnits.childCount; i++) {
                        if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().type == "Knight") {
                            myUnits.GetChild(i).GetComponent<knightScript>().enableUpgradeInspiringBanner();
                        }
                    }
                }
                else if (forging == "upgrade4") {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive1 = false;
                    for (i = 0; i < myUnits.childCount; i++) {
                        if (myUnits.GetChild(i).GetComponent<UnitStatusScript>().type == "Knight") {
                            myUnits.GetChild(i).GetComponent<knightScript>().enableUpgradeGuardian();
                        }
                    }
                }
                // Returning to "none" lets the next frame's else branch start the next queued
                // upgrade, so there is a one-frame gap between jobs.
                forging = "none";
                GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
            }
        }
        else {
            // Upgrades are dequeued in the order they were queued, first in first out.
            if (queue.Count > 0) {
                forging = queue[0];
                queue.RemoveAt(0);
            }
        }
    }


    /// <summary>
    /// Loop counter shared by the Update loops. The building-event methods declare their own local
    /// i instead.
    /// </summary>
    int i;


    /// <summary>
    /// Adds this building's own 3 armory slots and sets the faction flag. It then shows "Blacksmith
    /// Addons" on every existing Armory, so each Armory must have that child.
    /// </summary>
    public void onBuildingIsReady() {
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits += 3;
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().blacksmithExists = true;

        Transform myBuildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;
        for (int i = 0; i < myBuildings.childCount; i++) {
            if (myBuildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory") {
                myBuildings.GetChild(i).Find("Blacksmith Addons").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Removes the 3 slots only if this blacksmith was ready. Whether it was ready or not, it then
    /// checks whether another blacksmith keeps the faction's blacksmithExists flag true.
    /// </summary>
    public void onBuildingIsDestroyed() {
        if (GetComponent<BuildingStatusScript>().status == "ready") {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits -= 3;
        }

        bool otherBlacksmithExists = false;
        Transform myBuildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;
        for (int i = 0; i < myBuildings.childCount; i++) {
            // Excludes this building and counts only other blacksmiths whose status is "ready". A
            // second blacksmith still under construction does not keep the flag alive.
            if (myBuildings.GetChild(i) != transform && myBuildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Blacksmith") {
                if (myBuildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready") {
                    otherBlacksmithExists = true;
                    break;
                }
            }
        }

        // With no other ready blacksmith, the flag is cleared and every Armory hides its
        // blacksmith addons. The Warrior and Knight buttons in the armory then stop passing their
        // checks.
        if (otherBlacksmithExists == false) {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().blacksmithExists = false;
            for (int i = 0; i < myBuildings.childCount; i++) {
                if (myBuildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory") {
                    myBuildings.GetChild(i).Find("Blacksmith Addons").gameObject.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Buttons 1 to 4 queue upgrade1 to upgrade4, the two warrior upgrades and then the two knight
    /// upgrades. Presses are ignored unless this blacksmith is ready.
    /// </summary>
    public void ButtonPressed(string button) {
        if (GetComponent<BuildingStatusScript>().status == "ready") {
            if (button == "Button1") {
                // An upgrade is affordable when mithril covers upgradeEdraCost, or when it was
                // already unlocked. Re-queueing an unlocked upgrade costs nothing but still takes
                // the 6-second forge, and finishing it flips the active pair back. For example,
                // this happens when pressing Button1 again after upgrade2 is active.
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked1 == true) {
                    // Stops the same upgrade from being queued or paid for twice. The unlocked
                    // flag only turns true when forging finishes, so without this check a second
                    // press during the wait would charge again.
                    if (!queue.Contains("upgrade1") && forging != "upgrade1") {
                        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked1 == false) {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            // The cost rise is shared by all four upgrades. With a cost of 50,
                            // buying upgrade1 takes 50 mithril and makes the next first purchase
                            // of any upgrade cost 75.
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }
                        queue.Add("upgrade1");
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }
            else if (button == "Button2") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked2 == true) {
                    if (!queue.Contains("upgrade2") && forging != "upgrade2") {
                        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeUnlocked2 == false) {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }
                        queue.Add("upgrade2");
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }
            else if (button == "Button3") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked1 == true) {
                    if (!queue.Contains("upgrade3") && forging != "upgrade3") {
                        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked1 == false) {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }
                        queue.Add("upgrade3");
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }
            else if (button == "Button4") {
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked2 == true) {
                    if (!queue.Contains("upgrade4") && forging != "upgrade4") {
                        if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeUnlocked2 == false) {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }
                        queue.Add("upgrade4");
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }
        }
    }
}
