/*
 * Drives a specialist unit's combat abilities. specialistBehaviour expects a target already set on
 * UnitStatusScript: it measures the distance to that target, lists the abilities whose range and
 * cooldown conditions hold, starts at most one of them, and otherwise steers the NavMeshAgent.
 * Update counts every cooldown down, plays the per-frame animation of whichever ability
 * castingAbilityName names, and runs the trap upgrade. A cast ends through endAbility, which
 * clears the castingAbility flag and the production value that serves as a progress percentage.
 * Start picks one of the two mutually exclusive upgrades from the faction.
 */
using System.Collections.Generic;
using UnityEngine;

public class specialistScript : MonoBehaviour
{
	
	// General	
	string castingAbilityName = "";
	
	/// <summary>
	/// Bounds in seconds of the random pause between an ability first becoming usable and it being
	/// cast; Dodge skips this pause.
	/// </summary>
	float minDelay = 0.3f;
	float maxDelay = 1f;
	
	int i;
	float dist;
	float checkForEnemiesTimer;
	
	// Ambush
	float ambushRange = 25f;
	/// <summary>
	/// Ambush is the only ability that can change the target: it picks an enemy in the unit's tile,
	/// teleports behind it and removes 70% of its maximum HP.
	/// </summary>
	float ambushCooldown = 50f;
	float ambushDuration = 1f;
	float ambushCooldownTimer;
	
	
	// Bomb
	float bombDamage = 50f;
	/// <summary>
	/// Range is measured against targetPos, which for a building is its closest point rather than
	/// its centre.
	/// </summary>
	float bombRange = 25f;
	/// <summary>
	/// The bomb cooldown starts only when the first bomb is thrown, not when the cast begins.
	/// </summary>
	float bombCooldown = 30f;
	float bombDuration = 2f;
	float bombCooldownTimer;
	
	// Dodge
	float dodgeRange = 10f;
	float dodgeCooldown = 25f;
	float dodgeDuration = 1f;
	float dodgeCooldownTimer;
	
	// Heartseeker;
	float heartseeker1Damage = 20f;
	/// <summary>
	/// Heartseeker uses two objects in sequence: heartseeker1Obj with the first damage at cast
	/// start, then heartseeker2Obj with the second damage later in the animation.
	/// </summary>
	float heartseeker2Damage = 50f;
	float heartseekerRange = 8f;
	float heartseekerCooldown = 14;
	float heartseekerDuration = 1.5f;
	float heartseekerCooldownTimer;
	
	// Ability objects
	GameObject castingAbilityObj;
	public GameObject bombObj;
	public GameObject heartseeker1Obj;
	public GameObject heartseeker2Obj;
	// Ability declarations used in unit script
	float animationTimer;
	float globalCooldownTimer;
	/// <summary>
	/// Set when the random pre-cast pause has started, so the next eligible call casts instead of
	/// pausing again; endAbility clears it.
	/// </summary>
	bool globalCooldownWasDelayed;
	/// <summary>
	/// One-shot flags, so each timed spawn inside an animation happens once even though Update
	/// tests its threshold every frame.
	/// </summary>
	bool bomb1WasInstantiated;
	bool bomb2WasInstantiated;
	bool heartseeker2wasinstantiated;
	// Target locations
	Vector3 bombTargetArea;
	
	// Upgrades
	bool skirmisherUpgrade;
	bool trapUpgrade;
	/// <summary>
	/// Seconds spent with action "fighting", reset to zero otherwise. Above 15 it lets Ambush take
	/// any target, not only one above 400 HP.
	/// </summary>
	public float ambushPreparationTimer;
	/// <summary>
	/// Used in place of dodgeCooldown while the skirmisher upgrade is active.
	/// </summary>
	float dodgeWithSkirmisherCooldown = 15f;
	
	// Trap
	public float trapEnergy;
	/// <summary>
	/// trapEnergy rises by one per second while the trap charges, is clamped at 100, and is copied
	/// to production.
	/// </summary>
	public GameObject trapObj;
	private GameObject currentTrap;
	/// <summary>
	/// The tile the trap was placed in; leaving that tile destroys the trap.
	/// </summary>
	private int trapTile;
	
	void Start()
	{
		// The trap upgrade wins when both faction flags are set.
		if(GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive2)
		{
			enableUpgradeTrap();
		} else if(GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().specialistUpgradeActive1)
		{
			enableUpgradeSkirmisher();
		}	
	}
    
	
    /// <summary>
    /// Requires a non-null target; any target not tagged Unit is read as a building.
    /// </summary>
    public void specialistBehaviour()
    {
    	List<string> allowedAbilities = new List<string>();
    	Vector3 targetPos;
    	if(GetComponent<UnitStatusScript>().target.tag == "Unit")
    	{
    		targetPos = GetComponent<UnitStatusScript>().target.transform.position;
    	} else
    	{
    		// For buildings the distance is taken to the nearest point of the building, so large
    		// buildings count as in range sooner.
    		targetPos = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
    	}
    	dist = Vector3.Distance(transform.position, targetPos);
    	
    	// DODGE
    	if(globalCooldownTimer<=0 && dist<dodgeRange && dodgeCooldownTimer<=0 &&
    		GetComponent<UnitStatusScript>().target.tag == "Unit" &&
    		GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().castingAbility)
    	{
    		// Dodge is only offered against a unit that is itself casting.
    		allowedAbilities.Add("Dodge");
    	}
    	
    	// BOMB
    	if(GetComponent<UnitStatusScript>().isFacingTarget() && 
    		globalCooldownTimer<=0 && dist<bombRange && bombCooldownTimer<=0)
    	{
    		// A Unit target must also be attackable; buildings always qualify.
    		if(GetComponent<UnitStatusScript>().target.tag == "Building" || 
    			GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
    		{
	    		allowedAbilities.Add("Bomb");
	    	}
    	}
    	
    	// HEARTSEEKER
    	if(skirmisherUpgrade && GetComponent<UnitStatusScript>().isFacingTarget() && 
    		globalCooldownTimer<=0 && dist<heartseekerRange && heartseekerCooldownTimer<=0)
    	{
    		if(GetComponent<UnitStatusScript>().target.tag == "Building" || 
    			GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
    		{
	    		allowedAbilities.Add("Heartseeker");
	    	}
    	}
    	
    	// ASSASSINATE
    	if( globalCooldownTimer<=0 && ambushCooldownTimer<=0)
    	{
	    	float highestHp = 0;
	    	// The index is currentTile-1, so tiles are numbered from 1.
	    	List<UnitStatusScript> enemiesInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[GetComponent<UnitStatusScript>().currentTile-1];
	    	for(i=0;i<enemiesInTile.Count;i++)
	    	{
	    		// Only enemies with status "none" count, and each must beat the highest HP seen so
	    		// far, so the scan settles on the healthiest enemy.
	    		if(enemiesInTile[i].faction != GetComponent<UnitStatusScript>().faction && 
		    			enemiesInTile[i].isAttackable &&
		    			enemiesInTile[i].status == "none" &&
		    			enemiesInTile[i].HP > highestHp)
	    		{
	    				highestHp = enemiesInTile[i].HP;
	    				
	    				// Without 15 s of fighting, only an enemy above 400 HP qualifies. Example:
	    				// HPs 300, 500, 450 give 300 (too low), then 500 (taken), and 450 is
	    				// skipped. Each qualifying enemy becomes the target. Remove then Add keeps
	    				// at most one Ambush entry, and that entry reflects the last chosen
	    				// enemy's range.
	    				if(ambushPreparationTimer > 15 || highestHp>400)
	    				{
	    					GetComponent<UnitStatusScript>().target = enemiesInTile[i].gameObject;
	    					
			    			// targetPos and dist now refer to the new target, and the movement
			    			// block below reuses them.
			    			targetPos = GetComponent<UnitStatusScript>().target.transform.position;
			    			dist = Vector3.Distance(transform.position, targetPos);
			    			allowedAbilities.Remove("Ambush");
			    			if(dist < ambushRange && !allowedAbilities.Contains("Ambush"))
							{
								allowedAbilities.Add("Ambush");
							}
		    			}
	    			}
	    	}
    	}
    	
		// Decide use of ability
		if(allowedAbilities.Contains("Dodge"))
    	{
    				// Dodge is tested before the pause branch, so it fires in the same call in
    				// which it becomes allowed.
    				dodgeCooldownTimer = dodgeCooldown;
    				if(skirmisherUpgrade)
    				{
    					dodgeCooldownTimer = dodgeWithSkirmisherCooldown;
    				}
    				GetComponent<UnitStatusScript>().castingAbility = true;
    				transform.LookAt(GetComponent<UnitStatusScript>().target.transform.position);
    				transform.rotation = Quaternion.Euler(0,transform.rotation.eulerAngles.y,0);
    				// The dodge spawns bombObj at the caster's own position with bomb damage;
    				// Update then slides the unit backwards.
    				castingAbilityObj = Instantiate(bombObj,transform.position + new Vector3(0, 1.5f, 0),transform.rotation);
    				castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
    				castingAbilityObj.GetComponent<AbilityScript>().targetArea = transform.position;
    				castingAbilityObj.GetComponent<AbilityScript>().damage = bombDamage;
    				castingAbilityName = "Dodge";
    				animationTimer = dodgeDuration;	
    	} else if (allowedAbilities.Count>0 && globalCooldownWasDelayed == false)
		{
			// The first call with anything allowed only starts a 0.3 to 1 s pause. No ability is
			// allowed while globalCooldownTimer is positive. Once the timer expires, the still-set
			// flag makes the next call cast.
			globalCooldownTimer = Random.Range(minDelay,maxDelay);
			globalCooldownWasDelayed = true;
		} else if(allowedAbilities.Contains("Heartseeker"))
		{
			heartseekerCooldownTimer = heartseekerCooldown;
			heartseeker2wasinstantiated = false;
			GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName = "Heartseeker";
			castingAbilityObj = Instantiate(heartseeker1Obj,transform.position,transform.rotation);
			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
			castingAbilityObj.GetComponent<AbilityScript>().damage = heartseeker1Damage;
			animationTimer = heartseekerDuration;	
		} else if(allowedAbilities.Contains("Ambush"))
    	{
    		ambushCooldownTimer = ambushCooldown;
    		GetComponent<UnitStatusScript>().castingAbility = true;
    		// Copying the target's position and rotation, then stepping 5 units back in local
    		// space, puts the specialist behind the target. Example: a max_HP of 500 takes 350
    		// damage at once.
    		transform.position = GetComponent<UnitStatusScript>().target.transform.position;
    		transform.rotation = GetComponent<UnitStatusScript>().target.transform.rotation;
    		transform.Translate(Vector3.back*5);
    		GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().TakeDamage(GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().max_HP*0.7f,gameObject);
	    	castingAbilityName = "Ambush";
	    	animationTimer = ambushDuration;	
    	} else if(allowedAbilities.Contains("Bomb"))
		{
	    	// This only starts the animation; Update throws the bombs and sets the cooldown.
	    	GetComponent<UnitStatusScript>().castingAbility = true;
	    	bomb1WasInstantiated = false;
	    	bomb2WasInstantiated = false;
			castingAbilityName = "Bomb";
			animationTimer = bombDuration;
		}
    	
    	// MOVEMENT
		if(GetComponent<UnitStatusScript>().castingAbility == false)
		{
			// With both cooldowns running the unit repositions at 20, though the branches below
			// can still set a destination in the same call.
			if(ambushCooldownTimer>0 && bombCooldownTimer>0)
    		{
    			GetComponent<UnitStatusScript>().reposition(20f);
    		}
		
			// Ambush is ready but out of range: chase the target if Ambush would accept it, and
			// return so the bomb branch cannot override the destination.
			if(ambushCooldownTimer <= 0 && dist>ambushRange)
			{
				if(ambushPreparationTimer > 15 || 
				(GetComponent<UnitStatusScript>().target.tag == "Unit" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().HP > 400))
				{
					GetComponent<UnityEngine.AI.NavMeshAgent>().destination = targetPos;
					return;
				}
			}
			// Close in only when a bomb could be started; otherwise sidestep.
			if(bombCooldownTimer <= 0 && globalCooldownTimer<=0) {
				GetComponent<UnityEngine.AI.NavMeshAgent>().destination = targetPos;
			} else {
				GetComponent<UnitStatusScript>().moveSideways();
			}
		}
    }
    
    /// <summary>
    /// Runs every frame whether or not specialistBehaviour is called.
    /// </summary>
    void Update()
    {
    	// increment timers
    	if(GetComponent<UnitStatusScript>().action == "fighting")
    	{
    		ambushPreparationTimer+=Time.deltaTime;
    	} else {
    		ambushPreparationTimer=0;
    	}
    	if(globalCooldownTimer > 0)
		{
			globalCooldownTimer-=Time.deltaTime;
		}
    	if(ambushCooldownTimer > 0)
    	{
    		ambushCooldownTimer-=Time.deltaTime;
    	}
    	if(bombCooldownTimer > 0)
		{
    		bombCooldownTimer-=Time.deltaTime;
    	}
    	if(dodgeCooldownTimer > 0)
		{
			dodgeCooldownTimer-=Time.deltaTime;
		}
    	if(heartseekerCooldownTimer > 0)
		{
			heartseekerCooldownTimer-=Time.deltaTime;
		}
		
		// Trap mechanics
		if(trapUpgrade)
		{
			// Moving to another tile discards the trap and its energy.
			if(currentTrap != null && trapTile != GetComponent<UnitStatusScript>().currentTile)
			{
				Destroy(currentTrap);
				trapEnergy = 0;
			}
			// The trap charges only while the unit is idle, not defending, and has no tile path
			// queued.
			if(GetComponent<UnitStatusScript>().isDefending == false && 
				GetComponent<UnitStatusScript>().action == "idle" &&
				GetComponent<UnitStatusScript>().tilePath.Count == 0)
			{
				// Summon trap
				if(currentTrap == null)
				{
				// The trap is instantiated with the prefab's own transform; trapTile records which
				// tile it belongs to.
				currentTrap = Instantiate(trapObj);
				currentTrap.GetComponent<AbilityScript>().caster = gameObject;
				trapTile = GetComponent<UnitStatusScript>().currentTile;
				}
				if(trapEnergy<100)
				{
				trapEnergy+=Time.deltaTime;
				} else {
				trapEnergy = 100;
				}
				GetComponent<UnitStatusScript>().production = trapEnergy;	
			}
		}
		
		
		// if casting abilities
		if(GetComponent<UnitStatusScript>().castingAbility)
    	{
    			if(castingAbilityName == "Ambush")
    			{
		    		// Each cast pins the NavMeshAgent destination to the current position, so
		    		// pathing does not fight the scripted motion.
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
    				//ambush
		    		animationTimer -= Time.deltaTime;
		    		// production holds progress in percent: elapsed time over duration, times 100.
		    		GetComponent<UnitStatusScript>().production = (ambushDuration-animationTimer)*100/ambushDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			} else if(castingAbilityName == "Bomb")
    			{
    				// Bomb
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
		    		if(GetComponent<UnitStatusScript>().target!=null) {
		    			GetComponent<UnitStatusScript>().rotateToTarget(3f);
		    		}
		    		animationTimer -= Time.deltaTime;
		    		// Losing the target before the first throw cancels the cast with no cooldown
		    		// spent. After the first throw, the stored bombTargetArea lets the second bomb
		    		// land even if the target is gone.
		    		if((animationTimer >1 || bomb1WasInstantiated == false) && GetComponent<UnitStatusScript>().target==null)
		    		{
		    			endAbility();
		    		} else 
		    		if(animationTimer <=1 && bomb1WasInstantiated == false)
		    		{
		    			bomb1WasInstantiated = true;
		    			// The cooldown is set here, so it runs from the first throw.
		    			bombCooldownTimer = bombCooldown;
		    			castingAbilityObj = Instantiate(bombObj,transform.position + new Vector3(0, 1.5f, 0),transform.rotation);
		    			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
		    			bombTargetArea = GetComponent<UnitStatusScript>().target.transform.position;
		    			castingAbilityObj.GetComponent<AbilityScript>().targetArea = bombTargetArea;
		    			castingAbilityObj.GetComponent<AbilityScript>().damage = bombDamage;
		    		} else 
		    		if(animationTimer <=0.7f && bomb2WasInstantiated == false)
		    		{
		    			bomb2WasInstantiated = true;
		    			castingAbilityObj = Instantiate(bombObj,transform.position + new Vector3(0, 1.5f, 0),transform.rotation);
		    			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
		    			castingAbilityObj.GetComponent<AbilityScript>().targetArea = bombTargetArea;
		    			castingAbilityObj.GetComponent<AbilityScript>().damage = bombDamage;
		    		}
		    		// Timeline for the 2 s cast: the first bomb flies at 1 s elapsed and the
		    		// second at 1.3 s. At a timer of 0.5, progress is (2-0.5)*100/2 = 75.
		    		GetComponent<UnitStatusScript>().production = (bombDuration-animationTimer)*100/bombDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			} else if(castingAbilityName == "Dodge")
    			{
    				// Dodge
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
		    		if(GetComponent<UnitStatusScript>().target!=null) {
		    			GetComponent<UnitStatusScript>().rotateToTarget(3f);
		    		}
		    		animationTimer -= Time.deltaTime;
		    		// Backward speed is (0.1/(elapsed+0.1)-0.09)*100. It is about 91 units/s at
		    		// the start and falls to about 0.09 at 1 s, a sharp burst that dies away.
		    		transform.Translate(Vector3.back*Time.deltaTime*(0.1f/(dodgeDuration-animationTimer+0.1f)-0.09f)*100);
		    		GetComponent<UnitStatusScript>().production = (dodgeDuration-animationTimer)*100/dodgeDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			} else if(castingAbilityName == "Heartseeker")
    			{
    				// Heartseeker
    				if(!heartseeker2wasinstantiated)
    				{
    					// Forward speed (1.2+sin(8.5t-1.7))*5 swings between 1 and 11 units/s, and
    					// it stops once the second object exists.
    					transform.Translate(Vector3.forward*Time.deltaTime*(1.2f+Mathf.Sin(8.5f*animationTimer-1.7f))*5);
    				}
    				if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
    				
		    		if(GetComponent<UnitStatusScript>().target!=null) {
		    			GetComponent<UnitStatusScript>().rotateToTarget(3f);
		    		}
		    		animationTimer -= Time.deltaTime;
		    		
		    		if(animationTimer <= 0.8f && heartseeker2wasinstantiated == false)
		    		{	
		    			// The first object is removed from 0.8 s remaining and the second is
		    			// spawned at 0.7 s; endAbility destroys the second.
		    			Destroy(castingAbilityObj);
		    		}
		    		
		    		if(animationTimer <= 0.7f && heartseeker2wasinstantiated == false)
		    		{
		    			heartseeker2wasinstantiated = true;
		    			castingAbilityObj = Instantiate(heartseeker2Obj,transform.position,transform.rotation);
		    			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
		    			castingAbilityObj.GetComponent<AbilityScript>().damage = heartseeker2Damage;
		    		}
		    		
		    		GetComponent<UnitStatusScript>().production = (heartseekerDuration-animationTimer)*100/heartseekerDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			}
    	}
    }
    
    /// <summary>
    /// Only the four known names clear castingAbility, and Heartseeker also destroys its live
    /// object. Clearing globalCooldownWasDelayed means the next ability waits through a fresh
    /// pause.
    /// </summary>
    public void endAbility()
    {
    	globalCooldownWasDelayed = false;
   		GetComponent<UnitStatusScript>().production=0;
    			if(castingAbilityName == "Ambush")
    			{
    				// ambush
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			} else if(castingAbilityName == "Bomb")
    			{
    				// Bomb
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			} else if(castingAbilityName == "Dodge")
    			{
    				// Dodge
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			} else if(castingAbilityName == "Heartseeker")
    			{
    				// Heartseeker
		    		Destroy(castingAbilityObj);
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			}
    }
    
    
    /// <summary>
    /// Turning on one upgrade always turns the other off.
    /// </summary>
    public void enableUpgradeSkirmisher()
    {
    	trapUpgrade = false;
    	skirmisherUpgrade = true;
    }
    
     public void enableUpgradeTrap()
    {
    	trapUpgrade = true;
    	skirmisherUpgrade = false;
    }
}
