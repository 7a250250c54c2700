/*
 * Runs a knight unit's combat AI and the effects of its two mutually exclusive upgrades.
 * knightBehaviour measures the distance to the target, picks a Charge or Sweep ability when
 * cooldowns allow, and otherwise steers the NavMeshAgent. Update counts the timers down, applies
 * the active upgrade, and animates the ability being cast until endAbility clears it. Casting
 * state is shared through UnitStatusScript.castingAbility, castingAbilityName and animationTimer.
 * Start picks the upgrade from the faction's flags, and enabling one upgrade turns the other off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class knightScript : MonoBehaviour
{
    string castingAbilityName = "";
    /// <summary>
    /// minDelay and maxDelay bound the random wait, in seconds, that is set before each Sweep is
    /// cast.
    /// </summary>
    float minDelay = 1;
    float maxDelay = 3;

    /// <summary>
    /// Loop index reused by the Inspiring Banner loop in Update.
    /// </summary>
    int i;
    /// <summary>
    /// Distance to the target, computed in the most recent knightBehaviour call.
    /// </summary>
    float dist;

    float checkForEnemiesTimer;
    GameObject castingAbilityObj;
    float animationTimer;
    float globalCooldownTimer;
    /// <summary>
    /// Set once the random pre-Sweep wait has started, so that the next eligible call casts instead
    /// of waiting again. endAbility resets it.
    /// </summary>
    bool globalCooldownWasDelayed = false;

    //Charge variables
    public GameObject chargeObj;
    float chargeDamage = 150;
    float chargeRange = 20;
    float chargeCooldown = 30;
    float chargeCooldownTimer;
    float chargeDuration = 3;

    //Sweep variables
    public GameObject sweepObj;
    float sweepDamage = 60;
    float sweepRange = 5;
    float sweepCooldown = 12;
    float sweepCooldownTimer;
    float sweepDuration = 1;
    /// <summary>
    /// Makes sure the sweep object is spawned only once per cast, partway through the animation.
    /// </summary>
    bool sweepWasInstantiated;

    //Inspiring Banner
    bool inspiringBannerUpgrade;

    //Knight's guardian upgrade
    bool guardianUpgrade;
    bool guardianBuffActive;
    /// <summary>
    /// Tile last checked for the guardian buff. Update re-evaluates the buff only when currentTile
    /// differs from this.
    /// </summary>
    int currentTileForGuardian;

    //inspiring banner
    float inspiringBannerReapplyTimer;

    private void Start()
    {
        // If both faction flags are set, the Inspiring Banner upgrade wins.
        if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive1)
        {
            enableUpgradeInspiringBanner();
        }
        else if (GetComponent<UnitStatusScript>().faction.GetComponent<PlayerFactionScript>().knightUpgradeActive2)
        {
            enableUpgradeGuardian();
        }
    }

    /// <summary>
    /// Expects UnitStatusScript.target to be non-null. A target tagged "Unit" is measured by its
    /// position, and anything else by the nearest point of its building.
    /// </summary>
    public void knightBehaviour()
    {
        List<string> abilitiesToUse = new List<string>();

        //Position of the current target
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

        //Determine if once of the abilities should be used
        if(globalCooldownTimer <= 0)
        {
            if(dist < sweepRange && sweepCooldownTimer <= 0)
            {
                if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable) { abilitiesToUse.Add("Sweep");}
            }
            if (dist < chargeRange && chargeCooldownTimer <= 0 && GetComponent<UnitStatusScript>().isFacingTarget())
            {
                if (GetComponent<UnitStatusScript>().target.tag == "Building" || GetComponent<UnitStatusScript>().target.GetComponent<UnitStatusScript>().isAttackable) { abilitiesToUse.Add("Charge"); }
            }
        }

        //Use selected abilities
        if (abilitiesToUse.Contains("Charge"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Charge";
            chargeCooldownTimer = chargeCooldown;
            castingAbilityObj = Object.Instantiate(chargeObj, transform.position, transform.rotation);            
            castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
            castingAbilityObj.GetComponent<AbilityScript>().damage = chargeDamage;
            // The guardian buff scales damage by 1.35, so 150 becomes 202.5.
            if(guardianBuffActive) { castingAbilityObj.GetComponent<AbilityScript>().damage = chargeDamage * 1.35f; }
            animationTimer = chargeDuration;
        }else if (abilitiesToUse.Count > 0 && !globalCooldownWasDelayed)
        {
            // With only Sweep eligible, the first call sets a wait of 1 to 3 seconds. While that
            // wait runs nothing is added, and once it ends the flag sends the next call to the
            // Sweep branch.
            globalCooldownTimer = Random.Range(minDelay, maxDelay);
            globalCooldownWasDelayed = true;
        }
        else if (abilitiesToUse.Contains("Sweep"))
        {
            GetComponent<UnitStatusScript>().castingAbility = true;
            castingAbilityName = "Sweep";
            sweepWasInstantiated = false;
            animationTimer = sweepDuration;
        }

        //Move towards target if not casting an ability
        if (!GetComponent<UnitStatusScript>().castingAbility)
        {                        
            if (chargeCooldownTimer <= 0 && dist > chargeRange && globalCooldownTimer <= 0)
            {
                GetComponent<NavMeshAgent>().destination = targetPosition;
            }
            else if (sweepCooldownTimer <= 0 && dist > sweepRange && globalCooldownTimer <= 0)
            {
                GetComponent<NavMeshAgent>().destination = targetPosition;
            }
            else if(chargeCooldownTimer > 0 && sweepCooldownTimer > 0)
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
        // Timers are decremented only while positive, so they stop at or just below zero.
        if(globalCooldownTimer > 0) { globalCooldownTimer -= Time.deltaTime; }//Decrease timers
        if(chargeCooldownTimer > 0) { chargeCooldownTimer -= Time.deltaTime; }
        if(sweepCooldownTimer > 0) { sweepCooldownTimer -= Time.deltaTime; }

        if (guardianUpgrade)
        {
            //Change movement speed if the knight moved from or to a tile with a (friendly) building
            if(GetComponent<UnitStatusScript>().currentTile != currentTileForGuardian)
            {
                currentTileForGuardian = GetComponent<UnitStatusScript>().currentTile;
                // buildingsInTile is indexed by currentTile - 1, so tile numbers start at 1. The
                // buff applies when the first building listed on the tile belongs to the knight's
                // faction.
                if (GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[GetComponent<UnitStatusScript>().currentTile - 1].Count > 0
                    && GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[GetComponent<UnitStatusScript>().currentTile - 1][0].faction == GetComponent<UnitStatusScript>().faction)
                {
                    guardianBuffActive = true;
                    GetComponent<UnitStatusScript>().movementSpeed = 22;
                    // The agent speed is switched only when it equals the other base value
                    // exactly, so an agent speed set to any other value is left alone.
                    if (GetComponent<NavMeshAgent>().speed == 16) { GetComponent<NavMeshAgent>().speed = 22; }
                }
                else
                {
                    guardianBuffActive = false;
                    GetComponent<UnitStatusScript>().movementSpeed = 16;
                    if (GetComponent<NavMeshAgent>().speed == 22) { GetComponent<NavMeshAgent>().speed = 16; }
                }
            }
        }
        else if (inspiringBannerUpgrade)
        {
            // Once per second, the effect is reapplied to every sibling under the same parent that
            // stands on the knight's tile and is not of type "Knight".
            inspiringBannerReapplyTimer -= Time.deltaTime;
            if(inspiringBannerReapplyTimer <= 0)
            {
                inspiringBannerReapplyTimer = 1;
                for (i = 0; i < transform.parent.childCount; i++)
                {
                    if (transform.parent.GetChild(i).GetComponent<UnitStatusScript>().currentTile == GetComponent<UnitStatusScript>().currentTile && transform.parent.GetChild(i).GetComponent<UnitStatusScript>().type != "Knight")
                    {
                        transform.parent.GetChild(i).GetComponent<UnitStatusScript>().applyEffect("Inspiring Banner", 2);
                    }
                }
            }
        }

        //Perform animations if the knight is casting
        if (GetComponent<UnitStatusScript>().castingAbility)
        {            
            if (castingAbilityName == "Charge")
            {
                // The speed factor is 1 - (t/d - 1)^2, with t = animationTimer and d = 3. At t = 3
                // the knight moves at the full 20 units/s, at t = 1.5 at 15, and at t = 0 it
                // stops.
                transform.Translate(20 * Vector3.forward * Time.deltaTime * (1-Mathf.Pow((animationTimer/chargeDuration)-1, 2)));
                if(GetComponent<UnitStatusScript>().target != null) { GetComponent<UnitStatusScript>().rotateToTarget(1); }
                // Pins the agent's destination to the current spot so that pathfinding does not
                // fight the manual translation.
                if(GetComponent<NavMeshAgent>().enabled) { GetComponent<NavMeshAgent>().destination = transform.position; }
                animationTimer -= Time.deltaTime;
                // Reports progress as a percentage. At t = 1.5 this is (3 - 1.5) * 100 / 3 = 50.
                GetComponent<UnitStatusScript>().production = (chargeDuration - animationTimer) * 100 / chargeDuration;  //here to make the timer for the ability work                
                if (animationTimer <= 0) { endAbility(); }
            }
            if (castingAbilityName == "Sweep")
            {
                if (GetComponent<NavMeshAgent>().enabled) { GetComponent<NavMeshAgent>().destination = transform.position; }
                animationTimer -= Time.deltaTime;
                // With the 1-second sweep, the damage object spawns once 0.5 seconds remain, which
                // is halfway through.
                if(animationTimer <= 0.5f && !sweepWasInstantiated)
                {
                    sweepWasInstantiated = true;
                    sweepCooldownTimer = sweepCooldown;
                    castingAbilityObj = Object.Instantiate(sweepObj, transform.position, transform.rotation);
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;
                    castingAbilityObj.GetComponent<AbilityScript>().damage = sweepDamage;
                    if (guardianBuffActive) { castingAbilityObj.GetComponent<AbilityScript>().damage = sweepDamage * 1.35f; }
                }
                GetComponent<UnitStatusScript>().production = (sweepDuration - animationTimer) * 100 / sweepDuration;  //here to make the timer for the ability work                
                if (animationTimer <= 0) { endAbility(); }
            }
        }
    }

    /// <summary>
    /// Resets the Sweep wait flag and the progress, destroys the spawned ability object and clears
    /// the casting flag. These steps run only when castingAbilityName is "Charge" or "Sweep".
    /// </summary>
    public void endAbility()
    {
        globalCooldownWasDelayed = false;
        GetComponent<UnitStatusScript>().production = 0;
        if(castingAbilityName == "Charge")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
        if(castingAbilityName == "Sweep")
        {
            Destroy(castingAbilityObj);
            GetComponent<UnitStatusScript>().castingAbility = false;
        }
    }

    //Animation events
    public void slowDownCharge()
    {
        // Subtracting 0.7 s ends the charge sooner and, through the curve in Update, lowers its
        // current speed.
        animationTimer -= 0.7f;
    }

    public void enableUpgradeInspiringBanner()
    {
        inspiringBannerUpgrade = true;
        guardianUpgrade = false;

        // Relies on this exact child hierarchy of the knight model to reach the forearm that
        // carries the banner parts.
        Transform banner = transform.Find("Body").Find("KNIGHT").Find("Horse Armature").Find("Chest").Find("Armature.001").Find("Hips").Find("shoulder_left").Find("arm_left").Find("forearm_left");
        banner.Find("BannerBone").gameObject.SetActive(true);
        banner.Find("Banner").gameObject.SetActive(true);
        banner.Find("Pole").gameObject.SetActive(true);

        // Removes any guardian buff and returns movement speed to the base value of 16.
        guardianBuffActive = false;
        GetComponent<UnitStatusScript>().movementSpeed = 16;
        if (GetComponent<NavMeshAgent>().speed == 22) { GetComponent<NavMeshAgent>().speed = 16; }
    }

    public void enableUpgradeGuardian()
    {
        inspiringBannerUpgrade = false;
        guardianUpgrade = true;

        Transform banner = transform.Find("Body").Find("KNIGHT").Find("Horse Armature").Find("Chest").Find("Armature.001").Find("Hips").Find("shoulder_left").Find("arm_left").Find("forearm_left");
        banner.Find("BannerBone").gameObject.SetActive(false);
        banner.Find("Banner").gameObject.SetActive(false);
        banner.Find("Pole").gameObject.SetActive(false);

        // Evaluates the current tile right away, because Update re-checks only when the tile
        // changes. Unlike Update, this does not reset the speed when the tile has no friendly
        // building.
        currentTileForGuardian = GetComponent<UnitStatusScript>().currentTile;
        if (GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[GetComponent<UnitStatusScript>().currentTile - 1].Count > 0
            && GameObject.Find("GameManager").GetComponent<GameManagerScript>().buildingsInTile[GetComponent<UnitStatusScript>().currentTile - 1][0].faction == GetComponent<UnitStatusScript>().faction)
        {
            guardianBuffActive = true;
            GetComponent<UnitStatusScript>().movementSpeed = 22;
            if (GetComponent<NavMeshAgent>().speed == 16) { GetComponent<NavMeshAgent>().speed = 22; }
        }
    }
}
