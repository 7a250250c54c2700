/*
 * Spawns, moves and resolves one combat ability, with the behaviour chosen by the abilityName
 * string. Start places the object once, per ability: parented to the caster, parented to the
 * target, or detached under the scene object "Abilities". Update then runs the branch for that
 * name every frame. Most branches move or grow the object, find overlapping colliders on the Unit
 * and Building layers, and damage enemies of the caster's faction through UnitStatusScript or
 * BuildingStatusScript. The targetsHit list, the duration timer and the phase counter are shared
 * across frames, so each instance damages a given object at most once and steps through its stages
 * in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityScript : MonoBehaviour
{
    // Start is called before the first frame update
    private int i;
    /// <summary>
    /// Distance from the spawn point to targetArea, measured in Start for Bomb and Rock Throw. Bomb
    /// reads it again in Update to scale its travel speed.
    /// </summary>
    private float dist;
    /// <summary>
    /// Must be assigned before Start runs. Update reads its faction from a status component on
    /// every hit check.
    /// </summary>
    public GameObject caster;
    /// <summary>
    /// Ground point used only to measure dist for Bomb and Rock Throw; no branch moves the object
    /// to it directly.
    /// </summary>
    public Vector3 targetArea;
    /// <summary>
    /// Overwritten in Start from the caster's UnitStatusScript when the caster is tagged "Unit";
    /// otherwise it keeps whatever was assigned. Many branches deal full damage to this object and
    /// half to anything else caught.
    /// </summary>
    public GameObject target;
    /// <summary>
    /// Scaled by 1.15 in Start under Inspiring Banner, for example 20 becomes 23. Shockwave and
    /// Crushing Blow shrink it after each hit.
    /// </summary>
    public float damage;
    /// <summary>
    /// Read only by Shadow Prison, as the length of the status effect it applies.
    /// </summary>
    public float effectDuration;
    public string abilityName;
    /// <summary>
    /// Every object damaged by this instance is recorded here, so overlap checks that repeat each
    /// frame never damage the same unit or building twice.
    /// </summary>
    private List<GameObject> targetsHit;
    /// <summary>
    /// Seconds since Start, added to at the top of Update. Bomb and Lightning Strike reset it to 0
    /// when they change phase, and Trap resets it every 2 seconds, so its meaning depends on the
    /// branch.
    /// </summary>
    private float duration;
    /// <summary>
    /// Set when a single-target projectile connects, or when the Arcane Blast target is gone; the
    /// branch destroys the object on the same frame.
    /// </summary>
    private bool beDestroyed;
    /// <summary>
    /// Next value of duration at which Shadow Prison deals a damage tick. It starts at 0, so the
    /// first tick lands on the first frame.
    /// </summary>
    private float dotCheckpoint;
    /// <summary>
    /// Runs once, before the first Update, and places and orients the object for the named ability.
    /// Names with no branch here are left where they were instantiated.
    /// </summary>
    void Start()
    {
        // Only unit casters pass their current target and the banner bonus. A building caster, as
        // used by Tower Shot, must have target assigned beforehand.
        if (caster.tag == "Unit"){
            target = caster.GetComponent<UnitStatusScript>().target;
            if (caster.GetComponent<UnitStatusScript>().statusEffects.Contains("Inspiring Banner")){
                damage*=1.15f;
            }
        }
   
        targetsHit = new List<GameObject>();
        // Close-range hits sit 2.5 units ahead in the caster's local space and stay parented, so
        // the hit sphere follows the caster while the ability lives.
        if (abilityName == "Strike" || abilityName == "Bite" || abilityName == "Claws1" || abilityName == "Claws2" || abilityName == "Rend" || abilityName == "Lash" || abilityName == "Heartseeker1" || abilityName == "Heartseeker2"){
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0, 0, 2.5f);
        }
        else if (abilityName == "Shoot"){
            // The shot spawns 2 units up and 1 unit along world +z from the caster, with no
            // rotation applied to that offset. It is then re-parented under "Abilities" so caster
            // movement no longer drags it. LookAt aims its forward axis, which Update moves along,
            // at the target.
            transform.parent = caster.transform;
            transform.position = caster.transform.position + new Vector3(0,2,1);
            transform.rotation = caster.transform.rotation;
            transform.parent = GameObject.Find("Abilities").transform;
            transform.LookAt(target.transform);
        }
        else if (abilityName == "Charge"){
            // Spawns 3 units ahead and stays parented, so the hit sphere travels with the charging
            // caster. Phase starts at 1 because Update divides damage by it.
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0, 0, 3f);
            phase = 1;
        }
        else if (abilityName == "Sweep" || abilityName == "Whirlwind"){
            // Only parented here. Update spins the object around the caster and uses its first
            // child as the hitbox.
            transform.parent = caster.transform;
        }
        else if (abilityName == "Bomb"){
            transform.parent = GameObject.Find("Abilities").transform;
            // Copying the caster rotation first makes eulerAngles.y the caster's facing. A
            // negative Euler x tilts the forward axis upward, so the launch angle grows with
            // distance. For example, dist 20 gives about 20 degrees up, plus or minus 30, with the
            // heading randomised by plus or minus 20 degrees.
            transform.rotation = caster.transform.rotation;
            dist = Vector3.Distance(transform.position, targetArea);
            transform.rotation = Quaternion.Euler(-dist + Random.Range(-30f,30f),transform.rotation.eulerAngles.y + Random.Range(-20f,20f), 0);
        }
        else if (abilityName == "Lightning Strike"){
            transform.parent = GameObject.Find("Abilities").transform;
            // Starts 20 units above the target and is not parented to it, so it falls straight
            // down from where the target stood at cast time.
            transform.position = target.transform.position + new Vector3(0,20,0);
        }
        else if (abilityName == "Arcane Blast"){
            // Placed 2 up and 2 ahead in the caster's frame, then detached so it homes
            // independently in Update.
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0,2,2);
            transform.parent = GameObject.Find("Abilities").transform;
        }
        else if (abilityName == "Orb of Protection"){
            // Positioned 2 units above the target and then parented to it, so it follows the
            // protected unit for as long as it exists.
            transform.position = target.transform.position + new Vector3(0,2,0);
            transform.parent = target.transform;
        }
        else if (abilityName == "Rock Throw"){
            transform.parent = GameObject.Find("Abilities").transform;
            // LookAt is taken from the caster's position, before the 1.5 unit lift, so the aim
            // line starts at ground level. The pitch is then raised by 5 plus dist degrees; for
            // dist 10 the Euler x drops by 15. Update then turns it downward at 70 degrees per
            // second, which gives an arc.
            transform.position = caster.transform.position;
            transform.rotation = caster.transform.rotation;
            transform.LookAt(target.transform);
            transform.position = caster.transform.position + new Vector3(0,1.5f,0);
            dist = Vector3.Distance(transform.position, targetArea);
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x-5 - dist, transform.rotation.eulerAngles.y, 0);
        }
        else if (abilityName == "Leap"){
            // Stays parented at its spawn position, so the expanding hit sphere moves with the
            // caster.
            transform.parent = caster.transform;
            transform.position = transform.position;
        }
        else if (abilityName == "Slap" || abilityName == "Hilt Bash"){
            // Spawned 4 units ahead and kept parented, one step farther out than Strike's 2.5.
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0, 0, 4);
        }
        else if (abilityName == "Enrage"){
            // Placed 2 units above the caster before parenting, so the offset is in world space
            // and then held relative to the caster.
            transform.position = caster.transform.position + new Vector3(0,2,0);
            transform.parent = caster.transform;
        }
        else if (abilityName == "Shadow Prison"){
            // Parented 2 units above the target, and applies the status effect at once. Update
            // ends the object when that effect no longer appears on the target.
            transform.parent = target.transform;
            transform.localPosition = new Vector3(0, 2, 0);
            target.GetComponent<UnitStatusScript>().applyEffect("Shadow Prison",effectDuration);
        }
        else if (abilityName == "Crushing Blow"){
            // Parenting first turns the local offset into a point 4 units in front of the caster.
            // Detaching afterward keeps the expanding blast at that spot.
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0, 0, 4);
            transform.parent = GameObject.Find("Abilities").transform;
        }
        else if (abilityName == "Shockwave"){
            // The local rotation is zeroed while parented, so the wave faces exactly along the
            // caster's forward axis. It is then detached so it travels on its own.
            transform.parent = caster.transform;
            transform.localPosition = new Vector3(0, 0, 2.5f);
            transform.localRotation = Quaternion.Euler(0,0,0);
            transform.parent = GameObject.Find("Abilities").transform;
        }
        else if (abilityName == "Trap"){
            transform.parent = GameObject.Find("Abilities").transform;
            // currentTile is used as a 1-based index into the children of "Tiles", so the trap is
            // placed on the caster's tile. The height is multiplied by 600 and set as a local
            // position under "Abilities"; for example, a tile height of 0.01 gives 6.
            Transform tile = GameObject.Find("Tiles").transform.GetChild(caster.GetComponent<UnitStatusScript>().currentTile-1).transform;
            transform.localPosition = new Vector3(tile.position.x, tile.GetComponent<TileScript>().height *  600f,tile.position.z);
            transform.localRotation = Quaternion.Euler(0,0,0);
        }
        
        else if (abilityName == "Tower Shot"){
            // Starts at the caster's "TowerShotOriginPoint" child, takes the caster's facing, is
            // detached, and is then aimed at the target.
            transform.parent = caster.transform;
            transform.position = caster.transform.Find("TowerShotOriginPoint").transform.position;
            transform.rotation = caster.transform.rotation;
            transform.parent = GameObject.Find("Abilities").transform;
            transform.LookAt(target.transform);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Accumulated before any branch runs, so every timer below includes the current frame. The
        // chain from here covers the close-range group and Shoot; a separate if/else chain starts
        // at Charge. Each name matches one branch at most, so only one runs per frame. Names with
        // no branch only advance this timer.
        duration += Time.deltaTime;
        // The hit radius is the object's local x scale. This branch never calls Destroy, so the
        // object keeps checking for new enemies each frame for as long as it exists.
        if (abilityName == "Strike" || abilityName == "Bite" || abilityName == "Claws2" || abilityName == "Lash" || abilityName == "Hilt Bash" || abilityName == "Heartseeker2"){
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                if (hitCollider[i].tag == "Unit"){
                        // A unit qualifies only if it has not been hit yet, belongs to another
                        // faction than the caster, and is attackable. The primary target takes
                        // full damage; others take half with a different vector.
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 0, 0), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2, caster, true, new Vector3(0, 5, -5), new Vector3(0,0,0));
                                }
                        }
                 }
                else if (hitCollider[i].tag == "Building"){
                    
                        // Buildings skip the attackable test, and both branches deal full damage,
                        // so half damage applies only to units here.
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                                }
                        }
                  }
                }
        }
        else if (abilityName == "Shoot"){
            // Moves 80 units per second along its aimed forward axis. OverlapBox treats localScale
            // as half extents, so the box is twice the object's scale.
            transform.Translate(Vector3.forward * Time.deltaTime *80);
            Collider[] hitCollider = Physics.OverlapBox(transform.position, transform.localScale, transform.rotation, LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit") {
                        // The break stops at the first valid hit, so a shot damages one object at
                        // most. It is destroyed on that hit, or after 2 seconds if it hits
                        // nothing.
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 6, -15), new Vector3(0,0,0));
                            beDestroyed = true;
                            break;
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            beDestroyed = true;
                            break;
                        }
                    }
            }
            if (beDestroyed == true || duration >= 2){
                Destroy(this.gameObject);
            }
        }
        if (abilityName == "Charge"){
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            // Damage and both vector components are divided by the number of hits
                            // so far. With damage 30, the first hit deals 30 with vector
                            // (0,10,-10), the second 15 with (0,5,-5), and the third 10. The
                            // caster must carry a knightScript, which is told to slow the charge
                            // after each hit.
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/phase, caster, true, new Vector3(0, 10f/phase, -10f/phase), new Vector3(0,0,0));
                            phase+=1;
                            caster.GetComponent<knightScript>().slowDownCharge();
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            // Buildings share the same phase counter, so a building hit also
                            // weakens later unit hits.
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage / phase);
                            phase+=1;
                            caster.GetComponent<knightScript>().slowDownCharge();
                        }
                    }
            }
        }
        else if (abilityName == "Sweep"){
            // The angle goes from 80 degrees at 0 seconds to -80 at 0.5 seconds, a 160 degree
            // swing in half a second. It keeps turning after that, since this branch never
            // destroys the object. Collision uses child 0, not this object.
            transform.localRotation = Quaternion.Euler(0,80-(160*duration*2),0);
            Collider[] hitCollider = Physics.OverlapBox(transform.GetChild(0).position, transform.GetChild(0).localScale, transform.GetChild(0).rotation, LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit") {
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0,0,0), new Vector3(0,0,0));
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                        }
                    }
            }
        }
        else if (abilityName == "Bomb"){
            // Phase 1 is flight: forward speed is 5 plus dist, and the downward step grows with
            // duration, so the fall accelerates. The first contact with the Terrain layer starts
            // phase 2, resets the timer and levels the pitch so the bomb slides flat.
            if (phase == 1){
                transform.Translate(Vector3.forward * Time.deltaTime *(5+dist));
                transform.position = new Vector3(transform.position.x, transform.position.y - duration * Time.deltaTime * 30, transform.position.z); //the fall it had frame by frame at 30 frames a second
                Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Terrain"));
                if (hitCollider.Length != 0){
                    phase = 2;
                    duration = 0;
                    transform.rotation = Quaternion.Euler(0,transform.rotation.eulerAngles.y,0);
                }
            }
            else if (phase == 2){
                // Phase 2 is a one-second slide that slows as it goes. With dist 20, speed falls
                // from 5 to 4 units per second before phase 3 begins.
                transform.Translate(Vector3.forward * Time.deltaTime *(5+dist-(duration*5))/5);
                if (duration >= 1){
                    phase = 3;
                    duration = 0;
                }
            }
            else if (phase == 3){
                // Phase 3 grows the blast to a scale of 1 plus 60 times duration, which is 13 at
                // 0.2 seconds, and then removes it. Units receive the blast position as the last
                // argument, and buildings take triple damage.
                transform.localScale = new Vector3(1 + duration*60, 1 + duration*60, 1 + duration*60);
                Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
                for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                            if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                                targetsHit.Add(hitCollider[i].gameObject);
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 0, 0), transform.position);
                            }
                    } 
                        else if (hitCollider[i].tag == "Building"){
                            if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                                targetsHit.Add(hitCollider[i].gameObject);
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage*3);
                            }
                    }
                }
                if (duration >= 0.2f){
                    Destroy(this.gameObject);
                }
            }
        }
        else if (abilityName == "Lightning Strike"){
            if (phase == 1){
                // Falls at 38 units per second for 0.5 seconds, about 19 of the 20 units it
                // spawned above the target. It damages anything it passes through on the way down.
                transform.Translate(Vector3.down * Time.deltaTime *38);
                Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
                for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 10, 0), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2, caster, true, new Vector3(0, 0, 0), transform.position);
                                }
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage/2);
                                }
                        }
                    }
                }
                if (duration >= 0.5f){
                    // The timer resets so phase 2 measures its own half second.
                    phase = 2;
                    duration = 0;
                }
            }
            else if (phase == 2){
                // Phase 2 grows to a scale of 1 plus 30 times duration, 16 at 0.5 seconds. Objects
                // already struck while falling are in targetsHit and are skipped.
                transform.localScale = new Vector3(1 + duration*30, 1 + duration*30, 1 + duration*30);
                Collider[] hitCollider1 = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
                for (i = 0; i < hitCollider1.Length; i++){
                        if (hitCollider1[i].tag == "Unit"){
                            if (targetsHit.Contains(hitCollider1[i].gameObject) == false && hitCollider1[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider1[i].GetComponent<UnitStatusScript>().isAttackable == true){
                                targetsHit.Add(hitCollider1[i].gameObject);
                                if (hitCollider1[i].gameObject == target){
                                    hitCollider1[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 10, 0), new Vector3(0,0,0));
                                }
                                else{
                                    hitCollider1[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2, caster, true, new Vector3(0, 0, 0), transform.position);
                                }
                            }
                    } 
                    else if (hitCollider1[i].tag == "Building"){
                            if (targetsHit.Contains(hitCollider1[i].gameObject) == false && hitCollider1[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                                targetsHit.Add(hitCollider1[i].gameObject);
                               if (hitCollider1[i].gameObject == target){
                                    hitCollider1[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                                }
                                else{
                                    hitCollider1[i].GetComponent<BuildingStatusScript>().TakeDamage(damage/2);
                                    }
                            }
                    }
                }
                if (duration >= 0.5f){
                    Destroy(this.gameObject);
                }
            }
        }
        else if (abilityName == "Arcane Blast"){
            // An == null test in Unity is also true for a destroyed target, so the blast removes
            // itself once its target dies.
            if (target == null){
                beDestroyed = true;
            }
            else{
                // The step is deltaTime times (1 plus duration), so the speed rises over time: 1
                // unit per second at cast and 4 after 3 seconds. It damages the first valid enemy
                // it overlaps and then stops.
                transform.position = Vector3.MoveTowards(transform.position, target.transform.position, Time.deltaTime * (1+duration));
                Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
                for (i = 0; i < hitCollider.Length; i++){
                     if (hitCollider[i].tag == "Unit"){
                            if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                                targetsHit.Add(hitCollider[i].gameObject);
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 0, 0), new Vector3(0,0,0));
                                beDestroyed = true;
                                break;
                            }
                     }
                    else if (hitCollider[i].tag == "Building"){
                            if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                                targetsHit.Add(hitCollider[i].gameObject);
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                                beDestroyed = true;
                                break;
                            }
                    }
                }
            }
            if (beDestroyed == true){
                Destroy(this.gameObject);
            }
        }
        else if (abilityName == "Orb of Protection"){
            // Turns 160 degrees per second. This branch has no collision check and no Destroy, so
            // the orb lasts until something else removes it.
            transform.localRotation = Quaternion.Euler(0,80-(160*duration),0);
            if (phase == 1){
                // Phase 1 grows the orb to about (4,5,4) within 0.1 seconds. Phase 2 holds that
                // size with a slow wobble of plus or minus 0.1, driven by sin of duration.
                transform.localScale = new Vector3(duration * 40, duration * 50, duration * 40); 
                if (duration >= 0.1f){
                    phase = 2;
                }
            }
            else if (phase == 2){
                transform.localScale = new Vector3(4 + Mathf.Sin(duration)/10, 5 + Mathf.Sin(duration)/10, 4 + Mathf.Sin(duration)/10);                
            }
        }
        else if (abilityName == "Claws1"){
            // Same pattern as the close-range group, but both hits on units use the vector
            // (7,2,-2), and non-target units and buildings take half damage.
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(7, 2, -2), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2 , caster, true, new Vector3(7, 2, -2), new Vector3(0,0,0));
                                }
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage/2);
                                }
                        }
                    }
                }
        }
        else if (abilityName == "Rend"){
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                // The primary unit gets the larger vector (0,7,-15), and others
                                // get (0,5,-10) at half damage. Buildings take full damage either
                                // way.
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 7, -15), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2 , caster, true, new Vector3(0, 5, -10), new Vector3(0,0,0));
                                }
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                                }
                        }
                    }
                }
        }
        else if (abilityName == "Whirlwind"){
            // Turns 720 degrees per second, a full circle every half second. targetsHit keeps the
            // repeated spins from striking the same enemy twice.
            transform.localRotation = Quaternion.Euler(0,80-(360*duration*2),0);
            Collider[] hitCollider = Physics.OverlapBox(transform.GetChild(0).position, transform.GetChild(0).localScale, transform.GetChild(0).rotation, LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit") {
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(10,3,-5), new Vector3(0,0,0));
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                        }
                    }
            }
        }
        else if (abilityName == "Reenergize"){
            // Has no placement branch in Start and no collision check. It only grows, pulses
            // faster than the orb through sin of 30 times duration, and removes itself at 0.3
            // seconds.
            transform.localRotation = Quaternion.Euler(0,80-(160*duration),0);
            if (phase == 1){
                transform.localScale = new Vector3(duration * 40, duration * 50, duration * 40); 
                if (duration >= 0.1f){
                    phase = 2;
                }
            }
            else if (phase == 2){
                transform.localScale = new Vector3(4 + Mathf.Sin(duration*30)/10, 5 + Mathf.Sin(duration*30)/10, 4 + Mathf.Sin(duration*30)/10);                
            }
            if (duration >= 0.3f){
                    Destroy(this.gameObject);
                }
        }
        else if (abilityName == "Rock Throw"){
            // Flies at 30 units per second while its pitch grows by 70 degrees per second, curving
            // the throw toward the ground.
            transform.Translate(Vector3.forward * Time.deltaTime * 30);
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x + Time.deltaTime*70, transform.rotation.eulerAngles.y, 0);
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 0, 0), new Vector3(0,0,0));
                            // Destroy takes effect at the end of the frame, so the terrain check
                            // below still runs on this frame. The break makes it a single-target
                            // hit.
                            Destroy(this.gameObject);
                            break;
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            Destroy(this.gameObject);
                            break;
                        }
                    }
                }
            // Uses a fixed 0.2 radius instead of the scale, so only near-contact with the Terrain
            // layer ends the throw.
            hitCollider = Physics.OverlapSphere(transform.position, 0.2f , LayerMask.GetMask("Terrain"));
            if (hitCollider.Length != 0){
                Destroy(this.gameObject);
            }
        }
        else if (abilityName == "Leap"){
            // The hit sphere grows from a scale of 2 to 14 over 0.2 seconds around the caster's
            // landing point, and then disappears.
            transform.localScale = new Vector3(2 + duration*60, 2 + duration*60, 2 + duration*60);
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 0, 0), new Vector3(0,0,0));
                            }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                        }
                    }
                }
            if (duration >= 0.2f){
                    Destroy(this.gameObject);
                }
        }
        else if (abilityName == "Slap"){
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                // Mirrors Claws1, but the x component is negative, (-7,2,-2) on
                                // the target, and the vector is smaller for others, (-4,1,-1) at
                                // half damage.
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(-7, 2, -2), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2 , caster, true, new Vector3(-4, 1, -1), new Vector3(0,0,0));
                                }
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage/2);
                                }
                        }
                    }
                }
        }
        else if (abilityName == "Enrage"){
            // Reaches a scale of 42 at 0.5 seconds. Only the Unit layer is queried, and the damage
            // passed is 0, so enemies receive only the (0,15,-15) vector.
            transform.localScale = new Vector3(2 + duration*80, 2 + duration*80, 2 + duration*80);
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit" && targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(0, caster, true, new Vector3(0,15,-15), new Vector3(0,0,0));
                    }
                }
            if (duration >= 0.5f){
                Destroy(this.gameObject);
            }
        }
        else if (abilityName == "Shockwave"){
            // Travels 15 units per second for 3 seconds, about 45 units. Each hit cuts the
            // remaining damage to two thirds, so 30 becomes 20, then about 13.3.
            transform.Translate(Vector3.forward * Time.deltaTime *15);
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0,5,-15), transform.position);
                            damage = damage*2/3;
                        }
                    } 
                    else if (hitCollider[i].tag == "Building" && targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            damage = damage*2/3;
                        }
                    }
            if (duration >= 3){
                Destroy(this.gameObject);
            }
        }
        else if (abilityName == "Crushing Blow"){
            // Expands by 20 scale units per second around the point in front of the caster. Damage
            // decays by two thirds per hit, as in Shockwave. This branch never removes the object.
            transform.localScale = new Vector3(1 + duration*20, 1 + duration*20, 1 + duration*20);
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0,0,0), new Vector3(0,0,0));
                            damage = damage*2/3;
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            damage = damage*2/3;
                        }
                    }
                }
        }
        else if (abilityName == "Shadow Prison"){
            // A tick fires each time duration passes the checkpoint, which then moves 0.5 seconds
            // ahead, so damage lands about twice per second. The false third argument is the only
            // place this script passes false.
            if (duration  > dotCheckpoint){
                dotCheckpoint +=0.5f;
                target.GetComponent<UnitStatusScript>().TakeDamage(damage, caster, false, new Vector3(0,0,0), new Vector3(0,0,0));
            }
            // Ends as soon as the target's status list loses "Shadow Prison", so the effect length
            // applied in Start sets how long ticks continue.
            if (target.GetComponent<UnitStatusScript>().statusEffects.Contains("Shadow Prison") == false){
                Destroy(this.gameObject);
            }
        }
        else if (abilityName == "Trap"){
            // Checks every 2 seconds; the timer is reset even when no trap fires.
            if (duration > 2){
                duration = 0;
                if (caster.GetComponent<specialistScript>().trapEnergy >= 50){
                     // The tile is read from the caster on each check, so the list follows the
                     // caster's current tile, again as a 1-based index. Only enemies not already
                     // trapped qualify, and only the first of them is trapped, for 15.
                     List<UnitStatusScript> unitsInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[caster.GetComponent<UnitStatusScript>().currentTile-1];
                    List<UnitStatusScript> targets = new List<UnitStatusScript>();
                    for (i = 0; i < unitsInTile.Count; i++){
                        if (unitsInTile[i].faction != caster.GetComponent<UnitStatusScript>().faction && unitsInTile[i].statusEffects.Contains("Trap") == false){
                            targets.Add(unitsInTile[i]);
                        }
                    }
                    if (targets.Count > 0){
                        targets[0].applyEffect("Trap", 15);
                        // Each trap spends 50 energy. Starting from 100, energy goes to 50 and
                        // then to 0, and reaching exactly 0 removes the trap object.
                        caster.GetComponent<specialistScript>().trapEnergy -= 50;
                        if (caster.GetComponent<specialistScript>().trapEnergy == 0){
                            Destroy(this.gameObject);
                        }
                    }
                    
                }
                
            }
        }
        else if (abilityName == "Heartseeker1"){
            // Same hit rules as Claws1, with the vector (0,6,-2) for both full and half damage on
            // units.
            Collider[] hitCollider = Physics.OverlapSphere(transform.position, transform.localScale.x , LayerMask.GetMask("Unit", "Building"));
            for (i = 0; i < hitCollider.Length; i++){
                    if (hitCollider[i].tag == "Unit"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0,6,-2), new Vector3(0,0,0));
                            }
                            else{
                                hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage/2 , caster, true, new Vector3(0,6,-2), new Vector3(0,0,0));
                                }
                        }
                    } 
                    else if (hitCollider[i].tag == "Building"){
                        if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<BuildingStatusScript>().faction != caster.GetComponent<UnitStatusScript>().faction){
                            targetsHit.Add(hitCollider[i].gameObject);
                            if (hitCollider[i].gameObject == target){
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage);
                            }
                            else{
                                hitCollider[i].GetComponent<BuildingStatusScript>().TakeDamage(damage/2);
                                }
                        }
                    }
            }
        }
        else if (abilityName == "Tower Shot"){
            transform.Translate(Vector3.forward * Time.deltaTime *80);
            // Only the Unit layer is queried, so no tag check is needed. The caster's faction is
            // read from its BuildingStatusScript, which means this caster must be a building.
            Collider[] hitCollider = Physics.OverlapBox(transform.position, transform.localScale, transform.rotation, LayerMask.GetMask("Unit"));
            for (i = 0; i < hitCollider.Length; i++){
                    // Stops at the first valid unit. Like Shoot, it is removed on a hit or after 2
                    // seconds.
                    if (targetsHit.Contains(hitCollider[i].gameObject) == false && hitCollider[i].GetComponent<UnitStatusScript>().faction != caster.GetComponent<BuildingStatusScript>().faction && hitCollider[i].GetComponent<UnitStatusScript>().isAttackable == true){
                            targetsHit.Add(hitCollider[i].gameObject);
                            hitCollider[i].GetComponent<UnitStatusScript>().TakeDamage(damage, caster, true, new Vector3(0, 6, -15), new Vector3(0,0,0));
                            beDestroyed = true;
                            break;
                    }
            }
            if (beDestroyed == true || duration >= 2){
                Destroy(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Stage counter for multi-step abilities. It starts at 1; Charge uses it as a hit count and
    /// divisor, while Bomb, Lightning Strike, the orb and Reenergize use it to select the current
    /// step.
    /// </summary>
    private int phase = 1;
}
