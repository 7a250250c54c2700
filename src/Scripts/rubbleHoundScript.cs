/*
 * Drives the combat AI of a unit with two abilities, Pin and Bite. rubbleHoundBehaviour either
 * starts a cast, rolls a random 1 to 3 second delay before Bite, or steers the unit. Update ticks
 * cooldowns and plays the active cast through castingAbilityName, phase and animationTimer, then
 * calls endAbility, which clears UnitStatusScript.castingAbility. Pin works in two phases: a lunge
 * until the hound is within 2 units, then a hold that applies a "Pin" effect and deals damage
 * every half second. endAbility removes that effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class rubbleHoundScript : MonoBehaviour
{
    private string castingAbilityName = "";
    private int i;
    private float minDelay = 1;
    private float maxDelay = 3;

    private float dist;
    private float checkForEnemiesTimer;
    private GameObject castingAbilityObj;
    private float animationTimer;
    private int phase = 0;
    private float globalCooldownTimer;
    private bool globalCooldownWasDelayed = false;

    //ability-specific variables
    //---------------------------
    public GameObject biteObj;
    private float pinDamage = 15;
    private float pinRange = 16;
    private float pinCooldown = 25;
    private float pinCooldownTimer = 0;
    /// <summary>
    /// Upper bound for the whole Pin cast; once the lunge connects, the timer is reset to 3.5
    /// seconds for the hold.
    /// </summary>
    private float pinDuration = 5;
    private float biteDamage = 50;
    private float biteRange = 8;
    private float biteCooldown = 7;
    private float biteCooldownTimer = 0;
    private float biteDuration = 1;

    private bool biteWasInstantiated = false;
    private int pinDpsCounter = 0;
    private float pinDpsTimer = 0;
    //--------------------------------

    
    public void rubbleHoundBehaviour()
    {
        List<string> viableAbilities = new List<string>();

        Vector3 destination;

        if (GetComponent<UnitStatusScript>().target.tag == "Unit")
        {
            destination = GetComponent<UnitStatusScript>().target.transform.position;
        }
        else
        {
            destination = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
        }

        dist = Vector3.Distance(transform.position, destination);

        //Check can-cast-conditions of each ability
        if (GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < biteRange && biteCooldownTimer <= 0)
        {
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                viableAbilities.Add("Bite");
            }
        }
        // Pin is only for attackable units that are not already pinned, in range 16 and faced.
        // Unlike Bite, it needs no delay roll, but it still waits for globalCooldownTimer to be at
        // or below zero.
        if (GetComponent<UnitStatusScript>().target.tag == "Unit" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().statusEffects.Contains("Pin") == false && GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < pinRange && pinCooldownTimer <= 0 && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
        {
            viableAbilities.Add("Pin");
        }

        if (viableAbilities.Contains("Pin"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Pin";
            // The cooldown is set here and again on contact, so the 25 seconds effectively count
            // from the moment the pin lands.
            pinCooldownTimer = pinCooldown;
            pinDpsCounter = 0;
            pinDpsTimer = 0;
            phase = 1;

            animationTimer = pinDuration;
        }
        else if (viableAbilities.Count > 0 && globalCooldownWasDelayed == false)
        {
            globalCooldownTimer = Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else if (viableAbilities.Contains("Bite"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Bite";
            biteWasInstantiated = false;
            animationTimer = biteDuration;
        }

        // If Pin is ready and no delay is pending, the unit closes to Pin range 16; otherwise it
        // closes to Bite range 8 when Bite is ready. With both on cooldown it calls
        // reposition(20); otherwise it strafes. Example: Pin on cooldown, Bite ready, dist 5
        // strafes.
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            if (pinCooldownTimer <= 0 && dist > pinRange && globalCooldownTimer <= 0)
            {
                GetComponent<NavMeshAgent>().destination = destination;
            }
            else if (biteCooldownTimer <= 0 && dist > biteRange && globalCooldownTimer <= 0)
            {
                GetComponent<NavMeshAgent>().destination = destination;
            }
            else if (pinCooldownTimer > 0 && biteCooldownTimer > 0)
            {
                GetComponent<UnitStatusScript>().reposition(20);
            }
            else
            {
                GetComponent<UnitStatusScript>().moveSideways();
            }
        }
    }

    private void Update()
    {
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }

        if (pinCooldownTimer > 0)
        {
            pinCooldownTimer -= Time.deltaTime;
        }

        if (biteCooldownTimer > 0)
        {
            biteCooldownTimer -= Time.deltaTime;
        }

        if (GetComponent<UnitStatusScript>().castingAbility)
        {
            if (castingAbilityName == "Pin")
            {
                // A lost target ends Pin at once, before any phase touches it.
                if (GetComponent<UnitStatusScript>().target == null)
                {
                    endAbility();
                    return;
                }

                if (phase == 1)
                {
                    // Speed is 6 * (1 - cos(2t)), between 0 and 12, because cos(x + π) = -cos x.
                    // Example: at the start, t = 5 gives 6 * (1 + 0.839), about 11.0.
                    transform.Translate(Vector3.forward * Time.deltaTime * (6*(Mathf.Cos(2 * animationTimer + 3.1415f) + 1)));

                    transform.LookAt(GetComponent<UnitStatusScript>().target.transform.position);
                    // Keeps only the yaw after LookAt, so the unit faces the target without
                    // tilting.
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

                    if (GetComponent<NavMeshAgent>().enabled)
                    {
                        GetComponent<NavMeshAgent>().destination = this.transform.position;
                    }

                    // Contact happens within 2 units. If it never comes within the 5 seconds, the
                    // cast ends without pinning. On contact the progress bar jumps to (5 - 3.5) *
                    // 100 / 5 = 30.
                    if (Vector3.Distance(transform.position, GetComponent<UnitStatusScript>().target.transform.position) < 2)
                    {
                        animationTimer = 3.5f;
                        pinCooldownTimer = pinCooldown;
                        phase = 2;
                        GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().applyEffect("Pin", 99);
                    }
                }
                else if (phase == 2)
                {
                    transform.LookAt(GetComponent<UnitStatusScript>().target.transform.position);
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

                    if (GetComponent<NavMeshAgent>().enabled)
                    {
                        GetComponent<NavMeshAgent>().destination = this.transform.position;
                    }

                    pinDpsTimer += Time.deltaTime;

                    // Subtracting 0.5 rather than zeroing keeps leftover time, so ticks stay on a
                    // half-second grid. Over the 3.5 second hold that is about 7 ticks of 15,
                    // roughly 105 damage.
                    if(pinDpsTimer >= 0.5)
                    {
                        pinDpsTimer -= 0.5f;
                        pinDpsCounter++;

                        GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().TakeDamage(pinDamage, this.gameObject);
                    }
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (pinDuration - animationTimer) * 100 / pinDuration;

                // The target is checked again because it can vanish during this frame's damage
                // step.
                if (animationTimer <= 0 || GetComponent<UnitStatusScript>().target == null)
                {
                    endAbility();
                }

                return;
            }
            else if (castingAbilityName == "Bite")
            {
                // Same half-sine lunge as the Revenant's Lash: speed peaks near 5 at the 1 second
                // cast's midpoint.
                transform.Translate(Vector3.forward * Time.deltaTime * Mathf.Sin(3.15f * animationTimer) * 5);
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                if (GetComponent<UnitStatusScript>().target != null)
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }

                // The bite hit spawns once, when under 0.3 seconds remain (about 0.7 seconds in),
                // at the hound's position and facing; the cooldown starts then.
                if (animationTimer < 0.3f && biteWasInstantiated == false)
                {
                    biteWasInstantiated = true;
                    biteCooldownTimer = biteCooldown;
                    castingAbilityObj = Instantiate(biteObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = biteDamage;
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (biteDuration - animationTimer) * 100 / biteDuration;

                if (animationTimer <= 0)
                {
                    endAbility();
                }

                return;
            }
        }
    }

    /// <summary>
    /// Clears the delay flag and the progress bar. For Pin, it frees the target by removing the
    /// effect if it is still present; for Bite, it destroys the spawned hit object.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;

        GetComponent<UnitStatusScript>().production = 0;

        if (castingAbilityName == "Pin")
        {
            if(GetComponent<UnitStatusScript>().target != null && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().statusEffects.Contains("Pin"))
            {
                GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().removeEffect("Pin");
            }
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }

        if (castingAbilityName == "Bite")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }
}
