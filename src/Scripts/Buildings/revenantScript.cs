/*
 * Drives the combat AI of a unit with five abilities: Shadow Prison, Lash, Enrage, Crushing Blow
 * and Shockwave. revenantBehaviour either starts one cast, rolls a random pre-cast delay, or
 * steers the unit. It starts a cast by setting UnitStatusScript.castingAbility, castingAbilityName
 * and animationTimer. Update ticks every cooldown and plays the cast in progress frame by frame.
 * When animationTimer runs out, Update calls endAbility, which clears castingAbility. The shared
 * fields castingAbilityName, phase, animationTimer and castingAbilityObj hold the one cast in
 * flight, so only one ability is tracked at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class revenantScript : MonoBehaviour
{
    private string castingAbilityName = "";
    private int i;
    private float minDelay = 1;
    private float maxDelay = 3;
    private int phase;

    private float dist;
    private float checkForEnemiesTimer;
    private GameObject castingAbilityObj;
    private float animationTimer;
    /// <summary>
    /// Random 1 to 3 second wait rolled before Enrage, Crushing Blow or Shockwave may start; those
    /// three need it at or below zero.
    /// </summary>
    public float globalCooldownTimer = 0f;
    /// <summary>
    /// Makes sure the random delay is rolled only once per cast; endAbility clears it so the next
    /// cast rolls a fresh one.
    /// </summary>
    public bool globalCooldownWasDelayed = false;
    private Vector3 jumpingSpot;
    private Vector3 landingSpot;
    private float jumpDistance;
    private float jumpYoffset;
    /// <summary>
    /// Set when an Enrage cast finishes and cleared when enrageDurationTimer runs out; while true,
    /// only Lash can be chosen.
    /// </summary>
    private bool isEnraged = false;
    private float enrageDurationTimer = 0f;

    //ability-specific variables
    //---------------------------
    public GameObject crushingBlowObj;
    public GameObject shockwaveObj;
    public GameObject shadowPrisonObj;
    public GameObject enrageObj;
    public GameObject lashObj;
    private float crushingBlowDamage = 140;
    private float crushingBlowRange = 12;
    private float crushingBlowCooldown = 16;
    private float crushingBlowCooldownTimer = 0;
    private float crushingBlowDuration = 2;
    private float shockwaveDamage = 100;
    private float shockwaveRange = 40;
    private float shockwaveCooldown = 20;
    private float shockwaveCooldownTimer = 0;
    private float shockwaveDuration = 1;
    private float shadowPrisonDamage = 2;
    private float shadowPrisonCooldown = 16;
    private float shadowPrisonCooldownTimer = 0;
    private float shadowPrisonDuration = 1;
    private float shadowPrisonEffectDuration = 10;
    private float enrageCooldown = 60;
    private float enrageCooldownTimer = 0;
    private float enrageDuration = 1;
    private float enrageEffectDuration = 10;
    private float lashDamage = 35;
    private float lashRange = 6;
    private float lashCooldown = 2;
    private float lashCooldownTimer = 0;
    private float lashDuration = 1;

    private bool crushingBlowWasInstantiated = false;
    private bool shockwaveWasInstantiated = false;
    private bool shadowPrisonWasInstantiated = false;
    //--------------------------------

    public void revenantBehaviour()
    {
        List<string> viableAbilities = new List<string>();

        Vector3 destination;

        // Any tag other than "Unit" is treated as a building, and distance is measured to the
        // building's closest point rather than its centre, so large buildings count as in range at
        // their edge.
        if (GetComponent<UnitStatusScript>().target.tag == "Unit")
        {
            destination = GetComponent<UnitStatusScript>().target.transform.position;
        }
        else
        {
            destination = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
        }

        // Kept in a field because the movement choice at the end of this method reuses it.
        dist = Vector3.Distance(transform.position, destination);
        bool isFacingTarget = GetComponent<UnitStatusScript>().isFacingTarget();
        UnitStatusScript shadowPrisonTarget = null;

        //Check can-cast-conditions of each ability
        if (isEnraged == false && enrageCooldownTimer <= 0 && globalCooldownTimer <= 0 && GetComponent<UnitStatusScript>().HP <= GetComponent<UnitStatusScript>().max_HP / 2)
        {
            viableAbilities.Add("Enrage");
        }

        // Lash is the enraged attack and ignores the global delay, so while enraged it can fire
        // every 2 seconds inside range 6.
        if (isEnraged && isFacingTarget && dist < lashRange && lashCooldownTimer <= 0)
        {
            // Buildings always pass this check; unit targets must be attackable.
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                viableAbilities.Add("Lash");
            }
        }

        if (isEnraged == false && isFacingTarget && globalCooldownTimer <= 0 && dist < crushingBlowRange && crushingBlowCooldownTimer <= 0)
        {
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                viableAbilities.Add("Crushing Blow");
            }
        }

        if (isEnraged == false && isFacingTarget && globalCooldownTimer <= 0 && dist < shockwaveRange && shockwaveCooldownTimer <= 0)
        {
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                viableAbilities.Add("Shockwave");
            }
        }

        // Needs no facing or range; it scans the unit list of this unit's own tile (indexed
        // currentTile - 1, so tiles count from 1).
        if (isEnraged == false && shadowPrisonCooldownTimer <= 0)
        {
            List<UnitStatusScript> unitsInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[GetComponent<UnitStatusScript>().currentTile - 1];

            for (i = 0; i < unitsInTile.Count; i++)
            {
                // Takes the first enemy that is attackable, has status "none" and is under half
                // HP; the break keeps at most one entry.
                if (unitsInTile[i].faction != GetComponent<UnitStatusScript>().faction && unitsInTile[i].isAttackable && unitsInTile[i].status == "none" && unitsInTile[i].HP < unitsInTile[i].max_HP/2)
                {
                    shadowPrisonTarget = unitsInTile[i];
                    viableAbilities.Add("Shadow Prison");
                    break;
                }
            }
        }

        // Highest priority: it skips the random delay and replaces the unit's current target with
        // the chosen victim, which stays the target after the cast.
        if (viableAbilities.Contains("Shadow Prison"))
        {
            GetComponent<UnitStatusScript>().target = shadowPrisonTarget.gameObject;
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Shadow Prison";
            shadowPrisonCooldownTimer = shadowPrisonCooldown;
            castingAbilityObj = Instantiate(shadowPrisonObj);
            castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
            castingAbilityObj.GetComponent<AbilityScript>().damage = shadowPrisonDamage;
            castingAbilityObj.GetComponent<AbilityScript>().effectDuration = shadowPrisonEffectDuration;
            castingAbilityObj.GetComponent<AbilityScript>().target = GetComponent<UnitStatusScript>().target;
            animationTimer = shadowPrisonDuration;
        }
        else if (viableAbilities.Contains("Lash"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Lash";
            lashCooldownTimer = lashCooldown;
            castingAbilityObj = Instantiate(lashObj);
            castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
            castingAbilityObj.GetComponent<AbilityScript>().damage = lashDamage;
            animationTimer = lashDuration;
        }
        else if (viableAbilities.Count > 0 && globalCooldownWasDelayed == false)
        {
            globalCooldownTimer = Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else if (viableAbilities.Contains("Enrage"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Enrage";
            castingAbilityObj = Instantiate(enrageObj);
            castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
            animationTimer = enrageDuration;
        }
        else if (viableAbilities.Contains("Crushing Blow"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Crushing Blow";
            crushingBlowWasInstantiated = false;
            animationTimer = crushingBlowDuration;
            phase = 1;
        }
        else if (viableAbilities.Contains("Shockwave"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Shockwave";
            shockwaveWasInstantiated = false;
            animationTimer = shockwaveDuration;
            phase = 1;
        }

        // When not casting, the unit moves. Enraged, it chases until within Lash range. Otherwise
        // it closes to Shockwave range while Shockwave is ready, strafes once inside it, then
        // closes to Crushing Blow range. Example: Shockwave on cooldown, Crushing Blow ready, dist
        // 20 chases; dist 10 strafes. Enraged at dist 4 falls to the final strafe.
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            if (isEnraged && dist > lashRange)
            {
                GetComponent<NavMeshAgent>().destination = destination;
            }
            else if (isEnraged == false && shockwaveCooldownTimer <= 0 && dist > shockwaveRange)
            {
                GetComponent<NavMeshAgent>().destination = destination;
            }
            else if (isEnraged == false && shockwaveCooldownTimer <= 0 && dist <= shockwaveRange)
            {
                GetComponent<UnitStatusScript>().moveSideways();
            }
            else if (isEnraged == false && crushingBlowCooldownTimer <= 0 && dist > crushingBlowRange)
            {
                GetComponent<NavMeshAgent>().destination = destination;
            }
            else
            {
                GetComponent<UnitStatusScript>().moveSideways();
            }
        }
    }

    private void Update()
    {
        // Counts down the Enrage effect; isEnraged drops in the frame the timer crosses zero.
        if (enrageDurationTimer > 0)
        {
            enrageDurationTimer -= Time.deltaTime;
            if (enrageDurationTimer <= 0)
            {
                isEnraged = false;
            }
        }

        // Timers tick only while positive, so they may stop slightly below zero; the checks use <=
        // 0, so that counts as ready.
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }

        if (crushingBlowCooldownTimer > 0)
        {
            crushingBlowCooldownTimer -= Time.deltaTime;
        }

        if (shockwaveCooldownTimer > 0)
        {
            shockwaveCooldownTimer -= Time.deltaTime;
        }

        if (enrageCooldownTimer > 0)
        {
            enrageCooldownTimer -= Time.deltaTime;
        }

        if (lashCooldownTimer > 0)
        {
            lashCooldownTimer -= Time.deltaTime;
        }

        if (shadowPrisonCooldownTimer > 0)
        {
            shadowPrisonCooldownTimer -= Time.deltaTime;
        }

        // Each cast branch sets the NavMeshAgent destination to the current position so the unit
        // holds still. Each writes progress as (duration - timer) * 100 / duration into
        // production, and returns so only one branch runs per frame.
        if (GetComponent<UnitStatusScript>().castingAbility)
        {
            if (castingAbilityName == "Crushing Blow")
            {
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                if (phase == 1)
                {
                    if (GetComponent<UnitStatusScript>().target != null)
                    {
                        GetComponent<UnitStatusScript>().rotateToTarget(1);
                    }

                    // With a 2 second duration, the hit spawns once the timer reaches 0.6, about
                    // 1.4 seconds in. Switching to phase 2 keeps it from spawning again, and the
                    // cooldown starts at the hit.
                    if (animationTimer <= 0.6f)
                    {
                        phase = 2;

                        crushingBlowCooldownTimer = crushingBlowCooldown;
                        castingAbilityObj = Instantiate(crushingBlowObj);
                        castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
                        castingAbilityObj.GetComponent<AbilityScript>().damage = crushingBlowDamage;
                    }
                }

                animationTimer -= Time.deltaTime;
                // Example: duration 2 with 0.5 seconds left gives (2 - 0.5) * 100 / 2 = 75.
                GetComponent<UnitStatusScript>().production = (crushingBlowDuration - animationTimer) * 100 / crushingBlowDuration;

                if (animationTimer <= 0)
                {
                    endAbility();
                }
                return;
            }
            else if (castingAbilityName == "Shockwave")
            {
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                if (phase == 1)
                {
                    if (GetComponent<UnitStatusScript>().target != null)
                    {
                        GetComponent<UnitStatusScript>().rotateToTarget(1);
                    }
                    else
                    {
                        // Losing the target during the windup ends the cast early.
                        endAbility();
                    }

                    // Half-way through the 1 second windup, the Shockwave object is spawned once
                    // and its cooldown starts.
                    if (animationTimer <= 0.5f)
                    {
                        phase = 2;

                        shockwaveCooldownTimer = shockwaveCooldown;
                        castingAbilityObj = Instantiate(shockwaveObj);
                        castingAbilityObj.GetComponent<AbilityScript>().caster = this.gameObject;
                        castingAbilityObj.GetComponent<AbilityScript>().damage = shockwaveDamage;
                    }
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (shockwaveDuration - animationTimer) * 100 / shockwaveDuration;

                if (animationTimer <= 0)
                {
                    endAbility();
                }
                return;
            }
            else if (castingAbilityName == "Shadow Prison")
            {
                if (GetComponent<UnitStatusScript>().target != null)
                {
                    // The object was already spawned with its target in revenantBehaviour; this
                    // branch only turns toward the target and waits out the 1 second animation.
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }

                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (shadowPrisonDuration - animationTimer) * 100 / shadowPrisonDuration;

                if (animationTimer <= 0)
                {
                    endAbility();
                }
                return;
            }
            else if (castingAbilityName == "Enrage")
            {
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (enrageDuration - animationTimer) * 100 / enrageDuration;

                // endAbility runs first, then the enrage state is set: a 60 second cooldown and 10
                // seconds of isEnraged.
                if (animationTimer <= 0)
                {
                    endAbility();
                    enrageCooldownTimer = enrageCooldown;
                    enrageDurationTimer = enrageEffectDuration;
                    isEnraged = true;
                }
                return;
            }
            else if (castingAbilityName == "Lash")
            {
                // Forward speed follows sin(3.15 * t) * 5 as t falls from 1 to 0, roughly one half
                // sine. It starts near zero, peaks near 5 at t = 0.5 and fades out, making a
                // single lunge.
                transform.Translate(Vector3.forward * Time.deltaTime * Mathf.Sin(3.15f * animationTimer) * 5);
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = this.transform.position;
                }

                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (lashDuration - animationTimer) * 100 / lashDuration;

                if (animationTimer <= 0)
                {
                    endAbility();
                }
                return;
            }
        }
    }

    /// <summary>
    /// Clears the delay flag and the progress bar, then releases the casting flag. Only Crushing
    /// Blow and Lash objects are destroyed here.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;

        GetComponent<UnitStatusScript>().production = 0;

        if (castingAbilityName == "Crushing Blow")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }
        else if (castingAbilityName == "Shockwave")
        {
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }
        else if (castingAbilityName == "Shadow Prison")
        {
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }
        else if (castingAbilityName == "Enrage")
        {
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }
        else if (castingAbilityName == "Lash")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
            return;
        }
    }
}
