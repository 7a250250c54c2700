/*
 * Drives a ranged unit's combat. A public decision method picks abilities against the target held
 * in the unit's UnitStatusScript, and Update plays out the chosen ability's timed cast. The
 * decision method, Update and endAbility share state through UnitStatusScript.castingAbility,
 * castingAbilityName and animationTimer: the decision sets them, Update spawns the ability prefab
 * partway through the cast, and endAbility clears them. Every ready ability first waits a random
 * global delay, unless a barrage among three or more marksmen on one tile skips that delay. The
 * faction's upgrade, checked at Start, enables either the barrage or a close-range Hilt Bash,
 * never both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class marksmanScript : MonoBehaviour
{
    /// <summary>
    /// Shared loop counter, reused by both barrage loops.
    /// </summary>
    int i;
    float dist;
    float checkForEnemiesTimer = 0f;
    GameObject castingAbilityObj;

    string castingAbilityName = "";
    List<UnitStatusScript> unitsInTile;
    float minDelay = 1f;
    float maxDelay = 3f;
    float animationTimer;

    #region global cooldown
    /// <summary>
    /// Random wait of 1 to 3 seconds between an ability becoming ready and its cast. Update counts
    /// it down, so it can end slightly below zero.
    /// </summary>
    float globalCooldownTimer = 0f;
    /// <summary>
    /// Set once the random wait has started for the coming cast. endAbility clears it, so each new
    /// cast waits again.
    /// </summary>
    bool globalCooldownWasDelayed = false;
    #endregion
    #region Shoot
    public GameObject shootObj;
    float shootDamage = 95f;
    float shootRange = 30f;
    float shootCooldown = 12f;
    float shootCooldownTimer = 0f;
    float shootDuration = 1.5f;
    /// <summary>
    /// Keeps the projectile to one spawn per cast. It is reset when a Shoot cast begins.
    /// </summary>
    bool shootWasInstantiated = false;
    #endregion
    #region Hilt Bash
    public GameObject hiltBashObj;
    float hiltBashDamage = 30f;
    float hiltBashRange = 4f;
    float hiltBashCooldown = 10f;
    float hiltBashCooldownTimer = 0f;
    float hiltBashDuration = 0.5f;
    bool hiltBashWasInstantiated = false;
    #endregion
    #region upgrades
    bool barrageUpgrade = false;
    bool hiltBashUpgrade = false;
    #endregion
    /// <summary>
    /// If both faction flags are set, the barrage flag is checked first and wins.
    /// </summary>
    void Start()
    {
        if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive1)
        {
            enableUpgradeBarrage();
        }
        else if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().marksmanUpgradeActive2)
        {
            enableUpgradeHiltBash();
        }
    }
    /// <summary>
    /// Reads the target through UnitStatusScript, so the target must be non-null here. A tag other
    /// than "Unit" is treated as a building and measured to its nearest point.
    /// </summary>
    public void marksmanBehaviour()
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
        // Shoot
        if (GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < shootRange && shootCooldownTimer <= 0)
        {
            if ((GetComponent<UnitStatusScript>().target.tag == "Building") || (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable))
            {
                abilitiesToCastList.Add("Shoot");
            }
        }
        // Ability 2
        if (hiltBashUpgrade && GetComponent<UnitStatusScript>().isFacingTarget() && globalCooldownTimer <= 0 && dist < hiltBashRange && hiltBashCooldownTimer <= 0)
        {
            if ((GetComponent<UnitStatusScript>().target.tag == "Building") || (GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable))
            {
                abilitiesToCastList.Add("Hilt Bash");
            }
        }
        // start global cooldown
        if (abilitiesToCastList.Count > 0 && !globalCooldownWasDelayed)
        {
            globalCooldownTimer = UnityEngine.Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else // begin casting
        {
            // Hilt Bash outranks Shoot when both are ready.
            if (abilitiesToCastList.Contains("Hilt Bash"))
            {
                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Hilt Bash";
                hiltBashWasInstantiated = false;
                animationTimer = hiltBashDuration;
            }
            else if (abilitiesToCastList.Contains("Shoot"))
            {
                // Barrage counts the marksmen under the same parent that stand on this unit's
                // tile, this unit included.
                if (barrageUpgrade)
                {
                    List<marksmanScript> marksmenOnTile = new List<marksmanScript>();
                    for (i = 0; i < transform.parent.childCount; i++)
                    {
                        if (transform.parent.GetChild(i).GetComponent<UnitStatusScript>().type == "Marksman" &&
                            transform.parent.GetChild(i).GetComponent<UnitStatusScript>().currentTile == GetComponent<UnitStatusScript>().currentTile)
                        {
                            marksmenOnTile.Add(transform.parent.GetChild(i).GetComponent<marksmanScript>());
                        }
                    }
                    // With three or more, each of them gets barrageTrigger, including this unit.
                    // This clears their global wait so they fire on their next decision instead of
                    // waiting 1 to 3 seconds.
                    if (marksmenOnTile.Count >= 3)
                    {
                        for (i = 0; i < marksmenOnTile.Count; i++)
                        {
                            marksmenOnTile[i].barrageTrigger();
                        }
                    }
                }
                // Only the cast state is set here. The projectile and the Shoot cooldown come
                // later, in Update.
                GetComponent<UnitStatusScript>().castingAbility = true;
                castingAbilityName = "Shoot";
                shootWasInstantiated = false;
                animationTimer = shootDuration;
            }
        }
        // REPOSITIONING
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {
            // With Hilt Bash ready, the unit closes in only while the target is between 4 and 8
            // units away. For example, dist 6 moves in, while dist 9 falls through to the Shoot
            // check.
            if (hiltBashUpgrade && hiltBashCooldownTimer <= 0f && dist > hiltBashRange && dist < hiltBashRange * 2 && globalCooldownTimer <= 0f)
            {
                GetComponent<NavMeshAgent>().destination = targetPos;
            }
            else if (shootCooldownTimer <= 0f && globalCooldownTimer <= 0f && dist > shootRange)
            {
                GetComponent<NavMeshAgent>().destination = targetPos;
            }
            else if (!(shootCooldownTimer <= 0f || (hiltBashUpgrade && hiltBashCooldownTimer <= 0f)))
            {
                GetComponent<UnitStatusScript>().reposition(20f);
            }
            else
            {
                // Something is ready but cannot fire yet, so the unit stops and turns toward the
                // target.
                GetComponent<NavMeshAgent>().destination = transform.position;
                GetComponent<UnitStatusScript>().rotateToTarget(3f);
            }
        }
    }

    /// <summary>
    /// Counts every timer down each frame, then advances the active cast, if there is one.
    /// </summary>
    void Update()
    {
        #region COOLDOWN
        if (globalCooldownTimer > 0)
        {
            globalCooldownTimer -= Time.deltaTime;
        }
        if (shootCooldownTimer > 0)
        {
            shootCooldownTimer -= Time.deltaTime;
        }
        if (hiltBashCooldownTimer > 0)
        {
            hiltBashCooldownTimer -= Time.deltaTime;
        }
        #endregion
        #region ABILITIES
        if (GetComponent<UnitStatusScript>().castingAbility) // currently casting an abiltiy
        {
            #region casting Shoot
            if (castingAbilityName == "Shoot")
            {
                // If the target is gone before the shot spawns, the cast is cancelled. After the
                // shot spawns, the animation plays out even without a target.
                if (!shootWasInstantiated && GetComponent<UnitStatusScript>().target == null) // target died
                {
                    endAbility();
                    return;
                }
                if (GetComponent<UnitStatusScript>().target != null) // rotate towards target
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }
                // The shot fires mid-animation, once animationTimer drops below 0.75 of its 1.5
                // seconds. The 12 second cooldown starts here, not at cast start.
                if (animationTimer < shootDuration / 2 && !shootWasInstantiated)
                {
                    shootCooldownTimer = shootCooldown;
                    shootWasInstantiated = true;
                    castingAbilityObj = Instantiate(shootObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = shootDamage;
                }
                animationTimer -= Time.deltaTime;
                // Cast progress as a percentage. For example, 0.75 seconds left gives (1.5 - 0.75)
                // * 100 / 1.5 = 50.
                GetComponent<UnitStatusScript>().production = (shootDuration - animationTimer) * 100f / shootDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            #endregion
            #region casting Hilt Bash
            if (castingAbilityName == "Hilt Bash")
            {
                if (GetComponent<UnitStatusScript>().target != null) // rotate towards target
                {
                    GetComponent<UnitStatusScript>().rotateToTarget(3);
                }
                if (GetComponent<NavMeshAgent>().enabled)
                {
                    GetComponent<NavMeshAgent>().destination = transform.position;
                }
                animationTimer -= Time.deltaTime;
                // The hit comes 0.3 seconds into the 0.5 second swing, when 0.2 seconds remain.
                // Its area is centred on the marksman itself.
                if (animationTimer <= 0.2f && !hiltBashWasInstantiated)
                {
                    hiltBashWasInstantiated = true;
                    hiltBashCooldownTimer = hiltBashCooldown;
                    castingAbilityObj = Instantiate(hiltBashObj);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().targetArea = transform.position;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = hiltBashDamage;
                }
                GetComponent<UnitStatusScript>().production = (hiltBashDuration - animationTimer) * 100f / hiltBashDuration;
                if (animationTimer <= 0)
                {
                    endAbility();
                }
            }
            #endregion
        }
        #endregion
    }
    /// <summary>
    /// Ends the cast and clears the delay flag, so the next ability waits again. Only the Hilt Bash
    /// object is destroyed here, so a fired Shoot object outlives its cast.
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;
        GetComponent<UnitStatusScript>().production = 0f;
        if (castingAbilityName == "Shoot")
        {
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        if (castingAbilityName == "Hilt Bash")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }
    #region upgrade methods
    /// <summary>
    /// The two upgrades exclude each other: enabling one clears the other.
    /// </summary>
    public void enableUpgradeBarrage()
    {
        barrageUpgrade = true;
        hiltBashUpgrade = false;
    }
    public void enableUpgradeHiltBash()
    {
        barrageUpgrade = false;
        hiltBashUpgrade = true;
    }
    /// <summary>
    /// Runs on each marksman in a barrage. A Shoot cooldown with 4 seconds or less left is cleared,
    /// so 3.5 becomes -1 while 6 stays. Setting the flag together with a timer below zero lets the
    /// next decision cast without a new random wait.
    /// </summary>
    public void barrageTrigger()
    {
        if (shootCooldownTimer <= 4)
        {
            shootCooldownTimer = -1;
        }
        globalCooldownWasDelayed = true;
        globalCooldownTimer = -1;
    }
    #endregion
}
