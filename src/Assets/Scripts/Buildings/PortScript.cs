/*
 * Runs a dock that delivers bought workers by boat. Start turns the dock to random angles until
 * none of its travel points lands on a tile that the terrain test flags, then enables its
 * environment remover. ButtonPressed spends gold to raise workersBought, and startingPort adds
 * three free workers after 60 seconds. Update drives the boat through phases 0 to 6: wait for
 * demand, load up to three workers with random looks, sail in, swing around on the dock wheel and
 * unload them as real units, wait, swing back and sail away, repeating while workers remain
 * bought.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PortScript : MonoBehaviour
{
    private int i;
    private RaycastHit hit;
    /// <summary>
    /// Boat trip state: 0 idle, 1 loading, 2 sailing in, 3 docking turn and unloading, 4 waiting, 5
    /// undocking turn, 6 sailing out.
    /// </summary>
    public int phase;
    /// <summary>
    /// Workers paid for but not yet put on a boat; each trip takes at most three.
    /// </summary>
    public int workersBought;
    /// <summary>
    /// Workers loaded on the current trip, 0 to 3; phase 3 spawns exactly this many.
    /// </summary>
    private int workersOnBoat;
    private float buyWorkersAnimationCounter;
    private float buyWorkersDuration = 20;
    private Transform boat;
    public Transform boatTarget;
    public Transform boatDock;
    public Transform unitSpawnPoint;
    /// <summary>
    /// Seconds spent in the current phase; reset to 0 at every phase change.
    /// </summary>
    public float boatAnimationCounter;
    public Transform boatLeaveTarget;
    public Transform boatSpawn;
    public Transform boatDock1;
    public Transform boatDockWheel;
    public Transform boatDock2;
    /// <summary>
    /// Bobbing angle in radians, kept within 0 to 2π.
    /// </summary>
    float waveMovementAngle = 0;
    /// <summary>
    /// Splash strength; the splash particles play at a twentieth of it, so 25 gives speed 1.25.
    /// </summary>
    public float boatAnimationPotency;
    ParticleSystem splashParticles;
    public Transform worker1;
    public Transform worker2;
    public Transform worker3;
    public Transform workerhead1;
    public Transform workerhead2;
    public Transform workerhead3;
    public Transform worker1mainbodymesh;
    public Transform worker2mainbodymesh;
    public Transform worker3mainbodymesh;
    /// <summary>
    /// One appearance per loaded worker, read as [0] skin color, [1] hair color, [2] hair, [3]
    /// beard, [4] mustache, where 0 in the last three means none.
    /// </summary>
    private List<List<int>> workerAppearances;

    private void Start()
    {
        boat = transform.Find("Boat");
        splashParticles = boat.Find("SplashParticles").GetComponent<ParticleSystem>();
        // The boat starts hidden 20 units below boatSpawn.
        boat.transform.position = boatSpawn.transform.position + new Vector3(0, -20, 0);
        proceduralScript terrain = GameObject.Find("Terrain").GetComponent<proceduralScript>();
        bool travelPointOnLand = false;
        // Tests the unrotated dock first: each travel point is raycast down from 50 units above
        // onto the Terrain layer, and the hit is looked up in tilemap by row z and column x.
        transform.Find("Dock").localRotation = Quaternion.Euler(0,0,0);
        for(i = 0; i < transform.Find("Dock").Find("travelPoints").childCount; i++)
        {
            Physics.Raycast(transform.Find("Dock").Find("travelPoints").GetChild(i).position + new Vector3(0,50,0), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
            if(terrain.tilemap[(int)hit.point.z, (int)hit.point.x] <= terrain.numberOfTiles)
            {
                travelPointOnLand = true;
                break;
            }
        }
        // Retries random yaws from -45 to 45 degrees, testing every travel point again, until one
        // leaves no point on a flagged tile.
        while(travelPointOnLand == true)
        {
            transform.Find("Dock").localRotation = Quaternion.Euler(0,Random.Range(-45f, 45f),0);
            travelPointOnLand = false;
            for(i = 0; i < transform.Find("Dock").Find("travelPoints").childCount; i++)
            {
                Physics.Raycast(transform.Find("Dock").Find("travelPoints").GetChild(i).position + new Vector3(0,50,0), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
                if(terrain.tilemap[(int)hit.point.z, (int)hit.point.x] <= terrain.numberOfTiles)
                {
                    travelPointOnLand = true;
                    break;
                }
            }
        }
        // Enabled only after the dock's final rotation is fixed.
        transform.Find("Dock").Find("EnvironmentRemover").gameObject.SetActive(true);
    }

    /// <summary>
    /// Button1 charges the Worker prefab's goldCost and only raises the count; the boat picks the
    /// worker up later in Update.
    /// </summary>
    public void ButtonPressed(string button)
    {
        if(GetComponent<BuildingStatusScript>().status == "ready")
        {
            if(button == "Button1")
            {
                if(GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().gold >= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().WorkerObject.GetComponent<UnitStatusScript>().goldCost)
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().gold -= GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().WorkerObject.GetComponent<UnitStatusScript>().goldCost;
                    workersBought ++;
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
                }
            }
        }
    }

    public void startingPort()
    {
        StartCoroutine("StartingPortCoroutine");
    }

    /// <summary>
    /// Adds three workers 60 seconds after startingPort, with no gold spent.
    /// </summary>
    IEnumerator StartingPortCoroutine()
    {
        yield return new WaitForSeconds(60);
        workersBought += 3;
    }

    private void Update()
    {
        if(phase == 0)
        {
            // A new trip starts as soon as any worker is bought.
            if(workersBought > 0)
            {
                phase = 1;
                boat.gameObject.SetActive(true);
                boatAnimationPotency = 25f;
            }
        }
        else if(phase == 1)
        {
            boatAnimationCounter += Time.deltaTime;
            // After 5 seconds, up to three workers are taken from workersBought; any rest wait,
            // since phase 0 starts another trip at once when workersBought is still above 0.
            if(boatAnimationCounter >= 5)
            {
                boatAnimationCounter = 0;
                phase = 2;
                workersOnBoat = 0;
                workerAppearances = new List<List<int>>();
                PlayerFactionScript playerFaction = GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>();
                // Each loaded worker gets a random appearance shown on its boat model: skin
                // material from index 0, and the hair, beard and mustache children named by
                // indexes 2 to 4 turned on and colored with hair color index 1.
                if(workersBought > 0)
                {
                    workersBought --;
                    workersOnBoat ++;
                    worker1.gameObject.SetActive(true);
                    workerAppearances.Add(playerFaction.randomizeAppearance());
                    worker1mainbodymesh.GetComponent<SkinnedMeshRenderer>().material = playerFaction.skinColors[workerAppearances[0][0]];
                    if(workerAppearances[0][2] != 0)
                    {
                        workerhead1.Find("hair" + workerAppearances[0][2].ToString()).gameObject.SetActive(true);
                        workerhead1.Find("hair" + workerAppearances[0][2].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[0][1]];
                    }
                    if(workerAppearances[0][3] != 0)
                    {
                        workerhead1.Find("beard" + workerAppearances[0][3].ToString()).gameObject.SetActive(true);
                        workerhead1.Find("beard" + workerAppearances[0][3].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[0][1]];
                    }
                    if(workerAppearances[0][4] != 0)
                    {
                        workerhead1.Find("mustache" + workerAppearances[0][4].ToString()).gameObject.SetActive(true);
                        workerhead1.Find("mustache" + workerAppearances[0][4].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[0][1]];
                    }
                }
                if(workersBought > 0)
                {
                    workersBought --;
                    workersOnBoat ++;
                    worker2.gameObject.SetActive(true);
                    workerAppearances.Add(playerFaction.randomizeAppearance());
                    worker2mainbodymesh.GetComponent<SkinnedMeshRenderer>().material = playerFaction.skinColors[workerAppearances[1][0]];
                    if(workerAppearances[1][2] != 0)
                    {
                        workerhead2.Find("hair" + workerAppearances[1][2].ToString()).gameObject.SetActive(true);
                        workerhead2.Find("hair" + workerAppearances[1][2].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[1][1]];
                    }
                    if(workerAppearances[1][3] != 0)
                    {
                        workerhead2.Find("beard" + workerAppearances[1][3].ToString()).gameObject.SetActive(true);
                        workerhead2.Find("beard" + workerAppearances[1][3].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[1][1]];
                    }
                    if(workerAppearances[1][4] != 0)
                    {
                        workerhead2.Find("mustache" + workerAppearances[1][4].ToString()).gameObject.SetActive(true);
                        workerhead2.Find("mustache" + workerAppearances[1][4].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[1][1]];
                    }
                }
                if(workersBought > 0)
                {
                    workersBought --;
                    workersOnBoat ++;
                    worker3.gameObject.SetActive(true);
                    workerAppearances.Add(playerFaction.randomizeAppearance());
                    worker3mainbodymesh.GetComponent<SkinnedMeshRenderer>().material = playerFaction.skinColors[workerAppearances[2][0]];
                    if(workerAppearances[2][2] != 0)
                    {
                        workerhead3.Find("hair" + workerAppearances[2][2].ToString()).gameObject.SetActive(true);
                        workerhead3.Find("hair" + workerAppearances[2][2].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[2][1]];
                    }
                    if(workerAppearances[2][3] != 0)
                    {
                        workerhead3.Find("beard" + workerAppearances[2][3].ToString()).gameObject.SetActive(true);
                        workerhead3.Find("beard" + workerAppearances[2][3].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[2][1]];
                    }
                    if(workerAppearances[2][4] != 0)
                    {
                        workerhead3.Find("mustache" + workerAppearances[2][4].ToString()).gameObject.SetActive(true);
                        workerhead3.Find("mustache" + workerAppearances[2][4].ToString()).GetComponent<MeshRenderer>().material = playerFaction.hairColors[workerAppearances[2][1]];
                    }
                }
            }
        }
        else if(phase == 2)
        {
            boatAnimationCounter += Time.deltaTime;
            // Potency starts at 25, falls 1 per second sailing in and 3 per second turning in, and
            // rises at the same rates turning out and sailing away.
            boatAnimationPotency -= Time.deltaTime;
            boat.rotation = boatDock1.rotation;
            // Distance covered is 72.5t − 3t², so the boat slows as it nears the dock: 133 units
            // after 2 s; MoveTowards stops at boatDock1, and the curve peaks near 438 units at
            // about 12 s.
            boat.transform.position = Vector3.MoveTowards(boatSpawn.position, boatDock1.position, 72.5f*boatAnimationCounter - 3f*boatAnimationCounter*boatAnimationCounter);
            if(Vector3.Distance(boat.transform.position, boatDock1.position) <= 0.001f)
            {
                boatAnimationCounter = 0;
                phase = 3;
                // Parenting to the wheel lets phase 3 swing the boat by rotating the wheel.
                boat.parent = boatDockWheel;
            }
        }
        else if(phase == 3)
        {
            boatAnimationCounter += Time.deltaTime;
            boatAnimationPotency -= Time.deltaTime*3;
            // Wheel yaw is −90 + (4 − t)²·5.625: 0 degrees at t = 0, −67.5 at t = 2 and −90 at t =
            // 4, easing into the final angle.
            boatDockWheel.localRotation = Quaternion.Euler(0f, -90 + (4-boatAnimationCounter)*(4-boatAnimationCounter)*(22.5f/4) , 0f);
            if(boatAnimationCounter >= 4)
            {
                boatAnimationCounter = 0;
                phase = 4;
                // Spawns real Worker units at unitSpawnPoint with the appearances shown on the
                // boat, then hides the boat models and turns off every head child except Head_end,
                // so the next trip's hair, beard and mustache start from none.
                for(i = 0; i < workersOnBoat; i++)
                {
                    GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().SpawnUnit("Worker", unitSpawnPoint.position).GetComponent<UnitStatusScript>().applyAppearance(workerAppearances[i][0], workerAppearances[i][1], workerAppearances[i][2], workerAppearances[i][3], workerAppearances[i][4]);
                }
                worker1.gameObject.SetActive(false);
                worker2.gameObject.SetActive(false);
                worker3.gameObject.SetActive(false);
                for(i = 0; i < workerhead1.childCount; i++)
                {
                    if(workerhead1.GetChild(i).name != "Head_end")
                    {
                        workerhead1.GetChild(i).gameObject.SetActive(false);
                    }
                }
                for(i = 0; i < workerhead2.childCount; i++)
                {
                    if(workerhead2.GetChild(i).name != "Head_end")
                    {
                        workerhead2.GetChild(i).gameObject.SetActive(false);
                    }
                }
                for(i = 0; i < workerhead3.childCount; i++)
                {
                    if(workerhead3.GetChild(i).name != "Head_end")
                    {
                        workerhead3.GetChild(i).gameObject.SetActive(false);
                    }
                }
                GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().updatePlayersUI();
            }
        }
        else if(phase == 4)
        {
            boatAnimationCounter += Time.deltaTime;
            if(boatAnimationCounter >= 4)
            {
                boatAnimationCounter = 0;
                phase = 5;
            }
        }
        else if(phase == 5)
        {
            boatAnimationCounter += Time.deltaTime;
            boatAnimationPotency += Time.deltaTime*3;
            // Yaw continues from −90 as −90 − t²·5.625, reaching −180 at t = 4.
            boatDockWheel.localRotation = Quaternion.Euler(0f, -90.0f - (boatAnimationCounter*boatAnimationCounter)*(22.5f/4) , 0f);
            if(boatAnimationCounter >= 4)
            {
                boatAnimationCounter = 0;
                phase = 6;
                // boatDock2 is moved to where the boat now is, as phase 6's start; the boat is
                // then reparented to the port, keeping its world position, before the wheel resets
                // to 0 so the reset does not move it.
                boatDock2.transform.position = boat.transform.position;
                boat.parent = transform;
                boatDockWheel.localRotation = Quaternion.Euler(0f, 0 , 0f);
            }
        }
        else if(phase == 6)
        {
            boatAnimationCounter += Time.deltaTime;
            boatAnimationPotency += Time.deltaTime;
            boat.rotation = boatDock2.rotation;
            // Distance covered is 21.51t + 3t², so the boat speeds up leaving: 55.02 units after 2
            // s.
            boat.transform.position = Vector3.MoveTowards(boatDock2.position, boatLeaveTarget.position, 21.51f*boatAnimationCounter + 3f*boatAnimationCounter*boatAnimationCounter);
            if(Vector3.Distance(boat.transform.position, boatLeaveTarget.position) <= 0.001f)
            {
                boatAnimationCounter = 0;
                // Back to idle; phase 0 starts another trip on the next frame if workersBought is
                // still positive.
                phase = 0;
                boat.gameObject.SetActive(false);
            }
        }
        // While the boat is out, WaveMovement circles once every 2π seconds, about 6.3 s, 1/3 unit
        // up and down and 1 unit forward and back, pitching up to 2 degrees.
        if(phase != 0)
        {
            waveMovementAngle += Time.deltaTime;
            boat.Find("WaveMovement").transform.localPosition = new Vector3(0,Mathf.Sin(-waveMovementAngle)/3,Mathf.Cos(-waveMovementAngle));
            boat.Find("WaveMovement").transform.localRotation = Quaternion.Euler(Mathf.Sin(waveMovementAngle)*2,0,0);
            splashParticles.playbackSpeed = boatAnimationPotency/20;
            if(waveMovementAngle > 2*Mathf.PI)
            {
                waveMovementAngle -= 2*Mathf.PI;
            }
        }
    }
}
