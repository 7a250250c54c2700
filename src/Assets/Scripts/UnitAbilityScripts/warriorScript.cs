/*
 * Drives the Strike and Block abilities of a warrior or guard unit. warriorBehaviour expects a
 * target on UnitStatusScript: it checks Strike's facing, range and cooldown, inserts a random
 * pause before the first eligible cast, then starts Strike or steers the NavMeshAgent. Update
 * counts timers down, animates the active cast, regenerates HP under the amulet upgrade, and arms
 * Block for units of type Warrior. blockWasUsed interrupts any current cast to play Block, and
 * endAbility finishes either ability and clears the castingAbility flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class warriorScript : MonoBehaviour
{
	
	// General	
	string castingAbilityName = "";
	
	/// <summary>
	/// Random pause in seconds between Strike becoming usable and being cast.
	/// </summary>
	public float minDelay = 1f;
	public float maxDelay = 3f;
	
	int i;
	float dist;
	float checkForEnemiesTimer;
	
	// Strike
	float strikeDamageGuard = 50f;
	/// <summary>
	/// Units of type "Warrior" deal this damage; any other type uses the guard value.
	/// </summary>
	float strikeDamageWarrior = 70f;
	float strikeRange = 7f;
	float strikeCooldown = 5f;
	float strikeDuration = 1f;
	float strikeCooldownTimer;
	
	
	// Block
	float blockCooldown = 25f;
	/// <summary>
	/// Starts at 4 rather than 0, so Block is first armed 4 s after the unit starts.
	/// </summary>
	float blockCooldownTimer = 4f;
	float blockDuration = 0.5f;
	// Shield upgrade
	public bool shieldUpgrade;
	public GameObject shieldObj;
	/// <summary>
	/// Block cooldown used in place of blockCooldown with the shield upgrade.
	/// </summary>
	float shieldBlockCooldown = 15f;
	public bool enchantedAmuletUpgrade;
	public GameObject enchantedAmuletObj;
	
	// Ability objects
	GameObject castingAbilityObj;
	public GameObject strikeObj;
	// Ability declarations used in unit script
	float animationTimer;
	float globalCooldownTimer;
	bool globalCooldownWasDelayed;
	
	void Start()
	{
		// Shield wins when both faction flags are set.
		if(GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive1)
		{
			enableUpgradeShield();
		} else if(GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().warriorUpgradeActive2)
		{
			enableUpgradeEnchantedAmulet();
		}
	}
	
	/// <summary>
	/// Raises Warrior strike damage to 90 and narrows the pause to 0.3–0.35 s.
	/// </summary>
	public void TEMP_GET_HERO_BUFFS()
	{
		strikeDamageWarrior = 90f;
		minDelay = 0.3f;
		maxDelay = 0.35f;
	}
    
	
    public void warriorBehaviour()
    {
    	List<string> allowedAbilities = new List<string>();
    	Vector3 targetPos;
    	if(GetComponent<UnitStatusScript>().target.tag == "Unit")
    	{
    		targetPos = GetComponent<UnitStatusScript>().target.transform.position;
    	} else
    	{
    		targetPos = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
    	}
    	dist = Vector3.Distance(transform.position, targetPos);
    	
    	// STRIKE
    	if(GetComponent<UnitStatusScript>().isFacingTarget() && 
    		globalCooldownTimer<=0 && dist<strikeRange && strikeCooldownTimer<=0)
    	{
    		if(GetComponent<UnitStatusScript>().target.tag == "Building" || 
    			GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
    		{
	    		allowedAbilities.Add("Strike");
	    	}
    	}
		
		// Decide use of ability
		if(allowedAbilities.Count>0 && globalCooldownWasDelayed == false)
		{
			// The first eligible call only starts the pause. Strike is unavailable while
			// globalCooldownTimer is positive, and once it expires the set flag lets the next call
			// cast.
			globalCooldownTimer = Random.Range(minDelay,maxDelay);
			globalCooldownWasDelayed = true;
		} else if(allowedAbilities.Contains("Strike"))
		{
			strikeCooldownTimer = strikeCooldown;
			GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName = "Strike";
			castingAbilityObj = Instantiate(strikeObj,transform.position,transform.rotation);
			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
			if(GetComponent<UnitStatusScript>().type=="Warrior")
			{
				castingAbilityObj.GetComponent<AbilityScript>().damage = strikeDamageWarrior;
			} else {
				castingAbilityObj.GetComponent<AbilityScript>().damage = strikeDamageGuard;
			}
			animationTimer = strikeDuration;
    	}
    	
    	// MOVEMENT
		if(GetComponent<UnitStatusScript>().castingAbility == false)
		{
			// The unit stops approaching 1 unit inside strike range (6 of 7), so it sidesteps at a
			// distance Strike can still reach.
			if(dist>strikeRange-1) {
				GetComponent<UnityEngine.AI.NavMeshAgent>().destination = targetPos;
			} else {
				GetComponent<UnitStatusScript>().moveSideways();
			}
		}
    }
    
    void Update()
    {
    	// increment timers
    	if(globalCooldownTimer > 0)
		{
			globalCooldownTimer-=Time.deltaTime;
		}
    	if(strikeCooldownTimer > 0)
    	{
    		strikeCooldownTimer-=Time.deltaTime;
    	}
    	// Check existing buffs
		if(enchantedAmuletUpgrade && GetComponent<UnitStatusScript>().action != "fighting" && GetComponent<UnitStatusScript>().HP < GetComponent<UnitStatusScript>().max_HP)
		{
			// The amulet regenerates 1 HP per second while not fighting and below max HP, with
			// particles as the visual.
			GetComponent<UnitStatusScript>().HP += Time.deltaTime*1;
			enchantedAmuletObj.GetComponent<ParticleSystem>().emissionRate = 5;
		} else if(GetComponent<UnitStatusScript>().type == "Warrior")
		{
			enchantedAmuletObj.GetComponent<ParticleSystem>().emissionRate = 0;
		}
		if(GetComponent<UnitStatusScript>().type == "Warrior")
		{
		// Block applies only to type Warrior; once the countdown ends, blockIsActive stays set
		// until blockWasUsed clears it.
		if(blockCooldownTimer > 0)
		{
			blockCooldownTimer-=Time.deltaTime;
		} else {
			if(blockCooldownTimer <= 0)
			{
				GetComponent<UnitStatusScript>().blockIsActive = true;
			}
		}
		}
		
		// if casting abilities
		if(GetComponent<UnitStatusScript>().castingAbility)
    	{
    			if(castingAbilityName == "Strike")
    			{
    				// Strike
		    		transform.Translate(Vector3.forward*Time.deltaTime*Mathf.Sin(3.15f*animationTimer)*5);
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
		    		animationTimer -= Time.deltaTime;
		    		GetComponent<UnitStatusScript>().production = (strikeDuration-animationTimer)*100/strikeDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			} 
    			if(castingAbilityName == "Block")
    			{
    				// Block
		    		transform.Translate(Vector3.back*Time.deltaTime*Mathf.Sin(3.15f*animationTimer)*2);
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
		    		animationTimer -= Time.deltaTime;
		    		GetComponent<UnitStatusScript>().production = (blockDuration-animationTimer)*100/blockDuration;
		    		if(animationTimer <= 0)
		    		{
		    			endAbility();
		    		}
    			}
    	}
    }
    
    public void endAbility()
    {
    	globalCooldownWasDelayed = false;
   		GetComponent<UnitStatusScript>().production=0;
    			if(castingAbilityName == "Strike")
    			{
    				// Strike
		    		Destroy(castingAbilityObj);
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			} else if(castingAbilityName == "Block")
    			{
    				// Block
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			}
    }
    
    /// <summary>
    /// Calling endAbility first ends a Strike in progress and destroys its object before Block
    /// takes over the cast.
    /// </summary>
    public void blockWasUsed()
    {
    	endAbility();
    	GetComponent<UnitStatusScript>().castingAbility = true;
		castingAbilityName = "Block";
    	blockCooldownTimer = blockCooldown;
    	if(shieldUpgrade)
    	{
    		blockCooldownTimer = shieldBlockCooldown;
    	}
    	GetComponent<UnitStatusScript>().blockIsActive = false;
    	animationTimer = blockDuration;
    }
    
    public void enableUpgradeShield()
    {
    	shieldUpgrade = true;
    	enchantedAmuletUpgrade = false;
    	shieldObj.SetActive(true);
    	enchantedAmuletObj.SetActive(false);
    	// The two upgrades set different retreatValue values and swap which object is visible.
    	GetComponent<UnitStatusScript>().retreatValue = -1f;
    }
    
    public void enableUpgradeEnchantedAmulet()
    {
    	shieldUpgrade = false;
    	enchantedAmuletUpgrade = true;
    	shieldObj.SetActive(false);
    	enchantedAmuletObj.SetActive(true);
    	GetComponent<UnitStatusScript>().retreatValue = 0.3f;
    }
}
