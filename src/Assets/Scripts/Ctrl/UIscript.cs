/*
 * Drives the in-game HUD. Once Start has looked up the child buttons by name, it writes each
 * building's gold cost under its build button and tints the build buttons for expedition level 1.
 * Every 0.1 seconds, Update rebuilds a resource summary from the shared PlayerFactionScript. Other
 * code calls updateButtons to refill up to seven context buttons from whatever building or units
 * the PlayerController holds as selected. Other methods switch prospection bars, building-count
 * indicators and the last-stand bar on or off for each tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIscript : MonoBehaviour {

	/// <summary>
	/// Loop counter used by every loop in this class. Because it is a field, its value carries over
	/// between calls, and each loop sets it back to 0 before use.
	/// </summary>
	private int i;
	/// <summary>
	/// Faction whose resources, unit prefabs, upgrade flags, buildings and vision the HUD reads. It
	/// must be assigned before Start, which reads its building prefabs straight away.
	/// </summary>
	public PlayerFactionScript playerFaction;
	/// <summary>
	/// Source of the current selection, either one building or a list of units. updateButtons and
	/// the prospection methods read it.
	/// </summary>
	public PlayerController playerController;
	/// <summary>
	/// Label that Update overwrites with the resource summary.
	/// </summary>
	public Text text;
	/// <summary>
	/// Context buttons, filled by updateButtons in slot order. Each one needs an Image, a
	/// buttonScript and a Text on its first child.
	/// </summary>
	private Button button1;
	private Button button2;
	private Button button3;
	private Button button4;
	private Button button5;
	private Button button6;
	private Button button7;

	/// <summary>
	/// Build-menu buttons under the "buildingButtons" child. Only their Image colour is changed
	/// here, by moveToExpeditionLevel.
	/// </summary>
	private Button buttonPort;
	private Button buttonWorkshop;
	private Button buttonArmory;
	private Button buttonBlacksmith;
	private Button buttonRangersCamp;
	private Button buttonHeroAltar;
	private Button buttonTower;
	private Button buttonArcaneOrb;
	private Button buttonMine;
	private Button buttonCastle;

	/// <summary>
	/// Working string for the summary. It is rebuilt from scratch on each refresh.
	/// </summary>
	private string resourcesText;    
	/// <summary>
	/// Seconds gathered since the last summary refresh.
	/// </summary>
	private float resourcesUpdateInterval;

	public bool lastStandActive;

	public Image LastStandBar;

	// Use this for initialization
	void Start () {
		// transform.Find returns null for a missing child, so a renamed button makes the
		// GetComponent call that follows throw.
		button1 = transform.Find("Button1").GetComponent<Button>();
		button2 = transform.Find("Button2").GetComponent<Button>();
		button3 = transform.Find("Button3").GetComponent<Button>();
		button4 = transform.Find("Button4").GetComponent<Button>();
		button5 = transform.Find("Button5").GetComponent<Button>();
		button6 = transform.Find("Button6").GetComponent<Button>();
		button7 = transform.Find("Button7").GetComponent<Button>();

		// Each lookup searches "buildingButtons" again. Buttons are matched by name here, but by
		// child index in the cost and colour setup below.
		buttonPort = transform.Find("buildingButtons").Find("Port Button").GetComponent<Button>();
		buttonWorkshop = transform.Find("buildingButtons").Find("Workshop Button").GetComponent<Button>();
		buttonArmory = transform.Find("buildingButtons").Find("Armory Button").GetComponent<Button>();
		buttonBlacksmith = transform.Find("buildingButtons").Find("Blacksmith Button").GetComponent<Button>();
		buttonRangersCamp = transform.Find("buildingButtons").Find("Rangers Camp Button").GetComponent<Button>();
		buttonHeroAltar = transform.Find("buildingButtons").Find("Hero Altar Button").GetComponent<Button>();
		buttonTower = transform.Find("buildingButtons").Find("Tower Button").GetComponent<Button>();
		buttonArcaneOrb = transform.Find("buildingButtons").Find("Arcane Orb Button").GetComponent<Button>();
		buttonMine = transform.Find("buildingButtons").Find("Mine Button").GetComponent<Button>();
		buttonCastle = transform.Find("buildingButtons").Find("Castle Button").GetComponent<Button>();

		Transform b = transform.Find("buildingButtons");
		// The cost label is the second child (index 1) of each build button. Children 0 to 9 must
		// be in the order Port, Workshop, Armory, Blacksmith, Rangers Camp, Hero Altar, Tower,
		// Arcane Orb, Mine, Castle. For example, a Workshop prefab with goldCost 150 gives child 1
		// the label "150g ".
		b.GetChild(0).GetChild(1).GetComponent<Text>().text = playerFaction.PortObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(1).GetChild(1).GetComponent<Text>().text = playerFaction.WorkshopObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(2).GetChild(1).GetComponent<Text>().text = playerFaction.ArmoryObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(3).GetChild(1).GetComponent<Text>().text = playerFaction.BlacksmithObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(4).GetChild(1).GetComponent<Text>().text = playerFaction.RangersCampObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(5).GetChild(1).GetComponent<Text>().text = playerFaction.HeroAltarObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(6).GetChild(1).GetComponent<Text>().text = playerFaction.TowerObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(7).GetChild(1).GetComponent<Text>().text = playerFaction.ArcaneOrbObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(8).GetChild(1).GetComponent<Text>().text = playerFaction.MineObj.GetComponent<BuildingStatusScript>().goldCost + "g ";
		b.GetChild(9).GetChild(1).GetComponent<Text>().text = playerFaction.CastleObj.GetComponent<BuildingStatusScript>().goldCost + "g ";

		// All ten buttons start out grey, selected by index. The call below then recolours the
		// named buttons.
		b.GetChild(0).GetComponent<Image>().color = Color.gray;
		b.GetChild(1).GetComponent<Image>().color = Color.gray;
		b.GetChild(2).GetComponent<Image>().color = Color.gray;
		b.GetChild(3).GetComponent<Image>().color = Color.gray;
		b.GetChild(4).GetComponent<Image>().color = Color.gray;
		b.GetChild(5).GetComponent<Image>().color = Color.gray;
		b.GetChild(6).GetComponent<Image>().color = Color.gray;
		b.GetChild(7).GetComponent<Image>().color = Color.gray;
		b.GetChild(8).GetComponent<Image>().color = Color.gray;
		b.GetChild(9).GetComponent<Image>().color = Color.gray;
		
		// Sets the level-1 colours, so Port, Workshop, Armory and Tower end up white and the rest
		// stay grey.
		moveToExpeditionLevel(1);
	}

	// Update is called once per frame
	void Update () {
		// The timer is set back to 0 rather than reduced by 0.1, so any time past the threshold is
		// dropped. In effect the summary refreshes about ten times a second.
		resourcesUpdateInterval += Time.deltaTime;
		if(resourcesUpdateInterval > 0.1f){
			resourcesUpdateInterval = 0;
			// The XP target shown is 250 at level 1 and 500 at any other level. For example, level
			// 1 with 87.9 XP shows "(87/250)", because the cast truncates.
			if(playerFaction.expeditionLevel==1){
				resourcesText = "Expedition Lvl:" + playerFaction.expeditionLevel + " (" + (int) playerFaction.expeditionXP +"/250)  ";
			}else{
				resourcesText = "Expedition Lvl:" + playerFaction.expeditionLevel + " (" + (int) playerFaction.expeditionXP +"/500)  ";
			}
			resourcesText += "Armory Units:" + playerFaction.currentArmoryUnits+"/"+ playerFaction.maxArmoryUnits+"  ";
			// Only a zero or positive rate gets a "+" added by hand. A negative rate already
			// carries its own "-" from ToString, so a rate of -0.5 prints as "(-0.5)" rather than
			// "(+-0.5)".
			if(playerFaction.goldPerSecond()>=0){
				resourcesText += "Gold:" + ((int)playerFaction.gold) +"(+"+ playerFaction.goldPerSecond().ToString("0.0") +")  ";
			}else{
				resourcesText += "Gold:" + ((int)playerFaction.gold) +"("+ playerFaction.goldPerSecond().ToString("0.0") +")  ";
			}
			// Steel always gets a "+" prefix, whatever the sign of its rate. Edra shows the
			// faction's mithril value truncated to an int, with no rate.
			resourcesText += "Steel:" + ((int) playerFaction.steel) + "(+"+ playerFaction.steelPerSecond().ToString("0.0") +")" + "  "+ "Edra:" + ((int) playerFaction.mithril);
			text.text = resourcesText;
		}
	}

	public void updateButtons(){
		// Every slot is first reset to white and hidden. After that, only the branch for the
		// current selection turns slots back on, so old labels and tints never stay visible.
		button1.GetComponent<Image>().color = Color.white;
		button2.GetComponent<Image>().color = Color.white;
		button3.GetComponent<Image>().color = Color.white;
		button4.GetComponent<Image>().color = Color.white;
		button5.GetComponent<Image>().color = Color.white;
		button6.GetComponent<Image>().color = Color.white;
		button7.GetComponent<Image>().color = Color.white;

		button1.gameObject.SetActive(false);
		button2.gameObject.SetActive(false);
		button3.gameObject.SetActive(false);
		button4.gameObject.SetActive(false);
		button5.gameObject.SetActive(false);
		button6.gameObject.SetActive(false);
		button7.gameObject.SetActive(false);
		
		// A selected building takes priority over selected units. A building type that matches no
		// branch leaves every slot hidden.
		if(playerController.selectedBuilding != null){
			if(playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Port"){
				button1.gameObject.SetActive(true);
				// Shows the worker's gold cost and the number of workers this Port has bought so
				// far. For example, a cost of 50 with 3 bought gives "Buy Worker\n(50g) (3)".
				button1.transform.GetChild(0).GetComponent<Text>().text = "Buy Worker\n(" + playerFaction.WorkerObject.GetComponent<UnitStatusScript>().goldCost+ "g) (" + playerController.selectedBuilding.GetComponent<PortScript>().workersBought +")";
				// displayingObjectName tells the button's buttonScript which object it stands for.
				// Buttons that are not unit purchases get an empty string.
				button1.GetComponent<buttonScript>().displayingObjectName = "Worker";
				return;
			}else if(playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Workshop"){
				button1.gameObject.SetActive(true);
				// Both Workshop buttons show the same current enabledWorkerSlots value. The Mine
				// branch below does the same with mineScript.
				button1.transform.GetChild(0).GetComponent<Text>().text = "Increase workers\non Building\n(" + playerController.selectedBuilding.GetComponent<workshopScript>().enabledWorkerSlots+")";
				button1.GetComponent<buttonScript>().displayingObjectName = "";
				button2.gameObject.SetActive(true);
				button2.transform.GetChild(0).GetComponent<Text>().text = "Decrease workers\non Building\n(" + playerController.selectedBuilding.GetComponent<workshopScript>().enabledWorkerSlots+")";
				button2.GetComponent<buttonScript>().displayingObjectName = "";
				return;
			}else if(playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Mine"){
				button1.gameObject.SetActive(true);
				button1.transform.GetChild(0).GetComponent<Text>().text = "Increase workers\non Building\n(" + playerController.selectedBuilding.GetComponent<mineScript>().enabledWorkerSlots+")";
				button1.GetComponent<buttonScript>().displayingObjectName = "";
				button2.gameObject.SetActive(true);
				button2.transform.GetChild(0).GetComponent<Text>().text = "Decrease workers\non Building\n(" + playerController.selectedBuilding.GetComponent<mineScript>().enabledWorkerSlots+")";
				button2.GetComponent<buttonScript>().displayingObjectName = "";
				return;
			}else if(playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Armory"){
				button1.gameObject.SetActive(true);
				// The Armory fills all seven slots with unit purchases and shows their steel cost.
				// Slot order fixes which unit each button represents.
				button1.transform.GetChild(0).GetComponent<Text>().text = "Buy Guard\n(" + playerFaction.GuardObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button1.GetComponent<buttonScript>().displayingObjectName = "Recruit";
				button2.gameObject.SetActive(true);
				button2.transform.GetChild(0).GetComponent<Text>().text = "Buy Warrior\n(" + playerFaction.WarriorObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button2.GetComponent<buttonScript>().displayingObjectName = "Warrior";
				// A grey tint marks units whose prerequisite building is missing. Warrior and
				// Knight need a blacksmith, Marksman and Specialist a rangers camp, and Healer and
				// Mage an arcane orb. Only the colour changes here, and the button stays active.
				if(playerFaction.blacksmithExists==false){button2.GetComponent<Image>().color = Color.gray;}
				button3.gameObject.SetActive(true);
				button3.transform.GetChild(0).GetComponent<Text>().text = "Buy Knight\n(" + playerFaction.KnightObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button3.GetComponent<buttonScript>().displayingObjectName = "Knight";
				if(playerFaction.blacksmithExists==false){button3.GetComponent<Image>().color = Color.gray;}
				button4.gameObject.SetActive(true);
				button4.transform.GetChild(0).GetComponent<Text>().text = "Buy Marksman\n(" + playerFaction.MarksmanObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button4.GetComponent<buttonScript>().displayingObjectName = "Marksman";
				if(playerFaction.rangersCampExists==false){button4.GetComponent<Image>().color = Color.gray;}
				button5.gameObject.SetActive(true);
				button5.transform.GetChild(0).GetComponent<Text>().text = "Buy Specialist\n(" + playerFaction.SpecialistObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button5.GetComponent<buttonScript>().displayingObjectName = "Specialist";
				if(playerFaction.rangersCampExists==false){button5.GetComponent<Image>().color = Color.gray;}
				button6.gameObject.SetActive(true);
				button6.transform.GetChild(0).GetComponent<Text>().text = "Buy Healer\n(" + playerFaction.HealerObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button6.GetComponent<buttonScript>().displayingObjectName = "Healer";
				if(playerFaction.arcaneOrbExists==false){button6.GetComponent<Image>().color = Color.gray;}
				button7.gameObject.SetActive(true);
				button7.transform.GetChild(0).GetComponent<Text>().text = "Buy Mage\n(" + playerFaction.MageObject.GetComponent<UnitStatusScript>().steelCost + " steel)";
				button7.GetComponent<buttonScript>().displayingObjectName = "Mage";
				if(playerFaction.arcaneOrbExists==false){button7.GetComponent<Image>().color = Color.gray;}
				return;
			}else if (playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Blacksmith"){
				button1.gameObject.SetActive(true);
				// Each upgrade slot shows the edra price until the upgrade is unlocked, then shows
				// "(free)". Green marks an upgrade that is currently active. The same pattern
				// repeats for the Rangers Camp and Arcane Orb branches.
				if(playerFaction.warriorUpgradeUnlocked1==false){
					button1.transform.GetChild(0).GetComponent<Text>().text = "Warrior\nShield\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button1.transform.GetChild(0).GetComponent<Text>().text = "Warrior\nShield\n(free)";
				}
				button1.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.warriorUpgradeActive1==true){button1.GetComponent<Image>().color = Color.green;}
				button2.gameObject.SetActive(true);
				if(playerFaction.warriorUpgradeUnlocked2==false){
					button2.transform.GetChild(0).GetComponent<Text>().text = "Warrior\nEnchanted Amulet\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button2.transform.GetChild(0).GetComponent<Text>().text = "Warrior\nEnchanted Amulet\n(free)";
				}
				button2.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.warriorUpgradeActive2==true){button2.GetComponent<Image>().color = Color.green;}
				button3.gameObject.SetActive(true);
				if(playerFaction.knightUpgradeUnlocked1==false){
					button3.transform.GetChild(0).GetComponent<Text>().text = "Knight\nInspiring Banner\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button3.transform.GetChild(0).GetComponent<Text>().text = "Knight\nInspiring Banner\n(free)";
				}
				button3.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.knightUpgradeActive1==true){button3.GetComponent<Image>().color = Color.green;}
				button4.gameObject.SetActive(true);
				button4.gameObject.SetActive(true);
				if(playerFaction.knightUpgradeUnlocked2==false){
					button4.transform.GetChild(0).GetComponent<Text>().text = "Knight\nGuardian\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button4.transform.GetChild(0).GetComponent<Text>().text = "Knight\nGuardian\n(free)";
				}
				button4.GetComponent<buttonScript>().displayingObjectName = "";
				// This branch returns only when the last upgrade is active. Otherwise control runs
				// to the end of the if-chain, which has no further effect because the units branch
				// belongs to the outer if.
				if(playerFaction.knightUpgradeActive2==true){button4.GetComponent<Image>().color = Color.green;return;}
			}else if (playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Rangers Camp"){
				button1.gameObject.SetActive(true);
				if(playerFaction.marksmanUpgradeUnlocked1==false){
					button1.transform.GetChild(0).GetComponent<Text>().text = "Marksman\nBarrage\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button1.transform.GetChild(0).GetComponent<Text>().text = "Marksman\nBarrage\n(free)";
				}
				button1.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.marksmanUpgradeActive1==true){button1.GetComponent<Image>().color = Color.green;}
				button2.gameObject.SetActive(true);
				if(playerFaction.marksmanUpgradeUnlocked2==false){
					button2.transform.GetChild(0).GetComponent<Text>().text = "Marksman\nSpiked Hilt\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button2.transform.GetChild(0).GetComponent<Text>().text = "Marksman\nSpiked Hilt\n(free)";
				}
				button2.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.marksmanUpgradeActive2==true){button2.GetComponent<Image>().color = Color.green;}
				button3.gameObject.SetActive(true);
				if(playerFaction.specialistUpgradeUnlocked1==false){
					button3.transform.GetChild(0).GetComponent<Text>().text = "Specialist\nSkirmisher\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button3.transform.GetChild(0).GetComponent<Text>().text = "Specialist\nSkirmisher\n(free)";
				}
				button3.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.specialistUpgradeActive1==true){button3.GetComponent<Image>().color = Color.green;}
				button4.gameObject.SetActive(true);
				if(playerFaction.specialistUpgradeUnlocked2==false){
					button4.transform.GetChild(0).GetComponent<Text>().text = "Specialist\nTraps\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button4.transform.GetChild(0).GetComponent<Text>().text = "Specialist\nTraps\n(free)";
				}
				button4.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.specialistUpgradeActive2==true){button4.GetComponent<Image>().color = Color.green;return;}
			}else if (playerController.selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Arcane Orb"){
				button1.gameObject.SetActive(true);
				if(playerFaction.healerUpgradeUnlocked1==false){
					// Both healer slots read their own unlock and active flags, even though the
					// labels are the same.
					button1.transform.GetChild(0).GetComponent<Text>().text = "Healer\nNOT IMPLEMENTED\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button1.transform.GetChild(0).GetComponent<Text>().text = "Healer\nNOT IMPLEMENTED\n(free)";
				}
				button1.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.healerUpgradeActive1==true){button1.GetComponent<Image>().color = Color.green;}
				button2.gameObject.SetActive(true);
				if(playerFaction.healerUpgradeUnlocked2==false){
					button2.transform.GetChild(0).GetComponent<Text>().text = "Healer\nNOT IMPLEMENTED\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button2.transform.GetChild(0).GetComponent<Text>().text = "Healer\nNOT IMPLEMENTED\n(free)";
				}
				button2.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.healerUpgradeActive2==true){button2.GetComponent<Image>().color = Color.green;}
				button3.gameObject.SetActive(true);
				if(playerFaction.mageUpgradeUnlocked1==false){
					button3.transform.GetChild(0).GetComponent<Text>().text = "Mage\nPotion Of Intellect\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button3.transform.GetChild(0).GetComponent<Text>().text = "Mage\nPotion of Intellect\n(free)";
				}
				button3.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.mageUpgradeActive1==true){button3.GetComponent<Image>().color = Color.green;}
				button4.gameObject.SetActive(true);
				if(playerFaction.mageUpgradeUnlocked2==false){
					button4.transform.GetChild(0).GetComponent<Text>().text = "Mage\nPotion Of Wisdom\n(" + playerFaction.upgradeEdraCost + " edra)";
				}else{
					button4.transform.GetChild(0).GetComponent<Text>().text = "Mage\nPotion of Wisdom\n(free)";
				}
				button4.GetComponent<buttonScript>().displayingObjectName = "";
				if(playerFaction.mageUpgradeActive2==true){button4.GetComponent<Image>().color = Color.green;return;}
			}
		}else if(playerController.selectedUnits.Count!=0){
			// With no building selected but at least one unit selected, only a "Rally" slot is
			// shown. Its displayingObjectName keeps whatever value it was last given.
			button1.gameObject.SetActive(true);
			button1.transform.GetChild(0).GetComponent<Text>().text = "Rally";
		}
	}

	/// <summary>
	/// Shows prospection bars on every visible tile when the selection includes at least one unit
	/// of type "Prospector". Otherwise it changes nothing.
	/// </summary>
	public void showProspection(){
		bool pickProspection = false;
		for(i=0;i<playerController.selectedUnits.Count;i++){
			if(playerController.selectedUnits[i].GetComponent<UnitStatusScript>().type == "Prospector"){
				// Setting i to 99 ends the scan after the first prospector whenever 100 or fewer
				// units are selected. The flag alone decides the outcome.
				i = 99;
				pickProspection = true;
			}
		}
		if(pickProspection){
			// Tile i is taken to be child i of the scene object "Tiles", and its vision to be
			// tileVision[i]. A tile counts as visible when its vision is above zero.
			for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
				if(playerFaction.visionManager.tileVision[i]>0){
					// The faction is passed in so that each tile's overheader can work out its
					// prospection display.
					GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().enableProspectionBar(playerFaction);
				}
			}
		}
	}

	/// <summary>
	/// Clears the prospection bar on every tile, visible or not, so no bar shown earlier is left
	/// behind.
	/// </summary>
	public void hideProspection(){
		for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
			GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().disableProspectionBar();
		}
	}

	/// <summary>
	/// Counts the faction's buildings on each tile and shows the count on each visible tile.
	/// </summary>
	public void showMaxBuildings(){
		// One counter per tile, all starting at zero. The list is built again on every call.
		List<int> buildingsPerTile = new List<int>();
		for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
			buildingsPerTile.Add(0);
		}
		for(i=0;i<playerFaction.buildings.childCount;i++){
			// currentTile is 1-based, so it is shifted to a 0-based index. For example, two
			// buildings with currentTile 3 leave buildingsPerTile[2] at 2, and that count is shown
			// on child 2 of "Tiles". A currentTile of 0 or above numberOfTiles would fall outside
			// the list.
			buildingsPerTile[playerFaction.buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile-1] ++;
		}
		for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
			// Buildings are counted on every tile, but the count is displayed only where the
			// faction has vision.
			if(playerFaction.visionManager.tileVision[i]>0){
				GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().enableMaxBuildingsIndicator(buildingsPerTile[i]);
			}
		}
	}

	/// <summary>
	/// Hides the building-count indicator on every tile, whatever its vision.
	/// </summary>
	public void hideMaxBuildings(){
		for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
			GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().disableMaxBuildingsIndicator();
		}
	}

	/// <summary>
	/// Combines showProspection and hideProspection in one call. Bars appear on visible tiles when
	/// a prospector is selected, and are cleared from all tiles otherwise. That makes it suitable
	/// to call after any change of selection.
	/// </summary>
	public void updateInGameUI(){
		bool pickProspection = false;
		for(i=0;i<playerController.selectedUnits.Count;i++){
			if(playerController.selectedUnits[i].GetComponent<UnitStatusScript>().type == "Prospector"){
				i = 99;
				pickProspection = true;
			}
		}
		if(pickProspection){
			for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
				if(playerFaction.visionManager.tileVision[i]>0){
					GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().enableProspectionBar(playerFaction);
				}
			}
		}else{
			for(i=0;i<playerFaction.GameManager.Terrain.numberOfTiles;i++){
				GameObject.Find("Tiles").transform.GetChild(i).Find("TileOverheader").GetComponent<tileOverheaderScript>().disableProspectionBar();
			}
		}
	}

	/// <summary>
	/// Tints the ten build buttons according to which buildings are allowed at the given expedition
	/// level. Only the colour changes here.
	/// </summary>
	public void moveToExpeditionLevel(int level){
		// Level 1 allows Port, Workshop, Armory and Tower.
		if(level==1){
			buttonPort.GetComponent<Image>().color = Color.white;
			buttonWorkshop.GetComponent<Image>().color = Color.white;
			buttonArmory.GetComponent<Image>().color = Color.white;
			buttonBlacksmith.GetComponent<Image>().color = Color.gray;
			buttonRangersCamp.GetComponent<Image>().color = Color.gray;
			buttonHeroAltar.GetComponent<Image>().color = Color.gray;
			buttonTower.GetComponent<Image>().color = Color.white;
			buttonArcaneOrb.GetComponent<Image>().color = Color.gray;
			buttonMine.GetComponent<Image>().color = Color.gray;
			buttonCastle.GetComponent<Image>().color = Color.gray;
		}else if(level==2){
			buttonPort.GetComponent<Image>().color = Color.white;
			buttonWorkshop.GetComponent<Image>().color = Color.white;
			buttonArmory.GetComponent<Image>().color = Color.white;
			buttonBlacksmith.GetComponent<Image>().color = Color.white;
			buttonRangersCamp.GetComponent<Image>().color = Color.white;
			buttonHeroAltar.GetComponent<Image>().color = Color.white;
			buttonTower.GetComponent<Image>().color = Color.white;
			buttonArcaneOrb.GetComponent<Image>().color = Color.white;
			buttonMine.GetComponent<Image>().color = Color.gray;
			buttonCastle.GetComponent<Image>().color = Color.gray;
		}else{
			// Any other value, including 0 or a negative number, turns all ten buttons white.
			buttonPort.GetComponent<Image>().color = Color.white;
			buttonWorkshop.GetComponent<Image>().color = Color.white;
			buttonArmory.GetComponent<Image>().color = Color.white;
			buttonBlacksmith.GetComponent<Image>().color = Color.white;
			buttonRangersCamp.GetComponent<Image>().color = Color.white;
			buttonHeroAltar.GetComponent<Image>().color = Color.white;
			buttonTower.GetComponent<Image>().color = Color.white;
			buttonArcaneOrb.GetComponent<Image>().color = Color.white;
			buttonMine.GetComponent<Image>().color = Color.white;
			buttonCastle.GetComponent<Image>().color = Color.white;
		}
	}

	/// <summary>
	/// Finds the "LastStandBar" child by name on each call and shows it.
	/// </summary>
	public void showLastStand(){
		transform.Find("LastStandBar").gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides the same child. Finding it again on each call means these two methods do not depend on
	/// the LastStandBar field.
	/// </summary>
	public void hideLastStand(){
		transform.Find("LastStandBar").gameObject.SetActive(false);
	}

}
