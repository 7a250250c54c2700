/*
 * Runs a bear unit's one melee ability, a two-hit Claws attack. bearBehaviour must be called while
 * UnitStatusScript holds a target. It measures the distance to that target, lists Claws as ready
 * when the bear faces it, is in range and is off cooldown, and otherwise chases or sidesteps.
 * Update counts down the cooldowns and plays the cast: it lunges forward, swaps the first claw
 * object for the second partway through, reports progress through production, and calls endAbility
 * when the cast time is over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class bearScript : MonoBehaviour
{
    int i;
    float dist;

    string castingAbilityName = "";

    float checkForEnemiesTimer = 0f;

    GameObject castingAbilityObj;

    //Claws
    public GameObject claws1Obj;
    public GameObject claws2Obj;

    float clawsCooldownTimer = 0;

    float animationTimer = 0;


    float globalCooldownTimer = 0;
    bool globalCooldownWasDelayed = false;


    /// <summary>
    /// Bounds, in seconds, of the random wait inserted before each Claws cast.
    /// </summary>
    float minDelay = 1f;
    float maxDelay = 3f;

    float claws1Damage = 40f;
    float claws2Damage = 60f;
    float clawsRange = 7;
    float clawsCooldown = 7f;
    float clawsDuration = 1.5f;

    public void bearBehaviour()
    {
        List<string> listOfReadyAbilities = new List<string>();



        Vector3 target;
        if(GetComponent<UnitStatusScript>().target.tag == "Unit")
        {
            target = GetComponent<UnitStatusScript>().target.transform.position;
        } else
        {
            // For buildings, distance is taken to the closest point of the footprint instead of
            // the building's centre.
            target = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
        }
        dist = Vector3.Distance(transform.position, target);

        //Claws
        if (GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < clawsRange && clawsCooldownTimer <= 0)
        {
            // Buildings are always valid targets, while units qualify only when isAttackable is
            // set.
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                listOfReadyAbilities.Add("Claws");
            }
        }

       

        //pick an ability to use
        if (listOfReadyAbilities.Count > 0 && !globalCooldownWasDelayed){
            globalCooldownTimer = Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        } else 
        if (listOfReadyAbilities.Contains("Claws")) //if ready
        {
            //define cooldown on ability
            clawsCooldownTimer = clawsCooldown;
            // Reset so that the second claw hit can spawn once during this cast.
            claws2wasinstantiated = false;

            //prepare abilities effects in unitStatusScript
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Claws";

            //put ability object into casting position and to face in the correct direction
            castingAbilityObj = Instantiate(claws1Obj, transform.position, transform.rotation);
            castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
            castingAbilityObj.GetComponent<AbilityScript>().damage = claws1Damage;
            animationTimer = clawsDuration;
        }

        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            //return to attacking if no ability is available
            if (clawsCooldownTimer <= 0 && dist > clawsRange)
            {
                GetComponent<NavMeshAgent>().destination = target;
            }
            else
            {
                GetComponent<UnitStatusScript>().moveSideways();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        //global cooldown
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }
        //claws ability behaviour
        if (clawsCooldownTimer > 0)
        {
            clawsCooldownTimer -= Time.deltaTime;
        }

        if (GetComponent<UnitStatusScript>().castingAbility && castingAbilityName == "Claws")
        {
            //rotation effect of claws animation
            transform.Translate(Vector3.forward * Time.deltaTime * (1.2f + Mathf.Sin(8.5f * animationTimer - 1.7f))  * 5);

            if (GetComponent<NavMeshAgent>().enabled)
            {
                GetComponent<NavMeshAgent>().destination = transform.position; //to prevent sliding
            }
            


            if (GetComponent<UnitStatusScript>().target != null) //face target during cast
            {
                GetComponent<UnitStatusScript>().rotateToTarget(3f);
            }

            animationTimer -= Time.deltaTime;

            // With 1.5 seconds of cast time, the first claw object is removed at 0.8 seconds left
            // and the second is spawned at 0.7 seconds left. The flag stops the second spawn from
            // repeating.
            if (animationTimer <= 0.8f && !claws2wasinstantiated)
            {
                Destroy(castingAbilityObj);
            }
            
            if(animationTimer <= 0.7f && !claws2wasinstantiated)
            {
                claws2wasinstantiated = true;
                castingAbilityObj = Instantiate(claws2Obj, transform.position, transform.rotation);
                castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                castingAbilityObj.GetComponent<AbilityScript>().damage = claws2Damage;
            }

            // Progress as a percentage. For example, with 0.75 of 1.5 seconds left, (1.5 - 0.75) *
            // 100 / 1.5 = 50.
            GetComponent<UnitStatusScript>().production = (clawsDuration - animationTimer) * 100/clawsDuration;

            

            if(animationTimer <= 0)
            {
                endAbility();
            }





        }
        
    }

    /// <summary>
    /// Resets the wait flag so the next ready Claws waits again, clears the progress value, and
    /// destroys whichever claw object is still live.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;
        GetComponent<UnitStatusScript>().production = 0;
        if (castingAbilityName == "Claws")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }

    bool claws2wasinstantiated = false;
}
