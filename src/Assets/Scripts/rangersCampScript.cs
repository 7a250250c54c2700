/*
 * Runs a player-faction building that researches four unit upgrades through a first-in, first-out
 * queue of string ids. ButtonPressed acts only while the building is "ready". It charges the
 * faction's shared upgradeEdraCost in mithril and enqueues "upgrade1" to "upgrade4". Update moves
 * the head of the queue into forging, raises the BuildingStatusScript production to 100, and then
 * applies the upgrade to the faction flags and to every matching unit. The ready and destroyed
 * handlers change the faction's armory capacity and rangersCampExists, and toggle the "Rangers
 * Camp Addons" child on Armory buildings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System;

public class rangersCampScript : MonoBehaviour
{
    /// <summary>
    /// This field is used by the unit loops in Update; the handler loops declare their own local i.
    /// </summary>
    private int i;
    /// <summary>
    /// "none" means idle; Update only takes the next queue entry while forging is "none".
    /// </summary>
    public string forging = "none";

    /// <summary>
    /// Holds ids waiting to be researched. ButtonPressed refuses an id already queued or in
    /// progress, so each id appears at most once.
    /// </summary>
    public List<string> queue = new List<string>();

    public void onBuildingIsReady()
    {
        // Each camp that reaches ready adds 3 armory slots; onBuildingIsDestroyed takes them back
        // only if the camp had become "ready".
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits += 3;
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().rangersCampExists = true;

        Transform buildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;

        for (int i = 0; i < buildings.childCount; i++)
        {
            // Every child of the faction's buildings transform needs a BuildingStatusScript, and
            // each Armory needs a "Rangers Camp Addons" child; otherwise these lookups throw.
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory")
            {
                buildings.GetChild(i).Find("Rangers Camp Addons").gameObject.SetActive(true);
            }
        }
    }

    public void onBuildingIsDestroyed()
    {
        // A camp destroyed before completion never added its 3 slots, so nothing is subtracted.
        if (GetComponent<BuildingStatusScript>().status == "ready")
        {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits -= 3;
        }

        bool exists = false;

        Transform buildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;
        // This looks for any building of this camp's type whose status is "ready"; the flag and
        // Armory addons are cleared only when none is found.
        for (int i = 0; i < buildings.childCount; i++)
        {
            if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == GetComponent<BuildingStatusScript>().buildingType && buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready")
            {
                exists = true;
                break;
            }
        }

        if (!exists)
        {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().rangersCampExists = false;

            // With no ready camp left, the addon child is hidden on every Armory.
            for (int i = 0; i < buildings.childCount; i++)
            {
                if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory")
                {
                    buildings.GetChild(i).Find("Rangers Camp Addons").gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Button1 and Button2 queue the two marksman upgrades, and Button3 and Button4 the two
    /// specialist upgrades. Any other button name, or a building that is not "ready", does nothing.
    /// </summary>
    public void ButtonPressed(String button)
    {
        if (GetComponent<BuildingStatusScript>().status == "ready")
        {

            if (button == "Button1")
            {
                //check resources
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked1)
                {
                    // The resource test above also passes once the upgrade is unlocked. Queuing an
                    // unlocked upgrade again costs nothing, and on completion it becomes the
                    // active one of its pair again.
                    if (!queue.Contains("upgrade1") && forging != "upgrade1")
                    {
                        if (!GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked1)
                        {
                            // Mithril is paid only the first time. All four buttons share
                            // upgradeEdraCost, so with a cost of 100 and 130 mithril the player
                            // keeps 30 and every next upgrade costs 125.
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }

                        //add to queue
                        queue.Add("upgrade1");

                        // Refreshes the player UI so the new mithril and cost show at once.
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }

            else if (button == "Button2")
            {
                //check resources
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked2)
                {
                    // Same steps as Button1, keyed on marksmanUpgradeUnlocked2 and "upgrade2".
                    if (!queue.Contains("upgrade2") && forging != "upgrade2")
                    {
                        if (!GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked2)
                        {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }

                        //add to queue
                        queue.Add("upgrade2");

                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }

            else if (button == "Button3")
            {
                //check resources
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked1)
                {
                    // Same steps as Button1, keyed on specialistUpgradeUnlocked1 and "upgrade3".
                    if (!queue.Contains("upgrade3") && forging != "upgrade3")
                    {
                        if (!GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked1)
                        {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }

                        //add to queue
                        queue.Add("upgrade3");


                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }

            else if (button == "Button4")
            {
                //check resources
                if (GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked2)
                {
                    // Same steps as Button1, keyed on specialistUpgradeUnlocked2 and "upgrade4".
                    if (!queue.Contains("upgrade4") && forging != "upgrade4")
                    {
                        if (!GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked2)
                        {
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                        }

                        //add to queue
                        queue.Add("upgrade4");

                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                    }
                }
            }
        }
    }

    private void Update()
    {
        if(forging != "none")
        {
            // Production grows by 1000/60, about 16.7 per second, so each upgrade finishes about 6
            // seconds after it starts.
            GetComponent<BuildingStatusScript>().production += Time.deltaTime * 1000f / 60f;

            if (GetComponent<BuildingStatusScript>().production >= 100f)
            {
                // Each child of the faction's "Units" needs a UnitStatusScript, and each Marksman
                // or Specialist needs its matching script for the calls below.
                Transform units = GetComponent<BuildingStatusScript>().faction.transform.Find("Units");
                // Production and MP are reset before the upgrade is applied, so the next queued
                // item starts from zero.
                GetComponent<BuildingStatusScript>().production = 0f;
                GetComponent<BuildingStatusScript>().MP = 0f;

                // The two marksman upgrades exclude each other: finishing one marks it unlocked
                // and active and clears the other's active flag. Existing Marksman units then get
                // the upgrade enabled.
                if (forging == "upgrade1")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive2 = false;
                    for (i = 0; i < units.childCount; i++)
                    {
                        if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Marksman")
                        {
                            units.GetChild(i).GetComponent<marksmanScript>().enableUpgradeBarrage();
                        }
                    }
                  

                }
                else if (forging == "upgrade2")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive1 = false;
                    for (i = 0; i < units.childCount; i++)
                    {
                        if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Marksman")
                        {
                            units.GetChild(i).GetComponent<marksmanScript>().enableUpgradeHiltBash();
                        }
                    }
                }
                else if (forging == "upgrade3")
                {
                    // The specialist pair follows the same exclusive pattern: Skirmisher becomes
                    // active and Trap inactive.
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive2 = false;
                    for (i = 0; i < units.childCount; i++)
                    {
                        if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Specialist")
                        {
                            units.GetChild(i).GetComponent<specialistScript>().enableUpgradeSkirmisher();
                        }
                    }
                }
                else if (forging == "upgrade4")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive1 = false;
                    for (i = 0; i < units.childCount; i++)
                    {
                        if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Specialist")
                        {
                            units.GetChild(i).GetComponent<specialistScript>().enableUpgradeTrap();
                        }
                    }
                }

                // Returning to idle lets Update take the next queued id on the following frame.
                forging = "none";
                GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
            }
        }
        else if(queue.Count > 0)
        {
            // The head of the queue is taken first, so upgrades finish in the order they were
            // bought.
            forging = queue[0];
            queue.RemoveAt(0);
        }
    }
}
