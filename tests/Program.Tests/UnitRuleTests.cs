/*
 * Checks specialist, mage and prospector behaviour and how deaths are counted, in the shared live
 * game. Most tests fix neutral units in place with Hold, which turns off their NavMeshAgent. They
 * then run frames until a condition holds or a frame limit passes, and read private fields of the
 * class scripts through LiveGame.Field.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The abilities of the player's classes and the orders of units, in the game running inside the test.
[Collection("live game")]
public class UnitRuleTests
{
    readonly LiveGame game;
    public UnitRuleTests(LiveGame game) { this.game = game; }

    /// <summary>
    /// Looked up again on each use.
    /// </summary>
    neutralFactionScript Neutrals => GameObject.Find("NeutralFaction").GetComponent<neutralFactionScript>();

    [Fact]
    public void TrapCatchesALoneEnemy()
    {
        int tile = game.QuietTile();
        specialistScript specialist = game.player.SpawnUnit("Specialist", game.OnTile(tile, -10f, 0f)).GetComponent<specialistScript>();
        game.Run(2);
        specialist.enableUpgradeTrap();
        game.Run(2);
        // trapEnergy is set after the upgrade is enabled. The wolf is then held 18 east of the
        // specialist, and the test waits up to 90 frames for Trap to appear.
        specialist.trapEnergy = 60;
        UnitStatusScript wolf = game.Hold("Wolf", game.OnTile(tile, 8f, 0f));
        for (int frame = 0; frame < 90 && !wolf.statusEffects.Contains("Trap"); frame++)
        {
            game.Run(1);
        }
        Assert.Contains("Trap", wolf.statusEffects);
    }

    [Fact]
    public void AmbushStrikesOnlyATargetInItsRange()
    {
        // a wolf within the 25 of Ambush's range, then a bear of higher HP beyond it, in the order of the tile's list
        int tile = game.QuietTile();
        game.Hold("Wolf", game.OnTile(tile, -2f, 0f));
        game.Run(2);
        UnitStatusScript bear = game.Hold("Bear", game.OnTile(tile, 14f, 0f));
        game.Run(2);
        UnitStatusScript specialist = game.player.SpawnUnit("Specialist", game.OnTile(tile, -12f, 0f)).GetComponent<UnitStatusScript>();
        game.Run(1);
        specialist.GetComponent<NavMeshAgent>().enabled = false;
        // The spot is recorded after the agent is switched off, so any later movement can only
        // come from the ambush itself.
        Vector3 stand = specialist.transform.position;
        for (int frame = 0; frame < 90 && specialist.action != "fighting"; frame++)
        {
            game.Run(1);
        }
        // The wolf stands 10 from the specialist and the bear 26 away, beyond the range of 25. The
        // specialist must end within 5 of where it stood, so it did not leap at the bear.
        specialist.GetComponent<specialistScript>().ambushPreparationTimer = 20;
        game.Run(150);
        Assert.True(Vector3.Distance(stand, specialist.transform.position) < 5, "ambushed the bear from " + Vector3.Distance(stand, bear.transform.position));
    }

    [Fact]
    public void NoBombIsThrownAtATargetThatDiedJustBefore()
    {
        int tile = game.QuietTile();
        UnitStatusScript wolf = game.Hold("Wolf", game.OnTile(tile, 8f, 0f));
        UnitStatusScript specialist = game.player.SpawnUnit("Specialist", game.OnTile(tile, -8f, 0f)).GetComponent<UnitStatusScript>();
        specialistScript specialistClass = specialist.GetComponent<specialistScript>();
        bool killed = false;
        for (int frame = 0; frame < 900 && !killed; frame++)
        {
            game.Run(1);
            // the wolf is gone by the frame in which the first bomb would leave the specialist's hand (a Destroy takes effect at the frame's end)
            float timer = LiveGame.Field<float>(specialistClass, "animationTimer") - Time.deltaTime;
            // This condition catches the single frame where the timer is above 1 and one more step
            // takes it to 1 or below; for example, 1.01 minus a step of 0.0167 gives 0.993.
            if (specialist.castingAbility && LiveGame.Field<string>(specialistClass, "castingAbilityName") == "Bomb" && timer > 1 && timer - Time.deltaTime <= 1)
            {
                Neutrals.DeleteUnit(wolf.gameObject);
                killed = true;
            }
        }
        game.Run(3);
        Assert.True(killed);
        // Three frames later the specialist must no longer be casting, and no Bomb under Abilities
        // may name it as the caster.
        Assert.False(specialist.castingAbility);
        Transform abilities = GameObject.Find("Abilities").transform;
        Assert.DoesNotContain(Enumerable.Range(0, abilities.childCount).Select(i => abilities.GetChild(i).GetComponent<AbilityScript>()),
            ability => ability.abilityName == "Bomb" && ability.caster == specialist.gameObject);
    }

    [Fact]
    public void BombFallsAlikeAtEveryTimeScale()
    {
        // The ranges at time scale 4 and time scale 1 may differ by at most 5.
        Assert.InRange(BombRange(4f) - BombRange(1f), -5f, 5f);
    }

    // how far a bomb thrown 20 degrees up flies before it hits the ground
    float BombRange(float timeScale)
    {
        Vector3 start = game.OnSpawnTile(0f, 0f) + new Vector3(0f, 3f, 0f);
        AbilityScript bomb = Object.Instantiate(game.player.SpecialistObject.GetComponent<specialistScript>().bombObj, start, Quaternion.Euler(0, 0, 0)).GetComponent<AbilityScript>();
        bomb.caster = game.controller.Hero;
        bomb.targetArea = start + new Vector3(15f, 0f, 0f);
        // With timeScale 0, one frame runs without game time passing. The rotation is then set to
        // 20 degrees up, with the yaw of 90 facing +x.
        Time.timeScale = 0;
        game.Run(1);
        bomb.transform.rotation = Quaternion.Euler(-20f, 90f, 0f);
        Time.timeScale = timeScale;
        // Frames run while the private phase is 1. The distance is then measured in x and z only.
        while (LiveGame.Field<int>(bomb, "phase") == 1)
        {
            game.Run(1);
        }
        // timeScale goes back to 1 so that the shared game runs at normal speed for later tests.
        Time.timeScale = 1;
        return Vector2.Distance(new Vector2(start.x, start.z), new Vector2(bomb.transform.position.x, bomb.transform.position.z));
    }

    [Fact]
    public void MageWithPotionOfIntellectCastsAgainAfterAThirdOfTheCooldown()
    {
        // This picks the tile whose list holds the most wolves; among equal counts, the stable
        // sort and Last give the later tile. The mage spawns beside the first unit of that list.
        List<UnitStatusScript> pack = game.player.GameManager.unitsInTile.OrderBy(units => units.Count(unit => unit.type == "Wolf")).Last();
        UnitStatusScript mage = game.player.SpawnUnit("Mage", pack[0].transform.position + new Vector3(4f, 0f, 4f)).GetComponent<UnitStatusScript>();
        game.Run(2);
        mageScript mageClass = mage.GetComponent<mageScript>();
        mageClass.enableUpgradePotionOfIntellect();
        string[] spells = { "Lightning Strike", "Arcane Blast", "Levitate" };
        bool casting = false;
        for (int frame = 0; frame < 1800; frame++)
        {
            game.Run(1);
            // A cast ends on the frame where castingAbility turns false after being true. At that
            // point the global cooldown must lie between 0 and 5.
            if (casting && !mage.castingAbility && spells.Contains(LiveGame.Field<string>(mageClass, "castingAbilityName")))
            {
                Assert.InRange(LiveGame.Field<float>(mageClass, "globalCooldownTimer"), 0f, 5f);
                return;
            }
            casting = mage.castingAbility;
        }
        Assert.Fail("the mage cast nothing");
    }

    [Fact]
    public void DeathsCountForTheirFaction()
    {
        // a wolf felled by an Edra building is removed like any other
        UnitStatusScript wolf = game.Hold("Wolf", game.OnTile(game.QuietTile(), 0f, 0f));
        game.Run(1);
        // The wolf is killed by Edra's first building, and one frame later it compares equal to
        // null, as a destroyed object does.
        wolf.TakeDamage(wolf.HP + 1, game.edra.buildings.GetChild(0).gameObject);
        game.Run(1);
        Assert.True(wolf == null);
        // a Knight trained at the Armory frees its place when it falls
        BuildingStatusScript armory = game.ReadyBuilding("Armory", game.OnSpawnTile(-5f, -20f));
        int armoryUnits = game.player.currentArmoryUnits;
        WorkerScript worker = game.player.SpawnUnit("Worker", armory.transform.position + new Vector3(4f, 0f, 0f)).GetComponent<WorkerScript>();
        game.Run(2);
        // Three frames after the order, the count must rise by one, and the newest child of units
        // is taken to be the Knight.
        worker.convertIntoOrder(armory.gameObject, "Knight");
        game.Run(3);
        Assert.Equal(armoryUnits + 1, game.player.currentArmoryUnits);
        UnitStatusScript knight = game.player.units.GetChild(game.player.units.childCount - 1).GetComponent<UnitStatusScript>();
        Assert.Equal("Knight", knight.type);
        // The Knight is felled by the first neutral unit, and one frame later the count must
        // return to its earlier value.
        knight.TakeDamage(knight.HP + 1, GameObject.Find("NeutralFaction/Units").transform.GetChild(0).gameObject);
        game.Run(1);
        Assert.Equal(armoryUnits, game.player.currentArmoryUnits);
    }

    [Fact]
    public void ProspectorLooksBeyondEveryTileOfTheLayerBefore()
    {
        // seed 2's spawn tile 28 opens to 21 and 15; tile 25 lies beyond 21 alone and is the one tile left to prospect
        var progress = game.player.tileProspectionProgress;
        for (int i = 0; i < progress.Count; i++)
        {
            // Index 24 is tile 25, since tile numbers start at 1; every other tile is set to 100.
            progress[i] = i == 24 ? 0f : 100f;
        }
        prospectorScript prospector = game.player.SpawnUnit("Prospector", game.OnSpawnTile(5f, 5f)).GetComponent<prospectorScript>();
        game.Run(60);
        // After 60 frames the Prospector must be heading for tile 25 and prospecting.
        Assert.Equal(25, prospector.targetTile);
        Assert.Equal("prospecting", prospector.GetComponent<UnitStatusScript>().action);
    }
}
