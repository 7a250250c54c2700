using System.IO;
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
        BuildingStatusScript blacksmith = game.ReadyBuilding("Blacksmith", new Vector3(725.2f, 59.3f, 594.8f));
        Assert.Equal("ready", blacksmith.status);
        int cost = game.player.upgradeEdraCost;
        game.player.mithril = cost + 10;
        game.Press(blacksmith.gameObject, "Button1");
        Assert.Equal(10, game.player.mithril);
        Assert.Equal(cost + 25, game.player.upgradeEdraCost);
        game.Run(240);
        Assert.True(game.player.warriorUpgradeUnlocked1);
        Assert.True(game.player.warriorUpgradeActive1);
        game.player.mithril = 0;
        game.Press(blacksmith.gameObject, "Button2");
        game.Run(240);
        Assert.False(game.player.warriorUpgradeUnlocked2);
    }

    [Fact]
    public void SkirmisherUpgradeGoesToNewSpecialists()
    {
        BuildingStatusScript camp = game.ReadyBuilding("Rangers Camp", new Vector3(700f, 60f, 570f));
        game.player.mithril = game.player.upgradeEdraCost;
        game.Press(camp.gameObject, "Button3");
        game.Run(240);
        Assert.True(game.player.specialistUpgradeActive1);
        GameObject specialist = game.player.SpawnUnit("Specialist", new Vector3(705f, 60f, 580f));
        game.Run(2);
        Assert.True(LiveGame.Field<bool>(specialist.GetComponent<specialistScript>(), "skirmisherUpgrade"));
        Assert.False(LiveGame.Field<bool>(specialist.GetComponent<specialistScript>(), "trapUpgrade"));
    }

    [Fact]
    public void TrapStunsAndEndsAfterItsTime()
    {
        UnitStatusScript wolf = GameObject.Find("NeutralFaction/Units").transform.GetChild(0).GetComponent<UnitStatusScript>();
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
        System.Console.SetOut(log);
        try
        {
            // the hero's blows bring every Edra fighter low: under 0.3 of the player's strength Edra makes its last stand
            for (int i = 0; i < game.edra.units.childCount; i++)
            {
                game.edra.units.GetChild(i).GetComponent<UnitStatusScript>().HP = 2;
            }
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
        game.ReadyBuilding("Tower", new Vector3(715f, 60f, 560f));
        UnitStatusScript bear = GameObject.Find("NeutralFaction/Units").transform.GetChild(1).GetComponent<UnitStatusScript>();
        bear.transform.position = new Vector3(712f, 60f, 556f);
        bear.GetComponent<NavMeshAgent>().enabled = false; // it stays where it was put
        game.Run(200);
        Assert.True(bear == null || bear.HP <= bear.max_HP - 50, "the tower did not shoot");
    }
}
