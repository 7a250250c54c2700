/*
 * A tooltip panel that follows the mouse and shows a name, a cost and a description. setTexts
 * fills the three Text fields from a fixed list of unit and building names, reading costs from the
 * faction's unit and building objects. Start and Update then keep the panel pinned beside the
 * cursor every frame. isBuildingButton must be set before Start runs, which holds when it is
 * assigned right after Instantiate, as Start runs later.
 */
using UnityEngine;
using UnityEngine.UI;

public class descriptionBoxScript : MonoBehaviour
{
    /// <summary>
    /// Picks the side of the cursor: true puts the panel left of it (offset -82), false to the
    /// right (offset 84), and both raise it by 38.
    /// </summary>
    public bool isBuildingButton = true;
    public Text titleText, CostText, DescriptionText;
    private RectTransform canvasRectTransform;

    // Start is called before the first frame update
    void Start()
    {
        // The parent's x scale turns screen pixels into the parent's local units. For example,
        // mouse at (400, 300) with scale 2 and isBuildingButton false gives (200, 150) + (84, 38)
        // = (284, 188).
        canvasRectTransform = transform.parent.GetComponent<RectTransform>();
        if (isBuildingButton)
        {
            GetComponent<RectTransform>().anchoredPosition = Input.mousePosition / canvasRectTransform.localScale.x + new Vector3(-82, 38, 0);
        }
        else
        {
            GetComponent<RectTransform>().anchoredPosition = Input.mousePosition / canvasRectTransform.localScale.x + new Vector3(84, 38, 0);
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Same placement as Start, repeated every frame so the panel tracks the pointer.
        if (isBuildingButton)
        {
            GetComponent<RectTransform>().anchoredPosition = Input.mousePosition / canvasRectTransform.localScale.x + new Vector3(-82, 38, 0);
        }
        else
        {
            GetComponent<RectTransform>().anchoredPosition = Input.mousePosition / canvasRectTransform.localScale.x + new Vector3(84, 38, 0);
        }

    }

    /// <summary>
    /// The title is always set. If the name matches none of the branches, cost and description keep
    /// whatever the prefab holds. Matching is exact and case-sensitive.
    /// </summary>
    public void setTexts(string objectName, PlayerFactionScript playerFaction)
    {
        titleText.text = objectName;
        if (objectName == "Worker")
        {
            // Workers show only a gold cost with a "g" suffix. The other units below show only a
            // steel cost with "s".
            CostText.text = playerFaction.WorkerObject.GetComponent<UnitStatusScript>().goldCost + "g";
            DescriptionText.text = "Constructs new buildings.\nConverts gold to steel at workshops.\nCan be Trained into combat units.";
        }
        else if (objectName == "Guard")
        {
            CostText.text = playerFaction.GuardObject.GetComponent<UnitStatusScript>().steelCost + "s";
            DescriptionText.text = "Ranged Crossbow unit.\nCan go inside Towers.";
        }
        else if (objectName == "Warrior")
        {
            CostText.text = playerFaction.WarriorObject.GetComponent<UnitStatusScript>().steelCost + "s";
            DescriptionText.text = "Front line melee Fighter.\nCan be upgraded with Mithril equipment.";
        }
        else if (objectName == "Prospector")
        {
            CostText.text = playerFaction.ProspectorObject.GetComponent<UnitStatusScript>().steelCost + "s";
            DescriptionText.text = "Investigates terrain, increasing expedition level.\nEach tile can only be investigated once.";
        }
        else if (objectName == "Healer")
        {
            CostText.text = playerFaction.HealerObject.GetComponent<UnitStatusScript>().steelCost + "s";
            DescriptionText.text = "Heals damaged units.";
        }
        else if (objectName == "Port")
        {
            // Buildings show both costs, so goldCost 100 and steelCost 20 give "100g 20s".
            CostText.text = playerFaction.PortObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.PortObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Provides Gold Income.\nAllows purchasing of new workers.\nTrains prospectors.";

        }
        else if (objectName == "Workshop")
        {
            CostText.text = playerFaction.WorkshopObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.WorkshopObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Allows up to three workers to convert gold into steel.";

        }
        else if (objectName == "Armory")
        {
            CostText.text = playerFaction.ArmoryObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.ArmoryObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Trains up to three workers into Guards or Warriors.";
        }
        else if (objectName == "Blacksmith")
        {
            CostText.text = playerFaction.BlacksmithObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.BlacksmithObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Allows the training of Warriors at the Armory.\nProduces Mithril Weapons and Armor for Warriors.";
        }
        else if (objectName == "Rangers Camp")
        {
            CostText.text = playerFaction.RangersCampObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.RangersCampObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Reduces upkeep cost of units.\nIncreases out of combat health regeneration of units.";
        }
        else if (objectName == "Tower")
        {
            CostText.text = playerFaction.TowerObj.GetComponent<BuildingStatusScript>().goldCost + "g " + playerFaction.TowerObj.GetComponent<BuildingStatusScript>().steelCost + "s";
            DescriptionText.text = "Holds up to two guards.\nGuards inside a tower have increased range.";
        }
    }
}
