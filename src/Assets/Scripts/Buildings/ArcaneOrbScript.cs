/*
 * Runs an Arcane Orb building for a player faction: while its BuildingStatusScript status is
 * "ready" it regenerates mana and scales a particle effect to it, and it sells four unit upgrades
 * that are paid for in mithril, queued, then forged one at a time. Becoming ready raises the
 * faction's armory unit cap by 3 and shows the "Arcane Orb Addons" on every Armory; destruction
 * undoes this, hiding the addons only when no other ready Arcane Orb remains among the faction's
 * buildings. ButtonPressed fills the queue, Update pops it into forging and advances the shared
 * production value until the upgrade is written to the faction flags and its existing Healer or
 * Mage units.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArcaneOrbScript : MonoBehaviour
{
    /// <summary>
    /// Loop index shared by convertWorkerTo and the Update loops; the two event handlers declare
    /// their own local i instead.
    /// </summary>
    private int i;
    public ParticleSystem ManaParticles;

    /// <summary>
    /// Every child of the faction's buildings transform is expected to carry a
    /// BuildingStatusScript, and every Armory an "Arcane Orb Addons" child, since neither lookup is
    /// checked for null.
    /// </summary>
    public void onBuildingIsReady()
    {
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits += 3;
        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().arcaneOrbExists = true;
        Transform buildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;
        for(int i = 0; i < buildings.childCount; i++)
        {
            if(buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory")
            {
                buildings.GetChild(i).Find("Arcane Orb Addons").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The cap is lowered by 3 only when this orb's status is "ready"; an orb destroyed before that
    /// gives nothing back.
    /// </summary>
    public void onBuildingIsDestroyed()
    {
        if(GetComponent<BuildingStatusScript>().status == "ready")
        {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().maxArmoryUnits -= 3;
        }
        bool aliveArcaneOrbsExist = false;
        Transform buildings = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().buildings;
        for(int i = 0; i < buildings.childCount; i++)
        {
            // Skips this orb itself, so with two ready orbs, destroying one finds the other and
            // leaves the flag and addons on.
            if(buildings.GetChild(i) != transform && buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Arcane Orb" && buildings.GetChild(i).GetComponent<BuildingStatusScript>().status == "ready")
            {
                aliveArcaneOrbsExist = true;
                break;
            }
        }
        // No other ready orb: clear the faction flag and hide the addons on every Armory.
        if(aliveArcaneOrbsExist == false)
        {
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().arcaneOrbExists = false;
            for(int i = 0; i < buildings.childCount; i++)
            {
                if(buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Armory")
                {
                    buildings.GetChild(i).Find("Arcane Orb Addons").gameObject.SetActive(false);
                }
            }
        }   
    }

    /// <summary>
    /// Upgrade currently being forged, "upgrade1" to "upgrade4", or "none"; only Update changes it.
    /// </summary>
    private string forging = "none";
    /// <summary>
    /// Upgrades paid for but not yet started, in button order; Update takes them first in, first
    /// out.
    /// </summary>
    private List<string> queue = new List<string>();
    /// <summary>
    /// Mana regained per second while ready.
    /// </summary>
    private float MPgenerationRate = 1;
    /// <summary>
    /// Queues upgrade N for "ButtonN" while ready. An upgrade is accepted if the faction can pay
    /// upgradeEdraCost or has already unlocked it, and it is neither queued nor forging, so each
    /// upgrade appears at most once across queue and forging.
    /// </summary>
    public void ButtonPressed(string button)
    {
        if(GetComponent<BuildingStatusScript>().status == "ready")
        {
            if(button == "Button1")
            {
                if((GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked1) && queue.Contains("upgrade1") == false && forging != "upgrade1")
                {
                    // Only a first purchase is paid; re-queuing an unlocked upgrade is free and,
                    // once forged, just makes it the active one again. One upgradeEdraCost is
                    // shared by all four upgrades and rises 25 per paid purchase: with cost 100
                    // and 250 mithril, buying upgrade1 leaves 150 mithril at cost 125, then
                    // upgrade3 leaves 25 at cost 150.
                    if(GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked1 == false)
                    {
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                    }
                    queue.Add("upgrade1");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }
            else if(button == "Button2")
            {
                if((GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked2) && queue.Contains("upgrade2") == false && forging != "upgrade2")
                {
                    if(GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked2 == false)
                    {
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                    }
                    queue.Add("upgrade2");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }
            else if(button == "Button3")
            {
                if((GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked1) && queue.Contains("upgrade3") == false && forging != "upgrade3")
                {
                    if(GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked1 == false)
                    {
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost;
                        GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost += 25;
                    }
                    queue.Add("upgrade3");
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }
            else if(button == "Button4")
            {
                // Same rules as the other buttons, with the queue test nested instead of joined to
                // the cost test.
                if((GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().upgradeEdraCost || GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked2))
                {
                    if(queue.Contains("upgrade4") == false && forging != "upgrade4")
                    {
                        if(GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked2 == false)
                        {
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

    /// <summary>
    /// Picks the nearest Worker in the faction's units, within 9999 units, that is not already in
    /// the "moveToConvert" action, and hands it this building and the type through
    /// convertIntoOrder. Nothing happens if no Worker qualifies.
    /// </summary>
    private void convertWorkerTo(string type)
    {
        int closestWorker = -1;
        float shortestDistance = 9999;
        Transform units = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units;
        for(i = 0; i < units.childCount; i++)
        {
            if(units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker" && units.GetChild(i).GetComponent<UnitStatusScript>().action != "moveToConvert" && Vector3.Distance(transform.position, units.GetChild(i).transform.position) < shortestDistance)
            {
                shortestDistance = Vector3.Distance(transform.position, units.GetChild(i).transform.position);
                closestWorker = i;
            }
        }
        if(closestWorker != -1)
        {
            units.GetChild(closestWorker).GetComponent<WorkerScript>().convertIntoOrder(gameObject, type);
        }
    }

    private void Update()
    {
        if(GetComponent<BuildingStatusScript>().status == "ready")
        {
            // Mana grows with frame time while below max_MP; a frame can overshoot, and the next
            // ready frame clamps it back to max_MP.
            if(GetComponent<BuildingStatusScript>().MP < GetComponent<BuildingStatusScript>().max_MP)
            {
                GetComponent<BuildingStatusScript>().MP += Time.deltaTime*MPgenerationRate;
            }
            else if(GetComponent<BuildingStatusScript>().MP > GetComponent<BuildingStatusScript>().max_MP)
            {
                GetComponent<BuildingStatusScript>().MP = GetComponent<BuildingStatusScript>().max_MP;
            }
            // Effects scale with the mana fraction: empty gives an emission rate of 0 at speed 1,
            // half gives 15 at 1.5, full gives 30 at speed 2.
            ManaParticles.emissionRate = 30*GetComponent<BuildingStatusScript>().MP/GetComponent<BuildingStatusScript>().max_MP;
            ManaParticles.playbackSpeed = 1 + (GetComponent<BuildingStatusScript>().MP/GetComponent<BuildingStatusScript>().max_MP);
        }
        // Production gains 1000/60, about 16.7, per second, so each upgrade takes about 6 seconds
        // to reach 100.
        if(forging != "none")
        {
            GetComponent<BuildingStatusScript>().production += Time.deltaTime*1000/60;
            if(GetComponent<BuildingStatusScript>().production >= 100)
            {
                // Units are found here by the "Units" child name, not through
                // PlayerFactionScript.units as in convertWorkerTo.
                Transform units = GetComponent<BuildingStatusScript>().faction.transform.Find("Units");
                GetComponent<BuildingStatusScript>().production = 0;
                // Each healer pair and mage pair is exclusive: finishing one sets it unlocked and
                // active, deactivates its partner, then enables it on every Healer or Mage already
                // present.
                if(forging == "upgrade1")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive2 = false;
                    for(i = 0; i < units.childCount; i++)
                    {
                        if(units.GetChild(i).GetComponent<UnitStatusScript>().type == "Healer")
                        {
                            units.GetChild(i).GetComponent<healerScript>().enableUpgradeAncientRites();
                        }
                    }
                }
                else if(forging == "upgrade2")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().healerUpgradeActive1 = false;
                    for(i = 0; i < units.childCount; i++)
                    {
                        if(units.GetChild(i).GetComponent<UnitStatusScript>().type == "Healer")
                        {
                            units.GetChild(i).GetComponent<healerScript>().enableUpgradeRevitalization();
                        }
                    }
                }
                else if(forging == "upgrade3")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive1 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive2 = false;
                    for(i = 0; i < units.childCount; i++)
                    {
                        if(units.GetChild(i).GetComponent<UnitStatusScript>().type == "Mage")
                        {
                            units.GetChild(i).GetComponent<mageScript>().enableUpgradePotionOfIntellect();
                        }
                    }   
                }
                else if(forging == "upgrade4")
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeUnlocked2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive2 = true;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive1 = false;
                    for(i = 0; i < units.childCount; i++)
                    {
                        if(units.GetChild(i).GetComponent<UnitStatusScript>().type == "Mage")
                        {
                            units.GetChild(i).GetComponent<mageScript>().enableUpgradePotionOfWisdom();
                        }
                    }
                }
                // Frees the slot; the next queued upgrade starts on a later frame through the else
                // branch below.
                forging = "none";
                GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
            }
        }
        else if(queue.Count > 0)
        {
            forging = queue[0];
            queue.RemoveAt(0);
        }
    }
}
