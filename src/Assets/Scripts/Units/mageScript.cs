/*
 * Runs an AI mage unit on top of the UnitStatusScript on the same object. mageBehaviour picks and
 * starts an ability against the current target, or moves toward or around it. Update counts down
 * cooldowns, starts teleports along long tile paths, sends the unit to Arcane Orb buildings to
 * refill mana, and advances whichever cast is running. A cast is tracked by
 * UnitStatusScript.castingAbility, castingAbilityName and animationTimer: a starting path sets all
 * three, the matching Update branch counts the timer down and applies the effect, and endAbility
 * clears the cast and restarts the global cooldown. Orb of Protection is started from outside
 * through requestOrbOfProtection, and the faction upgrade read in Start changes cooldowns, mana
 * refunds and refill speed.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class mageScript : MonoBehaviour {
	/// <summary>
	/// Loop counter kept as a field and reused by mageBehaviour and checkForRefillTarget, so its
	/// value does not carry meaning between calls.
	/// </summary>
	int i;
	string castingAbilityName = "";
	Vector3 destination;
	/// <summary>
	/// Distance to the current destination, but the Levitate target search and checkForRefillTarget
	/// overwrite it with other distances.
	/// </summary>
	float dist;
	float manaRefillSpeed = 10f;
	float checkForEnemiesTimer;
	/// <summary>
	/// Spawned effect of the current cast; endAbility destroys it for Arcane Blast and Orb of
	/// Protection.
	/// </summary>
	GameObject castingAbilityObj;
	/// <summary>
	/// Seconds left in the current cast, counted down in Update; it also drives the production
	/// percentage shown for the cast.
	/// </summary>
	float animationTimer;
	public GameObject lightningStrikeObj; 
	public GameObject arcaneBlastObj;
	public GameObject orbOfProtectionObj;

	//globalne
	float globalCooldown = 15f;
	/// <summary>
	/// Seconds until another ability may be started; it counts down in Update and blocks every
	/// ability while it is above zero.
	/// </summary>
	float globalCooldownTimer;
	/// <summary>
	/// Set when mageBehaviour has scheduled the short random pre-cast delay instead of casting;
	/// endAbility clears it, so each new cast begins with a fresh delay.
	/// </summary>
	bool globalCooldownWasDelayed;
	float globalRange = 30f;
	/// <summary>
	/// Bounds in seconds for that pre-cast delay.
	/// </summary>
	float minDelay = 1f;
	float maxDelay = 3f;
	
	//lightning strike
	float lightningStrikeDamage = 210f;
	float lightningStrikeCost = 60f;
	/// <summary>
	/// Guards the Lightning Strike spawn so it happens once per cast, even though the timer check
	/// stays true on later frames.
	/// </summary>
	bool lightningWasInstantiated;
	float lightningStrikeDuration = 4f;

	//arcane blast
	float arcaneBlastDamage = 75f;
	float arcaneBlastCost = 15f;
	bool arcaneBlastWasInstantiated;
	float arcaneBlastDuration = 0.5f;

	//levitate
	float levitateCost = 40f;
	/// <summary>
	/// The two enemies lifted by the current Levitate; they keep the effect until endAbility
	/// removes it.
	/// </summary>
	UnitStatusScript levitateTarget1;
	UnitStatusScript levitateTarget2;
	float levitateDuration = 20f;

	//orb of protection
	float orbOfProtectionDuration = 5f;
	float orbOfProtectionCost = 30f;

	//teleportation
	float teleportationCost = 10f;
    float teleportationCooldownTimer;
	/// <summary>
	/// Spot on the last tile of the path where the teleport lands, chosen when the teleport starts.
	/// </summary>
	Vector3 teleportationPoint;
    float teleportationCooldown = 3f;
    float teleportationDuration = 1f;
	/// <summary>
	/// Makes the position jump happen on one frame only, halfway through the cast.
	/// </summary>
	bool teleportationWasActivated;

	//relik
	bool potionOfIntellectUpgrade;
	bool potionOfWisdomUpgrade;


	/// <summary>
	/// With minimumMP equal to the Arcane Blast cost (15), Update orders a retreat once MP drops
	/// below what the cheapest attack needs.
	/// </summary>
	public void Start() {
		this.GetComponent<UnitStatusScript>().minimumMP = arcaneBlastCost;

		// The two upgrades exclude each other; if both faction flags are set, only Potion of
		// Intellect is enabled.
		if(this.GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive1==true) enableUpgradePotionOfIntellect();
		else if(this.GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().mageUpgradeActive2==true) enableUpgradePotionOfWisdom();
	}

	/// <summary>
	/// Chooses this frame's action toward UnitStatusScript.target, which must be set. Ability
	/// candidates are collected by name, one is chosen at random, and the cast is started. When
	/// nothing is cast, the unit approaches or moves sideways.
	/// </summary>
	public void mageBehaviour() {
		List<string> possibleCastingAbilities = new List<string>();

		// Units are aimed at directly; for a building, the point of it closest to the mage is used
		// so range is measured to its edge.
		if (this.GetComponent<UnitStatusScript>().target.tag=="Unit")
			destination = this.GetComponent<UnitStatusScript>().target.transform.position;
		else destination = this.GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);

		dist=Vector3.Distance(transform.position,destination);

		int enemyCount=0;
		// The game manager keeps per-tile lists indexed from 0 while tile numbers start at 1,
		// hence currentTile-1.
		List<UnitStatusScript> unitsToLevitate = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[this.GetComponent<UnitStatusScript>().currentTile-1];
		for( i=0; i<unitsToLevitate.Count; ++i) {
			if (unitsToLevitate[i].faction!=this.GetComponent<UnitStatusScript>().faction && unitsToLevitate[i].isAttackable) enemyCount++;
		}

		// Levitate needs at least three attackable enemies on the mage's tile, which leaves two to
		// lift and one to fight; it ignores range.
		if(enemyCount>=3 && globalCooldownTimer <=0 && this.GetComponent<UnitStatusScript>().MP>=levitateCost && this.GetComponent<UnitStatusScript>().target.tag=="Unit" &&
			this.GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable) {
			possibleCastingAbilities.Add("Levitate");
		}

		// Lightning Strike and Arcane Blast both need the target closer than 30 units; with 70 MP
		// both are candidates, with 20 MP only Arcane Blast.
		if (dist<globalRange && globalCooldownTimer <=0 && this.GetComponent<UnitStatusScript>().MP>=lightningStrikeCost && this.GetComponent<UnitStatusScript>().target.tag=="Unit" &&
			this.GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable) {
			possibleCastingAbilities.Add("Lightning Strike");
		}

		if (dist<globalRange && globalCooldownTimer <=0 && this.GetComponent<UnitStatusScript>().MP>=arcaneBlastCost && this.GetComponent<UnitStatusScript>().target.tag=="Unit" &&
			this.GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable) {
			possibleCastingAbilities.Add("Arcane Blast");
		}

		string pickedCastingAbility="";
		// Random.Range with ints excludes the upper bound, so each candidate index is equally
		// likely.
		if (possibleCastingAbilities.Count>0) pickedCastingAbility = possibleCastingAbilities[Random.Range(0,possibleCastingAbilities.Count)];

		// The first time any ability is available, the cast is postponed by a random 1 to 3
		// seconds and the ability just picked is dropped; once that timer runs out, a new pick
		// goes to the branches below.
		if (possibleCastingAbilities.Count>0 && globalCooldownWasDelayed==false) {
			globalCooldownTimer = Random.Range(minDelay,maxDelay);
			globalCooldownWasDelayed=true;
		}
		else if(pickedCastingAbility=="Levitate") {
			this.GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName="Levitate";
			// Levitate pays its cost at once. With Potion of Intellect the cooldown becomes 5
			// seconds; with Potion of Wisdom a third of the cost comes back, so 40 MP costs about
			// 26.7.
			globalCooldownTimer=globalCooldown;
			this.GetComponent<UnitStatusScript>().MP -= levitateCost;
			if (potionOfIntellectUpgrade) globalCooldownTimer = globalCooldown/3;//relik
			else if (potionOfWisdomUpgrade) this.GetComponent<UnitStatusScript>().MP += levitateCost/3;//relik

			//szuka najdalszego wroga
			float tempDist = 0;
			// Picks the attackable enemy on this tile that is farthest from the mage.
			for( i=0; i<unitsToLevitate.Count; ++i) {
				if (unitsToLevitate[i].faction!=this.GetComponent<UnitStatusScript>().faction && unitsToLevitate[i].isAttackable) {
					dist=Vector3.Distance(transform.position,unitsToLevitate[i].transform.position);
					if (dist>tempDist) {
						tempDist = dist;
						levitateTarget1=unitsToLevitate[i];
                    }
				}
			}

			//szuka drugiego najdalszego wroga
			tempDist = 0;
			// Picks the next farthest enemy, skipping the first target; the three-enemy check
			// above makes a second one available from this same list.
			for( i=0; i<unitsToLevitate.Count; ++i) {
				if (unitsToLevitate[i].faction!=this.GetComponent<UnitStatusScript>().faction && unitsToLevitate[i].isAttackable && unitsToLevitate[i]!=levitateTarget1) {
					dist=Vector3.Distance(transform.position,unitsToLevitate[i].transform.position);
					if (dist>tempDist) {
						tempDist = dist;
						levitateTarget2 = unitsToLevitate[i];
					}
				}
			}

			levitateTarget1.applyEffect("Levitate",99f);//efekty nie wygasna same, efekt usuwany dopiero w endAbility()
			levitateTarget2.applyEffect("Levitate",99f);

			// Levitate holds the mage for 20 seconds before endAbility frees both targets.
			animationTimer = levitateDuration;
		}
		else if(pickedCastingAbility=="Lightning Strike") {
			// Unlike Levitate, Lightning Strike and Arcane Blast take their mana in Update when
			// the effect spawns, not here.
			globalCooldownTimer=globalCooldown;

			this.GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName="Lightning Strike";
			lightningWasInstantiated=false;

			animationTimer = lightningStrikeDuration;
		}
		else if(pickedCastingAbility=="Arcane Blast") {
			globalCooldownTimer=globalCooldown;

			this.GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName="Arcane Blast";
			arcaneBlastWasInstantiated=false;

			animationTimer = arcaneBlastDuration;
		}

        // When not casting, the mage closes in only when it is out of range and off cooldown;
        // otherwise it strafes.
        if (this.GetComponent<UnitStatusScript>().castingAbility==false) {
			if (globalCooldownTimer <=0 && dist>globalRange) {		
				this.GetComponent<NavMeshAgent>().destination = destination;
			}
			else {
				this.GetComponent<UnitStatusScript>().moveSideways();
			}	
        }
	}//end of behaviour

	/// <summary>
	/// Each frame either handles movement, mana and retreat while idle, or advances the active
	/// cast.
	/// </summary>
	void Update() {
		// Both cooldowns count down every frame whether or not a cast is running.
		if (globalCooldownTimer > 0f) {//po wykonaniu akcji tylko zmniejsza timer
			globalCooldownTimer-=Time.deltaTime;
		}
		if (teleportationCooldownTimer > 0f) teleportationCooldownTimer-=Time.deltaTime;

		if (this.GetComponent<UnitStatusScript>().castingAbility == false && this.GetComponent<UnitStatusScript>().status=="none") {
			// Teleport is considered only for paths of more than three tiles, and only while
			// moving to a tile or heading to refill mana.
			if (this.GetComponent<UnitStatusScript>().tilePath.Count > 3) {//teleportacja
	            if (this.GetComponent<UnitStatusScript>().action=="moveToTile" || this.GetComponent<UnitStatusScript>().action=="refillMana") {//jak idzie to nie moze teleportowac do omijania tileow
		            if (globalCooldownTimer <= 0f && teleportationCooldownTimer <= 0f && this.GetComponent<UnitStatusScript>().MP >= teleportationCost) {
		            	// Tile numbers start at 1, so the vision array and the Tiles children are
		            	// read at index tile-1; the teleport needs the destination tile to be
		            	// visible.
		            	if(transform.parent.parent.Find("VisionManager").GetComponent<visionManagerScript>().tileVision[this.GetComponent<UnitStatusScript>().tilePath
		            	[this.GetComponent<UnitStatusScript>().tilePath.Count-1]-1]>0) {
		            	//bierze ostatni tile w tilePath i cel teleportacji to najblizszy punkt ostatniego tile
							teleportationPoint=GameObject.Find("Tiles").transform.GetChild(this.GetComponent<UnitStatusScript>().tilePath[this.GetComponent<UnitStatusScript>().tilePath.Count-1]-1).GetComponent<CapsuleCollider>().ClosestPoint(transform.position);
							this.GetComponent<UnitStatusScript>().castingAbility = true;
							castingAbilityName="Teleportation";
							teleportationWasActivated=false;
							animationTimer = teleportationDuration;
		            	}
		            }
		        }
			}

			// While idle at its target tile with MP below maximum, the mage refills from any
			// Arcane Orb on the same tile holding more than a twentieth of its maximum (more than
			// 10 MP for a 200 MP orb). If several match, each call replaces the last, so the last
			// match in child order becomes the target.
			if (this.GetComponent<UnitStatusScript>().MP < this.GetComponent<UnitStatusScript>().max_MP && this.GetComponent<UnitStatusScript>().action=="idle" && this.GetComponent<UnitStatusScript>().tilePath.Count==0 &&
				this.GetComponent<UnitStatusScript>().targetTile==this.GetComponent<UnitStatusScript>().currentTile) {

				Transform buildings = transform.parent.parent.Find("Buildings");
				for(int i=0; i<buildings.childCount; ++i) {
					if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType=="Arcane Orb" && 
					buildings.GetChild(i).GetComponent<BuildingStatusScript>().currentTile == this.GetComponent<UnitStatusScript>().currentTile &&
					buildings.GetChild(i).GetComponent<BuildingStatusScript>().MP > buildings.GetChild(i).GetComponent<BuildingStatusScript>().max_MP/20f) {
						RefillManaOrder(buildings.GetChild(i).gameObject);
            	    }
				}
        	}

			// Below minimumMP the unit retreats once; isRetreating keeps the order from repeating
			// every frame.
			if(this.GetComponent<UnitStatusScript>().MP < this.GetComponent<UnitStatusScript>().minimumMP && this.GetComponent<UnitStatusScript>().isRetreating==false) {
				this.GetComponent<UnitStatusScript>().retreatOrder();
			}

			// A retreating mage keeps looking for an orb until a refill order has been given.
			if (this.GetComponent<UnitStatusScript>().isRetreating==true && this.GetComponent<UnitStatusScript>().action!="refillMana") checkForRefillTarget();

			// Refilling starts only after the unit has reached the orb's tile and finished its
			// path.
			if (this.GetComponent<UnitStatusScript>().action=="refillMana" && this.GetComponent<UnitStatusScript>().tilePath.Count==0 && this.GetComponent<UnitStatusScript>().targetTile==this.GetComponent<UnitStatusScript>().currentTile) {				
				// Refilling stops when the orb is gone, enemy fighters stand on the orb's tile,
				// the mage is full, or the orb is empty; walk speed is restored because
				// RefillManaOrder switched to movementSpeed.
				if (this.GetComponent<UnitStatusScript>().target == null || GameObject.Find("GameManager").GetComponent<GameManagerScript>().hasEnemyFightersAt(this.GetComponent<UnitStatusScript>().faction, this.GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().currentTile) || this.GetComponent<UnitStatusScript>().MP >= this.GetComponent<UnitStatusScript>().max_MP || this.GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().MP <=0) {
					GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
					this.GetComponent<UnitStatusScript>().action = "idle";
					this.GetComponent<UnitStatusScript>().tilePath = new List<int>();
				}
				else {
					Vector3 orbCenter = this.GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);

					// Within 2 units of the orb's nearest point the mage stops and moves mana from
					// orb to mage at manaRefillSpeed per second: 10 MP per second by default, 20
					// with Potion of Wisdom.
					if (Vector3.Distance(transform.position,orbCenter)<2) {
						GetComponent<NavMeshAgent>().destination = transform.position;
						this.GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().MP -= Time.deltaTime * manaRefillSpeed;
						this.GetComponent<UnitStatusScript>().MP += Time.deltaTime * manaRefillSpeed;

						if (this.GetComponent<UnitStatusScript>().target!=null) this.GetComponent<UnitStatusScript>().rotateToTarget(3f);
					}
					else GetComponent<NavMeshAgent>().destination = orbCenter;
				}
			}
		}//if not casting etc.
		else if (this.GetComponent<UnitStatusScript>().castingAbility) {
			// The mage stands still while casting. The bolt spawns when 1 second is left, 3
			// seconds into the 4-second cast, and that is when the mana is paid and the upgrade
			// applied.
			if (castingAbilityName=="Lightning Strike") {
				if(GetComponent<NavMeshAgent>().enabled==true) GetComponent<NavMeshAgent>().destination = transform.position;
				if (this.GetComponent<UnitStatusScript>().target!=null) this.GetComponent<UnitStatusScript>().rotateToTarget(3f);

		        animationTimer-=Time.deltaTime;
		        if(animationTimer<=1f && lightningWasInstantiated==false) {
		        	lightningWasInstantiated = true;
		        	globalCooldownTimer = globalCooldown;
		        	this.GetComponent<UnitStatusScript>().MP -= lightningStrikeCost;
					if (potionOfIntellectUpgrade) globalCooldownTimer = globalCooldown/3;//relik
					else if (potionOfWisdomUpgrade) this.GetComponent<UnitStatusScript>().MP += lightningStrikeCost/3;//relik

		        	castingAbilityObj = Instantiate(lightningStrikeObj,transform.position,transform.rotation);
		        	castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
		        	castingAbilityObj.GetComponent<AbilityScript>().target = this.GetComponent<UnitStatusScript>().target;
		        	castingAbilityObj.GetComponent<AbilityScript>().damage = lightningStrikeDamage;
		        }
		        // Progress as a percentage of the cast: with 3 seconds left of 4, (4-3)*100/4 =
		        // 25.
		        this.GetComponent<UnitStatusScript>().production = (lightningStrikeDuration-animationTimer)*100/lightningStrikeDuration;
		        if (animationTimer<=0) {
		        	endAbility();
		        }
			}//lightning strike

			// Arcane Blast spawns when its half-second timer runs out, then the cast lasts until
			// the spawned object no longer exists.
			if (castingAbilityName=="Arcane Blast") {
				if(GetComponent<NavMeshAgent>().enabled==true) GetComponent<NavMeshAgent>().destination = transform.position;
				if (this.GetComponent<UnitStatusScript>().target!=null) this.GetComponent<UnitStatusScript>().rotateToTarget(3f);

		        animationTimer-=Time.deltaTime;
		        if(animationTimer<=0 && arcaneBlastWasInstantiated==false) {
		        	arcaneBlastWasInstantiated=true;
		        	globalCooldownTimer = globalCooldown;
		        	this.GetComponent<UnitStatusScript>().MP -= arcaneBlastCost;
					if (potionOfIntellectUpgrade) globalCooldownTimer = globalCooldown/3;//relik
					else if (potionOfWisdomUpgrade) this.GetComponent<UnitStatusScript>().MP += arcaneBlastCost/3;//relik
					

		        	castingAbilityObj = Instantiate(arcaneBlastObj,transform.position,transform.rotation);
		        	castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
		        	castingAbilityObj.GetComponent<AbilityScript>().target = this.GetComponent<UnitStatusScript>().target;
		        	castingAbilityObj.GetComponent<AbilityScript>().damage = arcaneBlastDamage;

		        	this.GetComponent<UnitStatusScript>().production = (arcaneBlastDuration-animationTimer)*100/arcaneBlastDuration;
		        }
		        else if (arcaneBlastWasInstantiated==true) {//czeka az arcaneBlast zakonczy animacje
		        	this.GetComponent<UnitStatusScript>().production = 100;
		        	// Unity reports a destroyed object as equal to null, so the cast ends once the
		        	// blast has removed itself.
		        	if(castingAbilityObj == null) endAbility();
		        }
			}//arcane blast

			// While both targets exist, the mage turns toward the midpoint between them; only the
			// yaw is kept so it stays upright.
			if (castingAbilityName=="Levitate") {
				if (levitateTarget1!=null && levitateTarget2!=null) {
					Vector3 levitationPoint = new Vector3((levitateTarget1.transform.position.x+levitateTarget2.transform.position.x)/2,
					(levitateTarget1.transform.position.y+levitateTarget2.transform.position.y)/2,
					(levitateTarget1.transform.position.z+levitateTarget2.transform.position.z)/2);

					transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, levitationPoint-transform.position, Time.deltaTime * 3,0.0f));			
					transform.rotation=Quaternion.Euler(0f,transform.rotation.eulerAngles.y,0f);
				}

				if(GetComponent<NavMeshAgent>().enabled==true) GetComponent<NavMeshAgent>().destination = transform.position;
				if (this.GetComponent<UnitStatusScript>().target!=null) this.GetComponent<UnitStatusScript>().rotateToTarget(3f);

		        animationTimer-=Time.deltaTime;

		        this.GetComponent<UnitStatusScript>().production = (levitateDuration-animationTimer)*100/levitateDuration;
            	if (animationTimer<=0) {
		        	endAbility();
		        }
			}//levitate

			// Orb of Protection was fully set up in requestOrbOfProtection; here only the 5-second
			// timer runs before endAbility lifts the protection.
			if (castingAbilityName=="Orb of Protection") {
				if(GetComponent<NavMeshAgent>().enabled==true) GetComponent<NavMeshAgent>().destination = transform.position;
				if (this.GetComponent<UnitStatusScript>().target!=null) this.GetComponent<UnitStatusScript>().rotateToTarget(3f);

		        animationTimer-=Time.deltaTime;

		        this.GetComponent<UnitStatusScript>().production = (orbOfProtectionDuration-animationTimer)*100/orbOfProtectionDuration;
            	if (animationTimer<=0) {
		        	endAbility();
		        }
			}//orb of protection

			// The 1-second teleport jumps halfway through, when 0.5 seconds are left, and also
			// starts its own 3-second cooldown.
			if (castingAbilityName=="Teleportation") {
				if(GetComponent<NavMeshAgent>().enabled==true) GetComponent<NavMeshAgent>().destination = transform.position;

		        animationTimer-=Time.deltaTime;
		        if(animationTimer<=0.5f && teleportationWasActivated==false) {
		        	globalCooldownTimer = globalCooldown;
		        	teleportationCooldownTimer = teleportationCooldown;
		        	this.GetComponent<UnitStatusScript>().MP -= teleportationCost;
		        	// The navigation agent is switched off while the transform is moved and
		        	// switched back on after, so it takes up path-following from the new spot; the
		        	// landing point is raised by 2 on y.
		        	GetComponent<NavMeshAgent>().enabled = false;
		        	teleportationWasActivated=true;
		        	transform.position = teleportationPoint + new Vector3(0,2,0);
		        	// Clearing the path and returning to idle drops the rest of the walk the
		        	// teleport replaced.
		        	this.GetComponent<UnitStatusScript>().tilePath.Clear(); 
		        	this.GetComponent<UnitStatusScript>().action = "idle";
		        	GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().walkSpeed;
		        	GetComponent<NavMeshAgent>().enabled = true;
		        }

		        this.GetComponent<UnitStatusScript>().production = (teleportationDuration-animationTimer)*100/teleportationDuration;
            	if (animationTimer<=0) {
		        	endAbility();
		        }
			}//teleportation
		}//if casting
	}//end of update

    /// <summary>
    /// Closes the current cast. It resets production and the pre-cast delay flag, restarts the
    /// 15-second global cooldown, and undoes the effects of the named ability. Potion of Intellect
    /// shortens that cooldown to 5 seconds for every ability except Orb of Protection and
    /// Teleportation.
    /// </summary>
    public void endAbility() {
    	globalCooldownWasDelayed = false;
        this.GetComponent<UnitStatusScript>().production = 0;
    	globalCooldownTimer = globalCooldown;
    	if (potionOfIntellectUpgrade && castingAbilityName!="Orb of Protection" && castingAbilityName!="Teleportation") globalCooldownTimer = globalCooldown/3;//relik
    	this.GetComponent<UnitStatusScript>().castingAbility=false;

        if (castingAbilityName=="Lightning Strike") {			
        }
        else if(castingAbilityName=="Arcane Blast") {
        	Destroy(castingAbilityObj);
        }
        else if(castingAbilityName=="Levitate") {
        	if(levitateTarget1!=null) levitateTarget1.removeEffect("Levitate");
        	if(levitateTarget2!=null) levitateTarget2.removeEffect("Levitate");
        }
        else if(castingAbilityName=="Orb of Protection") {
        	// Makes the protected unit, stored as target by requestOrbOfProtection, attackable
        	// again before its orb is destroyed.
        	this.GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable = true;
        	Destroy(castingAbilityObj);
        }
        else if(castingAbilityName=="Teleportation") {
        }
    }//end of endAbility

	/// <summary>
	/// Finds an orb to refill from while retreating. Orbs holding more than a twentieth of their
	/// maximum are candidates; those with no path are dropped, the shortest path in tiles wins, and
	/// straight-line distance breaks ties.
	/// </summary>
	void checkForRefillTarget() {
		Debug.Log("check");
		Transform buildings = transform.parent.parent.Find("Buildings");

		List<GameObject> arcaneOrbs = new List<GameObject>();
		for(int i=0; i<buildings.childCount; ++i) {
			if (buildings.GetChild(i).GetComponent<BuildingStatusScript>().buildingType == "Arcane Orb" && 
			buildings.GetChild(i).GetComponent<BuildingStatusScript>().MP > buildings.GetChild(i).GetComponent<BuildingStatusScript>().max_MP/20f) {
				arcaneOrbs.Add(buildings.GetChild(i).gameObject);
            }
		}

		if(arcaneOrbs.Count>0) {
			List<List<int>> paths = new List<List<int>>();
			for(i=0; i<arcaneOrbs.Count; ++i) {
				paths.Add(transform.parent.parent.GetComponent<PlayerFactionScript>().findPath(this.GetComponent<UnitStatusScript>().currentTile, arcaneOrbs[i].GetComponent<BuildingStatusScript>().currentTile,transform.position));
				// A path made of the single value -1 means the orb cannot be reached; both lists
				// shrink together and i steps back so the next entry is not skipped.
				if (paths[i].Count==1 && paths[i][0]==-1) { paths.RemoveAt(i); arcaneOrbs.RemoveAt(i); i--; }//no path to that orb
			}

			float shortestPathLength = 999f;
			for(i=0; i<arcaneOrbs.Count; ++i) {
				// Example: path lengths 4, 2 and 2 give a shortest length of 2, and the nearer of
				// the last two orbs is chosen.
				if (paths[i].Count<shortestPathLength) shortestPathLength = paths[i].Count;
			}

			float minDist = 9999f;
			int index = -1;
			for(i=0; i<arcaneOrbs.Count; ++i) {
				if (paths[i].Count==shortestPathLength) {
					dist=Vector3.Distance(transform.position,arcaneOrbs[i].transform.position);
					if (dist<minDist) {
						minDist=dist;
						index = i;
					}
				}
			}

			// If every orb was unreachable the lists are empty, index stays -1, and no order is
			// given.
			if (index!=-1) RefillManaOrder(arcaneOrbs[index]);

		}
	}//end of checkForRefillTarget

	/// <summary>
	/// Sends the unit to the orb's tile and marks it as refilling; it moves at movementSpeed until
	/// Update restores walkSpeed.
	/// </summary>
	void RefillManaOrder(GameObject targetArcaneOrb) {
		this.GetComponent<UnitStatusScript>().moveOrder(targetArcaneOrb.GetComponent<BuildingStatusScript>().currentTile);
		this.GetComponent<UnitStatusScript>().target = targetArcaneOrb;
		this.GetComponent<UnitStatusScript>().action = "refillMana";
		GetComponent<NavMeshAgent>().speed = GetComponent<UnitStatusScript>().movementSpeed;
	}

	/// <summary>
	/// Lets another unit ask for protection. It is accepted only when this mage is fighting, has
	/// status "none", is not casting and has at least 30 MP; otherwise it returns false and changes
	/// nothing.
	/// </summary>
	public bool requestOrbOfProtection(GameObject requester) {
		if (this.GetComponent<UnitStatusScript>().action=="fighting" && this.GetComponent<UnitStatusScript>().status=="none" && this.GetComponent<UnitStatusScript>().castingAbility==false &&
			this.GetComponent<UnitStatusScript>().MP >= orbOfProtectionCost) {
			globalCooldownTimer=globalCooldown;

			this.GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName="Orb of Protection";

			animationTimer = orbOfProtectionDuration;

			this.GetComponent<UnitStatusScript>().MP -= orbOfProtectionCost;

			// The requester becomes the mage's target, and stays its target after the cast ends.
			this.GetComponent<UnitStatusScript>().target = requester;
			castingAbilityObj = Instantiate(orbOfProtectionObj,requester.transform.position + new Vector3(0,2,0),transform.rotation);
			castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
			castingAbilityObj.GetComponent<AbilityScript>().target = this.GetComponent<UnitStatusScript>().target;
			// The requester cannot be attacked until endAbility restores it after 5 seconds.
			requester.GetComponent<UnitStatusScript>().isAttackable=false;

			return true;
		}
		else return false;

	}//end of requestOrbOfProtection

	/// <summary>
	/// Potion of Intellect cuts most cooldowns to a third, switches on its two potion models and
	/// the Wisdom ones off, and keeps refill speed at 10.
	/// </summary>
	public void enableUpgradePotionOfIntellect() {
		potionOfIntellectUpgrade = true;
		potionOfWisdomUpgrade = false;
		this.transform.Find("Body").Find("MAGE").Find("IntPotion1").gameObject.SetActive(true);
		this.transform.Find("Body").Find("MAGE").Find("IntPotion2").gameObject.SetActive(true);
		this.transform.Find("Body").Find("MAGE").Find("WisPotion1").gameObject.SetActive(false);
		this.transform.Find("Body").Find("MAGE").Find("WisPotion2").gameObject.SetActive(false);
		manaRefillSpeed = 10;
	}

	/// <summary>
	/// Potion of Wisdom refunds a third of the cost of Levitate, Lightning Strike and Arcane Blast,
	/// shows its own potion models, and doubles refill speed to 20 MP per second.
	/// </summary>
	public void enableUpgradePotionOfWisdom() {
		potionOfIntellectUpgrade = false;
		potionOfWisdomUpgrade = true;
		this.transform.Find("Body").Find("MAGE").Find("IntPotion1").gameObject.SetActive(false);
		this.transform.Find("Body").Find("MAGE").Find("IntPotion2").gameObject.SetActive(false);
		this.transform.Find("Body").Find("MAGE").Find("WisPotion1").gameObject.SetActive(true);
		this.transform.Find("Body").Find("MAGE").Find("WisPotion2").gameObject.SetActive(true);
		manaRefillSpeed = 20f;
	}


}
