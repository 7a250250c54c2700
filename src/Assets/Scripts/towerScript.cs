/*
 * Gives a ready building an automatic attack. It targets the nearest attackable enemy on its own
 * tile from the GameManager's per-tile unit lists, preferring fighters. It fires by instantiating
 * towerShootObj and passing caster, target and damage to its AbilityScript. While it has no target
 * it searches once a second; it searches at once when the target leaves the tile or stops being
 * attackable. Shots are attackSpeed seconds apart.
 */
using System.Collections.Generic;
using UnityEngine;

public class towerScript : MonoBehaviour
{
    private int i;
    public float attackSpeed = 4f;
    public float attackSpeedTimer = 0f;
    public float attackDamage = 50f;
    float checkForEnemiesTimer = 0f;

    GameObject target;

    GameObject castingAbilityObj;

    public GameObject towerShootObj;

    private void Update()
    {
        // The cooldown counts down in every status, so a tower whose timer has run out can fire on
        // its first ready frame.
        if (attackSpeedTimer > 0)
        {
            attackSpeedTimer -= Time.deltaTime;
        }

        if (GetComponent<BuildingStatusScript>().status == "ready")
        {
            if(target==null)
            {
                checkForEnemiesTimer += Time.deltaTime;
                if (checkForEnemiesTimer > 1)
                {
                    // Subtracting 1 keeps the overshoot: a timer at 1.02 becomes 0.02 rather than
                    // 0.
                    checkForEnemiesTimer--;
                    searchForEnemies();
                }
            }

            if (target != null)
            {
                // Changing tile or becoming unattackable drops the target and triggers a new
                // search; the return skips firing this frame.
                if (target == null || target.GetComponent<UnitStatusScript>().currentTile != GetComponent<BuildingStatusScript>().currentTile || !(target.GetComponent<UnitStatusScript>().isAttackable))
                {
                    target = null;
                    searchForEnemies();
                    return;
                }

                if (attackSpeedTimer <= 0)
                {
                    // With attackSpeed 4, the tower fires at most one shot every 4 seconds.
                    attackSpeedTimer = attackSpeed;

                    //summon ability object
                    castingAbilityObj = Instantiate(towerShootObj);

                    //set caster
                    castingAbilityObj.GetComponent<AbilityScript>().caster = gameObject;

                    //set target
                    castingAbilityObj.GetComponent<AbilityScript>().target = target;

                    //set damage
                    castingAbilityObj.GetComponent<AbilityScript>().damage = attackDamage;

                }

            }
        }
        
    }

    public void searchForEnemies()
    {
        GameObject closestUnit = null;
        float minDistance = 9999f;
        float calculatedDistance;

        // Tiles count from 1, so tile 2 reads unitsInTile[1]; this only looks at units on the
        // tower's own tile.
        List<UnitStatusScript> unitsInTile = GameObject.Find("GameManager").GetComponent<GameManagerScript>().unitsInTile[GetComponent<BuildingStatusScript>().currentTile - 1];

        for (i = 0; i < unitsInTile.Count; i ++)
        {
            // The first pass considers only attackable enemy fighters. Distance is measured in the
            // x-z plane, so height differences are ignored.
            if(unitsInTile[i].faction != GetComponent<BuildingStatusScript>().faction && unitsInTile[i].GetComponent<UnitStatusScript>().isAttackable && unitsInTile[i].GetComponent<UnitStatusScript>().isFighter)
            {
                calculatedDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(unitsInTile[i].transform.position.x, unitsInTile[i].transform.position.z));
                if (calculatedDistance < minDistance)
                {
                    minDistance = calculatedDistance;
                    closestUnit = unitsInTile[i].gameObject;
                }
            }
        }

        // The fallback pass, which accepts any attackable enemy, runs only when no fighter was
        // found, so minDistance is still 9999.
        if(closestUnit == null)
        {
            for (i = 0; i < unitsInTile.Count; i++)
            {
                if (unitsInTile[i].faction != GetComponent<BuildingStatusScript>().faction && unitsInTile[i].GetComponent<UnitStatusScript>().isAttackable)
                {
                    calculatedDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(unitsInTile[i].transform.position.x, unitsInTile[i].transform.position.z));
                    if(calculatedDistance < minDistance)
                    {
                        minDistance = calculatedDistance;
                        closestUnit = unitsInTile[i].gameObject;
                    }
                }
            }
        }

        // If no candidate is found, target stays null and the next search waits for the 1-second
        // timer.
        if(closestUnit != null)
        {
            target = closestUnit;
        }
    }
}
