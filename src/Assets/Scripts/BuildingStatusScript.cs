/*
 * Holds one building's stats and runs its lifecycle. Each frame it copies HP into the overhead
 * bar. When HP reaches max_HP while status is "construction", it fires onReadyEvents, refreshes
 * the player UI buttons and sets status to "ready"; for the player faction it also counts the
 * building on its tile. Completion is detected from HP alone, so anything that raises HP to max_HP
 * finishes construction. TakeDamage lowers HP and shows the bar. At zero or below it fires
 * onDestroyedEvents and then hands the object to the owning faction's DeleteBuilding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BuildingStatusScript : MonoBehaviour
{
    //BUILDING STATS
    public string buildingType;
    /// <summary>
    /// HP is a float, so HP / max_HP in Update divides as floats: 150 HP of 300 fills the bar to
    /// 0.5.
    /// </summary>
    public float HP;
    public int max_HP;
    public float MP;
    public int max_MP;
    public float production;
    public string status;
    public float radius = 10f;
    public int currentTile;
    public GameObject faction;
    public float workContributionTimer;
    public bool isFighter;
    public List<Collider> buildingColliders;
    public int goldCost;
    public int steelCost;
    public int powerCost;
    public List<GameObject> workersOnBuilding;
    public Projector selectionProjector;

    //GETCOMPONENT HAND-FEED
    GameObject HP_bar;

    public float constructionTimer;


    public UnityEvent onReadyEvents;

    public UnityEvent onDestroyedEvents;

    void Start()
    {
        // Start caches the bar through the overheader/OverheaderCanvas/HP Bar path; that path must
        // exist or the .gameObject access throws.
        HP_bar =  transform.Find("overheader").Find("OverheaderCanvas").Find("HP Bar").gameObject;

        // The integer Random.Range excludes its upper bound, so the appended suffix runs from 1000
        // to 9998.
        name = name + " " + Random.Range(1000, 9999);
    }

    // Update is called once per frame
    void Update()
    {
        HP_bar.GetComponent<Image>().fillAmount = HP / max_HP;

        //CONSTRUCTION COMPLETED?
        if (HP >= max_HP)
        {
            // Clamping here keeps overshoot off the bar and keeps later fill values at exactly 1.
            HP = max_HP;
            
            transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().hideHP();

            // The status test makes the completion steps run once; after "ready", full-HP frames
            // only clamp HP and hide the bar.
            if (status == "construction")
            {
                onReadyEvents.Invoke();
                
                GameObject.Find("GameManager").GetComponent<GameManagerScript>().playerUI.updateButtons();
                status = "ready";

                if (faction.name == "PlayerFaction")
                {
                    // Tiles count from 1, so a building on tile 3 increments unitsOnTileCount[2].
                    faction.GetComponent<PlayerFactionScript>().unitsOnTileCount[currentTile - 1] += 1;
                }
            }
        }
    }


    /// <summary>
    /// This checks every Collider on this object, not the buildingColliders list, and keeps the
    /// nearest surface point; with no colliders it returns pos unchanged.
    /// </summary>
    public Vector3 closestPointFrom(Vector3 pos)
    {
        Collider[] allColliders = GetComponents<Collider>();
        float closestDistance = 99999;
        Vector3 point = pos;
        for (int i = 0; i < allColliders.Length; i++)
        {
            float distance = Vector3.Distance(pos, allColliders[i].ClosestPoint(pos));
            if(distance < closestDistance)
            {
                point = allColliders[i].ClosestPoint(pos);
                closestDistance = distance;
            }
        }
        return point;
    }

    public void revealBuilding()
    {
        transform.Find("overheader").gameObject.SetActive(true);
        transform.Find("Body").gameObject.SetActive(true);
    }
    /// <summary>
    /// Unlike hideBuilding below, this also hides the Body, so nothing of the building stays
    /// visible.
    /// </summary>
    public void hideBuildingUnrevealed()
    {
        transform.Find("overheader").gameObject.SetActive(false);
        transform.Find("Body").gameObject.SetActive(false);
    }
    public void hideBuilding()
    {
        transform.Find("overheader").gameObject.SetActive(false);
    }

    public void TakeDamage(float damage)
    {
        HP -= damage;

        transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();

        // Only the faction names "PlayerFaction" and "EnemyFaction" reach a DeleteBuilding call;
        // for any other name only the destroyed events fire.
        if (HP <= 0)
        {
            onDestroyedEvents.Invoke();

            //disabilita edificio
            if (faction.name == "PlayerFaction")
            {
                faction.GetComponent<PlayerFactionScript>().DeleteBuilding(gameObject);
            }
            else if (faction.name == "EnemyFaction")
            {
                faction.GetComponent<edraFactionScript>().DeleteBuilding(gameObject);
            }

        }
    }

}
