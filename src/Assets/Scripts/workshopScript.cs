/*
 * Manages a workshop's worker capacity and its three anvil spots. ButtonPressed maps Button1 and
 * Button2 to raising or lowering enabledWorkerSlots within 0 to 3, then refreshes the player UI.
 * Lowering the limit on a ready building sends away the last listed worker if the workers exceed
 * it. placeWorkerOnAnvil moves a worker onto the first free anvil child and records that index on
 * its WorkerScript. convertWorkerTo orders the nearest Worker not already moving to convert.
 */
using System.Collections.Generic;
using UnityEngine;

public class workshopScript : MonoBehaviour
{
    private int i;

    public int enabledWorkerSlots = 3;

    /// <summary>
    /// anvil[k] is true while the child "anvilk" holds a worker; Start creates three free entries.
    /// </summary>
    public List<bool> anvil;


    void Start()
    {
        anvil = new List<bool>();
        anvil.Add(false);
        anvil.Add(false);
        anvil.Add(false);
    }

    void Update()
    {
        // This only drains the timer in whole units and keeps the remainder, for example 1.3
        // becomes 0.3.
        if (GetComponent<BuildingStatusScript>().workContributionTimer > 1f)
        {
            GetComponent<BuildingStatusScript>().workContributionTimer -= 1f;
        }
    }

    public void ButtonPressed(string button)
    {
        if (button == "Button1")
        {
            increaseEnabledWorkerSlots();
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
        }
        else if (button == "Button2")
        {
            decreaseEnabledWorkerSlots();
            GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
        }
    }

    void convertWorkerTo(string type)
    {
        // -1 means no eligible worker. The strict < keeps the first worker found when distances
        // tie.
        int closestWorker = -1;
        float closestDistance = 9999f;

        Transform units = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().units;
        for (i = 0; i < units.childCount; i++)
        {
            // Skipping workers already in "moveToConvert" keeps one worker from receiving a second
            // convert order.
            if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Worker" &&
                units.GetChild(i).GetComponent<UnitStatusScript>().action != "moveToConvert" &&
                Vector3.Distance(transform.position, units.GetChild(i).transform.position) < closestDistance)
            {
                closestDistance = Vector3.Distance(transform.position, units.GetChild(i).transform.position);
                closestWorker = i;
            }
        }

        if (closestWorker != -1)
        {
            units.GetChild(closestWorker).GetComponent<WorkerScript>().convertIntoOrder(gameObject, type);
        }
    }

    public void placeWorkerOnAnvil(GameObject worker)
    {
        // Spots fill in order 0, 1, 2; the last branch places the worker on anvil2 once spots 0
        // and 1 are taken.
        if (!anvil[0])
        {
            worker.transform.position = transform.Find("anvil0").transform.position;
            worker.transform.rotation = transform.Find("anvil0").transform.rotation;
            worker.GetComponent<WorkerScript>().onAnvil = 0;
            anvil[0] = true;
        }
        else if (!anvil[1])
        {
            worker.transform.position = transform.Find("anvil1").transform.position;
            worker.transform.rotation = transform.Find("anvil1").transform.rotation;
            worker.GetComponent<WorkerScript>().onAnvil = 1;
            anvil[1] = true;
        }
        else
        {
            worker.transform.position = transform.Find("anvil2").transform.position;
            worker.transform.rotation = transform.Find("anvil2").transform.rotation;
            worker.GetComponent<WorkerScript>().onAnvil = 2;
            anvil[2] = true;
        }
    }

    public void increaseEnabledWorkerSlots()
    {
        // The limit stays at most 3, matching the three anvil spots.
        if (enabledWorkerSlots < 3)
        {
            enabledWorkerSlots += 1;
        }
    }
    public void decreaseEnabledWorkerSlots()
    {
        if (enabledWorkerSlots > 0)
        {
            enabledWorkerSlots -= 1;
        }

        if(GetComponent<BuildingStatusScript>().status == "ready")
        {
            // With 3 workers and the limit dropping from 3 to 2, the last worker in
            // workersOnBuilding cancels its interaction; each call sends away at most one worker.
            if(GetComponent<BuildingStatusScript>().workersOnBuilding.Count > enabledWorkerSlots)
            {
                GetComponent<BuildingStatusScript>().workersOnBuilding[GetComponent<BuildingStatusScript>().workersOnBuilding.Count - 1].GetComponent<UnitStatusScript>().cancelInteractionWithBuildings();
            }
        }
    }
}
