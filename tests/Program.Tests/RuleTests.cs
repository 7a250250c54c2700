/*
 * Checks upgrades, building addons, status effects, tower fire, class behaviour, a hotkey and
 * Edra's last stand, all in the shared live game. Nothing here removes the buildings a test
 * places, so each ReadyBuilding call uses its own offset on the spawn tile. Press selects a
 * building and then a UI button through the engine's mouse, which is the path a player takes.
 * Resources such as mithril are set directly just before a press.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Upgrades, effects and last stand, through the scene's own objects in a game running inside the test.
[Collection("live game")]
public class RuleTests
{
    readonly LiveGame game;
    public RuleTests(LiveGame game) { this.game = game; }

    [Fact]
    public void BlacksmithUpgradeCostsMithrilAndActivatesAfterItsForging()
    {
        BuildingStatusScript blacksmith = game.ReadyBuilding("Blacksmith", game.OnSpawnTile(20f, 5f));
        Assert.Equal("ready", blacksmith.status);
        int cost = game.player.upgradeEdraCost;
        // With mithril at cost + 10, one purchase must leave exactly 10, and the next upgrade's
        // cost must rise by 25. For example, a cost of 100 gives 110 mithril, then 10 left and a
        // new cost of 125.
        game.player.mithril = cost + 10;
        game.Press(blacksmith.gameObject, "Button1");
        Assert.Equal(10, game.player.mithril);
        Assert.Equal(cost + 25, game.player.upgradeEdraCost);
        // The upgrade must count as both unlocked and active only after 240 frames of forging.
        game.Run(240);
        Assert.True(game.player.warriorUpgradeUnlocked1);
        Assert.True(game.player.warriorUpgradeActive1);
        // With no mithril the second press buys nothing, so the second upgrade is still locked 240
        // frames later.
        game.player.mithril = 0;
        game.Press(blacksmith.gameObject, "Button2");
        game.Run(240);
        Assert.False(game.player.warriorUpgradeUnlocked2);
    }

    [Fact]
    public void TheLastArcaneOrbToFallTakesItsArmoryAddonsAway()
    {
        BuildingStatusScript armory = game.ReadyBuilding("Armory", game.OnSpawnTile(-5f, 5f));
        BuildingStatusScript orb = game.ReadyBuilding("Arcane Orb", game.OnSpawnTile(0f, -20f));
        Assert.True(game.player.arcaneOrbExists);
        Assert.True(armory.transform.Find("Arcane Orb Addons").gameObject.activeSelf);
        // The orb is expected to be the player's only one. Its fall must turn arcaneOrbExists off
        // and hide the Armory's addons in the same call.
        orb.TakeDamage(orb.HP + 1);
        Assert.False(game.player.arcaneOrbExists);
        Assert.False(armory.transform.Find("Arcane Orb Addons").gameObject.activeSelf);
    }

    [Fact]
    public void SkirmisherUpgradeGoesToNewSpecialists()
    {
        BuildingStatusScript camp = game.ReadyBuilding("Rangers Camp", game.OnSpawnTile(15f, -15f));
        // Mithril is set to exactly one upgrade's cost, the amount Button3 is expected to spend.
        game.player.mithril = game.player.upgradeEdraCost;
        game.Press(camp.gameObject, "Button3");
        game.Run(240);
        Assert.True(game.player.specialistUpgradeActive1);
        GameObject specialist = game.player.SpawnUnit("Specialist", game.OnSpawnTile(10f, -8f));
        game.Run(2);
        // A Specialist spawned after the upgrade is active must carry skirmisherUpgrade but not
        // trapUpgrade. The two frames run before its private fields are read.
        Assert.True(LiveGame.Field<bool>(specialist.GetComponent<specialistScript>(), "skirmisherUpgrade"));
        Assert.False(LiveGame.Field<bool>(specialist.GetComponent<specialistScript>(), "trapUpgrade"));
    }

    [Fact]
    public void TrapStunsAndEndsAfterItsTime()
    {
        UnitStatusScript wolf = GameObject.Find("NeutralFaction/Units").transform.GetChild(0).GetComponent<UnitStatusScript>();
        // A Trap of 1 must stun the first neutral unit and switch its NavMeshAgent off at once. 45
        // frames later its status must be back to none, its agent on and Trap gone from
        // statusEffects.
        wolf.applyEffect("Trap", 1f);
        Assert.Equal("stunned", wolf.status);
        Assert.False(wolf.GetComponent<NavMeshAgent>().enabled);
        game.Run(45);
        Assert.Equal("none", wolf.status);
        Assert.True(wolf.GetComponent<NavMeshAgent>().enabled);
        Assert.DoesNotContain("Trap", wolf.statusEffects);
    }

    [Fact]
    public void EdraLastStandEndsInVictoryWhenItsArmyIsBroken()
    {
        GameObject hero = game.controller.Hero;
        StringWriter log = new StringWriter();
        TextWriter console = System.Console.Out;
        // Console output goes to log so the printed VICTORY can be checked. The finally block puts
        // the console back even if a step throws.
        System.Console.SetOut(log);
        try
        {
            // the hero's blows bring every Edra fighter low: under 0.3 of the player's strength Edra makes its last stand
            for (int i = 0; i < game.edra.units.childCount; i++)
            {
                game.edra.units.GetChild(i).GetComponent<UnitStatusScript>().HP = 2;
            }
            // The damage comes only after every HP has been lowered, so each hit lands on a unit
            // at 2 HP and leaves it at 1, with the hero named as the source.
            for (int i = 0; i < game.edra.units.childCount; i++)
            {
                game.edra.units.GetChild(i).GetComponent<UnitStatusScript>().TakeDamage(1, hero, false);
            }
            game.Run(2);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.True(game.edra.lastStand);
        Assert.Contains("VICTORY", log.ToString());
    }

    [Fact]
    public void TowerShootsAnEnemyThatComesOntoItsTile()
    {
        BuildingStatusScript tower = game.ReadyBuilding("Tower", game.OnSpawnTile(-10f, -15f));
        UnitStatusScript bear = GameObject.Find("NeutralFaction/Units").transform.GetChild(1).GetComponent<UnitStatusScript>();
        // The bear stands 5 from the tower (3 west and 4 south), on the tower's tile.
        bear.transform.position = tower.transform.position + new Vector3(-3f, 0f, -4f);
        bear.GetComponent<NavMeshAgent>().enabled = false; // it stays where it was put
        UnitStatusScript shot = null;
        float hpWhenShot = 0;
        // Each frame, the scene's Abilities are scanned for a Tower Shot whose caster is this
        // tower. The loop stops at the first one, or after 200 frames, and records the target and
        // its HP at that moment.
        for (int frame = 0; frame < 200 && shot == null; frame++)
        {
            game.Run(1);
            Transform abilities = GameObject.Find("Abilities").transform;
            for (int i = 0; i < abilities.childCount; i++)
            {
                AbilityScript ability = abilities.GetChild(i).GetComponent<AbilityScript>();
                if (ability.abilityName == "Tower Shot" && ability.caster == tower.gameObject)
                {
                    shot = ability.target.GetComponent<UnitStatusScript>();
                    hpWhenShot = shot.HP;
                }
            }
        }
        Assert.NotNull(shot);
        Assert.NotEqual(tower.faction, shot.faction);
        Assert.Equal(tower.currentTile, shot.currentTile);
        game.Run(60);
        // 60 frames later the target must either be destroyed, which Unity's equality reports as
        // null, or have less HP than when the shot was seen.
        Assert.True(shot == null || shot.HP < hpWhenShot);
    }

    [Fact]
    public void EveryPlayerClassFightsTheWolvesThroughItsClassBehaviour()
    {
        string[] classes = { "Guard", "Knight", "Marksman", "Specialist", "Healer", "Mage" };
        Transform neutrals = GameObject.Find("NeutralFaction/Units").transform;
        // The first Wolf under NeutralFaction/Units; all six fighters spawn 4 east and 4 north of
        // it.
        Transform wolf = Enumerable.Range(0, neutrals.childCount).Select(neutrals.GetChild).First(unit => unit.GetComponent<UnitStatusScript>().type == "Wolf");
        var fighters = new System.Collections.Generic.List<UnitStatusScript>();
        foreach (string type in classes)
        {
            fighters.Add(game.player.SpawnUnit(type, wolf.position + new Vector3(4f, 0f, 4f)).GetComponent<UnitStatusScript>());
        }
        // an ability cast by the unit, under the scene's Abilities or under the unit itself; the Healer heals or keeps its distance;
        // the Mage's Levitate makes no ability object, it is a cast of 20 s
        var acted = new System.Collections.Generic.HashSet<string>();
        for (int frame = 0; frame < 900; frame++)
        {
            game.Run(1);
            foreach (UnitStatusScript unit in fighters)
            {
                // A fighter destroyed during the run compares equal to null and is skipped.
                if (unit == null) { continue; }
                if (unit.type == "Healer" && (unit.action == "healing" || unit.action == "fighting")) { acted.Add(unit.type); }
                if (unit.type == "Mage" && unit.castingAbility) { acted.Add(unit.type); }
                foreach (Transform parent in new[] { GameObject.Find("Abilities").transform, unit.transform })
                {
                    for (int i = 0; i < parent.childCount; i++)
                    {
                        AbilityScript ability = parent.GetChild(i).GetComponent<AbilityScript>();
                        if (ability != null && ability.caster == unit.gameObject) { acted.Add(unit.type); }
                    }
                }
            }
        }
        // Where keeps the order of classes, so the sequences match only if each of the six classes
        // acted at least once in the 900 frames.
        Assert.Equal(classes, classes.Where(acted.Contains));
    }

    [Fact]
    public void KeyKSendsTheFightersButNotTheHeroToTileOne()
    {
        UnitStatusScript guard = game.player.SpawnUnit("Guard", game.OnSpawnTile(5f, -5f)).GetComponent<UnitStatusScript>();
        game.Run(2);
        // The k key is held for one frame, then released for one frame.
        Engine.SetKey("k", true);
        game.Run(1);
        Engine.SetKey("k", false);
        game.Run(1);
        Assert.Equal(1, guard.targetTile);
        // Only the fighter's targetTile must become 1; the hero's must not.
        Assert.NotEqual(1, game.controller.Hero.GetComponent<UnitStatusScript>().targetTile);
    }
}
