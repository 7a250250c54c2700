/*
 * Drives a melee unit's combat. The public decision method picks among three abilities against the
 * target in UnitStatusScript, and Update runs the active cast frame by frame. Each decision waits
 * a random global delay of 1 to 3 seconds before casting. Reenergize outranks Rend, which outranks
 * Whirlwind. Reenergize also starts by itself in Update when the unit is idle and hurt. The
 * decision method, Update and endAbility share state through castingAbility, castingAbilityName
 * and animationTimer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class reaverScript : MonoBehaviour
{
    int i;
    float dist;
    float checkForEnemiesTimer = 0f;
    GameObject castingAbilityObj;

    string castingAbilityName = "";
    float minDelay = 1f;
    float maxDelay = 3f;
    float animationTimer;

    #region global cooldown
    /// <summary>
    /// Random wait between an ability becoming ready and its cast. Update counts it down.
    /// </summary>
    float globalCooldownTimer = 0f;
    /// <summary>
    /// Set when the wait starts. endAbility clears it, so every cast waits again.
    /// </summary>
    bool globalCooldownWasDelayed = false;
    #endregion
    #region Rend
    public GameObject rendObj;
    float rendDamage = 60f;
    float rendRange = 11f;
    float rendCooldown = 14f;
    float rendCooldownTimer = 0f;
    float rendDuration = 1f;
    #endregion
    #region Whirlwind
    public GameObject whirlwindObj;
    float whirlwindDamage = 40f;
    float whirlwindRange = 4f;
    float whirlwindCooldown = 16f;
    float whirlwindCooldownTimer = 0f;
    float whirlwindDuration = 1.0f;
    bool whirlwindWasInstantiated = false;
    #endregion
    #region Reenergize
    public GameObject reenergizeObj;
    float reenergizeHeal = 120f;
    float reenergizeCooldown = 40f;
    /// <summary>
    /// Shorter cooldown applied when a Reenergize cast ends before its heal lands.
    /// </summary>
    float reenergizeInterruptCooldown = 10f;
    float reenergizeCooldownTimer = 0f;
    /// <summary>
    /// The cast lasts four seconds, and the heal lands after three.
    /// </summary>
    float reenergizeDuration = 4;
    bool reenergizeWasActivated = false;
    #endregion

    /// <summary>
    /// The target must be non-null here. Targets not tagged "Unit" are treated as buildings and
    /// measured to their nearest point.
    /// </summary>
    public void reaverBehaviour()
    {
        List<string> abilitiesToCastList = new List<string>();
        // calculate dist
        Vector3 targetPos;
        if (GetComponent<UnitStatusScript>().target.tag == "Unit")
        {
            targetPos = GetComponent<UnitStatusScript>().target.transform.position;
        }
        else // building
        {
            targetPos = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
        }
        dist = Vector3.Distance(transform.position, targetPos);
        // Whirlwind
        if (GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < whirlwindRange && whirlwindCooldownTimer <= 0)
        {
            if ((GetComponent<UnitStatusScript>().target.tag == "Building") || (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable))
            {
                abilitiesToCastList.Add("Whirlwind");
            }
        }
        // Rend
        if (GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < rendRange && rendCooldownTimer <= 0)
        {
            if ((GetComponent<UnitStatusScript>().target.tag == "Building") || (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable))
            {
                abilitiesToCastList.Add("Rend");
            }
        }
        // Reenergize
        if (globalCooldownTimer <= 0 && GetComponent<UnitStatusScript>().HP <= GetComponent<UnitStatusScript>().max_HP - reenergizeHeal - 10f && reenergizeCooldownTimer <= 0)
        {
            abilitiesToCastList.Add("Reenergize");
        }
        // start global cooldown
        if (abilitiesToCastList.Count > 0 && !globalCooldownWasDelayed)
        {
            globalCooldownTimer = UnityEngine.Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else // begin casting
        {
            if (abilitiesToCastList.Contains("Reenergize")) // higher priority
            {
                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Reenergize";
                reenergizeWasActivated = false;
                animationTimer = reenergizeDuration;
            }
            else if (abilitiesToCastList.Contains("Rend"))
            {
                // Unlike the other two, Rend spawns its hit object and starts its cooldown
                // immediately, at cast start.
                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Rend";
                rendCooldownTimer = rendCooldown;
                castingAbilityObj = Instantiate(rendObj, transform.position, transform.rotation);
                castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                castingAbilityObj.GetComponent<AbilityScript>().damage = rendDamage;
                animationTimer = rendDuration;

            }
            else if (abilitiesToCastList.Contains("Whirlwind"))
            {
                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Whirlwind";
                whirlwindWasInstantiated = false;
                animationTimer = whirlwindDuration;
            }
        }
        // REPOSITIONING
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            // Closes to within Whirlwind range, then moves sideways via moveSideways.
            if (dist > whirlwindRange)
            {
                GetComponent<NavMeshAgent>().destination = targetPos;
            }
            else
            {
                GetComponent<UnitStatusScript>().moveSideways();
            }
        }
    }

    #region UPDATE
    void Update()
    {
        #region COOLDOWN
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }
        if (rendCooldownTimer > 0)
        {
            rendCooldownTimer -= Time.deltaTime;
        }
        if (whirlwindCooldownTimer > 0)
        {
            whirlwindCooldownTimer -= Time.deltaTime;
        }
        if (reenergizeCooldownTimer > 0)
        {
            reenergizeCooldownTimer -= Time.deltaTime;
        }
        #endregion
        // IDLE BEHAVIOURS
        #region CAST REENERGIZE IDLE
        if (!GetComponent<UnitStatusScript>().castingAbility && GetComponent<UnitStatusScript>().status == "none" && GetComponent<UnitStatusScript>().tilePath.Count == 0 && GetComponent<UnitStatusScript>().action == "idle" && globalCooldownTimer <= 0 && reenergizeCooldownTimer <= 0 && GetComponent<UnitStatusScript>().HP < GetComponent<UnitStatusScript>().max_HP)
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Reenergize";
            reenergizeWasActivated = false;
            animationTimer = reenergizeDuration;
        }
        #endregion
        #region ABILITIES
        if (GetComponent<UnitStatusScript>().castingAbility) // currently casting an abiltiy
        {
            #region casting Reenergize
            if (castingAbilityName == "Reenergize")
            {
                // Reenergize needs no target, so the unit only holds position.
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }
                animationTimer -= Time.deltaTime;
                // After 3 of the 4 seconds, the unit heals 120 (capped at max_HP), starts the 40
                // second cooldown and spawns the effect.
                if (animationTimer <= 1f && !reenergizeWasActivated)
                {
                    reenergizeWasActivated = true;
                    reenergizeCooldownTimer = reenergizeCooldown;
                    // add health
                    GetComponent<UnitStatusScript>().HP += reenergizeHeal;
                    if (GetComponent<UnitStatusScript>().HP > GetComponent<UnitStatusScript>().max_HP) { GetComponent<UnitStatusScript>().HP = GetComponent<UnitStatusScript>().max_HP; }
                    castingAbilityObj = Instantiate(reenergizeObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                }
                // animation
                GetComponent<UnitStatusScript>().production = (reenergizeDuration - animationTimer) * 100f / reenergizeDuration;
                // cast finish
                if (animationTimer <= 0f)
                {
                    endAbility();
                }
            }
            #endregion
            #region casting Rend
            if (castingAbilityName == "Rend")
            {
                // Lunges along the unit's forward axis at 15 * (cos(2t + about π) + 1), roughly 15
                // * (1 - cos 2t) per second, where t is the time left. That gives about 21 at t =
                // 1, about 7 at t = 0.5 and 0 at t = 0, so the lunge slows to a stop. It uses
                // animationTimer before this frame's decrement.
                transform.Translate(Vector3.forward * Time.deltaTime * 15f * (Mathf.Cos(2f * animationTimer + 3.1415f) + 1));
                if (GetComponent<UnitStatusScript>().target != null) // rotate towards target
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }
                animationTimer -= Time.deltaTime;
                GetComponent<UnitStatusScript>().production = (rendDuration - animationTimer) * 100f / rendDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            #endregion
            #region casting Whirlwind
            if (castingAbilityName == "Whirlwind")
            {
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }
                animationTimer -= Time.deltaTime;
                // Whirlwind hits mid-cast, with 0.5 of its 1 second left, and starts its 16 second
                // cooldown then.
                if (animationTimer <= 0.5f && !whirlwindWasInstantiated)
                {
                    whirlwindWasInstantiated = true;
                    whirlwindCooldownTimer = whirlwindCooldown;
                    castingAbilityObj = Instantiate(whirlwindObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = whirlwindDamage;
                }
                GetComponent<UnitStatusScript>().production = (whirlwindDuration - animationTimer) * 100f / whirlwindDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            #endregion
        }
        #endregion
    }
    #endregion
    /// <summary>
    /// Ends the cast, clears the wait flag and the progress value, and destroys the stored ability
    /// object. A Rend or Whirlwind hit object therefore lasts only as long as its cast.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;
        GetComponent<UnitStatusScript>().production = 0f;
        if (castingAbilityName == "Reenergize")
        {
            // If Reenergize is cut short before the heal, for example by a call from outside
            // within its first 3 seconds, it gets the 10 second cooldown rather than none.
            if (!reenergizeWasActivated)
            {
                reenergizeCooldownTimer = reenergizeInterruptCooldown;
            }
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        if (castingAbilityName == "Rend")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        if (castingAbilityName == "Whirlwind")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }
}
