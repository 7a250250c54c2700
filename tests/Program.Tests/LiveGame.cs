using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Xunit;

// One game booted inside the test process (the engine stand-in holds one scene), shared by the tests of its collection.
public class LiveGame
{
    public readonly PlayerFactionScript player;
    public readonly edraFactionScript edra;
    public readonly PlayerController controller;

    public LiveGame()
    {
        // Seed 2 fixes the map; the 5 frames let the factions exist before the Finds.
        UnityEngine.Random.seed = 2;
        Scene.Build();
        Run(5);
        player = GameObject.Find("PlayerFaction").GetComponent<PlayerFactionScript>();
        edra = GameObject.Find("EnemyFaction").GetComponent<edraFactionScript>();
        controller = GameObject.Find("PlayerController").GetComponent<PlayerController>();
    }

    public void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
        }
    }

    // a point on the ground of the spawn tile, dx, dz from its centre (the Port and the sea lie west and north)
    public Vector3 OnSpawnTile(float dx, float dz)
    {
        return OnTile(player.GameManager.PlayerSpawnTile.GetComponent<TileScript>().tileNum, dx, dz);
    }

    // a land tile, not the spawn tile, with no unit and no building on it
    public int QuietTile()
    {
        GameManagerScript manager = player.GameManager;
        // Tiles are numbered from 1 and the arrays from 0. Range(2, n - 1) covers tiles 2 to n and
        // skips tile 1. First throws if no tile is quiet.
        return Enumerable.Range(2, manager.Terrain.numberOfTiles - 1).First(tile => manager.unitsInTile[tile - 1].Count == 0
            && manager.buildingsInTile[tile - 1].Count == 0 && manager.Terrain.tiles[tile - 1] != manager.PlayerSpawnTile);
    }

    // a point on the ground of the tile, dx, dz from its centre
    public Vector3 OnTile(int tile, float dx, float dz)
    {
        TileScript ground = player.GameManager.Terrain.tiles[tile - 1].GetComponent<TileScript>();
        // The height is lifted to the tile's ground.
        return ground.transform.position + new Vector3(dx, ground.height * 600, dz);
    }

    // a neutral unit of that type at full health, put at the spot and held there
    public UnitStatusScript Hold(string type, Vector3 spot)
    {
        Transform neutrals = GameObject.Find("NeutralFaction/Units").transform;
        // Only a unit whose agent is still on is taken, so a unit held by an earlier Hold is not
        // taken again.
        UnitStatusScript unit = Enumerable.Range(0, neutrals.childCount).Select(i => neutrals.GetChild(i).GetComponent<UnitStatusScript>())
            .Last(neutral => neutral.type == type && neutral.HP == neutral.max_HP && neutral.GetComponent<NavMeshAgent>().enabled);
        // With its agent off, the unit stays where it is put.
        unit.GetComponent<NavMeshAgent>().enabled = false;
        unit.transform.position = spot;
        return unit;
    }

    // a ready building of the player's at a spot of the spawn tile
    public BuildingStatusScript ReadyBuilding(string type, Vector3 spot)
    {
        player.PlaceBuilding(type, spot, Quaternion.Euler(0, 0, 0));
        // The building just placed is the last child.
        BuildingStatusScript building = player.buildings.GetChild(player.buildings.childCount - 1).GetComponent<BuildingStatusScript>();
        // At full HP, the 2 frames that follow leave it ready.
        building.HP = building.max_HP;
        Run(2);
        return building;
    }

    // a left click on the building, then on a UI button, as a player does them
    public void Press(GameObject building, string button)
    {
        // The point is 2 above the building so the click lands on it.
        Engine.SetMousePosition(controller.playerCam.WorldToScreenPoint(building.transform.position + new Vector3(0, 2, 0)));
        // With nothing selected, the first click goes to the world and not to a button.
        EventSystem.current.SetSelectedGameObject(null);
        Click();
        EventSystem.current.SetSelectedGameObject(controller.transform.Find("UI/" + button).gameObject);
        Click();
    }

    /// <summary>
    /// Press and release each get their own frame, so the game sees both.
    /// </summary>
    void Click()
    {
        Engine.SetMouseButton(0, true);
        Run(1);
        Engine.SetMouseButton(0, false);
        Run(1);
    }

    /// <summary>
    /// This reads fields the game keeps private. A wrong name makes GetField return null, and
    /// GetValue then throws.
    /// </summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
}

/// <summary>
/// xUnit gives the tests of one collection a single LiveGame and runs them one at a time.
/// </summary>
[CollectionDefinition("live game")]
public class LiveGameCollection : ICollectionFixture<LiveGame> { }
