/*
 * Turns the player's mouse and keyboard input into game actions every frame: time controls, camera
 * movement, tile highlighting, unit and building selection, move and work orders, and building
 * placement. Update is the single entry point and calls the private helpers; most of its handling
 * runs only while currentCam is false (the overview view), and Tab switches views. Selection lives
 * in selectedUnits and selectedBuilding, while placement lives in menuState plus the
 * currentSchematic preview. highlightBuilding enters placing mode; placeBuilding or a right click
 * leaves it. Tiles are 1-based numbers read from the terrain tilemap, so tile arrays are indexed
 * with the number minus one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

//This class is specific to the player faction
public class PlayerController : MonoBehaviour {

    /// <summary>
    /// Shared loop counter used by Update, unselectUnits, ToggleRallyUnits and placeBuilding. A
    /// loop over i must not call another method of this class that also loops over i, or the outer
    /// loop's position is overwritten.
    /// </summary>
    private int i;
    private int j;

    /// <summary>
    /// Units currently selected by the player. Filled only by selectUnits, emptied only by
    /// unselectUnits, and read for move orders, work orders and rally toggling.
    /// </summary>
    public List<GameObject> selectedUnits = new List<GameObject>();
    public PlayerFactionScript playerFaction;
    public Camera playerCam;

    /// <summary>
    /// On-screen drag rectangle. It is active only between a left press with no UI element selected
    /// and the matching release.
    /// </summary>
    public RectTransform selectionBox;
    /// <summary>
    /// Screen-pixel mouse position where the current drag began. Both the live box and the final
    /// selection test measure from it.
    /// </summary>
    Vector2 selectBoxStart;

    public GameObject UnitsObj;
    /// <summary>
    /// The numbers are assigned by highlightBuilding in this order: 1 Port, 2 Workshop, 3 Armory, 4
    /// Rangers Camp, 5 Hero Altar, 6 Blacksmith, 7 Tower, 8 Arcane Orb, 9 Mine, 10 Castle. Update's
    /// left-click branch reads them back in the same order.
    /// </summary>
    public int menuState = 0; //0 is default, 1 to 10 is placing the matching building
    /// <summary>
    /// At most one building is selected at a time, and only when no units are selected. selectUnits
    /// and unselectUnits keep the two mutually exclusive.
    /// </summary>
    public GameObject selectedBuilding;

    //If the camera is currently in first or third person
    public bool currentCam;
    /// <summary>
    /// False means the overview camera, which is the state where Update handles selection, orders,
    /// placement and camera scrolling.
    /// </summary>
    public GameObject Hero;
    /// <summary>
    /// Transform moved directly by moveCamera, using unscaled time.
    /// </summary>
    public Transform overviewCamTrans;

    public Text warnings;

    public GameObject PortScheme;
    public GameObject WorkshopScheme;
    public GameObject ArmoryScheme;
    public GameObject HeroAltarScheme;
    public GameObject BlacksmithScheme;
    public GameObject TowerScheme;
    public GameObject ArcaneOrbScheme;
    public GameObject RangersCampScheme;
    public GameObject CastleScheme;
    public GameObject MineScheme;

    /// <summary>
    /// 1-based number of the tile whose border particles are showing. Zero means no tile is
    /// highlighted, so it must be reset to 0 whenever the particles are hidden, as the Tab handler
    /// does.
    /// </summary>
    private int currentHighlightedTile = 0;
    /// <summary>
    /// Shared raycast result for the hover and click tests in Update. The right-click block,
    /// highlightBuilding and placeBuilding declare their own local hit instead.
    /// </summary>
    private RaycastHit hit;
    private bool unitFound;
    /// <summary>
    /// Preview object instantiated as a child of this transform while menuState is non-zero. It is
    /// destroyed whenever placing mode ends or another building is highlighted.
    /// </summary>
    private GameObject currentSchematic;
    /// <summary>
    /// Scaled seconds accumulated since the FPS text was last refreshed.
    /// </summary>
    private float DEBUGFPS;
    public Text DEBUGFPSCOUNTER;
    public GameObject cubeeee;
    /// <summary>
    /// World units per second. moveCamera multiplies it by unscaled delta time, so scrolling keeps
    /// working while paused or fast-forwarded.
    /// </summary>
    private float overviewCameraSpeed = 150;
    /// <summary>
    /// Unscaled seconds since the last single-click selection. It starts at 5 so the first click
    /// counts as a single click. A second click on a unit within 0.5 seconds selects every unit of
    /// that type on that tile.
    /// </summary>
    public float lastSingleSelect = 5f;

    // Use this for initialization
    void Start () {
        // Needs a scene object named "GameManager" and a child of this object named "UI". Without
        // either, the lookup fails at start.
        GameObject.Find("GameManager").GetComponent<GameManagerScript>().playerUI = transform.Find("UI").GetComponent<UIscript>();
    }
	
	// Update is called once per frame
	void Update () {

        //temporary //move low level units to tile 1
        if (Input.GetKeyDown("k"))
        {
            // Debug key: sends every non-hero fighter under UnitsObj to tile 1. The local j hides
            // the field of the same name.
            for (var j = 0; j < UnitsObj.transform.childCount; j++)
            {
                if (UnitsObj.transform.GetChild(j).GetComponent<UnitStatusScript>().isHero == false && UnitsObj.transform.GetChild(j).GetComponent<UnitStatusScript>().isFighter == true)
                {
                    UnitsObj.transform.GetChild(j).GetComponent<UnitStatusScript>().moveToTile(1);
                }
            }
        }

        //Pause
        if (Input.GetKeyDown("p"))
        {
            // Toggles between paused (0) and normal speed (1). A fast-forwarded game at 4 is
            // paused too, but it resumes at 1.
            if (Time.timeScale != 0)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        //fast forward
        if (Input.GetKeyDown("o"))
        {
            // Only normal speed switches to 4. Any other scale, including a paused 0, goes to 1,
            // so this key also unpauses.
            if (Time.timeScale == 1)
            {
                Time.timeScale = 4;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        // Counting stops once the value reaches 0.6. That is past the 0.5 double-click window, so
        // the float cannot grow without bound. Unscaled time keeps double clicks working while
        // paused.
        if (lastSingleSelect < 0.6f) lastSingleSelect += Time.unscaledDeltaTime;

        // Refreshes the readout roughly twice per scaled second. It shows the rate of that one
        // frame (1 / deltaTime), not an average. When timeScale is 0 the accumulator does not
        // advance, so the readout freezes.
        DEBUGFPS += Time.deltaTime;
        if (DEBUGFPS > 0.5f)
        {
            DEBUGFPS -= 0.5f;
            DEBUGFPSCOUNTER.text = (1 / Time.deltaTime).ToString();
        }
        
        // Hover highlighting, scrolling, selection, orders and placement all live inside this
        // overview-only block. Only the time keys and Tab work in the hero view.
        if (currentCam == false)
        {
            //Tile highlighting
            if (Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hit, 1000f, LayerMask.GetMask("Terrain")))
            {
                // The tilemap is indexed [z, x] by truncating the hit point to whole world units.
                // Example: a hit at x 12.7, z 40.2 reads tilemap[40, 12].
                int tileNumHit = playerFaction.GameManager.Terrain.tilemap[(int)hit.point.z, (int)hit.point.x];

                // Particles are only touched when the hovered tile changes, so steady hovering
                // does not restart them every frame.
                if (tileNumHit != currentHighlightedTile)
                {
                    // Hides the previous tile's border particles before a new tile is lit or the
                    // highlight is cleared.
                    if (currentHighlightedTile != 0)
                    {
                        for (i = 0; i < playerFaction.GameManager.Terrain.tiles[currentHighlightedTile - 1].GetComponent<TileScript>().borderSelectionParticles.Count; i++)
                        {
                            playerFaction.GameManager.Terrain.tiles[currentHighlightedTile - 1].GetComponent<TileScript>().borderSelectionParticles[i].SetActive(false);
                        }
                    }

                    // Values above numberOfTiles are treated as no tile. The old highlight is
                    // already hidden, and currentHighlightedTile drops to 0 in the else branch.
                    if (tileNumHit <= playerFaction.GameManager.Terrain.numberOfTiles)
                    {
                        for (i = 0; i < playerFaction.GameManager.Terrain.tiles[tileNumHit - 1].GetComponent<TileScript>().borderSelectionParticles.Count; i++)
                        {
                            GameObject borderParticleObj = playerFaction.GameManager.Terrain.tiles[tileNumHit - 1].GetComponent<TileScript>().borderSelectionParticles[i];

                            // Lifts each border particle to the tile's height times 600 and keeps
                            // its x and z. The particle system is then rewound and replayed so the
                            // effect starts fresh.
                            borderParticleObj.transform.position = new Vector3(borderParticleObj.transform.position.x, playerFaction.GameManager.Terrain.tiles[tileNumHit - 1].GetComponent<TileScript>().height * 600, borderParticleObj.transform.position.z);
                            borderParticleObj.GetComponent<ParticleSystem>().time = 0;
                            borderParticleObj.GetComponent<ParticleSystem>().Play();
                            // borderSelectionParticlesRotation is a parallel list to
                            // borderSelectionParticles: entry i holds the yaw for particle i.
                            borderParticleObj.transform.rotation = Quaternion.Euler(0, playerFaction.GameManager.Terrain.tiles[tileNumHit - 1].GetComponent<TileScript>().borderSelectionParticlesRotation[i], 0);

                            borderParticleObj.SetActive(true);
                        }

                        currentHighlightedTile = tileNumHit;
                    }
                    else
                    {
                        currentHighlightedTile = 0;
                    }
                }
            }

            //WASD camera movement
            if (Input.GetKey("w") || Input.GetKey("s") || Input.GetKey("a") || Input.GetKey("d"))
            {
                // Shift plus W, A, S or D is a building hotkey (see the LeftShift block below), so
                // those keys only scroll when Shift is not held.
                if (!(Input.GetKey(KeyCode.LeftShift)))
                {
                    if (Input.GetKey("w"))
                    {
                        moveCamera("up");
                    }
                    if (Input.GetKey("s"))
                    {
                        moveCamera("down");
                    }
                    if (Input.GetKey("a"))
                    {
                        moveCamera("left");
                    }
                    if (Input.GetKey("d"))
                    {
                        moveCamera("right");
                    }
                }
            }

            //camera scrolling near edges of screen
            if (Input.mousePosition.x < Screen.width * 0.02f)
            {
                // Edge scrolling triggers inside the outer 2% of the screen. On a 1920-pixel-wide
                // screen that is x below 38.4 or above 1881.6. It adds to keyboard scrolling, so a
                // held key plus the matching edge moves the camera twice in one frame.
                moveCamera("left");
            }
            else if (Input.mousePosition.x > Screen.width * 0.98f)
            {
                moveCamera("right");
            }

            if (Input.mousePosition.y < Screen.height * 0.02f)
            {
                moveCamera("down");
            }
            else if (Input.mousePosition.y > Screen.height * 0.98f)
            {
                moveCamera("up");
            }

            //Instant Rally
            if (Input.GetKeyDown("r"))
            {
                // R does the same as Button1 when units are selected: rally or unrally the
                // selection.
                ToggleRallyUnits();
            }

            //If LMT is pressed and a button is not selected, then place a building
            if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject == null)
            {
                // A plain left click while placing tries to build the building matching menuState.
                // placeBuilding leaves menuState unchanged when the spot is rejected, so the
                // player can click again.
                if (menuState == 1)
                {
                    placeBuilding("Port");
                }
                else if (menuState == 2)
                {
                    placeBuilding("Workshop");
                }
                else if (menuState == 3)
                {
                    placeBuilding("Armory");
                }
                else if (menuState == 4)
                {
                    placeBuilding("Rangers Camp");
                }
                else if (menuState == 5)
                {
                    placeBuilding("Hero Altar");
                }
                else if (menuState == 6)
                {
                    placeBuilding("Blacksmith");
                }
                else if (menuState == 7)
                {
                    placeBuilding("Tower");
                }
                else if (menuState == 8)
                {
                    placeBuilding("Arcane Orb");
                }
                else if (menuState == 9)
                {
                    placeBuilding("Mine");
                }
                else if (menuState == 10)
                {
                    placeBuilding("Castle");
                }
            }
            //If button clicked, determine what it does
            else if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject != null)
            {
                //Buttons for buildings
                if (EventSystem.current.currentSelectedGameObject.name == "Button1"
                    || EventSystem.current.currentSelectedGameObject.name == "Button2"
                    || EventSystem.current.currentSelectedGameObject.name == "Button3"
                    || EventSystem.current.currentSelectedGameObject.name == "Button4"
                    || EventSystem.current.currentSelectedGameObject.name == "Button5"
                    || EventSystem.current.currentSelectedGameObject.name == "Button6"
                    || EventSystem.current.currentSelectedGameObject.name == "Button7")
                {
                    // The seven generic buttons mean different things depending on the selection.
                    // With units selected, only Button1 acts (rally toggle). With a building
                    // selected, the button name is passed to that building's own script.
                    if (selectedUnits.Count > 0)
                    {
                        if (EventSystem.current.currentSelectedGameObject.name == "Button1")
                        {
                            ToggleRallyUnits();
                        }
                    }
                    else if (selectedBuilding != null)
                    {
                        playerClickedButton();
                    }
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Port Button")
                {
                    // Building buttons only enter placing mode through highlightBuilding. The
                    // actual placement happens on a later left click over the terrain.
                    highlightBuilding("Port");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Workshop Button")
                {
                    highlightBuilding("Workshop");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Armory Button")
                {
                    highlightBuilding("Armory");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Blacksmith Button")
                {
                    highlightBuilding("Blacksmith");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Rangers Camp Button")
                {
                    highlightBuilding("Rangers Camp");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Hero Altar Button")
                {
                    highlightBuilding("Hero Altar");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Tower Button")
                {
                    highlightBuilding("Tower");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Arcane Orb Button")
                {
                    highlightBuilding("Arcane Orb");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Mine Button")
                {
                    highlightBuilding("Mine");
                }
                else if (EventSystem.current.currentSelectedGameObject.name == "Castle Button")
                {
                    highlightBuilding("Castle");
                }
            }


            //LMT has been pressed down
            if (menuState == 0)
            {
                // The drag box only starts when the click is not on a UI element and no building
                // is being placed.
                if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject == null)
                {
                    selectBoxStart = Input.mousePosition;
                    selectionBox.gameObject.SetActive(true);
                }

                //LMB is being held
                if (Input.GetMouseButton(0))
                {
                    // Width and height stay signed so a drag up or to the left also works. The
                    // size uses absolute values, and the centre is start plus half the signed
                    // extent.
                    float selectBoxWidth = Input.mousePosition.x - selectBoxStart.x;
                    float selectBoxHeight = Input.mousePosition.y - selectBoxStart.y;

                    // Divides by the parent's x scale to turn screen pixels into canvas units.
                    // Example: at scale 0.5, a 100-pixel drag gives a sizeDelta of 200.
                    selectionBox.sizeDelta = new Vector2(Mathf.Abs(selectBoxWidth), Mathf.Abs(selectBoxHeight)) / selectionBox.transform.parent.GetComponent<RectTransform>().localScale.x;
                    selectionBox.anchoredPosition = (selectBoxStart + new Vector2(selectBoxWidth / 2, selectBoxHeight / 2)) / selectionBox.transform.parent.GetComponent<RectTransform>().localScale.x;
                }

                //LMB up
                if (Input.GetMouseButtonUp(0) && selectionBox.gameObject.activeSelf == true)
                {
                    // The guard on activeSelf ensures a release only selects when the press
                    // started a box, not when it landed on a UI element.
                    selectionBox.gameObject.SetActive(false);

                    float selectBoxWidth = Input.mousePosition.x - selectBoxStart.x;
                    float selectBoxHeight = Input.mousePosition.y - selectBoxStart.y;

                    List<GameObject> selectionTargets = new List<GameObject>();

                    // A release within 10 pixels of the start on both axes is a click, handled by
                    // a raycast rather than by the box test.
                    if (selectBoxWidth > -10 && selectBoxWidth < 10 && selectBoxHeight > -10 && selectBoxHeight < 10)
                    {
                        if (Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hit, 1000f, LayerMask.GetMask("Unit", "Building")))
                        {
                            // A building click, or a click after the double-click window, selects
                            // just the hit object and restarts the timer. Otherwise the hit must
                            // be a unit, and every unit under UnitsObj with the same type and
                            // currentTile is gathered.
                            if (lastSingleSelect > 0.5f || hit.transform.tag == "Building")
                            {
                                selectionTargets.Add(hit.transform.gameObject);

                                lastSingleSelect = 0;
                            }
                            else
                            {
                                for (i = 0; i < UnitsObj.transform.childCount; i++)
                                {
                                    if (UnitsObj.transform.GetChild(i).GetComponent<UnitStatusScript>().type == hit.transform.GetComponent<UnitStatusScript>().type &&
                                        UnitsObj.transform.GetChild(i).GetComponent<UnitStatusScript>().currentTile == hit.transform.GetComponent<UnitStatusScript>().currentTile)
                                    {
                                        selectionTargets.Add(UnitsObj.transform.GetChild(i).gameObject);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The box is rebuilt in raw screen pixels, without the canvas scale,
                        // because it is compared against WorldToScreenPoint results, which are in
                        // pixels. The box is already hidden, so its look does not change.
                        selectionBox.sizeDelta = new Vector2(Mathf.Abs(selectBoxWidth), Mathf.Abs(selectBoxHeight));
                        selectionBox.anchoredPosition = selectBoxStart + new Vector2(selectBoxWidth / 2, selectBoxHeight / 2);

                        Vector2 boxMin = selectionBox.anchoredPosition - (selectionBox.sizeDelta / 2);
                        Vector2 boxMax = selectionBox.anchoredPosition + (selectionBox.sizeDelta / 2);

                        for (i = 0; i < UnitsObj.transform.childCount; i++)
                        {
                            Vector3 currentUnitPos2d = playerCam.WorldToScreenPoint(UnitsObj.transform.GetChild(i).transform.position);

                            // The bounds test is strict, and only units flagged isFighter can be
                            // box-selected.
                            if (currentUnitPos2d.x > boxMin.x && currentUnitPos2d.x < boxMax.x && currentUnitPos2d.y > boxMin.y && currentUnitPos2d.y < boxMax.y && UnitsObj.transform.GetChild(i).GetComponent<UnitStatusScript>().isFighter)
                            {
                                selectionTargets.Add(UnitsObj.transform.GetChild(i).gameObject);
                            }
                        }

                    }

                    // An empty click or empty box leaves the current selection untouched instead
                    // of clearing it.
                    if (selectionTargets.Count > 0)
                    {
                        selectUnits(selectionTargets);
                    }
                }

                //RMB
                if (Input.GetMouseButtonDown(1))
                {
                    RaycastHit hit;

                    // Right clicks are only handled here while menuState is 0. In placing mode the
                    // later block cancels placement instead, and because it resets menuState after
                    // this check, the same click never also issues an order.
                    if (Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hit, 10000f, LayerMask.GetMask("Terrain", "Building")))
                    {
                        if (hit.transform.tag == "Terrain")
                        {
                            int tileNumHit = playerFaction.GameManager.Terrain.tilemap[(int)hit.point.z, (int)hit.point.x];

                            // Every selected unit receives the tile move order, whatever its type.
                            // An out-of-range tile number does nothing.
                            if (tileNumHit <= playerFaction.GameManager.Terrain.numberOfTiles)
                            {
                                for (i = 0; i < selectedUnits.Count; i++)
                                {
                                    selectedUnits[i].GetComponent<UnitStatusScript>().moveToTile(tileNumHit);
                                }
                            }
                        }
                        else if (hit.transform.tag == "Building")
                        {
                            int numWorkersNeeded = 0;
                            float closestWorkerDist = 99999;
                            int closestWorkerIndex = -1;
                            // A building under construction takes up to 3 workers in total.
                            // Example: with 1 already on it, numWorkersNeeded is 2, so the
                            // nearest-worker search runs twice. At 3 or more the loop body never
                            // runs.
                            if (hit.transform.GetComponent<BuildingStatusScript>().status == "construction")
                            {
                                numWorkersNeeded = 3 - hit.transform.GetComponent<BuildingStatusScript>().workersOnBuilding.Count;

                                for (i = 0; i < numWorkersNeeded; i++)
                                {
                                    // Each pass resets the search and picks the selected worker
                                    // closest to the building, skipping any worker whose target is
                                    // already this building.
                                    closestWorkerDist = 99999;
                                    closestWorkerIndex = -1;

                                    for (int j = 0; j < selectedUnits.Count; j++)
                                    {
                                        if (selectedUnits[j].GetComponent<UnitStatusScript>().type == "Worker" &&
                                            selectedUnits[j].GetComponent<UnitStatusScript>().target != hit.transform.gameObject &&
                                            closestWorkerDist > Vector3.Distance(hit.transform.position, selectedUnits[j].transform.position))
                                        {
                                            closestWorkerDist = Vector3.Distance(hit.transform.position, selectedUnits[j].transform.position);
                                            closestWorkerIndex = j;
                                        }
                                    }

                                    if (closestWorkerIndex != -1)
                                    {
                                        selectedUnits[closestWorkerIndex].GetComponent<WorkerScript>().buildOrder(hit.transform.gameObject);
                                    }
                                }
                            }
                            else if (hit.transform.GetComponent<BuildingStatusScript>().buildingType == "Workshop")
                            {
                                // A finished workshop gets up to 3 workers through the same
                                // nearest-first search, but they receive workOrder instead of
                                // buildOrder.
                                numWorkersNeeded = 3 - hit.transform.GetComponent<BuildingStatusScript>().workersOnBuilding.Count;

                                for (i = 0; i < numWorkersNeeded; i++)
                                {
                                    closestWorkerDist = 99999;
                                    closestWorkerIndex = -1;

                                    for (int j = 0; j < selectedUnits.Count; j++)
                                    {
                                        if (selectedUnits[j].GetComponent<UnitStatusScript>().type == "Worker" &&
                                            selectedUnits[j].GetComponent<UnitStatusScript>().target != hit.transform.gameObject &&
                                            closestWorkerDist > Vector3.Distance(hit.transform.position, selectedUnits[j].transform.position))
                                        {
                                            closestWorkerDist = Vector3.Distance(hit.transform.position, selectedUnits[j].transform.position);
                                            closestWorkerIndex = j;
                                        }
                                    }

                                    if (closestWorkerIndex != -1)
                                    {
                                        selectedUnits[closestWorkerIndex].GetComponent<WorkerScript>().workOrder(hit.transform.gameObject);
                                    }
                                }

                                // Every selected unit that is not a worker is handed the workshop
                                // through RevertToWorkerOrder.
                                for (int j = 0; j < selectedUnits.Count; j++)
                                {
                                    if (selectedUnits[j].GetComponent<UnitStatusScript>().type != "Worker")
                                    {
                                        selectedUnits[j].GetComponent<UnitStatusScript>().RevertToWorkerOrder(hit.transform.gameObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Shift hotkeys for placing mode: Q Port, W Workshop, E Armory, A Rangers Camp, S Hero
            // Altar, D Blacksmith, F Tower, Z Arcane Orb, X Mine, C Castle.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (Input.GetKeyDown("q"))
                {
                    highlightBuilding("Port");
                }
                if (Input.GetKeyDown("w"))
                {
                    highlightBuilding("Workshop");
                }
                if (Input.GetKeyDown("e"))
                {
                    highlightBuilding("Armory");
                }
                if (Input.GetKeyDown("a"))
                {
                    highlightBuilding("Rangers Camp");
                }
                if (Input.GetKeyDown("s"))
                {
                    highlightBuilding("Hero Altar");
                }
                if (Input.GetKeyDown("d"))
                {
                    highlightBuilding("Blacksmith");
                }
                if (Input.GetKeyDown("f"))
                {
                    highlightBuilding("Tower");
                }
                if (Input.GetKeyDown("z"))
                {
                    highlightBuilding("Arcane Orb");
                }
                if (Input.GetKeyDown("x"))
                {
                    highlightBuilding("Mine");
                }
                if (Input.GetKeyDown("c"))
                {
                    highlightBuilding("Castle");
                }
            }

            //RMB in placing mode will exit placing mode
            if (Input.GetMouseButtonDown(1) && menuState > 0)
            {
                // Right click in placing mode drops the preview and hides the building-count
                // display without placing anything.
                menuState = 0;
                Destroy(currentSchematic);

                transform.Find("UI").GetComponent<UIscript>().hideMaxBuildings();
            }
        }

        //TAB has been perssed. Switch to hero and switch to overview cams
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            // Tab is handled in both views. On release it cancels placement, clears the selection
            // and flips currentCam.
            menuState = 0;
            Destroy(currentSchematic);

            unselectUnits();    //Deselect units
            currentCam = !currentCam;

            // Hover highlighting only runs in the overview, so the lit tile's particles are hidden
            // here; otherwise they would stay on in the hero view.
            if (currentHighlightedTile != 0)
            {
                for (i = 0; i < playerFaction.GameManager.Terrain.tiles[currentHighlightedTile - 1].GetComponent<TileScript>().borderSelectionParticles.Count; i++)
                {
                    playerFaction.GameManager.Terrain.tiles[currentHighlightedTile - 1].GetComponent<TileScript>().borderSelectionParticles[i].SetActive(false);
                }
            }
            currentHighlightedTile = 0;

            // True after the flip means hero view: the camera follows the hero and the building
            // buttons are hidden. False restores the overview camera and the buttons.
            if (currentCam)
            {
                playerCam.GetComponent<CameraControllerScript>().switchToHero();

                transform.Find("UI").Find("buildingButtons").gameObject.SetActive(false);
            }
            else
            {
                playerCam.GetComponent<CameraControllerScript>().switchToOverview();

                transform.Find("UI").Find("buildingButtons").gameObject.SetActive(true);
            }

            transform.Find("UI").GetComponent<UIscript>().hideMaxBuildings();
            transform.Find("UI").GetComponent<UIscript>().updateButtons();
        }
    }

    /// <summary>
    /// Forwards the name of the clicked UI button to the script that matches the selected
    /// building's type. Types without a branch here, such as Tower, Hero Altar and Castle, only log
    /// a message. The caller guarantees selectedBuilding is not null.
    /// </summary>
    void playerClickedButton()
    {
        if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Port")
        {
            selectedBuilding.GetComponent<PortScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Workshop")
        {
            selectedBuilding.GetComponent<workshopScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Mine")
        {
            selectedBuilding.GetComponent<mineScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Armory")
        {
            selectedBuilding.GetComponent<armoryScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Blacksmith")
        {
            selectedBuilding.GetComponent<blacksmithScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Rangers Camp")
        {
            selectedBuilding.GetComponent<rangersCampScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else if (selectedBuilding.GetComponent<BuildingStatusScript>().buildingType == "Arcane Orb")
        {
            selectedBuilding.GetComponent<ArcaneOrbScript>().ButtonPressed(EventSystem.current.currentSelectedGameObject.name);
        }
        else
        {
            UnityEngine.Debug.Log("playerClickedButton() in playerControllerScript not set for this building");
        }
    }

    /// <summary>
    /// Applies a new selection. Units of the player's faction that are selectable are added. A
    /// building replaces everything. The UI is then refreshed for the result.
    /// </summary>
    void selectUnits(List<GameObject> selectionTargets)
    {
        // The loop uses its own index b because unselectUnits, called inside it, rewrites the
        // shared field i.
        var resetUnitsSelection = false; //Clear the current selected units if new units are being selected
        
        for (int b = 0; b < selectionTargets.Count; b++)
        {
            if (selectionTargets[b].tag == "Unit")
            {
                // The first selectable unit clears the old selection once. That unit may belong to
                // another faction: it then causes the clear but is not added by the next check.
                if (selectionTargets[b].GetComponent<UnitStatusScript>().isSelectable == true && resetUnitsSelection == false)
                {
                    unselectUnits();
                    resetUnitsSelection = true;
                }

                if (selectionTargets[b].GetComponent<UnitStatusScript>().faction == playerFaction.gameObject && selectionTargets[b].GetComponent<UnitStatusScript>().isSelectable == true)
                {
                    selectedUnits.Add(selectionTargets[b]);
                    selectionTargets[b].GetComponent<UnitStatusScript>().selectionProjector.enabled = true;
                }

            }
            else if (selectionTargets[b].tag == "Building")
            {
                // A building drops every selected unit and any earlier building, so at most one
                // building ends up selected.
                unselectUnits();
                selectedBuilding = selectionTargets[b];

                selectionTargets[b].GetComponent<BuildingStatusScript>().selectionProjector.enabled = true;
            }
        }

        // Refreshes the buttons and the prospection display whether or not anything was actually
        // added.
        transform.Find("UI").GetComponent<UIscript>().updateButtons();
        transform.Find("UI").GetComponent<UIscript>().showProspection();
    }

    //Unselect all units
    void unselectUnits()
    {
        // Turns off every selection projector before clearing the list, so no unit keeps its
        // circle after leaving the selection.
        for (i = 0; i < selectedUnits.Count; i++)
        {
            selectedUnits[i].GetComponent<UnitStatusScript>().selectionProjector.enabled = false; //Projector for a circle around their feet
        }
        selectedUnits.Clear();

        if (selectedBuilding != null)
        {
            selectedBuilding.GetComponent<BuildingStatusScript>().selectionProjector.enabled = false;
        }
        selectedBuilding = null;

        transform.Find("UI").GetComponent<UIscript>().hideProspection();
    }
    
    /// <summary>
    /// Toggles the selection's rally state. The selection counts as rallied only if every selected
    /// unit is. An empty selection counts as all rallied, and its unrally loop does nothing.
    /// </summary>
    void ToggleRallyUnits()
    {
        //Determine if all selected units are rallied
        bool allRallied = true;

        for (i = 0; i < selectedUnits.Count; i++)
        {
            if (selectedUnits[i].GetComponent<UnitStatusScript>().isRallied == false)
            {
                allRallied = false;
                break;
            }
        }

        // Heroes are checked above but never rallied below. A selection holding an unrallied hero
        // therefore always takes the rally branch.
        if (allRallied)
        {
            for (i = 0; i < selectedUnits.Count; i++)
            {
                selectedUnits[i].GetComponent<UnitStatusScript>().unrally();
            }
        }
        else
        {
            // Rallies every non-hero, including those already rallied. Example: two rallied
            // fighters plus one unrallied fighter all get rally() called.
            for (i = 0; i < selectedUnits.Count; i++)
            {
                if (!selectedUnits[i].GetComponent<UnitStatusScript>().isHero)
                {
                    selectedUnits[i].GetComponent<UnitStatusScript>().rally();
                }
            }
        }
        
    }

    /// <summary>
    /// Enters placing mode for the named building when the faction can pay both its gold and steel
    /// costs. The costs are read from the faction's building object for that type. The mouse's
    /// terrain point is used as the spot for the preview.
    /// </summary>
    void highlightBuilding(string building)
    {
        warnings.text = "highlighting building: " + building;

        GameObject scheme;

        // Each branch needs both a matching name and enough gold and steel. A known name the
        // player cannot afford falls through to the same else as an unknown name.
        if (building == "Port" && playerFaction.PortObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.PortObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = PortScheme;
            menuState = 1;
        }
        else if (building == "Workshop" && playerFaction.WorkshopObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.WorkshopObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = WorkshopScheme;
            menuState = 2;
        }
        else if (building == "Armory" && playerFaction.ArmoryObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.ArmoryObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = ArmoryScheme;
            menuState = 3;
        }
        else if (building == "Rangers Camp" && playerFaction.RangersCampObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.RangersCampObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = RangersCampScheme;
            menuState = 4;
        }
        else if (building == "Hero Altar" && playerFaction.HeroAltarObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.HeroAltarObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = HeroAltarScheme;
            menuState = 5;
        }
        else if (building == "Blacksmith" && playerFaction.BlacksmithObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.BlacksmithObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = BlacksmithScheme;
            menuState = 6;
        }
        else if (building == "Tower" && playerFaction.TowerObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.TowerObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = TowerScheme;
            menuState = 7;
        }
        else if (building == "Arcane Orb" && playerFaction.ArcaneOrbObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.ArcaneOrbObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = ArcaneOrbScheme;
            menuState = 8;
        }
        else if (building == "Mine" && playerFaction.MineObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.MineObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = MineScheme;
            menuState = 9;
        }
        else if (building == "Castle" && playerFaction.CastleObj.GetComponent<BuildingStatusScript>().goldCost <= playerFaction.gold && playerFaction.CastleObj.GetComponent<BuildingStatusScript>().steelCost <= playerFaction.steel)
        {
            scheme = CastleScheme;
            menuState = 10;
        }
        else
        {
            // On failure, menuState and any current preview are left as they were, so placement
            // already in progress continues.
            warnings.text = "NOT ENOUGH RESOURCES!";
            return; //a building being placed stays as it is
        }
        
        // Every branch that reaches this point has set menuState to 1–10, so the block always runs
        // here.
        if (menuState > 0)
        {
            // Only one preview exists at a time: the previous one is destroyed before the new one
            // is created.
            if (currentSchematic != null) Destroy(currentSchematic);

            RaycastHit hit;
            Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("Terrain"));

            currentSchematic = Instantiate(scheme, hit.point, Quaternion.Euler(0, 0, 0), transform);
            transform.Find("UI").GetComponent<UIscript>().showMaxBuildings();
        }
        
    }

    /// <summary>
    /// Places the building at the mouse's terrain point when every rule passes. On a rejected spot
    /// it returns silently with placing mode still on.
    /// </summary>
    void placeBuilding(string building)
    {
        int tileHit;

        RaycastHit hit;
        Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("Terrain"));

        // The raycast result is not checked, so a miss is caught here through the null transform
        // of the default hit.
        if (hit.transform != null && hit.transform.tag == "Terrain")
        {
            Vector3 spawnpoint = hit.point;
            tileHit = playerFaction.GameManager.Terrain.tilemap[(int)hit.point.z, (int)hit.point.x];

            // A tile holds at most two buildings, and the tile number must be a real tile.
            if (playerFaction.numberOfBuildingsOnTile(tileHit) < 2 && tileHit <= playerFaction.GameManager.Terrain.numberOfTiles)
            {
                // The first building on the tile is only read when there is exactly one, so an
                // empty tile is never indexed. A second building of the same type on one tile is
                // refused.
                if (playerFaction.numberOfBuildingsOnTile(tileHit) != 1 || GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[tileHit - 1][0].GetComponent<BuildingStatusScript>().buildingType != building)
                {
                    // The faction must have a vision level of at least 2 on the target tile.
                    if (playerFaction.visionManager.tileVision[tileHit - 1] >= 2)
                    {
                        // Refuses the spot when any building collider lies within 10 units of the
                        // click.
                        var hitColliders = Physics.OverlapSphere(hit.point, 10, LayerMask.GetMask("Building")); //Check that no other building is present

                        if (hitColliders.Length == 0)
                        {
                            if (building == "Port" || building == "Mine")
                            {
                                // Check that the click was regarding a port/mine
                                hitColliders = Physics.OverlapSphere(hit.point, 20, LayerMask.GetMask("BorderBox"));

                                if (building == "Port")
                                {
                                    for (i = 0; i < hitColliders.Length; i++)
                                    {
                                        if (hitColliders[i].GetComponent<borderBoxScript>().type == "Beach")
                                        {
                                            GameObject newPortPosition = new GameObject();
                                            // The port faces the beach border's yaw plus 180. It
                                            // sits 15 units behind that facing from the border's
                                            // closest point to the click, and 1 unit below the
                                            // tile's height times 600. The temporary object only
                                            // supplies the rotation and forward vector.
                                            newPortPosition.transform.rotation = Quaternion.Euler(0, hitColliders[i].transform.eulerAngles.y + 180, 0);
                                            newPortPosition.transform.position = hitColliders[i].GetComponent<BoxCollider>().ClosestPoint(spawnpoint) - (newPortPosition.transform.forward * 15.0f);
                                            newPortPosition.transform.position = new Vector3(newPortPosition.transform.position.x, GameObject.Find("Tiles").transform.GetChild(tileHit - 1).GetComponent<TileScript>().height * 600 - 1, newPortPosition.transform.position.z);

                                            playerFaction.PlaceBuilding(building, newPortPosition.transform.position, newPortPosition.transform.rotation);
                                            Destroy(newPortPosition);

                                            Destroy(currentSchematic);
                                            menuState = 0;

                                            transform.Find("UI").GetComponent<UIscript>().hideMaxBuildings();

                                            // Moving the shared index to 99 ends the scan after
                                            // the first placement, provided the overlap returned
                                            // at most 100 colliders.
                                            i = 99;
                                        }
                                    }
                                }
                                else if (building == "Mine")
                                {

                                    for (i = 0; i < hitColliders.Length; i++)
                                    {
                                        // A rock wall only qualifies if it borders the clicked
                                        // tile, recorded as either its tile1 or its tile2.
                                        if (hitColliders[i].GetComponent<borderBoxScript>().type == "RockWall" && (tileHit == hitColliders[i].GetComponent<borderBoxScript>().tile1 || tileHit == hitColliders[i].GetComponent<borderBoxScript>().tile2))
                                        {
                                            GameObject newMinePosition = new GameObject();

                                            // Facing depends on which side was clicked: the wall's
                                            // own yaw for tile1, reversed by 180 for tile2. The
                                            // mine then sits 15 units ahead of the wall's closest
                                            // point along that facing.
                                            if (tileHit == hitColliders[i].GetComponent<borderBoxScript>().tile2)
                                            {
                                                newMinePosition.transform.rotation = Quaternion.Euler(0, hitColliders[i].transform.eulerAngles.y + 180, 0);
                                            }
                                            else if (tileHit == hitColliders[i].GetComponent<borderBoxScript>().tile1)
                                            {
                                                newMinePosition.transform.rotation = Quaternion.Euler(0, hitColliders[i].transform.eulerAngles.y, 0);
                                            }

                                            newMinePosition.transform.position = hitColliders[i].GetComponent<BoxCollider>().ClosestPoint(spawnpoint) + (newMinePosition.transform.forward * 15.0f);

                                            playerFaction.PlaceBuilding(building, newMinePosition.transform.position, newMinePosition.transform.rotation);
                                            Destroy(newMinePosition);

                                            Destroy(currentSchematic);
                                            menuState = 0;

                                            transform.Find("UI").GetComponent<UIscript>().hideMaxBuildings();

                                            i = 99;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Check the desired position is not too close to a border box - stops buildings being placed in the ocean.
                                hitColliders = Physics.OverlapSphere(hit.point, 10, LayerMask.GetMask("BorderBox"));

                                if (hitColliders.Length == 0)
                                {
                                    playerFaction.PlaceBuilding(building, hit.point, Quaternion.Euler(0, UnityEngine.Random.Range(-30f, 30f), 0));
                                    menuState = 0;

                                    Destroy(currentSchematic);
                                    transform.Find("UI").GetComponent<UIscript>().hideMaxBuildings();
                                }
                            }
                        }
                    }
                }
            }



        }
    }

    /// <summary>
    /// Scrolls the overview camera one frame's step in the given direction, but only if a tile the
    /// faction has some vision of (level above 0) lies inside a 50-unit probe sphere ahead.
    /// Scrolling therefore stops at the edge of explored ground. Unknown direction strings do
    /// nothing.
    /// </summary>
    void moveCamera(string direction)
    {
        float hBuffer = 50;
        float vBuffer = 50;
        if (direction == "up")
        {

            // The up probe sits 90 units below the camera's z (buffer 50 plus 40), and "up" moves
            // toward negative z. Example: camera at z 500 probes z 410, and at 60 frames per
            // second it steps 150 × 1/60 = 2.5 units.
            var hitColliders = Physics.OverlapSphere(new Vector3(overviewCamTrans.position.x, overviewCamTrans.position.y, overviewCamTrans.position.z - vBuffer - 40), hBuffer, LayerMask.GetMask("Tile"));

            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (playerFaction.visionManager.tileVision[hitColliders[i].GetComponent<TileScript>().tileNum - 1] > 0)
                {
                    overviewCamTrans.position = new Vector3(overviewCamTrans.position.x, overviewCamTrans.position.y, overviewCamTrans.position.z - overviewCameraSpeed * Time.unscaledDeltaTime);
                    break;
                }
            }

        }
        else if (direction == "down")
        {
            // The down probe sits at z plus 50 minus 40, so only 10 units ahead. "Down" moves
            // toward positive z.
            var hitColliders = Physics.OverlapSphere(new Vector3(overviewCamTrans.position.x, overviewCamTrans.position.y, overviewCamTrans.position.z + vBuffer - 40), hBuffer, LayerMask.GetMask("Tile"));

            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (playerFaction.visionManager.tileVision[hitColliders[i].GetComponent<TileScript>().tileNum - 1] > 0)
                {
                    overviewCamTrans.position = new Vector3(overviewCamTrans.position.x, overviewCamTrans.position.y, overviewCamTrans.position.z + overviewCameraSpeed * Time.unscaledDeltaTime);
                    break;
                }
            }
        }
        else if (direction == "left")
        {
            // "Left" probes 50 units toward positive x and moves toward positive x.
            var hitColliders = Physics.OverlapSphere(new Vector3(overviewCamTrans.position.x + vBuffer, overviewCamTrans.position.y, overviewCamTrans.position.z), hBuffer, LayerMask.GetMask("Tile"));

            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (playerFaction.visionManager.tileVision[hitColliders[i].GetComponent<TileScript>().tileNum - 1] > 0)
                {
                    overviewCamTrans.position = new Vector3(overviewCamTrans.position.x + overviewCameraSpeed * Time.unscaledDeltaTime, overviewCamTrans.position.y, overviewCamTrans.position.z);
                    break;
                }
            }
        }
        else if (direction == "right")
        {
            // "Right" probes 50 units toward negative x and moves toward negative x.
            var hitColliders = Physics.OverlapSphere(new Vector3(overviewCamTrans.position.x - vBuffer, overviewCamTrans.position.y, overviewCamTrans.position.z), hBuffer, LayerMask.GetMask("Tile"));

            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (playerFaction.visionManager.tileVision[hitColliders[i].GetComponent<TileScript>().tileNum - 1] > 0)
                {
                    overviewCamTrans.position = new Vector3(overviewCamTrans.position.x - overviewCameraSpeed * Time.unscaledDeltaTime, overviewCamTrans.position.y, overviewCamTrans.position.z);
                    break;
                }
            }
        }

    }
}
