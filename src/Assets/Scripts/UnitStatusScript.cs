/*
 * Drives one unit each frame. It regenerates HP, works out which terrain tile the unit stands on
 * by raycasting into the terrain tilemap, and then runs a state machine keyed by the status and
 * action strings. Movement is planned as a list of tile ids; the NavMeshAgent steers through the
 * border box shared by each pair of consecutive tiles. Combat picks the nearest enemy in the same
 * tile, and damage can knock the unit into a "launched" flight driven by a child pivot object.
 * Timed status effects, retreat and rally membership with the faction scripts, and appearance
 * set-up are also handled here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.AI;
using System;

public class UnitStatusScript : MonoBehaviour
{
	public float DEBUG;
	public string type;
	/// <summary>
	/// HP is a float so per-frame regeneration and decay can add fractions, while max_HP is an int;
	/// Update clamps HP back to max_HP once it reaches it.
	/// </summary>
	public float HP;
	public int max_HP;
	public float MP;
	public int max_MP;
	public int movementSpeed;
	public int walkSpeed;
	public int experienceValue;
	/// <summary>
	/// Update acts on "none", "being summoned", "launched" and "levitating". The effects also set
	/// "imprisoned", "pinned" and "stunned", which match no branch in Update, so the unit does
	/// nothing until removeEffect changes the status.
	/// </summary>
	public string status;
	/// <summary>
	/// Sub-state used only while status is "none". The values read in Update are "idle",
	/// "moveToTile", "moveToRevert" and "fighting", and retreat also checks for "refillMana".
	/// </summary>
	public string action = "idle";
	/// <summary>
	/// Tile ids are 1-based: every lookup into terrain.tiles, unitsInTile and buildingsInTile
	/// subtracts 1. Only changeTiles assigns this value after Start.
	/// </summary>
	public int currentTile;
	public int targetTile;
	public bool isRallied;
	public bool isRetreating;
	public bool isDefending;
	public GameObject target;
	GameObject HP_bar;
	public bool isSelectable;
	public bool isAttackable = true;
	public bool isFighter = true;
	Collider[] hitColliders;
	GameObject destinationBorderBox;
	Vector3 destinationBorderBoxCollisionPoint;
	/// <summary>
	/// Tile a defending unit returns to when it has nothing else to do. It starts as the spawn tile
	/// and is updated by moveToTile and by arriving at a tile holding a friendly building.
	/// </summary>
	public int defendingTile;
	public float production;
	/// <summary>
	/// Accumulates frame time; each time it passes 1 second, 1 is subtracted (keeping the
	/// remainder) and searchForEnemies runs, so idle and fighting units rescan about once per
	/// second.
	/// </summary>
	float checkForEnemiesTimer;
	/// <summary>
	/// Fraction of max_HP below which surviving damage triggers last-stand checks and a retreat.
	/// For example, with max_HP 100 and 0.3, any hit that leaves HP under 30 qualifies.
	/// </summary>
	public float retreatValue = 0.3f;
	public int goldCost, steelCost, powerCost;
	public Projector selectionProjector;
	public GameObject faction;
	/// <summary>
	/// Counts up while the unit is idle on its target tile, and idleMove fires once it passes
	/// idleMoveTimerMax. Setting it to 999 forces an idleMove on the next idle frame.
	/// </summary>
	public float idleMoveTimer;
	float idleMoveTimerMax;
	proceduralScript terrain;
    /// <summary>
    /// Raycast results shared by several methods. hit1 to hit4 hold the four side probes used by
    /// getEmptyPointInTile and reposition.
    /// </summary>
    RaycastHit hit, hit1, hit2, hit3, hit4;
    /// <summary>
    /// Class-level scratch values. k, l, x and y hold the sampled angle, radius and rounded
    /// coordinates in getEmptyPointInTile, and several methods loop over this shared i.
    /// </summary>
    int i, j, k, l, x, y;
    /// <summary>
    /// Instance of the "LaunchPivot" resource parented to the unit. Its first child is the point
    /// the unit flies toward while status is "launched".
    /// </summary>
    GameObject launchObject;
    /// <summary>
    /// World height captured when Levitate is applied; the levitating branch hovers the unit about
    /// 10 units above it.
    /// </summary>
    float groundY;
    /// <summary>
    /// Counts terrain contacts during a launch: the first contact bounces the pivot up, and the
    /// second ends the launch.
    /// </summary>
    public int hitGroundCounter;
    public bool isHero;
    public string CPUrole;
    /// <summary>
    /// Planned route as tile ids. Index 0 is the tile being left and index 1 is the next tile to
    /// enter. The route is consumed from the front as tiles change and is empty when there is no
    /// route.
    /// </summary>
    public List<int> tilePath = new List<int>();
    /// <summary>
    /// Indices into the faction's skinColors and hairColors arrays and into numbered child meshes
    /// under headBone. A style of 0 means that part stays hidden.
    /// </summary>
    public int hairStyle = -1, beardStyle = -1, moustacheStyle = -1, skinColor, hairColor;
    public Transform headBone, mainbodymesh;
    /// <summary>
    /// While true, Update still regenerates HP and tracks tiles but skips every status and action
    /// branch.
    /// </summary>
    public bool castingAbility;

    /// <summary>
    /// Invoked whenever the unit is knocked back, dies, or gets an effect that disables movement,
    /// so listeners can stop whatever the unit was doing.
    /// </summary>
    public UnityEvent onInterruptEvents;
    /// <summary>
    /// Invoked every frame in the "fighting" action while the target is still valid and in the same
    /// tile; it carries the per-class attack logic.
    /// </summary>
    public UnityEvent unitClassBehaviour;

    /// <summary>
    /// When set, launching damage is halved and knockback is skipped. With the warriorScript shield
    /// upgrade, the damage is removed entirely.
    /// </summary>
    public bool blockIsActive;

    Vector3 launchVector; //the "launch" applied to the unit when it gets hit

    /// <summary>
    /// Also 0 after searchForEnemies rolls it, in which case moveSideways does not strafe.
    /// </summary>
    int moveSidewaysDirection; //-1 means left, 1 means right

    /// <summary>
    /// Empty child probes placed 10 units to each side of the unit; moveSideways raycasts under
    /// them to check that the ground beside it is open terrain in the current tile.
    /// </summary>
    GameObject rightOfUnit, leftOfUnit;

    /// <summary>
    /// A retreating fighter cancels its retreat only once MP is at least this value.
    /// </summary>
    public float minimumMP;

    /// <summary>
    /// Cleared to the origin on every tile change.
    /// </summary>
    Vector3 repositionPoint;
    /// <summary>
    /// Set when the last reposition call found no enemies. The next call then searches a radius 5
    /// smaller, so the unit does not flip between the two branches at the edge of the range.
    /// </summary>
    bool repositionIsSafe;

    /// <summary>
    /// Parallel lists: statusEffectsDuration[n] is the remaining time of statusEffects[n].
    /// applyEffect keeps names unique, and removeEffect removes both entries at the same index.
    /// </summary>
    public List<string> statusEffects;
    public List<float> statusEffectsDuration;

    //possible effects:
    //Shadow Prison
    //Levitate
    //Pin
    
    void Start()
    {
    	// Agents start at running speed; goIdle and the summoning branch later switch to
    	// walkSpeed.
    	GetComponent<NavMeshAgent>().speed = movementSpeed;
    	// Starting with targetTile equal to currentTile means Update issues no move order until
    	// something changes it.
    	targetTile = currentTile;
    	terrain = GameObject.Find("Terrain").GetComponent<proceduralScript>();
    	// Random wander period between 6 and 10 seconds, so units spawned together do not wander
    	// in step. The timer starts full, so the first idle frame wanders at once.
    	idleMoveTimerMax = UnityEngine.Random.Range(6f, 10f);
    	idleMoveTimer = idleMoveTimerMax;
    	// Relies on the hierarchy overheader/OverheaderCanvas/HP Bar existing under the unit;
    	// Update writes the bar's fill every frame.
    	HP_bar = transform.Find("overheader").Find("OverheaderCanvas").Find("HP Bar").gameObject;
    	defendingTile = currentTile;

        // Side probes are parented to the unit, so they rotate with it and always sit 10 units to
        // its local left and right.
        rightOfUnit = new GameObject("rightOfUnit");
        rightOfUnit.transform.parent = transform;
        rightOfUnit.transform.localPosition = new Vector3(10f, 0f, 0f);
        leftOfUnit = new GameObject("leftOfUnit");
        leftOfUnit.transform.parent = transform;
        leftOfUnit.transform.localPosition = new Vector3(-10f, 0f, 0f);

        repositionPoint = new Vector3(0f, 0f, 0f);

        // Effects are reset here, so the lists start empty when the unit becomes active.
        statusEffects = new List<string>();
        statusEffectsDuration = new List<float>();

        // Appends a random number from 1000 to 9998 (the int upper bound is exclusive), which
        // tells otherwise identical units apart in log output.
        name = name + " " + UnityEngine.Random.Range(1000, 9999);
    }

    void Update()
    {
    	// Counts each effect down. When one expires, removeEffect deletes its index from both
    	// lists, so i is decremented to revisit the entry that shifted into that slot.
    	for(int i = 0; i < statusEffects.Count; i++){
    		statusEffectsDuration[i] -= Time.deltaTime;
    		if(statusEffectsDuration[i] <= 0){
    			removeEffect(statusEffects[i]);
    			i--;
    		}
    	}

        //regen HP over time
        if (HP < max_HP)
        {
            // Regeneration of 0.2 HP per second; heroes get another 1 per second, 1.2 in total.
            HP += Time.deltaTime*0.2f;
            if (isHero) { HP += Time.deltaTime * 1f;}
        }
        else { HP = max_HP; transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().hideHP(); }
        // The MP bar is shown whenever any MP remains, and MP is clamped to max_MP after any
        // overfill.
        if (MP > 0) { transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showMP(); }
        else { transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().hideMP(); }
        if (MP > max_MP) { MP = max_MP; }

        // Float division because HP is a float: HP 45 of max_HP 100 fills the bar to 0.45.
        HP_bar.GetComponent<Image>().fillAmount = HP / max_HP;

        // Casts down from 50 above the unit onto the Terrain layer. The tilemap is indexed [z, x]
        // with truncated world coordinates, so a unit at x 12.7, z 40.2 reads tilemap[40, 12].
        Physics.Raycast(transform.position + new Vector3(0, 50f, 0), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
        if (terrain.tilemap[(int)hit.point.z, (int)hit.point.x] != currentTile)
        {
            // changeTiles notifies the faction with the old and new tile before currentTile is
            // overwritten.
            changeTiles(terrain.tilemap[(int)hit.point.z, (int)hit.point.x]);
        }

        if (!castingAbility)
        {

        if (status == "none")
        {
            if (isRetreating)
            {
                // Retreat ends only for fighters above 70% HP (more than 70 when max_HP is 100)
                // with enough MP, and not while refilling mana.
                if(isFighter && HP > max_HP*0.7f && MP >= minimumMP && action != "refillMana") { cancelRetreat(); }
            }
            else if (isRallied)
            {
                // Follows the army area: a new move order is issued only when the area's tile
                // differs from targetTile, so the path is not rebuilt every frame.
                if (faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().currentTile != targetTile) { moveOrder(faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().currentTile); }
            }
            else if (isDefending)
            {
                // Defending priorities, in order: stay and fight when enemies are in the current
                // tile, else go to the nearest guard task tile, else go back to defendingTile.
                // moveOrder on the current tile just clears the path.
                if (GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyTargetsAt(faction, currentTile)) { moveOrder(currentTile); }
                else if (faction.GetComponent<PlayerFactionScript>().guardsTasksTile.Count > 0)
                {
                    float distToClosestTaskTile = 999999; int closestTaskTile = -1;
                    for (i = 0; i < faction.GetComponent<PlayerFactionScript>().guardsTasksTile.Count; i++)
                    {
                        // Straight-line distance to each task tile's object; the nearest one is
                        // picked and the move order is reissued each frame while tasks exist.
                        float distTask = Vector3.Distance(
                            transform.position,
                            terrain.tiles[faction.GetComponent<PlayerFactionScript>().guardsTasksTile[i] - 1].transform.position);
                        if (distTask < distToClosestTaskTile)
                        {
                            distToClosestTaskTile = distTask;
                            closestTaskTile = faction.GetComponent<PlayerFactionScript>().guardsTasksTile[i];
                        }
                    }
                    moveOrder(closestTaskTile);
                }
                else if (currentTile != defendingTile) { moveOrder(defendingTile); }
            }
            // Path following. Within 4 units of the border box into the next tile (it may be the
            // first or second hit collider), the agent heads for that tile's centre; otherwise it
            // heads for the closest point on the border box.
            if (tilePath.Count > 1)
            {
                hitColliders = Physics.OverlapSphere(transform.position, 4f, LayerMask.GetMask("BorderBox"));
                if (hitColliders.Length != 0 && hitColliders[0].gameObject == destinationBorderBox){
                    // The tile centre uses tilecentersy for world x and tilecentersx for world z,
                    // with height taken as the tile's height times 600.
                    GetComponent<NavMeshAgent>().SetDestination(new Vector3(terrain.tilecentersy[tilePath[1] - 1], terrain.tiles[tilePath[1] - 1].GetComponent<TileScript>().height * 600, terrain.tilecentersx[tilePath[1] - 1]));
                }
                else if(hitColliders.Length == 2 && hitColliders[1].gameObject == destinationBorderBox){
                    GetComponent<NavMeshAgent>().SetDestination(new Vector3(terrain.tilecentersy[tilePath[1] - 1], terrain.tiles[tilePath[1] - 1].GetComponent<TileScript>().height * 600, terrain.tilecentersx[tilePath[1] - 1]));
                }
                else{
                    GetComponent<NavMeshAgent>().SetDestination(destinationBorderBoxCollisionPoint);
                }

                // Once the unit stands in the next tile, the front entry is dropped, so the old
                // index 1 becomes index 0.
                if (currentTile == tilePath[1])
                {
                    tilePath.RemoveAt(0);
                    if (tilePath.Count > 1)
                    {
                        // Picks the border box of the current tile that touches the new next tile;
                        // if several match, the last one wins. The closest point is measured from
                        // where the unit is now.
                        for (i = 0; i < terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes.Count; i++)
                        {
                            if (terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<borderBoxScript>().tile1 == tilePath[1]
                            || terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<borderBoxScript>().tile2 == tilePath[1])
                            {
                                destinationBorderBox = terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i];
                                destinationBorderBoxCollisionPoint = terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<BoxCollider>().ClosestPoint(transform.position);
                            }
                        }
                    }
                    else
                    {
                        // Route finished. Setting the timer half a second short of its maximum
                        // makes the unit wander shortly after arriving.
                        tilePath = new List<int>();
                        idleMoveTimer = idleMoveTimerMax - 0.5f;
                    }
                }
            }
            else
            {
                
                // With no route left but a different target, a route is planned. This also
                // restarts movement after a path was cleared early.
                if (targetTile != currentTile) { moveOrder(targetTile); }
                else
                {
                    if (action == "idle")
                    {
                        if (isFighter && !isRetreating)
                        {
                            // Only non-retreating fighters look for fights while idle, about once
                            // per second.
                            checkForEnemiesTimer += Time.deltaTime;
                            if (checkForEnemiesTimer > 1) { checkForEnemiesTimer -= 1; searchForEnemies(); }
                        }
                        idleMoveTimer += Time.deltaTime;
                        if (idleMoveTimer > idleMoveTimerMax) { idleMove(); }

                    }
                    else if(action == "moveToTile")
                    {
                        // Arrival handling for an explicit move. The unit goes idle and, for
                        // player fighters, immediately looks for enemies.
                        if (currentTile == targetTile)
                        {
                            goIdle();
                            if (faction.name == "PlayerFaction" && isFighter){

                                searchForEnemies();

                                // The unit becomes a defender of the tile only if the tile holds a
                                // building of its own faction; otherwise any defending role is
                                // dropped.
                                bool isDefendingStructure = false;
                                for (i = 0; i < GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[targetTile - 1].Count; i++)
                                {
                                    if (GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[targetTile - 1][i].faction == faction)
                                    {
                                        isDefendingStructure = true;
                                        break;
                                    }
                                }
                                if (isDefendingStructure)
                                {
                                    isDefending = true;
                                    defendingTile = targetTile;
                                }
                                else { isDefending = false; }

                            }
                        }
                    }
                    else if (action == "moveToRevert")
                    {
                        // Chases the target building at running speed.
                        // GetComponent<UnitStatusScript>() here is this same component.
                        GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
                        if (GetComponent<UnitStatusScript>().target != null) { GetComponent<NavMeshAgent>().SetDestination(GetComponent<UnitStatusScript>().target.transform.position); }
                        // Arrival is detected by the target building's collider being within 5
                        // units, at which point the faction script turns the unit back into a
                        // worker.
                        hitColliders = Physics.OverlapSphere(transform.position, 5f, LayerMask.GetMask("Building"));
                        for (i = 0; i < hitColliders.Length; i++)
                        {
                            if (hitColliders[i].gameObject == GetComponent<UnitStatusScript>().target)
                            {
                                faction.GetComponent<PlayerFactionScript>().RevertUnitToWorker(gameObject);
                            }
                        }
                        // The target building no longer exists, so the order is dropped and the
                        // wander timer restarts from zero.
                        if (GetComponent<UnitStatusScript>().target == null) {
                            goIdle();
                            GetComponent<UnitStatusScript>().idleMoveTimer = 0;
                        }
                    }
                    else if (action == "fighting")
                    {
                        if (!isRetreating)
                        {
                            // Rescanning while fighting can switch the target to a closer enemy
                            // that has entered the tile.
                            checkForEnemiesTimer += Time.deltaTime;
                            if (checkForEnemiesTimer > 1) { checkForEnemiesTimer -= 1; searchForEnemies(); }
                        }
                        if (currentTile != targetTile) { moveOrder(targetTile); }
                        // The target is dropped when it is gone, when it is a unit that left the
                        // tile or stopped being attackable, or when it is a building in another
                        // tile. The agent is then stopped in place and a new search starts at
                        // once.
                        if (target == null || (target.tag == "Unit" && (target.GetComponent<UnitStatusScript>().currentTile != currentTile || !target.GetComponent<UnitStatusScript>().isAttackable)) || (target.tag == "Building" && target.GetComponent<BuildingStatusScript>().currentTile != currentTile))
                        {
                            goIdle();

                            GetComponent<NavMeshAgent>().destination = transform.position;

                            target = null;
                            searchForEnemies();
                        }
                        else if (!castingAbility)
                        {
                            unitClassBehaviour.Invoke();
                        }
                    }

                }
            }
        }
        else if (status == "being summoned"){
            // Summoning completes when HP reaches max_HP: the unit becomes attackable, walks, and
            // registers with the enemy faction script according to its CPUrole.
            if (HP >= max_HP) {
                isAttackable = true;
                GetComponent<NavMeshAgent>().speed = walkSpeed;
                status = "none";
                if (CPUrole == "army")
                {
                    // An army unit already in the army's tile joins directly; otherwise it walks
                    // there, and changeTiles adds it to the army on arrival.
                    if(currentTile == faction.GetComponent<edraFactionScript>().armyCurrentTile) {
                        faction.GetComponent<edraFactionScript>().armyUnits.Add(gameObject);
                    }
                    else { moveToTile(faction.GetComponent<edraFactionScript>().armyCurrentTile); }
                }
                else if (CPUrole == "guard")
                {
                    faction.GetComponent<edraFactionScript>().guardUnits.Add(gameObject);
                }
                else if (CPUrole == "flanker")
                {
                    faction.GetComponent<edraFactionScript>().flankerUnits.Add(gameObject); faction.GetComponent<edraFactionScript>().flankersHold();
                }
            }else{
                // Decay of 2 HP per second against the 0.2 per second regeneration above, a net
                // loss of 1.8 per second for a non-hero.
                HP -= Time.deltaTime * 2;
                if(HP < 0){
                    // Below zero, the decay is logged, a prefab loaded from Resources is placed at
                    // the unit's position, and the enemy faction script deletes the unit.
                    Debug.Log(name + " decayed in tile " + currentTile + " massive cube spawned at location");
                    Instantiate(Resources.Load("MASSIVEDEBUGCUBE"), transform.position, transform.rotation);
                    faction.GetComponent<edraFactionScript>().DeleteUnit(gameObject);
                }
            }
        }
        else if (status == "launched")
        {
            // Each frame the unit covers a fraction Time.deltaTime of the remaining gap to the
            // pivot child; with a delta of 0.02 it closes 2% of the distance.
            transform.position = Vector3.MoveTowards(transform.position, launchObject.transform.GetChild(0).position, Vector3.Distance(transform.position, launchObject.transform.GetChild(0).position)*Time.deltaTime);
            // Gravity and damping on the pivot child. With (0, 10, -10) and a delta of 0.02, y
            // becomes 9.72, then the whole vector is scaled by 0.98 to about (0, 9.53, -9.8).
            launchObject.transform.GetChild(0).localPosition = new Vector3(launchObject.transform.GetChild(0).localPosition.x, launchObject.transform.GetChild(0).localPosition.y - Time.deltaTime * 14f, launchObject.transform.GetChild(0).localPosition.z) * (1f-Time.deltaTime);

            // Obstacles within 1 unit deflect the flight. The local array hides the hitColliders
            // field for this branch.
            Collider[] hitColliders = Physics.OverlapSphere(transform.position, 1f, LayerMask.GetMask("Rock", "Environment", "Building"));
            for (i = 0; i < hitColliders.Length; i++){
            	if (hitColliders[i].tag == "Rock" || hitColliders[i].tag == "Building"){
                    // Rocks, buildings and stones reverse the backward component and cut it to a
                    // third, so the unit bounces off them.
                    launchObject.transform.GetChild(0).localPosition = new Vector3(launchObject.transform.GetChild(0).localPosition.x, launchObject.transform.GetChild(0).localPosition.y, -launchObject.transform.GetChild(0).localPosition.z/3);
                }
                else if(hitColliders[i].GetComponent<EnvironmentObjectScript>().type == "stone"){
                    launchObject.transform.GetChild(0).localPosition = new Vector3(launchObject.transform.GetChild(0).localPosition.x, launchObject.transform.GetChild(0).localPosition.y, -launchObject.transform.GetChild(0).localPosition.z/3);
                }
                else if (hitColliders[i].GetComponent<EnvironmentObjectScript>().type == "tree") {
                    // Trees halve the backward component and are destroyed, so the unit smashes
                    // through with reduced momentum.
                    launchObject.transform.GetChild(0).localPosition = new Vector3(launchObject.transform.GetChild(0).localPosition.x, launchObject.transform.GetChild(0).localPosition.y, launchObject.transform.GetChild(0).localPosition.z/2);
                    hitColliders[i].GetComponent<EnvironmentObjectScript>().destroyObject();
                }
            }

            // Ground contact requires the pivot to be at or below local height 0 and terrain
            // within 2 units of a point 1.5 above the unit.
            if (launchObject.transform.GetChild(0).localPosition.y <= 0 && Physics.OverlapSphere(transform.position + new Vector3(0,1.5f,0), 2f, LayerMask.GetMask("Terrain")).Length != 0){
                hitGroundCounter += 1;
                // The first contact flips y and halves it (for example, -4 becomes 2). That lifts
                // the pivot above 0, so the counter does not rise again until the unit falls back.
                if (hitGroundCounter == 1){ launchObject.transform.GetChild(0).localPosition = new Vector3(launchObject.transform.GetChild(0).localPosition.x, -launchObject.transform.GetChild(0).localPosition.y/2, launchObject.transform.GetChild(0).localPosition.z); }
                // The second contact ends the flight: the pivot is destroyed and the agent
                // re-enabled so normal movement resumes.
                if (hitGroundCounter == 2){ status = "none"; Destroy(launchObject); GetComponent<NavMeshAgent>().enabled = true; }
            }

        }
        else if (status == "levitating"){
            // Hovers between 8 and 12 units above groundY, following a sine of game time; x and z
            // are left alone.
            transform.position = new Vector3(transform.position.x, groundY + 10f + 2f * Mathf.Sin(Time.fixedTime), transform.position.z);
        }

        }
    }

    public void searchForEnemies() {
        // Rolls -1, 0 or 1 for moveSideways, since the int upper bound is exclusive.
        moveSidewaysDirection = UnityEngine.Random.Range(-1, 2);

        GameObject closestEnemy = null;
        float closestDist = 9999;
        //search only for enemies in the same tile (where the unit currently is)
        List<UnitStatusScript> listOfUnits = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[GetComponent<UnitStatusScript>().currentTile - 1];
        List<BuildingStatusScript> listOfBuildings = GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[GetComponent<UnitStatusScript>().currentTile - 1];

        float di;
        // First pass: the nearest attackable enemy fighter unit or enemy fighter building,
        // measured in the XZ plane so height is ignored. Anything 9999 or more away is skipped.
        for (i = 0; i < listOfUnits.Count; i++)
        {
            if (listOfUnits[i].faction != GetComponent<UnitStatusScript>().faction && listOfUnits[i].GetComponent<UnitStatusScript>().isAttackable && listOfUnits[i].GetComponent<UnitStatusScript>().isFighter)
            {
                di = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(listOfUnits[i].transform.position.x, listOfUnits[i].transform.position.z));
                if (di < closestDist) { closestDist = di; closestEnemy = listOfUnits[i].gameObject; }
            }
        }
        for (i = 0; i < listOfBuildings.Count; i++)
        {
            if (listOfBuildings[i].faction != GetComponent<UnitStatusScript>().faction && listOfBuildings[i].GetComponent<BuildingStatusScript>().isFighter)
            {
                di = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(listOfBuildings[i].transform.position.x, listOfBuildings[i].transform.position.z));
                if (di < closestDist) { closestDist = di; closestEnemy = listOfBuildings[i].gameObject; }
            }
        }
        // Second pass, only when the first found nothing: any attackable unit of another faction,
        // including non-fighters.
        if (closestEnemy == null)//no included unit was found, so we search for neutral units - guards mark neutral units as non-fighter
        {
            for (i = 0; i < listOfUnits.Count; i++)
            {
                if (listOfUnits[i].faction != GetComponent<UnitStatusScript>().faction && listOfUnits[i].GetComponent<UnitStatusScript>().isAttackable)
                {
                    di = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(listOfUnits[i].transform.position.x, listOfUnits[i].transform.position.z));
                    if (di < closestDist) { closestDist = di; closestEnemy = listOfUnits[i].gameObject; }
                }
            }
        }
        // Last pass: any building of another faction, with no fighter or attackable check.
        if (closestEnemy == null)
        {
            for (i = 0; i < listOfBuildings.Count; i++)
            {
                if (listOfBuildings[i].faction != GetComponent<UnitStatusScript>().faction)
                {
                    di = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(listOfBuildings[i].transform.position.x, listOfBuildings[i].transform.position.z));
                    if (di < closestDist) { closestDist = di; closestEnemy = listOfBuildings[i].gameObject; }
                }
            }
        }
        // When nothing qualifies, the current action and target are left unchanged.
        if (closestEnemy != null)
        {
            attackOrder(closestEnemy);
        }
    }
    /// <summary>
    /// Switches to fighting at running speed. Avoidance priority 50 is a lower value than the idle
    /// 80, so the agent takes precedence over idle agents when steering around them.
    /// </summary>
    public void attackOrder(GameObject attackTarget)
    {
        action = "fighting";
        GetComponent<NavMeshAgent>().speed = movementSpeed;
        GetComponent<NavMeshAgent>().avoidancePriority = 50;
        target = attackTarget;
    }
    /// <summary>
    /// Called from Update when the terrain under the unit shows a new tile id. The faction script
    /// is chosen by the faction object's name and receives the old and new tile.
    /// </summary>
    void changeTiles(int newTile)
    {
        repositionPoint = new Vector3(0f, 0f, 0f);
        if (faction.name == "PlayerFaction") { faction.GetComponent<PlayerFactionScript>().unitChangedTiles(this, currentTile, newTile); }
        else if (faction.name == "NeutralFaction") { faction.GetComponent<neutralFactionScript>().unitChangedTiles(this, currentTile, newTile); }

        else if (faction.name == "EnemyFaction")
        {
            faction.GetComponent<edraFactionScript>().unitChangedTiles(this, currentTile, newTile);
            // An enemy army unit that is not yet part of the army and not retreating joins as soon
            // as it enters the army's tile, dropping any remaining route; otherwise it is
            // redirected there.
            if(CPUrole == "army" && !faction.GetComponent<edraFactionScript>().armyUnits.Contains(gameObject) && !isRetreating)
            {
                if(newTile == faction.GetComponent<edraFactionScript>().armyCurrentTile){
                    faction.GetComponent<edraFactionScript>().armyUnits.Add(gameObject);
                    tilePath = new List<int>();
                }
                else{
                    moveToTile(faction.GetComponent<edraFactionScript>().armyCurrentTile);
                }
            }
        }

        // Assigned last, so every call above still sees the tile being left in currentTile.
        currentTile = newTile;
    }

    /// <summary>
    /// Plans a route to tile tg but leaves action unchanged; callers set it. A leading -1 from
    /// findPath is dropped, and the path is then expected to hold at least the current tile and the
    /// next one.
    /// </summary>
    public void moveOrder(int tg)
    {
        targetTile = tg;
        if (targetTile != currentTile)
        {
            tilePath = GameObject.Find("GameManager").GetComponent<GameManagerScript>().findPath(currentTile, targetTile, transform.position, faction);
            if (tilePath[0] == -1) { tilePath.RemoveAt(0); }
            GetComponent<NavMeshAgent>().speed = movementSpeed;
            GetComponent<NavMeshAgent>().avoidancePriority = 50;

            // Selects the border box of the current tile that leads into the first tile of the
            // route; Update steers toward its closest point.
            for (i = 0; i < terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes.Count; i++)
            {
                if (terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<borderBoxScript>().tile1 == tilePath[1]
                    || terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<borderBoxScript>().tile2 == tilePath[1])
                {
                    destinationBorderBox = terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i];
                    destinationBorderBoxCollisionPoint = terrain.tiles[currentTile - 1].GetComponent<TileScript>().borderBoxes[i].GetComponent<BoxCollider>().ClosestPoint(transform.position);
                }
            }
        }
        else
        {
            // Already on the target tile: the route is cleared and the wander timer maxed, so an
            // idle unit wanders on the next frame.
            tilePath = new List<int>();
            targetTile = tg;
            idleMoveTimer = 999f;
        }
    }


    /// <summary>
    /// Player-style move command: it leaves the rally and refuses destinations while retreating
    /// unless the target tile holds a friendly building.
    /// </summary>
    public void moveToTile(int tg)
    {
        if (isRallied) { unrally(); }

        List<BuildingStatusScript> listOfBuildings = GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[tg - 1];
        int j;
        bool isFriendlyBuildingHere = false;
        for (j = 0; j < listOfBuildings.Count; j++) { if (listOfBuildings[j].faction == faction) { isFriendlyBuildingHere = true; } }

        if (!isRetreating || isFriendlyBuildingHere)
        {
            // defendingTile follows the order before isDefending is cleared below, so the unit
            // remembers where it was last sent.
            if (isDefending) { defendingTile = tg; }

            if (tg != currentTile)
            {
                moveOrder(tg);
                action = "moveToTile";

                isDefending = false;
            }
            else //the unit isn't moving, so it's "already there"
            {
                // Target is the current tile: the unit stops its route, goes idle, and wanders at
                // once.
                tilePath = new List<int>();
                targetTile = tg;

                goIdle();
                idleMoveTimer = 999f;
            }
        }
    }


    /// <summary>
    /// Sends a non-hero unit to a building's tile with the "moveToRevert" action; Update finishes
    /// the conversion once the building is within reach. The action is set after moveOrder, which
    /// does not touch it.
    /// </summary>
    public void RevertToWorkerOrder(GameObject targetBuilding)
    {
        if (!isHero)
        {
            if (isRallied) { unrally(); }

            isDefending = false;

            moveOrder(targetBuilding.GetComponent<BuildingStatusScript>().currentTile);
            GetComponent<UnitStatusScript>().action = "moveToRevert";
            GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
            GetComponent<UnitStatusScript>().target = targetBuilding;
        }
    }
    public void cancelInteractionWithBuildings()
    {
        // Re-enables the agent first, then releases the unit from a building target: a worker on a
        // workshop anvil frees that anvil slot, and the Mine branch only writes log messages.
        GetComponent<NavMeshAgent>().enabled = true; //sometimes units are under a kinematic navmeshagent (buildings without navmesh obstacle component)
        if (target != null && target.tag == "Building")
        {
            if (type == "Worker" && GetComponent<WorkerScript>().onAnvil != -1) { if (target.GetComponent<BuildingStatusScript>().buildingType == "Workshop") { target.GetComponent<workshopScript>().anvil[GetComponent<WorkerScript>().onAnvil] = false; GetComponent<WorkerScript>().onAnvil = -1; } else if (target.GetComponent<BuildingStatusScript>().buildingType == "Mine") { Debug.Log("mete as anvils da minescript em false"); Debug.Log("mete as anvils da minescript em false"); } }

            // Removes this unit from the building's worker list and clears the target, so the
            // building no longer counts it.
            target.GetComponent<BuildingStatusScript>().workersOnBuilding.Remove(gameObject);
            target = null;
        }
    }
    /// <summary>
    /// Picks the friendly building tile with the fewest tiles to travel, among those with no enemy
    /// fighters, and sends the unit there.
    /// </summary>
    public void retreatOrder()
    {
        int tileMinSize = 999; List<int> shortestPath = new List<int>();
        GetComponent<NavMeshAgent>().enabled = true; //sometimes units are under a kinematic navmeshagent (buildings without navmesh obstacle component)
        if (type == "Worker") { cancelInteractionWithBuildings(); }

        for (int i = 0; i < faction.transform.Find("Buildings").childCount; i++)
        {
            // Each safe building gets a moveOrder, which rewrites tilePath and targetTile as the
            // loop goes; the final moveOrder below sets the chosen one.
            if (!GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyFightersAt(faction, faction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile))
            {
                moveOrder(faction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile);
                List<int> currentTilePath;
                if (faction.name == "PlayerFaction")
                {
                    currentTilePath = faction.GetComponent<PlayerFactionScript>().findPath(currentTile, faction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile, transform.position);
                }
                else
                {
                    currentTilePath = faction.GetComponent<edraFactionScript>().findPath(currentTile, faction.transform.Find("Buildings").GetChild(i).GetComponent<BuildingStatusScript>().currentTile, transform.position);
                }

                if (currentTilePath[0] == -1) { currentTilePath.RemoveAt(0); }
                // A strict less-than keeps the first building found when two paths have the same
                // length. The path is copied with GetRange so later changes to currentTilePath do
                // not affect it.
                if (currentTilePath.Count < tileMinSize)
                {
                    tileMinSize = currentTilePath.Count;
                    shortestPath.Clear();
                    shortestPath = currentTilePath.GetRange(0, currentTilePath.Count);
                }
            }
        }

        // Leaves any CPU army or guard list and the player army area; isRallied stays set so
        // cancelRetreat can rejoin the area.
        if(CPUrole == "army") { faction.GetComponent<edraFactionScript>().armyUnits.Remove(gameObject); }
        else if(CPUrole == "guard") {faction.GetComponent<edraFactionScript>().guardUnits.Remove(gameObject); }

        if (isRallied){ faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().removeUnit(gameObject); }

        // With no safe building, isRetreating is not set and no move order is given from here.
        if (shortestPath.Count > 0)
        {
            isRetreating = true;
            // A unit already heading to revert keeps that order but is still marked as retreating.
            if (action != "moveToRevert") { moveOrder(shortestPath[shortestPath.Count - 1]); }
        }
    }
    /// <summary>
    /// Returns a unit to its role after a retreat. Player units rejoin the army area when rallied
    /// or head back to defendingTile; CPU army units get a fresh path toward the army tile.
    /// </summary>
    public void cancelRetreat()
    {
        isRetreating = false;
        if (faction.name == "PlayerFaction")
        {
            if (isRallied)
            {
                faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().addUnit(gameObject);
                // Nudges an idle rallied unit toward its army slot immediately instead of waiting
                // for the wander timer.
                if (action == "idle" && currentTile == targetTile) { idleMove(); }
            }
            else { moveOrder(defendingTile); }
        }
        // Only tilePath is replaced here; targetTile and the chosen border box are left as they
        // were.
        if (CPUrole == "army") { tilePath = faction.GetComponent<edraFactionScript>().findPath(currentTile, faction.GetComponent<edraFactionScript>().armyCurrentTile, transform.position); if (tilePath[0] == -1) { tilePath.RemoveAt(0); } }
    }
    /// <summary>
    /// A retreating unit is marked rallied but joins the army area only when cancelRetreat runs.
    /// </summary>
    public void rally()
    {
        isRallied = true;
        if (!isRetreating)
        {
            faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().addUnit(gameObject);
            if (action == "idle" && currentTile == targetTile) { idleMove(); }
        }
    }
    public void unrally()
    {
        isRallied = false;
        // Mirrors rally: a retreating unit was already removed by retreatOrder, so it is not
        // removed twice.
        if (!isRetreating) { faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().removeUnit(gameObject); }
    }

    /// <summary>
    /// Applies damage from origin, which must be a Unit- or Building-tagged object on the death and
    /// low-HP paths. launchModifier replaces the default knockback, and originModifier replaces the
    /// point the unit turns to face; a zero vector means use the default.
    /// </summary>
    public void TakeDamage(float damage, GameObject origin, bool hasLaunch = true, Vector3 launchModifier = new Vector3(), Vector3 originModifier = new Vector3()) //hasLaunch depends on the project type of the damage
    {
        if (isAttackable)
        {
            // Blocking halves knockback damage (40 becomes 20). With the shield upgrade any
            // blocked hit deals 0; this needs a warriorScript on the unit.
            if (blockIsActive && hasLaunch) { damage *= 0.5f; }
            if (blockIsActive && GetComponent<warriorScript>().shieldUpgrade) { damage = 0f; }

            transform.Find("overheader").Find("OverheaderCanvas").GetComponent<unitOverheadScript>().showHP();
            // Damage equal to the remaining HP still leaves the unit alive at 0 HP; only damage
            // greater than HP goes to the death branch.
            if (damage <= HP)
            {
                HP -= damage;

                if(HP < max_HP * retreatValue) //last stand
                {
                    // Last-stand checks run only when a player unit is hit by the enemy faction,
                    // or an enemy unit by the player faction.
                    if (faction.name == "PlayerFaction")
                    {
                        if ((origin.tag == "Unit" && origin.GetComponent<UnitStatusScript>().faction.name == "EnemyFaction") 
                            || (origin.tag == "Building" && origin.GetComponent<BuildingStatusScript>().faction.name == "EnemyFaction"))
                        {
                            faction.GetComponent<PlayerFactionScript>().checkForLastStand();
                        }
                    }
                    if(faction.name == "EnemyFaction")
                    {
                        if ((origin.tag == "Unit" && origin.GetComponent<UnitStatusScript>().faction.name == "PlayerFaction")
                            || (origin.tag == "Building" && origin.GetComponent<BuildingStatusScript>().faction.name == "PlayerFaction"))
                        {
                            faction.GetComponent<edraFactionScript>().checkForLastStand();
                        }
                    }

                    if (!isHero) //heroes never retreat and obviously never enter last stand
                    {
                        // Non-heroes retreat unless their faction is already in last stand.
                        if ((faction.name == "PlayerFaction" && !faction.GetComponent<PlayerFactionScript>().lastStand)
                        || (faction.name == "EnemyFaction" && !faction.GetComponent<edraFactionScript>().lastStand))
                        {
                            retreatOrder();
                        }
                    }

                }
                // Knockback is skipped for heroes, blocking units and units held by Shadow Prison
                // or Trap.
                if (hasLaunch && !isHero && !blockIsActive && !statusEffects.Contains("Shadow Prison") && !statusEffects.Contains("Trap"))
                {
                    onInterruptEvents.Invoke();

                    // The agent is disabled so it does not fight the scripted flight, and the unit
                    // turns to face the source with only its yaw kept.
                    GetComponent<NavMeshAgent>().enabled = false;
                    if(originModifier == new Vector3(0f, 0f, 0f))
                    {
                        transform.LookAt(origin.transform.position);
                    }
                    else{ transform.LookAt(originModifier); }
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

                    if (launchObject != null) { Destroy(launchObject); } launchObject = Instantiate(Resources.Load("LaunchPivot"), transform) as GameObject;
                    if(launchModifier == new Vector3(0f, 0f, 0f))
                    {
                        // Default launch is 10 up and 10 along local -z; since the unit faces the
                        // source, that is straight away from it. Revenants fly half as far, (0, 5,
                        // -5).
                        launchVector = new Vector3(0, 10, -10);
                    }
                    else{ launchVector = launchModifier; }
                    if (type == "Revenant")
                    {
                        launchVector /= 2;
                    }
                    launchObject.transform.GetChild(0).localPosition = launchVector;
                    // Resets the bounce counter and hands control to the "launched" branch of
                    // Update.
                    hitGroundCounter = 0;
                    status = "launched";
                }

                if (blockIsActive && hasLaunch) { GetComponent<warriorScript>().blockWasUsed(); }

            }
            else
            {
            	// Lethal hit on a player unit: each same-faction Mage in the tile is asked in turn
            	// for an orb of protection, and the first that grants it cancels the death. HP is
            	// left unchanged in that case.
            	bool providedMageDefense = false;
            	if(faction.name == "PlayerFaction"){
            		List<UnitStatusScript> unitsInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[currentTile - 1];
	                for (int i = 0; i < unitsInTile.Count; i++)
	                {
	                    if (unitsInTile[i].faction == faction && unitsInTile[i].type == "Mage" 
	                    	&& unitsInTile[i].GetComponent<mageScript>().requestOrbOfProtection(gameObject))
	                    {
	                        providedMageDefense = true;
	                        break;
	                    }
	                }
	            }
		        if(!providedMageDefense){
	                if(isRallied){ unrally(); }

	                onInterruptEvents.Invoke();

	                // Frees an armoury slot on the faction's PlayerFactionScript for the listed
	                // non-hero unit types.
	                if(!isHero && (type == "Warrior" || type == "Guard" || type == "Knight" || type == "Marksman" || type == "Specialist" || type == "Healer" || type == "Mage")) { faction.GetComponent<PlayerFactionScript>().currentArmoryUnits -= 1; }
	                if (origin.tag == "Unit" && origin.GetComponent<UnitStatusScript>().faction.name == "PlayerFaction"){
		                // Kill rewards for the player: experienceValue 60 yields 3 mithril and 20
		                // expedition XP. A neutral unit killed by an enemy unit gives that faction
		                // power equal to the full experienceValue.
		                origin.GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril += experienceValue / 20f;
		                origin.GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().expeditionXP += experienceValue / 3f;
		            }
		            else if(origin.tag == "Building" && origin.GetComponent<BuildingStatusScript>().faction.name == "PlayerFaction"){
		                origin.GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().mithril += experienceValue / 20f;
		                origin.GetComponent<BuildingStatusScript>().faction.GetComponent<PlayerFactionScript>().expeditionXP += experienceValue / 3f;
		            }
		            else if(faction.name == "NeutralFaction" && origin.tag == "Unit" && origin.GetComponent<UnitStatusScript>().faction.name == "EnemyFaction"){
		            	origin.GetComponent<UnitStatusScript>().faction.GetComponent<edraFactionScript>().power += experienceValue;
		            }

		            if (faction.name == "PlayerFaction"){
		                if ((origin.tag == "Unit" && origin.GetComponent<UnitStatusScript>().faction.name == "EnemyFaction") 
		                    || (origin.tag == "Building" && origin.GetComponent<BuildingStatusScript>().faction.name == "EnemyFaction"))
		                {
		                    faction.GetComponent<PlayerFactionScript>().checkForLastStand();
		                }
		            }

		            // Removal goes through whichever faction script matches the faction's name; a
		            // faction with any other name is not deleted here.
		            if (faction.name == "PlayerFaction"){ faction.GetComponent<PlayerFactionScript>().DeleteUnit(gameObject); }
		            else if(faction.name == "EnemyFaction"){faction.GetComponent<edraFactionScript>().DeleteUnit(gameObject); }
		            else if(faction.name == "NeutralFaction"){faction.GetComponent<neutralFactionScript>().DeleteUnit(gameObject); }
		        }

            }

            

        }     
    }
    /// <summary>
    /// Stores the appearance indices and shows the matching meshes. Colours come from the faction's
    /// PlayerFactionScript arrays, and head parts are found by name under headBone.
    /// </summary>
    public void applyAppearance(int SC, int HC, int HS, int BS, int MS)
    {
        skinColor = SC;
        hairColor = HC;
        hairStyle = HS;
        beardStyle = BS;
        moustacheStyle = MS;

        if(type == "Specialist")
        {
            // Specialists replace only material slot 1 of the body mesh. The materials array is
            // read, modified and written back, because changing the returned copy alone would not
            // update the renderer.
            Material[] materials = mainbodymesh.GetComponent<SkinnedMeshRenderer>().materials;
            materials[1] = faction.GetComponent<PlayerFactionScript>().skinColors[skinColor];
            mainbodymesh.GetComponent<SkinnedMeshRenderer>().materials = materials;
        }
        else
        {
            mainbodymesh.GetComponent<SkinnedMeshRenderer>().material = faction.GetComponent<PlayerFactionScript>().skinColors[skinColor];
        }

        // Hair shows only for Workers and Specialists. Beards use numbered meshes for Workers,
        // Marksmen, Mages and Healers; Warriors, Knights and Guards get a single "beardhelmet" for
        // any non-zero style.
        if (type == "Worker" || type == "Specialist")
        {
            
            if (hairStyle != 0)
            {
                headBone.Find("hair" + hairStyle.ToString()).gameObject.SetActive(true);
                headBone.Find("hair" + hairStyle.ToString()).GetComponent<MeshRenderer>().material = faction.GetComponent<PlayerFactionScript>().hairColors[hairColor];
            }
        }
        if (type == "Worker" || type == "Marksman" || type == "Mage" || type == "Healer")
        {
            if (beardStyle != 0)
            {
                headBone.Find("beard" + beardStyle.ToString()).gameObject.SetActive(true);
                headBone.Find("beard" + beardStyle.ToString()).GetComponent<MeshRenderer>().material = faction.GetComponent<PlayerFactionScript>().hairColors[hairColor];
            }
        }
        if (type == "Warrior" || type == "Knight" || type == "Guard")
        {
            if (beardStyle != 0)
            {
                headBone.Find("beardhelmet").gameObject.SetActive(true);
                headBone.Find("beardhelmet").GetComponent<MeshRenderer>().material = faction.GetComponent<PlayerFactionScript>().hairColors[hairColor];
            }
        }
        // Every type except Specialist can show a numbered moustache mesh.
        if (type != "Specialist")
        {
            if (moustacheStyle != 0)
            {
                headBone.Find("mustache" + moustacheStyle.ToString()).gameObject.SetActive(true);
                headBone.Find("mustache" + moustacheStyle.ToString()).GetComponent<MeshRenderer>().material = faction.GetComponent<PlayerFactionScript>().hairColors[hairColor];
            }
        }
    }
    /// <summary>
    /// Finds a random open ground point 5 to 29 units from the unit inside its current tile, for
    /// idle wandering. It retries up to 30 times before falling back to the tile centre.
    /// </summary>
    Vector3 getEmptyPointInTile()
    {
        float closeDist = 5f; int attempts = 0;
        // Angle from -180 to 179 degrees and radius from 5 to 29. For example, angle 90 with
        // radius 10 gives x equal to the unit's x and y equal to its z plus 10.
        k = UnityEngine.Random.Range(-180, 180); l = UnityEngine.Random.Range(5,30);
        x = Mathf.RoundToInt(transform.position.x + Mathf.Cos(k * Mathf.Deg2Rad) * l);
        y = Mathf.RoundToInt(transform.position.z + Mathf.Sin(k * Mathf.Deg2Rad) * l);
       
            // A centre ray plus four probes 10 units away along x and z. A candidate is accepted
            // only when all five hit terrain, the four probes read the current tile, and no rock,
            // unit or building lies within closeDist of the centre hit.
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x + 10, transform.position.y + 20, y), Vector3.down, out hit1, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x - 10, transform.position.y + 20, y), Vector3.down, out hit2, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y + 10), Vector3.down, out hit3, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y - 10), Vector3.down, out hit4, 100f, LayerMask.GetMask("Terrain"));
            hitColliders = Physics.OverlapSphere(hit.point, closeDist, LayerMask.GetMask("Rock", "Unit", "Building"));

        while ((hit.collider == null || hit1.collider == null || hit2.collider == null || hit3.collider == null || hit4.collider == null || currentTile != terrain.tilemap[(int)hit1.point.z, (int)hit1.point.x] || currentTile != terrain.tilemap[(int)hit2.point.z, (int)hit2.point.x] || currentTile != terrain.tilemap[(int)hit3.point.z, (int)hit3.point.x] || currentTile != terrain.tilemap[(int)hit4.point.z, (int)hit4.point.x] || hitColliders.Length != 0) && attempts < 30)
        {
            attempts += 1;
            // The clearance radius shrinks by 10% per failed attempt (5, 4.5, 4.05 and so on), so
            // crowded tiles still yield a point.
            closeDist *= 0.9f;
            k = UnityEngine.Random.Range(-180, 180); l = UnityEngine.Random.Range(5,30);
            x = Mathf.RoundToInt(transform.position.x + Mathf.Cos(k * Mathf.Deg2Rad) * l);
            y = Mathf.RoundToInt(transform.position.z + Mathf.Sin(k * Mathf.Deg2Rad) * l);
            
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x + 10, transform.position.y + 20, y), Vector3.down, out hit1, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x - 10, transform.position.y + 20, y), Vector3.down, out hit2, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y + 10), Vector3.down, out hit3, 100f, LayerMask.GetMask("Terrain"));
            Physics.Raycast(new Vector3(x, transform.position.y + 20, y - 10), Vector3.down, out hit4, 100f, LayerMask.GetMask("Terrain"));
            hitColliders = Physics.OverlapSphere(hit.point, closeDist, LayerMask.GetMask("Rock", "Unit", "Building"));
        }
        if (attempts < 30) {
        	return(hit.point);
        }

        // Fallback: the tile centre, taken from the child of "Tiles" at index currentTile - 1 and
        // projected onto the terrain from 600 above. The agent destination is set here as well as
        // being returned.
        Vector3 tileCenter = GameObject.Find("Tiles").transform.GetChild(currentTile-1).transform.position;
        Physics.Raycast(new Vector3(tileCenter.x, tileCenter.y+600, tileCenter.z), Vector3.down, out hit, 10000, LayerMask.GetMask("Terrain"));
        GetComponent<NavMeshAgent>().SetDestination(hit.point);
        return(hit.point);
    }
    /// <summary>
    /// Idle units walk and use avoidance priority 80, giving way to moving and fighting agents at
    /// 50.
    /// </summary>
    void goIdle(){
    	action = "idle";
    	GetComponent<NavMeshAgent>().speed = walkSpeed;
    	GetComponent<NavMeshAgent>().avoidancePriority = 80;
    }
    /// <summary>
    /// Called during combat: the agent is halted by targeting its own position, the unit turns
    /// toward its target (which must be set), and it strafes at walk speed.
    /// </summary>
    public void moveSideways()
    {
        GetComponent<NavMeshAgent>().destination = transform.position;
        rotateToTarget();

        if(moveSidewaysDirection == -1)
        {
            transform.Translate(Vector3.left * Time.deltaTime * walkSpeed);
            Physics.Raycast(leftOfUnit.transform.position + new Vector3(0, 50f, 0), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain", "Rock", "Environment", "EnvironmentHidden"));
            // If the ground 10 units to the left is not terrain or belongs to another tile, the
            // direction is re-rolled to 0 (stop) or 1 (right).
            if (hit.transform.tag != "Terrain" || terrain.tilemap[(int)hit.point.z, (int)hit.point.x] != currentTile)
            {
                moveSidewaysDirection = UnityEngine.Random.Range(0, 2);
            }
        }
        else if(moveSidewaysDirection == 1)
        {
            transform.Translate(Vector3.right * Time.deltaTime * walkSpeed);
            Physics.Raycast(rightOfUnit.transform.position + new Vector3(0, 50f, 0), Vector3.down, out hit, 100f, LayerMask.GetMask("Terrain", "Rock", "Environment", "EnvironmentHidden"));
            if (hit.transform.tag != "Terrain" || terrain.tilemap[(int)hit.point.z, (int)hit.point.x] != currentTile)
            {
                // Blocked on the right: re-rolled to -1 (left) or 0 (stop).
                moveSidewaysDirection = UnityEngine.Random.Range(-1, 1);
            }
        }
    }
    /// <summary>
    /// Moves the unit away from nearby enemies in its tile, picking the candidate point with the
    /// largest summed distance to all of them. With none found, it stops and faces its target.
    /// </summary>
    public void reposition(float reposDist = 20f)
    {
        List<GameObject> enemies = new List<GameObject>();
        if (repositionIsSafe) { hitColliders = Physics.OverlapSphere(transform.position, reposDist - 5f, LayerMask.GetMask("Unit")); }
        else { hitColliders = Physics.OverlapSphere(transform.position, reposDist, LayerMask.GetMask("Unit")); }
        for(int i = 0; i < hitColliders.Length; i++)
        {
            // Only other-faction units in the same tile count; colliders on the Unit layer are
            // expected to carry UnitStatusScript.
            if (hitColliders[i].GetComponent<UnitStatusScript>().currentTile == currentTile && hitColliders[i].GetComponent<UnitStatusScript>().faction != faction)
            {
                enemies.Add(hitColliders[i].gameObject);
            }
        }
        if(enemies.Count > 0)
        {
            repositionIsSafe = false;
            float bestSum = 0, temporaryDist;
            // Tries 36 points, one every 10 degrees on a circle of radius 5. Each is valid only if
            // four probes 10 units out read the current tile and no rock lies within 8 units.
            for (i = 0; i < 36; i++)
            {
                temporaryDist = 0;

                float xComponent = transform.position.x + Mathf.Cos(i * 10 * Mathf.Deg2Rad) * 5,
                    yComponent = transform.position.z + Mathf.Sin(i * 10 * Mathf.Deg2Rad) * 5;
                Physics.Raycast(new Vector3(xComponent + 10, transform.position.y + 20, yComponent), Vector3.down, out hit1, 50f, LayerMask.GetMask("Terrain"));
                Physics.Raycast(new Vector3(xComponent - 10, transform.position.y + 20, yComponent), Vector3.down, out hit2, 50f, LayerMask.GetMask("Terrain"));
                Physics.Raycast(new Vector3(xComponent, transform.position.y + 20, yComponent + 10), Vector3.down, out hit3, 50f, LayerMask.GetMask("Terrain"));
                Physics.Raycast(new Vector3(xComponent, transform.position.y + 20, yComponent - 10), Vector3.down, out hit4, 50f, LayerMask.GetMask("Terrain"));
                hitColliders = Physics.OverlapSphere(new Vector3(xComponent, transform.position.y, yComponent), 8f, LayerMask.GetMask("Rock"));
                
                if (currentTile == terrain.tilemap[(int)hit1.point.z, (int)hit1.point.x] &&
                    currentTile == terrain.tilemap[(int)hit2.point.z, (int)hit2.point.x] &&
                    currentTile == terrain.tilemap[(int)hit3.point.z, (int)hit3.point.x] &&
                    currentTile == terrain.tilemap[(int)hit4.point.z, (int)hit4.point.x] &&
                    hitColliders.Length == 0
                )
                {
                    for (int j = 0; j < enemies.Count; j++)
                    {
                        temporaryDist += Vector3.Distance(new Vector3(xComponent, transform.position.y, yComponent), enemies[j].transform.position);
                    }

                    // bestSum starts at 0, so the first valid point is always taken and later ones
                    // only if they are farther from the enemies. If no point is valid, the
                    // destination is unchanged.
                    if(bestSum < temporaryDist)
                    {
                        bestSum = temporaryDist;
                        GetComponent<NavMeshAgent>().destination = new Vector3(xComponent, transform.position.y, yComponent);
                    }
                }
            }
        }
        else
        {
            repositionIsSafe = true;
            GetComponent<NavMeshAgent>().destination = transform.position;
            rotateToTarget();
        }
    }
    /// <summary>
    /// Wander step. Free or retreating units walk to an open point in the tile, and rallied units
    /// run to their slot in the army area.
    /// </summary>
    void idleMove()
    {
        if (!isRallied || isRetreating) {
            idleMoveTimer = 0f;
            GetComponent<NavMeshAgent>().destination = getEmptyPointInTile(); GetComponent<NavMeshAgent>().speed = walkSpeed;
        }
        else {
            // Restarting the timer 0.2 seconds short of the maximum makes a rallied unit
            // re-request its army slot about five times a second while idle.
            idleMoveTimer = idleMoveTimerMax - 0.2f;
            GetComponent<NavMeshAgent>().destination = faction.GetComponent<PlayerFactionScript>().armyArea.GetComponent<armyAreaScript>().getPositionInArmy(gameObject);
            GetComponent<NavMeshAgent>().speed = movementSpeed;
            GetComponent<NavMeshAgent>().avoidancePriority = 50;
        }
    }

    /// <summary>
    /// True when the target lies within 5 degrees of the unit's forward direction in the XZ plane.
    /// Buildings are measured to their closest point from the unit, and targets with other tags
    /// return false.
    /// </summary>
    public bool isFacingTarget(){
        if(target.tag == "Unit" && Vector3.Angle(new Vector3(target.transform.position.x - transform.position.x, 0, target.transform.position.z - transform.position.z), transform.forward) < 5f)
        {
            return true;
        }
        else if(target.tag == "Building"){
            Vector3 closestPointToBuilding = target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
            if(Vector3.Angle(new Vector3(closestPointToBuilding.x - transform.position.x, 0, closestPointToBuilding.z - transform.position.z), transform.forward) < 5f){
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Turns at most 3 × deltaTime radians per frame (about 3.4 degrees at a delta of 0.02), then
    /// keeps only the yaw. Any target not tagged "Unit" is treated as a building.
    /// </summary>
    public void rotateToTarget(float rotationSpeed = 3f){
        if(target.tag == "Unit"){
            transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, target.transform.position - transform.position, Time.deltaTime * 3f, 0.0f));
        }else{
            transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position) - transform.position, Time.deltaTime * 3f, 0.0f));
        }
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
    }

    /// <summary>
    /// Adds a timed effect and switches the unit into that effect's status. Most effects disable
    /// the agent, and each invokes onInterruptEvents; an unknown name is tracked and timed with no
    /// other change.
    /// </summary>
    public void applyEffect(string effectName, float duration){
    	if(!statusEffects.Contains(effectName)){ //first time applying effect
    		statusEffects.Add(effectName); statusEffectsDuration.Add(duration);
    		// Imprisoned units stay in place, and TakeDamage skips their knockback.
    		if(effectName == "Shadow Prison"){ //the unit cannot move and cannot run away from battle ("last stand")
    			onInterruptEvents.Invoke();
    			status = "imprisoned";
    			GetComponent<NavMeshAgent>().destination = transform.position;
    		}
    		else if(effectName == "Levitate"){ //the unit cannot move and cannot be attacked
    			onInterruptEvents.Invoke();
    			GetComponent<NavMeshAgent>().enabled = false;
    			status = "levitating";
    			isAttackable = false;
    			groundY = transform.position.y;
    		}
    		else if(effectName == "Pin"){ //the unit cannot move until the effect ends. Ends up on the ground at the end of the effect
    			onInterruptEvents.Invoke();
    			GetComponent<NavMeshAgent>().enabled = false;
    			status = "pinned";
    		}
            else if(effectName == "Trap"){ //the unit is stunned
                onInterruptEvents.Invoke();
                GetComponent<NavMeshAgent>().enabled = false;
                status = "stunned";
            }
    	}
    	else{ //unit already has a duration of this effect, so it is refreshed
    		// Reapplying an effect replaces its remaining time rather than adding to it.
    		statusEffectsDuration[statusEffects.IndexOf(effectName)] = duration;
    	}
    }
    /// <summary>
    /// Expects effectName to be in the list; Update calls it with names taken from statusEffects.
    /// Ending an effect either returns the unit to "none" or drops it with a small launch.
    /// </summary>
    public void removeEffect(string effectName){
    	int index = statusEffects.IndexOf(effectName);
    	statusEffects.RemoveAt(index); statusEffectsDuration.RemoveAt(index);
    	if(effectName == "Shadow Prison"){
    		status = "none";
    		// Released units look for a fight at once.
    		searchForEnemies(); //they can commit to battle!
    	}
    	else if(effectName == "Levitate"){
            // Ending Levitate drops the unit with a short (0, 5, -1) launch, so the landing logic
            // in Update is what restores "none" and re-enables the agent.
            isAttackable = true;
            onInterruptEvents.Invoke();
            GetComponent<NavMeshAgent>().enabled = false;
            
            if (launchObject != null) { Destroy(launchObject); } launchObject = Instantiate(Resources.Load("LaunchPivot"), transform) as GameObject;
            launchVector = new Vector3(0, 5, -1);
            launchObject.transform.GetChild(0).localPosition = launchVector;
            hitGroundCounter = 0;
            status = "launched";
        }
        else if(effectName == "Pin"){
            onInterruptEvents.Invoke();
            GetComponent<NavMeshAgent>().enabled = false;

            if (launchObject != null) { Destroy(launchObject); } launchObject = Instantiate(Resources.Load("LaunchPivot"), transform) as GameObject;
            // Pin ends with a slightly stronger backward launch, (0, 5, -3), so the unit ends up
            // on the ground.
            launchVector = new Vector3(0, 5, -3);
            launchObject.transform.GetChild(0).localPosition = launchVector;
            hitGroundCounter = 0;
            status = "launched";
        }
        else if(effectName == "Trap"){
            // Trap ends without a launch: the agent is re-enabled and the unit looks for enemies
            // immediately.
            GetComponent<NavMeshAgent>().enabled = true;
            status = "none";
            searchForEnemies();
        }
    }
    /// <summary>
    /// Hides only the overhead display and the Body child. This component keeps running, so the
    /// unit still moves and fights while hidden.
    /// </summary>
    public void hideUnit(){
        transform.Find("overheader").gameObject.SetActive(false);
        transform.Find("Body").gameObject.SetActive(false);
    }
    public void revealUnit(){
        transform.Find("overheader").gameObject.SetActive(true);
        transform.Find("Body").gameObject.SetActive(true);
    }
}
