/*
 * Drives a wolf unit's single melee ability, Bite. wolfBehaviour expects a target on
 * UnitStatusScript: it checks facing, range and cooldowns, waits a random 2–5 s pause, then starts
 * the bite or moves the unit. Update counts timers down and plays the lunge, spawning the damaging
 * bite object partway through. endAbility removes that object and clears castingAbility.
 */
using System.Collections.Generic;
using UnityEngine;

public class wolfScript : MonoBehaviour
{
	
	// General	
	string castingAbilityName = "";
	
	float minDelay = 2;
	float maxDelay = 5;
	
	int i;
	float dist;
	float checkForEnemiesTimer;
	
	// Bite
	float biteDamage = 60f;
	float biteRange = 7f;
	/// <summary>
	/// The cooldown starts when the lunge begins, not when the bite lands.
	/// </summary>
	float biteCooldown = 10f;
	float biteCooldownTimer;
	float biteDuration = 1f;
	
	// Ability objects
	GameObject castingAbilityObj;
	public GameObject biteObj;
	// Ability declarations used in unit script
	float animationTimer;
	float globalCooldownTimer;
	bool globalCooldownWasDelayed;
	bool biteWasInstantiated;
    
    public void wolfBehaviour()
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
    	
    	
    	// BITE
    	if(GetComponent<UnitStatusScript>().isFacingTarget() && 
    		globalCooldownTimer<=0 && dist<biteRange && biteCooldownTimer<=0)
    	{
    		if(GetComponent<UnitStatusScript>().target.tag == "Building" || 
    			GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
    		{
	    		allowedAbilities.Add("Bite");
	    	}
    	}
    	
		// Decide use of ability
		if(allowedAbilities.Count>0 && globalCooldownWasDelayed == false)
		{
			// The first eligible call only starts the 2–5 s pause; when it expires, the flag makes
			// the next eligible call bite.
			globalCooldownTimer = Random.Range(minDelay,maxDelay);
			globalCooldownWasDelayed = true;
		} else if(allowedAbilities.Contains("Bite"))
		{
			biteCooldownTimer = biteCooldown;
			GetComponent<UnitStatusScript>().castingAbility = true;
			castingAbilityName = "Bite";
			biteWasInstantiated = false;
			animationTimer = biteDuration;
		}
    	
    	// MOVEMENT
		if(GetComponent<UnitStatusScript>().castingAbility == false)
		{
			// The wolf chases only when a bite could be started. With bite on cooldown it
			// repositions at 20; during the pause it sidesteps.
			if(biteCooldownTimer <= 0 && dist>biteRange && globalCooldownTimer<=0) {
				GetComponent<UnityEngine.AI.NavMeshAgent>().destination = targetPos;
			} else {
				if(biteCooldownTimer > 0)
				{
					GetComponent<UnitStatusScript>().reposition(20f);
				} else {
					GetComponent<UnitStatusScript>().moveSideways();
				}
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
    	if(biteCooldownTimer > 0)
    	{
    		biteCooldownTimer-=Time.deltaTime;
    	}
    	
    	
		// if casting abilities
		if(GetComponent<UnitStatusScript>().castingAbility)
    	{
    			if(castingAbilityName == "Bite")
    			{
    				// Bite
		    		transform.Translate(Vector3.forward*Time.deltaTime*Mathf.Sin(3.15f*animationTimer)*15);
		    		if(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled){GetComponent<UnityEngine.AI.NavMeshAgent>().destination = transform.position;}
		    		if(GetComponent<UnitStatusScript>().target!=null) {
		    			GetComponent<UnitStatusScript>().rotateToTarget(3f);
		    		}
		    		// This is tested before the decrement, so the bite object appears once the
		    		// timer drops below 0.3, about 0.7 s into the lunge.
		    		if(animationTimer < 0.3f && biteWasInstantiated == false)
		    		{
		    			biteWasInstantiated = true;
		    			castingAbilityObj = Instantiate(biteObj,transform.position,transform.rotation);
		    			castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
		    			castingAbilityObj.GetComponent<AbilityScript>().damage = biteDamage;
		    		}
		    		animationTimer -= Time.deltaTime;
		    		GetComponent<UnitStatusScript>().production = (biteDuration-animationTimer)*100/biteDuration;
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
    			if(castingAbilityName == "Bite")
    			{
    				// Bite
		    		Destroy(castingAbilityObj);
		    		GetComponent<UnitStatusScript>().castingAbility = false;
    			}
    }
}
