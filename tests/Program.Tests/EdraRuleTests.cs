/*
 * Checks Edra's unit abilities and how its buildings hold territory, in the one game that LiveGame
 * boots and that every test of the "live game" collection shares. Each test finds an empty tile
 * with QuietTile and spawns its own units there. It moves the game forward with Run, one frame at
 * a time or several, and reads private fields of the unit scripts through LiveGame.Field.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Edra's units and buildings, in the game running inside the test.
[Collection("live game")]
public class EdraRuleTests
{
    readonly LiveGame game;
    public EdraRuleTests(LiveGame game) { this.game = game; }

    [Fact]
    public void EnragedRevenantLashesOnItsOwnCooldown()
    {
        int tile = game.QuietTile();
        UnitStatusScript knight = game.player.SpawnUnit("Knight", game.OnTile(tile, 3f, 0f)).GetComponent<UnitStatusScript>();
        // HP and max_HP are both set to 5000, so the revenant's target stays standing through the
        // 600 watched frames.
        knight.HP = knight.max_HP = 5000;
        UnitStatusScript revenant = game.edra.SpawnUnit("Revenant", game.OnTile(tile, -3f, 0f), "army").GetComponent<UnitStatusScript>();
        game.Run(2);
        // at half its HP the revenant enrages, and lashes for 10 s
        revenant.HP = revenant.max_HP / 2 - 1;
        var lashes = new List<int>();
        bool lashing = false;
        for (int frame = 0; frame < 600; frame++)
        {
            game.Run(1);
            bool lash = revenant.castingAbility && LiveGame.Field<string>(revenant.GetComponent<revenantScript>(), "castingAbilityName") == "Lash";
            // A lash is counted only on its first frame, because lashing holds the previous
            // frame's state; a cast that lasts several frames adds one entry.
            if (lash && !lashing)
            {
                lashes.Add(frame);
            }
            lashing = lash;
        }
        Assert.True(lashes.Count >= 2);
        for (int i = 1; i < lashes.Count; i++)
        {
            // Each lash must start at least 59 frames after the one before it. For example, starts
            // at 12 and 75 pass with a gap of 63, while starts at 12 and 60 fail with a gap of 48.
            Assert.True(lashes[i] - lashes[i - 1] >= 59, "lashes at frames " + string.Join(", ", lashes));
        }
    }

    [Fact]
    public void ReaverHealsUpToItsMaximum()
    {
        UnitStatusScript reaver = game.edra.SpawnUnit("Reaver", game.OnTile(game.QuietTile(), 0f, 0f), "army").GetComponent<UnitStatusScript>();
        game.Run(2);
        reaver.HP = reaver.max_HP - 5;
        float most = 0;
        for (int frame = 0; frame < 180; frame++)
        {
            game.Run(1);
            most = System.Math.Max(most, reaver.HP);
        }
        // After 180 frames the reaver must be casting Reenergize. Its highest HP seen starts at
        // max_HP - 5 and must never rise above max_HP.
        Assert.Equal("Reenergize", LiveGame.Field<string>(reaver.GetComponent<reaverScript>(), "castingAbilityName"));
        Assert.InRange(most, reaver.max_HP - 5, reaver.max_HP);
    }

    [Fact]
    public void AFallenBuildingLeavesEdrasTerritory()
    {
        int tile = game.QuietTile();
        BuildingStatusScript obelisk = game.edra.PlaceBuilding("Obelisk", game.OnTile(tile, 0f, 0f), Quaternion.Euler(0, 0, 0)).GetComponent<BuildingStatusScript>();
        Assert.Contains(tile, game.edra.protectedTerritory);
        // One more than the current HP takes the obelisk below zero, and the tile must leave
        // protectedTerritory within the same call, before any frame runs.
        obelisk.TakeDamage(obelisk.HP + 1);
        Assert.DoesNotContain(tile, game.edra.protectedTerritory);
    }
}
