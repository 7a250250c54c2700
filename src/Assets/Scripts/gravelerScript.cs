/*
 * Runs a combat unit with three timed abilities (slap, rock throw and leap) on top of its
 * UnitStatusScript and NavMeshAgent. gravelerBehaviour is called from outside and either starts an
 * ability or moves the unit, based on range, facing, each ability's cooldown and a shared global
 * cooldown. Starting an ability only sets state: castingAbility, castingAbilityName and
 * animationTimer. Update counts down every timer and plays the named cast frame by frame, spawning
 * the ability prefab partway through and reporting progress in UnitStatusScript.production.
 * endAbility runs when a cast's timer reaches zero, or when called from outside; it clears the
 * casting flag and re-arms the random delay for the next cast.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class gravelerScript : MonoBehaviour
{
    int i = 0;

    /// <summary>
    /// Bounds, in seconds, of the random global cooldown rolled before each cast.
    /// </summary>
    float minDelay = 1;
    float maxDelay = 3;

    string castingAbilityName = "";
    /// <summary>
    /// Leap stage: 1 while airborne, 2 after landing until the cast ends.
    /// </summary>
    int phase = 0;

    float leapDamage = 30;
    float leapRange = 30;
    float leapCooldown = 30;
    /// <summary>
    /// Total leap time; the arc in Update lands when 0.2 s remain, so the airborne part lasts 2 s.
    /// </summary>
    float leapDuration = 2.2f;

    float rockThrowDamage = 50;
    float rockThrowRange = 40;
    float rockThrowCooldown = 10;
    float rockThrowDuration = 1;

    float slapDamage = 20;
    float slapRange = 2.5f;
    float slapCooldown = 16;
    float slapDuration = 0.5f;

    float dist = 0;

    /// <summary>
    /// Running log of cast starts and ends; entries are only ever appended.
    /// </summary>
    public List<string> DEBUG = new List<string>();
    float checkForEnemiesTimer = 0;
    GameObject castingAbilityObj;
    float animationTimer = 0;
    float globalCooldownTimer = 0;
    /// <summary>
    /// Set once a random global cooldown has been rolled for the current set of eligible abilities;
    /// endAbility clears it.
    /// </summary>
    bool globalCooldownWasDelayed = false;
    Vector3 jumpingSpot;
    Vector3 landingSpot;
    /// <summary>
    /// Horizontal (x/z) distance from jumpingSpot to landingSpot, used to pace the leap.
    /// </summary>
    float jumpDistance;
    float jumpYoffset;

    public GameObject rockThrowObj;
    public GameObject leapObj;
    public GameObject slapObj;
    float leapCooldownTimer = 0;
    float rockThrowCooldownTimer = 0;
    float slapCooldownTimer = 0;
    bool rockThrowWasInstantiated = false;
    bool slapWasInstantiated = false;

    /// <summary>
    /// Seconds of continuous fighting; Leap becomes eligible only above 15.
    /// </summary>
    float leapPreparationTimer = 0;

    /// <summary>
    /// The target position is the unit's position or, for a building, its closest point to this
    /// unit. A cast starts in two steps. The first call that finds any eligible ability only rolls
    /// a 1–3 s global cooldown. Every eligibility check requires that cooldown to be over, so a
    /// later call that still finds eligible abilities takes the else branch and starts one.
    /// </summary>
    public void gravelerBehaviour()
    {
        List<string> possibleAbilities = new List<string>();
        Vector3 targetPosition;
        if (GetComponent<UnitStatusScript>().target.tag == "Unit")
        {
            targetPosition = GetComponent<UnitStatusScript>().target.transform.position;
        }
        else
        {
            targetPosition = GetComponent<UnitStatusScript>().target.GetComponent<BuildingStatusScript>().closestPointFrom(transform.position);
        }

        dist = Vector3.Distance(transform.position, targetPosition);

        bool isFacingTarget = GetComponent<UnitStatusScript>().isFacingTarget();
        if (isFacingTarget && globalCooldownTimer <= 0 && dist < slapRange && slapCooldownTimer <= 0)
        {
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                possibleAbilities.Add("Slap");
            }
        }
        // Leap can only target attackable units, never buildings.
        if ((leapPreparationTimer > 15) && isFacingTarget && globalCooldownTimer <= 0 && (dist < leapRange) && leapCooldownTimer <= 0 && GetComponent<UnitStatusScript>().target.tag == "Unit" && GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
        {
            possibleAbilities.Add("Leap");
        }
        if (isFacingTarget && globalCooldownTimer <= 0 && dist < rockThrowRange && rockThrowCooldownTimer <= 0)
        {
            if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable)
            {
                possibleAbilities.Add("Rock Throw");
            }
        }

        // prioritize global cooldown over setting up abilities
        if (possibleAbilities.Count > 0 && !globalCooldownWasDelayed)
        {
            globalCooldownTimer = Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else
        {
            // Priority is Slap, then Rock Throw, then Leap; with an empty list no branch runs and
            // nothing starts.
            if (possibleAbilities.Contains("Slap"))
            {
                DEBUG.Add("slap");

                GetComponent<UnitStatusScript>().castingAbility = true;
                slapWasInstantiated = false;
                castingAbilityName = "Slap";
                animationTimer = slapDuration;
            }
            else if (possibleAbilities.Contains("Rock Throw"))
            {
                DEBUG.Add("rock throw");

                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Rock Throw";
                rockThrowWasInstantiated = false;

                animationTimer = rockThrowDuration;
            }
            else if (possibleAbilities.Contains("Leap"))
            {
                DEBUG.Add("jumpyjump");

                // Unlike the other two abilities, Leap's cooldown starts when the cast starts, not
                // when its prefab spawns.
                leapCooldownTimer = leapCooldown;
                GetComponent<UnitStatusScript>().castingAbility = true;
                jumpingSpot = transform.position;
                landingSpot = GetComponent<UnitStatusScript>().target.transform.position;
                jumpYoffset = jumpingSpot.y - landingSpot.y;

                castingAbilityName = "Leap";
                animationTimer = leapDuration;
                phase = 1;
                // The agent is disabled so Update can place the unit along the arc itself; it is
                // re-enabled on landing or in endAbility.
                GetComponent<NavMeshAgent>().enabled = false;
                transform.LookAt(GetComponent<UnitStatusScript>().target.transform.position);
                // Keeps only the yaw so the unit stays upright when the target is higher or lower.
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
                jumpDistance = Vector2.Distance(new Vector2(jumpingSpot.x, jumpingSpot.z), new Vector2(landingSpot.x, landingSpot.z));
            }
        }

        // When not casting, the unit approaches only if an off-cooldown ability is just out of its
        // range; for slap this applies only between 2.5 and 7.5 units away.
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            if (rockThrowCooldownTimer <= 0 && dist > rockThrowRange && globalCooldownTimer <= 0)
            {
                GetComponent<NavMeshAgent>().destination = targetPosition;
            }
            else if (leapCooldownTimer <= 0 && dist > leapRange && globalCooldownTimer <= 0 && leapPreparationTimer > 15)
            {
                GetComponent<NavMeshAgent>().destination = targetPosition;
            }
            else if (slapCooldownTimer <= 0 && dist > slapRange && dist < slapRange * 3 && globalCooldownTimer <= 0)
            {
                if (!GetComponent<NavMeshAgent>().enabled)
                {
                    Time.timeScale = 0;
                }
                else
                {
                    GetComponent<NavMeshAgent>().destination = targetPosition;
                }
            }
            else
            {

                // When both rock throw and leap are cooling down it calls reposition(20);
                // otherwise it calls moveSideways.
                if (rockThrowCooldownTimer > 0 && leapCooldownTimer > 0)
                {
                    GetComponent<UnitStatusScript>().reposition(20);
                }
                else
                {
                    GetComponent<UnitStatusScript>().moveSideways();
                }
            }
        }
    }

    void Update()
    {
        // Outside fighting the counter is re-rolled to 0–8 every frame, so a leap needs 7 to 15 s
        // of uninterrupted fighting. For example, a counter starting at 5 passes 15 after just
        // over 10 s.
        if (GetComponent<UnitStatusScript>().action == "fighting")
        {
            leapPreparationTimer += Time.deltaTime;
        }
        else
        {
            leapPreparationTimer = Random.Range(0f, 8f);
        }

        // Timers count down only while positive and may end slightly below zero, which is why the
        // checks elsewhere use <= 0.
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }

        if (leapCooldownTimer > 0)
        {
            leapCooldownTimer -= Time.deltaTime;
        }
        if (rockThrowCooldownTimer > 0)
        {
            rockThrowCooldownTimer -= Time.deltaTime;
        }
        if (slapCooldownTimer > 0)
        {
            slapCooldownTimer -= Time.deltaTime;
        }

        if (GetComponent<UnitStatusScript>().castingAbility)
        {
            if (castingAbilityName == "Leap")
            {
                if (phase == 1)
                {
                    // Elapsed time e = 2.2 - animationTimer moves the unit e·jumpDistance/2 from
                    // the start, and MoveTowards caps it at the landing spot. At e = 1 the unit is
                    // halfway; it arrives at e = 2, when the timer reads 0.2.
                    transform.position = Vector3.MoveTowards(jumpingSpot, landingSpot, (leapDuration - animationTimer) * jumpDistance / 2);
                    // The height 10·(1 - (t - 1.2)²) is 0 at t = 2.2 and at t = 0.2, and peaks at
                    // 10 when t = 1.2. The position is rebuilt from jumpingSpot every frame, so
                    // the offset does not accumulate. The rotation holds only yaw, so local up is
                    // world up.
                    transform.Translate(Vector3.up * 10 * (1 - Mathf.Pow(animationTimer - 1.2f, 2)));

                    // Landing spawns the leap prefab at the landing point and gives control back
                    // to the agent; the last 0.2 s of the cast are phase 2.
                    if (animationTimer <= 0.2f)
                    {
                        phase = 2;
                        castingAbilityObj = Instantiate(leapObj, transform.position, transform.rotation);
                        castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                        castingAbilityObj.GetComponent<AbilityScript>().damage = leapDamage;
                        GetComponent<NavMeshAgent>().enabled = true;
                    }
                }
                else if (phase == 2)
                {
                    // Phase 2 holds the unit in place until the timer runs out.
                    if (GetComponent<NavMeshAgent>().enabled)
                    {
                        GetComponent<NavMeshAgent>().destination = transform.position;
                    }
                }

                animationTimer -= Time.deltaTime;
                // production is the elapsed percentage; for example, 1.1 s left of 2.2 gives 50.
                GetComponent<UnitStatusScript>().production = ((leapDuration - animationTimer) * 100) / leapDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            else if (castingAbilityName == "Rock Throw")
            {
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }

                if (GetComponent<UnitStatusScript>().target != null)
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }

                animationTimer -= Time.deltaTime;
                // A lost target ends the cast early unless the rock has already been thrown; after
                // the throw the animation plays out.
                if (GetComponent<UnitStatusScript>().target == null && (animationTimer > 0.5f || !rockThrowWasInstantiated))
                {
                    endAbility();
                }
                else if (animationTimer <= 0.5f && !rockThrowWasInstantiated)
                {
                    // The rock spawns once, halfway through the 1 s cast, aimed at the target's
                    // position at that moment. The cooldown starts only here, so a cast cut short
                    // before the throw costs no cooldown.
                    rockThrowWasInstantiated = true;
                    rockThrowCooldownTimer = rockThrowCooldown;
                    castingAbilityObj = Instantiate(rockThrowObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().targetArea = GetComponent<UnitStatusScript>().target.transform.position;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = rockThrowDamage;
                }
                GetComponent<UnitStatusScript>().production = ((rockThrowDuration - animationTimer) * 100) / rockThrowDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            else if (castingAbilityName == "Slap")
            {
                if (GetComponent<UnitStatusScript>().target != null)
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }

                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }

                animationTimer -= Time.deltaTime;
                // The slap hits once, 0.3 s into its 0.5 s cast, centred on the caster's own
                // position; its cooldown also starts only at this point.
                if (animationTimer <= 0.2f && !slapWasInstantiated)
                {
                    slapWasInstantiated = true;
                    slapCooldownTimer = slapCooldown;
                    castingAbilityObj = Instantiate(slapObj);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().targetArea = transform.position;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = slapDamage;
                }
                GetComponent<UnitStatusScript>().production = ((slapDuration - animationTimer) * 100) / slapDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
        }
    }

    /// <summary>
    /// This method is also reached from outside to interrupt a cast. Leap and Slap destroy their
    /// spawned object, while the thrown rock is left alive. Leap re-enables the agent in case the
    /// jump was cut off midair.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;
        GetComponent<UnitStatusScript>().production = 0;

        DEBUG.Add("interrupted " + castingAbilityName);

        if (castingAbilityName == "Leap")
        {
            GetComponent<NavMeshAgent>().enabled = true;

            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        else if (castingAbilityName == "Rock Throw")
        {
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        else if (castingAbilityName == "Slap")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }
}
