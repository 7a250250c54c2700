/*
 * Runs the health, mana and production bars and the action icon that float over a unit or
 * building. Start caches the bar images and the PlayerController, picks bar colours from the
 * faction object's name, and notes whether the owner is tagged Building. Each frame Update copies
 * HP, MP and production from UnitStatusScript or BuildingStatusScript into fill amounts and
 * toggles the bars through the show/hide pairs. It also resizes and lifts the overlay for the
 * close or far camera, turns it toward the player camera, and picks an icon for units.
 */
using UnityEngine;
using UnityEngine.UI;

public class unitOverheadScript : MonoBehaviour {
    
    /// <summary>
    /// Holds only the parent's yaw at Start; Update combines it with the camera rotation so the
    /// overlay faces the camera while keeping that yaw offset.
    /// </summary>
    Quaternion originalRotation;
    PlayerController playerControllerscript;

    /// <summary>
    /// size scales x and z and sizeY scales y, each multiplied by 0.025 for the close camera and
    /// 0.06 for the far one, so a size of 2 gives 0.05 up close.
    /// </summary>
    public float size;
    public float sizeY;
    public float posYHero;
    public float posYOverview;

    Image HPbar;
    Image redbar;
    Image bluebar;
    Image yellowbar;
    /// <summary>
    /// These flags mirror whether each bar group is active and let the show and hide methods skip
    /// repeated SetActive calls; setting them from outside puts them out of step with the bars.
    /// </summary>
    public bool HPisActive;
    public bool MPisActive;
    public bool productionIsActive;

    bool isBuilding;
    GameObject unitObject;
    public GameObject actionIcon;
    public Sprite iconBuilding;
    public Sprite iconSteel;
    public Sprite iconRetreating;

    // Use this for initialization
    void Start () {
        originalRotation = Quaternion.Euler(0, transform.parent.rotation.eulerAngles.y, 0);
        playerControllerscript = GameObject.Find("PlayerController").GetComponent<PlayerController>();

        HPbar = transform.Find("HP Bar").GetComponent<Image>();
        redbar = transform.Find("Red Bar").GetComponent<Image>();
        bluebar = transform.Find("Blue Bar").GetComponent<Image>();
        yellowbar = transform.Find("Yellow Bar").GetComponent<Image>();

        // The owner is this object's grandparent, and its tag decides which status component
        // Update reads.
        if (transform.parent.parent.tag == "Building")
        {
            isBuilding = true;
        }
        unitObject = transform.parent.parent.gameObject;

        actionIcon = transform.Find("actionIcon").gameObject;

        // The faction object sits two levels above the owner; any other name keeps the bars'
        // existing colours.
        GameObject faction = transform.parent.parent.parent.parent.gameObject;
        if (faction.name == "PlayerFaction")
        {
            HPbar.color = new Color(0.04f, 0.925f, 0.04f, 1);
            redbar.color = new Color(0.04f, 0.33f, 0.04f, 1);
        }
        else if (faction.name == "EnemyFaction")
        {
            HPbar.color = new Color(0.886f, 0.4f, 0.678f, 1);
            redbar.color = new Color(0.34117648f, 0.16078432f, 0.2627451f, 1);
        }
        else if(faction.name == "NeutralFaction")
        {
            HPbar.color = new Color(0.8f, 0.8f, 0.8f, 1);
            redbar.color = new Color(0.4f, 0.4f, 0.4f, 1);
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (HPisActive)
        {
            // The red bar trails lost health, draining by a tenth of the bar per second, and snaps
            // up at once when HP rises; dropping from 0.8 to 0.5 takes about 3 seconds.
            if (redbar.fillAmount > HPbar.fillAmount)
            {
                redbar.fillAmount -= Time.deltaTime / 10f;
            }
            else if (redbar.fillAmount < HPbar.fillAmount)
            {
                redbar.fillAmount = HPbar.fillAmount;
            }
        }

        if (!isBuilding)
        {
            // This class hides the HP bars whenever HP equals max_HP but never shows them itself;
            // they come back only through showHP.
            if (unitObject.GetComponent<UnitStatusScript>().HP == unitObject.GetComponent<UnitStatusScript>().max_HP)
            {
                hideHP();
            }
            if (unitObject.GetComponent<UnitStatusScript>().MP > 0)
            {
                showMP();
                bluebar.GetComponent<Image>().fillAmount = unitObject.GetComponent<UnitStatusScript>().MP / unitObject.GetComponent<UnitStatusScript>().max_MP;
            }
            else 
            {
                hideMP();
            }
            if (unitObject.GetComponent<UnitStatusScript>().production > 0)
            {
                showProduction();
                // Production is read on a 0 to 100 scale for the yellow fill.
                yellowbar.GetComponent<Image>().fillAmount = unitObject.GetComponent<UnitStatusScript>().production / 100;
            }
            else
            {
                hideProduction();
            }
            HPbar.GetComponent<Image>().fillAmount = unitObject.GetComponent<UnitStatusScript>().HP / unitObject.GetComponent<UnitStatusScript>().max_HP;
        }
        else
        {
            // Buildings follow the same rules as units but read BuildingStatusScript.
            if (unitObject.GetComponent<BuildingStatusScript>().HP == unitObject.GetComponent<BuildingStatusScript>().max_HP)
            {
                hideHP();
            }
            if (unitObject.GetComponent<BuildingStatusScript>().MP > 0)
            {
                showMP();
                bluebar.GetComponent<Image>().fillAmount = unitObject.GetComponent<BuildingStatusScript>().MP / unitObject.GetComponent<BuildingStatusScript>().max_MP;
            }
            else
            {
                hideMP();
            }
            if (unitObject.GetComponent<BuildingStatusScript>().production > 0)
            {
                showProduction();
                yellowbar.GetComponent<Image>().fillAmount = unitObject.GetComponent<BuildingStatusScript>().production / 100;
            }
            else
            {
                hideProduction();
            }
            HPbar.GetComponent<Image>().fillAmount = unitObject.GetComponent<BuildingStatusScript>().HP / unitObject.GetComponent<BuildingStatusScript>().max_HP;
        }

        // camera is close
        if (playerControllerscript.currentCam == true)
        {
            GetComponent<RectTransform>().localScale =  new Vector3(0.025f * size, 0.025f * sizeY, 0.025f * size);
            GetComponent<RectTransform>().localPosition = new Vector3(0, posYHero, 0);
        }
        // camera is far
        else if (playerControllerscript.currentCam == false)
        {
           

            GetComponent<RectTransform>().localScale = new Vector3(0.06f * size, 0.06f * sizeY, 0.06f * size);
            GetComponent<RectTransform>().localPosition = new Vector3(0, posYOverview, 0);
        }

        Camera cam = playerControllerscript.playerCam;
        // Both the overlay and its parent are turned to the camera rotation combined with the
        // starting yaw.
        transform.rotation = cam.transform.rotation * originalRotation;
        transform.parent.rotation = cam.transform.rotation * originalRotation;

        // The icon priority is a retreating fighter, then a Worker building, then a Worker at
        // work; any other unit has its sprite cleared, and owners not tagged Unit keep their
        // current sprite.
        if (unitObject.tag == "Unit")
        {
            // feedback visual
            if (unitObject.GetComponent<UnitStatusScript>().isFighter && unitObject.GetComponent<UnitStatusScript>().isRetreating)
            {
                actionIcon.GetComponent<SpriteRenderer>().sprite = iconRetreating;
            } else if (unitObject.GetComponent<UnitStatusScript>().type == "Worker" && unitObject.GetComponent<UnitStatusScript>().action == "building")
            {
                actionIcon.GetComponent<SpriteRenderer>().sprite = iconBuilding;
            }
            else if (unitObject.GetComponent<UnitStatusScript>().type == "Worker" && unitObject.GetComponent<UnitStatusScript>().action == "work")
            {
                actionIcon.GetComponent<SpriteRenderer>().sprite = iconSteel;
            }
            else
            {
                actionIcon.GetComponent<SpriteRenderer>().sprite = null;
            }
        }
    }

    // HP

   

    public void hideHP()
    {
        // Hides the HP fill, the trailing red bar and their background together.
        if (HPisActive)
        {
            HPisActive = false;
            transform.Find("HP Bar").gameObject.SetActive(false);
            transform.Find("Red Bar").gameObject.SetActive(false);
            transform.Find("HP Background Bar").gameObject.SetActive(false);
        }
    }
    public void showHP()
    {
        if (!HPisActive)
        {
            HPisActive = true;
            transform.Find("HP Bar").gameObject.SetActive(true);
            transform.Find("Red Bar").gameObject.SetActive(true);
            transform.Find("HP Background Bar").gameObject.SetActive(true);
        }
    }

    // MP

    public void hideMP()
    {
        // The blue bar and its background toggle as a pair under the same flag guard.
        if (MPisActive)
        {
            MPisActive = false;
            transform.Find("Blue Background Bar").gameObject.SetActive(false);
            transform.Find("Blue Bar").gameObject.SetActive(false);
        }
    }
    public void showMP()
    {
        if (!MPisActive)
        {
            MPisActive = true;
            transform.Find("Blue Background Bar").gameObject.SetActive(true);
            transform.Find("Blue Bar").gameObject.SetActive(true);
        }
    }

    // Production

    public void hideProduction()
    {
        // The yellow production bar and its background use the same flag-guarded pattern.
        if (productionIsActive)
        {
            productionIsActive = false;
            transform.Find("Yellow Background Bar").gameObject.SetActive(false);
            transform.Find("Yellow Bar").gameObject.SetActive(false);
        }
    }
    public void showProduction()
    {
        if (!productionIsActive)
        {
            productionIsActive = true;
            transform.Find("Yellow Background Bar").gameObject.SetActive(true);
            transform.Find("Yellow Bar").gameObject.SetActive(true);
        }
    }
}
