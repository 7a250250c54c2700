/*
 * Drives an enemy-faction power building. While its BuildingStatusScript status is "ready", it
 * builds up work time and adds 1.5 power to edraFactionScript for each whole unit, at double rate
 * when isOnMineral is set. When destroyed it adds power back, and if it was ready it also triggers
 * geomancer frenzy. Separately, it bobs and sways its Base mesh every frame.
 */
using UnityEngine;

public class shrineObeliskScript : MonoBehaviour
{
    private bool isObelisk;
    public bool isOnMineral;
    private float waveMovementAngle;
    private Transform baseBody;
    private float baseBodyInitialY;

    void Start()
    {
        if (GetComponent<BuildingStatusScript>().buildingType == "Obelisk")
        {
            isObelisk = true;
        }
        baseBody = transform.Find("Body").Find("OBELISK").Find("Base");
        baseBodyInitialY = baseBody.transform.localPosition.y;

    }

    public void onBuildingIsDestroyed()
    {
        // A ready building gives back twice its powerCost (20 gives 40); an unfinished one gives
        // back powerCost once.
        if (GetComponent<BuildingStatusScript>().status == "ready")
        {
            Transform units = GetComponent<BuildingStatusScript>().faction.transform.Find("Units");
            for (int i = 0; i < units.childCount; i++)
            {
                if (units.GetChild(i).GetComponent<UnitStatusScript>().type == "Geomancer")
                {
                    units.GetChild(i).GetComponent<geomancerScript>().getGeomancerFrenzy();
                }
            }

            GetComponent<BuildingStatusScript>().faction.GetComponent<edraFactionScript>().power += GetComponent<BuildingStatusScript>().powerCost * 2f;
        }
        else
        {
            GetComponent<BuildingStatusScript>().faction.GetComponent<edraFactionScript>().power += GetComponent<BuildingStatusScript>().powerCost;
        }
    }

    void Update()
    {
        if (GetComponent<BuildingStatusScript>().status == "ready")
        {
            // The timer grows by 0.5 per second, or 1.0 on a mineral, so the faction gains 1.5
            // power every 2 s, or every 1 s.
            GetComponent<BuildingStatusScript>().workContributionTimer += 0.5f * Time.deltaTime;

            if (isOnMineral)
            {
                GetComponent<BuildingStatusScript>().workContributionTimer += 0.5f * Time.deltaTime;
            }

            if (GetComponent<BuildingStatusScript>().workContributionTimer > 1f)
            {
                // Subtracting 1 rather than zeroing keeps the remainder, so no work time is lost
                // between payouts.
                GetComponent<BuildingStatusScript>().workContributionTimer -= 1f;

                GetComponent<BuildingStatusScript>().faction.GetComponent<edraFactionScript>().power += 1.5f;

            }
        }

        waveMovementAngle += Time.deltaTime;
        if (waveMovementAngle > 20 * Mathf.PI) //a whole number of periods of both waves below
        {
            waveMovementAngle -= 20 * Mathf.PI;
        }

        // The Base moves up and down by 1 unit around its starting local height at fixed x and z,
        // and it tilts up to 10 degrees about z at 0.7 times the rate.
        baseBody.transform.localPosition = new Vector3(0.05741046f, baseBodyInitialY + Mathf.Sin(waveMovementAngle), 0.2536156f);
        baseBody.transform.localRotation = Quaternion.Euler(-90, 0, (Mathf.Sin(waveMovementAngle * 0.7f) * 10f));
    }
}
