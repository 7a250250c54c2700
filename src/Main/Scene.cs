/*
 * Creates every object the game scripts expect at start-up. A disabled Prefabs root holds the
 * unit, building, ability, tile and environment templates; after it come the game manager with its
 * terrain, the player, enemy and neutral factions, and the player controller with its camera and
 * UI. Build is the only entry point, and its order matters: layer names are registered before any
 * layer lookup, the prefabs root exists before any Prefab call, and BuildAbilities fills the
 * abilities dictionary before the faction builders index it by name. Templates are wired field by
 * field, and listeners connect unit and building events to each class script.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scene and the prefabs that Unity keeps as assets (not in the repo), built in code with what the
// scripts reach. Art (meshes, sprites, materials) is a blank placeholder.
public static class Scene
{
    /// <summary>
    /// Until Build sets this, Prefab would leave its object at the scene root instead of under the
    /// disabled parent.
    /// </summary>
    static Transform prefabs;
    /// <summary>
    /// Ability templates keyed by name. The faction builders read it with the indexer, so a name
    /// missing here throws KeyNotFoundException during Build.
    /// </summary>
    static readonly Dictionary<string, GameObject> abilities = new Dictionary<string, GameObject>();

    public static void Build()
    {
        // Must run first, because the Layer and LayerMask lookups below go by the names it
        // registers.
        ProjectSettings.Apply();
        prefabs = new GameObject("Prefabs").transform;
        // Disabling the root leaves every template below it inactive in the hierarchy.
        prefabs.gameObject.SetActive(false);

        GameObject launchPivot = Prefab("LaunchPivot");
        Child(launchPivot.transform, "LaunchPoint").transform.localPosition = new Vector3(0, 0, 0);
        // Each of these three templates is registered with the engine under its own name.
        Engine.RegisterResource("LaunchPivot", launchPivot);
        Engine.RegisterResource("Cube", Prefab("Cube"));
        Engine.RegisterResource("MASSIVEDEBUGCUBE", Prefab("MASSIVEDEBUGCUBE"));
        // Must run before the faction builders, which take ability templates from the dictionary.
        BuildAbilities();

        GameObject gameManagerObj = new GameObject("GameManager");
        GameManagerScript gameManager = gameManagerObj.AddComponent<GameManagerScript>();
        gameManagerObj.AddComponent<NavMeshSurface>();

        // The manager object is passed in so the terrain script gets a reference back to it.
        proceduralScript procedural = BuildTerrain(gameManagerObj);
        gameManager.Terrain = procedural;
        GameObject limiter = new GameObject("WaterNavMeshLimiterCube");
        // 1024 by 1024 matches the terrain width and length set in BuildTerrain.
        limiter.AddComponent<BoxCollider>().size = new Vector3(1024, 1, 1024);
        gameManager.WaterNavMeshLimiterCube = limiter;

        // Visuals must exist before the Find at the end of Build hands it to the terrain script;
        // TileHighlighters and Abilities are created as empty root objects.
        new GameObject("Visuals");
        new GameObject("TileHighlighters");
        new GameObject("Abilities");

        // The factions come after the abilities and before the controller; the manager stores
        // their GameObjects and takes the vision manager from the player faction.
        PlayerFactionScript player = BuildPlayerFaction(gameManager);
        edraFactionScript edra = BuildEnemyFaction(gameManager);
        neutralFactionScript neutral = BuildNeutralFaction(gameManager);
        gameManager.PlayerFaction = player.gameObject;
        gameManager.EnemyFaction = edra.gameObject;
        gameManager.NeutralFaction = neutral.gameObject;
        gameManager.visionManager = player.visionManager.gameObject;
        procedural.VisualsObejct = GameObject.Find("Visuals");

        // Built after the factions because it needs the finished player faction and terrain
        // script; Program finds it afterwards by the name PlayerController.
        BuildPlayerController(player, procedural);
        // Program's click, drag and button commands go through EventSystem.current.
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// Looks up a layer number by name, so it depends on ProjectSettings.Apply having registered
    /// that name.
    /// </summary>
    static int Layer(string name) => LayerMask.NameToLayer(name);

    /// <summary>
    /// Resets the local transform, so a new child sits on the parent's pivot at unit scale; callers
    /// that need an offset set localPosition afterwards.
    /// </summary>
    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    static GameObject Child(GameObject parent, string name) => Child(parent.transform, name);

    /// <summary>
    /// Every template goes under the disabled prefabs root.
    /// </summary>
    static GameObject Prefab(string name) => Child(prefabs, name);

    /// <summary>
    /// Returns its argument so it can wrap a Child call inline, as in Inactive(Child(head,
    /// part)).AddComponent&lt;MeshRenderer&gt;().
    /// </summary>
    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Creates fresh materials named Material 1 up to Material count; a count of 0 gives an empty
    /// array.
    /// </summary>
    static Material[] Materials(int count)
    {
        Material[] materials = new Material[count];
        for (int i = 0; i < count; i++)
        {
            materials[i] = new Material();
            materials[i].name = "Material " + (i + 1);
        }
        return materials;
    }

    // ---------------------------------------------------------------- terrain and map prefabs

    static proceduralScript BuildTerrain(GameObject gameManager)
    {
        GameObject terrainObj = new GameObject("Terrain");
        terrainObj.tag = "Terrain";
        terrainObj.layer = Layer("Terrain");
        Terrain terrain = terrainObj.AddComponent<Terrain>();
        TerrainData data = new TerrainData();
        // 1025 is 2^10 + 1, the heightmap size form Unity requires; the size is 1024 wide, 600
        // high and 1024 long.
        data.heightmapResolution = 1025;
        data.size = new Vector3(1024, 600, 1024);
        data.SetAlphamapSize(2048, 2048, 7);
        data.detailResolution = 1024;
        terrain.terrainData = data;
        terrainObj.AddComponent<TerrainCollider>();

        proceduralScript procedural = terrainObj.AddComponent<proceduralScript>();
        procedural.terrain = terrain;
        procedural.GameManager = gameManager;
        procedural.numberOfTiles = 30;
        procedural.TileGroup = new GameObject("Tiles");
        // GetMask returns bit masks, not layer numbers. With the table in ProjectSettings, Tile
        // (11) gives 1 << 11 = 2048, and Rock (13) plus Environment (16) give 8192 + 65536 =
        // 73728.
        procedural.tileLayer = LayerMask.GetMask("Tile");
        procedural.RockAndEnvironmentObjectLayer = LayerMask.GetMask("Rock", "Environment");
        procedural.waterLevel = new GameObject("WaterLevel");
        // Places the water height at 52, centred over the 1024 by 1024 terrain.
        procedural.waterLevel.transform.position = new Vector3(512, 52, 512);

        // RockWall1 to RockWall3 share one shape: a capsule of radius 7 and height 30 on the Rock
        // layer.
        for (int i = 0; i < 3; i++)
        {
            GameObject rock = Prefab("RockWall" + (i + 1));
            rock.tag = "Rock";
            rock.layer = Layer("Rock");
            rock.AddComponent<MeshRenderer>();
            CapsuleCollider capsule = rock.AddComponent<CapsuleCollider>();
            capsule.radius = 7f;
            capsule.height = 30f;
            procedural.rockWalls.Add(rock);
        }
        // One stone and four trees, Tree1 to Tree4, come from EnvironmentObject; only their sizes
        // and type strings differ.
        procedural.stones.Add(EnvironmentObject("Stone", "stone", 1.5f, 3f));
        for (int i = 0; i < 4; i++)
        {
            procedural.trees.Add(EnvironmentObject("Tree" + (i + 1), "tree", 15f, 100f));
        }

        GameObject particles = Prefab("BorderParticles");
        particles.AddComponent<ParticleSystem>();
        // The particle template is disabled itself as well as sitting under the prefabs root, so
        // any copy of it starts disabled too.
        Inactive(particles);
        procedural.borderParticles = particles;

        GameObject borderBox = Prefab("BorderColliderBox");
        borderBox.layer = Layer("BorderBox");
        borderBox.AddComponent<borderBoxScript>();
        // As a trigger, the border box reports overlaps without blocking movement.
        borderBox.AddComponent<BoxCollider>().isTrigger = true;
        procedural.borderColliderBox = borderBox;

        procedural.tileObj = TilePrefab();
        return procedural;
    }

    /// <summary>
    /// Centres the capsule at half its height so it stands on the pivot: a tree of height 100 spans
    /// y 0 to 100, with its centre at 50.
    /// </summary>
    static GameObject EnvironmentObject(string name, string type, float radius, float height)
    {
        GameObject go = Prefab(name);
        go.layer = Layer("Environment");
        go.AddComponent<MeshRenderer>();
        go.AddComponent<EnvironmentObjectScript>().type = type;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = radius;
        capsule.height = height;
        capsule.center = new Vector3(0, height / 2, 0);
        return go;
    }

    /// <summary>
    /// The tile's trigger capsule keeps its default centre at the pivot, so a height of 1200 spans
    /// y -600 to 600. Every overlay part starts inactive, and Program.List shows buildingsText only
    /// once it is active.
    /// </summary>
    static GameObject TilePrefab()
    {
        GameObject tile = Prefab("Tile");
        tile.layer = Layer("Tile");
        tile.AddComponent<TileScript>();
        CapsuleCollider capsule = tile.AddComponent<CapsuleCollider>();
        capsule.radius = 25f;
        capsule.height = 1200f;
        capsule.isTrigger = true;
        GameObject overheader = Child(tile, "TileOverheader");
        overheader.AddComponent<RectTransform>();
        overheader.AddComponent<tileOverheaderScript>();
        Inactive(Child(overheader, "prospectionBar")).AddComponent<Image>();
        Inactive(Child(overheader, "prospectionBarDone")).AddComponent<Image>();
        Inactive(Child(overheader, "greybar")).AddComponent<Image>();
        Inactive(Child(overheader, "buildingsBackground")).AddComponent<Image>();
        Inactive(Child(overheader, "buildingsText")).AddComponent<Text>();
        return tile;
    }

    // ---------------------------------------------------------------- abilities

    static void BuildAbilities()
    {
        // Each call sets a uniform scale and records the template under its name, so these names
        // must match the keys the faction builders read.
        Ability("Strike", 2f);
        Ability("Bite", 2f);
        Ability("Claws1", 2.5f);
        Ability("Claws2", 2.5f);
        Ability("Rend", 2.5f);
        Ability("Lash", 3f);
        Ability("Heartseeker1", 2f);
        Ability("Heartseeker2", 2f);
        Ability("Hilt Bash", 2f);
        Ability("Slap", 3f);
        Ability("Charge", 3f);
        Ability("Whirlwind", 1f);
        // Ability scales Shoot and Tower Shot to 0.5, then z is stretched back to 1.
        Ability("Shoot", 0.5f).transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        Ability("Tower Shot", 0.5f).transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        Ability("Bomb", 1f);
        Ability("Lightning Strike", 4f);
        Ability("Arcane Blast", 1f);
        Ability("Orb of Protection", 2f);
        Ability("Rock Throw", 1.5f);
        Ability("Leap", 4f);
        Ability("Enrage", 1f);
        Ability("Shadow Prison", 1f);
        Ability("Crushing Blow", 4f);
        Ability("Shockwave", 1f);
        Ability("Trap", 2f);
        Ability("Reenergize", 1f);
        Ability("Sweep", 1f);
        // These hit boxes index the dictionary, so they must follow the Ability calls. Each sits
        // ahead of its ability along local z, 3 units for Sweep and 2.5 for Whirlwind, and is 3
        // deep.
        GameObject sweepBox = Child(abilities["Sweep"], "HitBox");
        sweepBox.transform.localPosition = new Vector3(0, 1, 3);
        sweepBox.transform.localScale = new Vector3(1, 2, 3);
        GameObject whirlwindBox = Child(abilities["Whirlwind"], "HitBox");
        whirlwindBox.transform.localPosition = new Vector3(0, 1, 2.5f);
        whirlwindBox.transform.localScale = new Vector3(1, 2, 3);
        // Enchanted Amulet and Shield bypass Ability, so they get no AbilityScript and keep unit
        // scale; they are still stored for the warriors.
        GameObject amulet = Prefab("Enchanted Amulet");
        amulet.AddComponent<ParticleSystem>();
        abilities["Enchanted Amulet"] = amulet;
        abilities["Shield"] = Prefab("Shield");
    }

    static GameObject Ability(string name, float scale)
    {
        GameObject go = Prefab(name);
        go.transform.localScale = new Vector3(scale, scale, scale);
        go.AddComponent<AbilityScript>().abilityName = name;
        abilities[name] = go;
        return go;
    }

    // ---------------------------------------------------------------- units and buildings

    static GameObject Overheader(GameObject root)
    {
        // The overheader sits 6 above a unit's pivot, clear of its 4-high collider; Building moves
        // it to 12.
        GameObject overheader = Child(root, "overheader");
        overheader.transform.localPosition = new Vector3(0, 6, 0);
        GameObject canvas = Child(overheader, "OverheaderCanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<unitOverheadScript>();
        foreach (string bar in new[] { "HP Background Bar", "Blue Background Bar", "Yellow Background Bar", "HP Bar", "Red Bar", "Blue Bar", "Yellow Bar" })
        {
            Child(canvas, bar).AddComponent<Image>();
        }
        Child(canvas, "actionIcon").AddComponent<SpriteRenderer>();
        return overheader;
    }

    /// <summary>
    /// Builds one unit template. hp and mp each fill both the maximum and the current value, and
    /// speed drives both movementSpeed and the NavMeshAgent. player decides both selectability and
    /// whether the head parts and skinned body mesh are added.
    /// </summary>
    static UnitStatusScript Unit(string name, string type, int hp, int mp, int speed, int walk, int xp, bool player, bool fighter)
    {
        GameObject go = Prefab(name);
        go.tag = "Unit";
        go.layer = Layer("Unit");
        UnitStatusScript unit = go.AddComponent<UnitStatusScript>();
        unit.type = type;
        unit.max_HP = hp;
        unit.HP = hp;
        unit.max_MP = mp;
        unit.MP = mp;
        unit.movementSpeed = speed;
        unit.walkSpeed = walk;
        unit.experienceValue = xp;
        // Every unit template starts with status none and action idle, and is attackable.
        unit.status = "none";
        unit.action = "idle";
        unit.isAttackable = true;
        unit.isSelectable = player;
        unit.isFighter = fighter;
        go.AddComponent<NavMeshAgent>().speed = speed;
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        // With radius 1, height 4 and centre y 2, the collider spans y 0 to 4, and Program.List
        // aims clicks at its middle.
        capsule.radius = 1f;
        capsule.height = 4f;
        capsule.center = new Vector3(0, 2, 0);
        GameObject body = Child(go, "Body");
        body.AddComponent<MeshRenderer>();
        Overheader(go);
        GameObject selection = Child(go, "SelectionProjector");
        unit.selectionProjector = selection.AddComponent<Projector>();
        unit.selectionProjector.enabled = false;
        if (player)
        {
            GameObject head = Child(body, "Head");
            // The hair, beard and helmet variants all start inactive under Head.
            foreach (string part in new[] { "hair1", "hair2", "hair3", "hair4", "hair5", "beard1", "beard2", "beard3", "mustache1", "mustache2", "beardhelmet" })
            {
                Inactive(Child(head, part)).AddComponent<MeshRenderer>();
            }
            unit.headBone = head.transform;
            GameObject mesh = Child(body, "BodyMesh");
            mesh.AddComponent<SkinnedMeshRenderer>().materials = Materials(2);
            unit.mainbodymesh = mesh.transform;
        }
        return unit;
    }

    /// <summary>
    /// Adds the class behaviour listener and, when interrupt is not null, the interrupt listener;
    /// the healer passes null and so gets none.
    /// </summary>
    static void Wire(UnitStatusScript unit, UnityEngine.Events.UnityAction behaviour, UnityEngine.Events.UnityAction interrupt)
    {
        unit.unitClassBehaviour.AddListener(behaviour);
        if (interrupt != null)
        {
            unit.onInterruptEvents.AddListener(interrupt);
        }
    }

    /// <summary>
    /// Guard and Warrior both come from here. Only name, type, HP, XP and steel cost differ; both
    /// are selectable fighters with no MP, speed 10 and walk speed 3.
    /// </summary>
    static warriorScript Warrior(string name, string type, int hp, int xp, int steelCost)
    {
        UnitStatusScript unit = Unit(name, type, hp, 0, 10, 3, xp, true, true);
        unit.steelCost = steelCost;
        warriorScript warrior = unit.gameObject.AddComponent<warriorScript>();
        warrior.strikeObj = abilities["Strike"];
        warrior.shieldObj = abilities["Shield"];
        warrior.enchantedAmuletObj = abilities["Enchanted Amulet"];
        Wire(unit, warrior.warriorBehaviour, warrior.endAbility);
        return warrior;
    }

    /// <summary>
    /// Building templates start at 1 HP in construction status, with max_HP as given. The 10 x 8 x
    /// 10 box centred at y 4 spans y 0 to 8, so the overheader is raised to 12, above it.
    /// </summary>
    static BuildingStatusScript Building(string type, int hp, int gold, int steel)
    {
        GameObject go = Prefab(type);
        go.tag = "Building";
        go.layer = Layer("Building");
        BuildingStatusScript building = go.AddComponent<BuildingStatusScript>();
        building.buildingType = type;
        building.max_HP = hp;
        building.HP = 1;
        building.status = "construction";
        building.radius = 10f;
        building.goldCost = gold;
        building.steelCost = steel;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(10, 8, 10);
        box.center = new Vector3(0, 4, 0);
        building.buildingColliders.Add(box);
        Child(go, "Body").AddComponent<MeshRenderer>();
        Overheader(go).transform.localPosition = new Vector3(0, 12, 0);
        building.selectionProjector = Child(go, "SelectionProjector").AddComponent<Projector>();
        building.selectionProjector.enabled = false;
        return building;
    }

    static GameObject Schematic(string name)
    {
        // Named after the building plus " Schematic", as in Port Schematic.
        GameObject go = Prefab(name + " Schematic");
        go.AddComponent<schematicScript>();
        go.AddComponent<MeshRenderer>();
        return go;
    }

    // ---------------------------------------------------------------- factions

    static PlayerFactionScript BuildPlayerFaction(GameManagerScript gameManager)
    {
        GameObject faction = new GameObject("PlayerFaction");
        PlayerFactionScript player = faction.AddComponent<PlayerFactionScript>();
        player.units = Child(faction, "Units").transform;
        player.buildings = Child(faction, "Buildings").transform;
        GameObject armyArea = Child(faction, "ArmyArea");
        armyArea.AddComponent<armyAreaScript>();
        player.armyArea = armyArea;
        GameObject visionObj = Child(faction, "VisionManager");
        player.visionManager = visionObj.AddComponent<visionManagerScript>();
        GameObject fog = Prefab("FogParticles");
        fog.AddComponent<ParticleSystem>();
        fog.AddComponent<fogParticleScript>();
        player.visionManager.fogParticleObj = fog;

        player.GameManager = gameManager;
        player.expeditionLevel = 1;
        player.upgradeEdraCost = 50;
        // The player starts with 200 gold, no steel or mithril, and expedition level 1.
        player.gold = 200;
        player.steel = 0;
        player.mithril = 0;
        // Four hair materials and three skin materials for the player unit models.
        player.hairColors.AddRange(Materials(4));
        player.skinColors.AddRange(Materials(3));

        UnitStatusScript worker = Unit("Worker", "Worker", 100, 0, 10, 3, 10, true, false);
        worker.goldCost = 50;
        worker.gameObject.AddComponent<WorkerScript>();
        player.WorkerObject = worker.gameObject;

        UnitStatusScript prospector = Unit("Prospector", "Prospector", 80, 100, 10, 3, 10, true, false);
        prospector.steelCost = 20;
        prospector.gameObject.AddComponent<prospectorScript>();
        player.ProspectorObject = prospector.gameObject;

        player.GuardObject = Warrior("Guard", "Guard", 200, 60, 20).gameObject;
        player.WarriorObject = Warrior("Warrior", "Warrior", 300, 100, 40).gameObject;
        // The hero template is the same object as the warrior template, not a copy.
        player.HeroObject = player.WarriorObject;

        UnitStatusScript knightUnit = Unit("Knight", "Knight", 450, 0, 16, 4, 150, true, true);
        knightUnit.steelCost = 80;
        knightScript knight = knightUnit.gameObject.AddComponent<knightScript>();
        knight.chargeObj = abilities["Charge"];
        knight.sweepObj = abilities["Sweep"];
        // Each bone is made a child of the previous one, so the loop ends at Body/KNIGHT/Horse
        // Armature/Chest/Armature.001/Hips/shoulder_left/arm_left/forearm_left, where the banner
        // parts are hung inactive.
        Transform arm = knightUnit.transform.Find("Body");
        foreach (string bone in new[] { "KNIGHT", "Horse Armature", "Chest", "Armature.001", "Hips", "shoulder_left", "arm_left", "forearm_left" })
        {
            arm = Child(arm, bone).transform;
        }
        foreach (string part in new[] { "BannerBone", "Banner", "Pole" })
        {
            Inactive(Child(arm, part));
        }
        Wire(knightUnit, knight.knightBehaviour, knight.endAbility);
        player.KnightObject = knightUnit.gameObject;

        UnitStatusScript marksmanUnit = Unit("Marksman", "Marksman", 180, 0, 10, 3, 80, true, true);
        marksmanUnit.steelCost = 40;
        marksmanScript marksman = marksmanUnit.gameObject.AddComponent<marksmanScript>();
        marksman.shootObj = abilities["Shoot"];
        marksman.hiltBashObj = abilities["Hilt Bash"];
        Wire(marksmanUnit, marksman.marksmanBehaviour, marksman.endAbility);
        player.MarksmanObject = marksmanUnit.gameObject;

        UnitStatusScript specialistUnit = Unit("Specialist", "Specialist", 180, 0, 12, 3, 80, true, true);
        specialistUnit.steelCost = 50;
        specialistScript specialist = specialistUnit.gameObject.AddComponent<specialistScript>();
        specialist.bombObj = abilities["Bomb"];
        specialist.heartseeker1Obj = abilities["Heartseeker1"];
        specialist.heartseeker2Obj = abilities["Heartseeker2"];
        specialist.trapObj = abilities["Trap"];
        Wire(specialistUnit, specialist.specialistBehaviour, specialist.endAbility);
        player.SpecialistObject = specialistUnit.gameObject;

        UnitStatusScript healerUnit = Unit("Healer", "Healer", 180, 100, 10, 3, 70, true, true);
        healerUnit.steelCost = 50;
        healerScript healer = healerUnit.gameObject.AddComponent<healerScript>();
        // The healer has no ability templates and wires only its behaviour, with no interrupt
        // listener.
        Wire(healerUnit, healer.healerBehaviour, null);
        player.HealerObject = healerUnit.gameObject;

        UnitStatusScript mageUnit = Unit("Mage", "Mage", 200, 120, 10, 3, 100, true, true);
        mageUnit.steelCost = 60;
        mageScript mage = mageUnit.gameObject.AddComponent<mageScript>();
        mage.lightningStrikeObj = abilities["Lightning Strike"];
        mage.arcaneBlastObj = abilities["Arcane Blast"];
        mage.orbOfProtectionObj = abilities["Orb of Protection"];
        GameObject mageModel = Child(mageUnit.transform.Find("Body"), "MAGE");
        foreach (string potion in new[] { "IntPotion1", "IntPotion2", "WisPotion1", "WisPotion2" })
        {
            Child(mageModel, potion);
        }
        Wire(mageUnit, mage.mageBehaviour, mage.endAbility);
        player.MageObject = mageUnit.gameObject;

        player.PortObj = PortPrefab();
        BuildingStatusScript workshop = Building("Workshop", 600, 100, 0);
        workshop.gameObject.AddComponent<workshopScript>();
        for (int i = 0; i < 3; i++)
        {
            // The three anvils sit at x -4, 0 and 4, 7 behind the pivot.
            Child(workshop.gameObject, "anvil" + i).transform.localPosition = new Vector3(-4 + 4 * i, 0, -7);
        }
        player.WorkshopObj = workshop.gameObject;

        BuildingStatusScript armory = Building("Armory", 800, 150, 0);
        armoryScript armoryScr = armory.gameObject.AddComponent<armoryScript>();
        // The three addon groups start hidden.
        Inactive(Child(armory.gameObject, "Blacksmith Addons"));
        Inactive(Child(armory.gameObject, "Rangers Camp Addons"));
        Inactive(Child(armory.gameObject, "Arcane Orb Addons"));
        // Armory, Blacksmith, Rangers Camp and Arcane Orb each connect their ready and destroyed
        // events to their own script.
        armory.onReadyEvents.AddListener(armoryScr.onBuildingIsReady);
        armory.onDestroyedEvents.AddListener(armoryScr.onBuildingIsDestroyed);
        player.ArmoryObj = armory.gameObject;

        BuildingStatusScript blacksmith = Building("Blacksmith", 800, 150, 50);
        blacksmithScript blacksmithScr = blacksmith.gameObject.AddComponent<blacksmithScript>();
        blacksmith.onReadyEvents.AddListener(blacksmithScr.onBuildingIsReady);
        blacksmith.onDestroyedEvents.AddListener(blacksmithScr.onBuildingIsDestroyed);
        player.BlacksmithObj = blacksmith.gameObject;

        BuildingStatusScript rangersCamp = Building("Rangers Camp", 800, 150, 50);
        rangersCampScript rangersCampScr = rangersCamp.gameObject.AddComponent<rangersCampScript>();
        rangersCamp.onReadyEvents.AddListener(rangersCampScr.onBuildingIsReady);
        rangersCamp.onDestroyedEvents.AddListener(rangersCampScr.onBuildingIsDestroyed);
        player.RangersCampObj = rangersCamp.gameObject;

        BuildingStatusScript arcaneOrb = Building("Arcane Orb", 600, 150, 50);
        // The Arcane Orb is the only building given a mana maximum: 200.
        arcaneOrb.max_MP = 200;
        ArcaneOrbScript arcaneOrbScr = arcaneOrb.gameObject.AddComponent<ArcaneOrbScript>();
        arcaneOrbScr.ManaParticles = Child(arcaneOrb.gameObject, "ManaParticles").AddComponent<ParticleSystem>();
        arcaneOrb.onReadyEvents.AddListener(arcaneOrbScr.onBuildingIsReady);
        arcaneOrb.onDestroyedEvents.AddListener(arcaneOrbScr.onBuildingIsDestroyed);
        player.ArcaneOrbObj = arcaneOrb.gameObject;

        BuildingStatusScript tower = Building("Tower", 600, 100, 25);
        // The tower is the only building marked as a fighter, and it fires from 12 above its
        // pivot.
        tower.isFighter = true;
        tower.gameObject.AddComponent<towerScript>().towerShootObj = abilities["Tower Shot"];
        Child(tower.gameObject, "TowerShotOriginPoint").transform.localPosition = new Vector3(0, 12, 0);
        player.TowerObj = tower.gameObject;

        BuildingStatusScript mine = Building("Mine", 600, 100, 25);
        mine.gameObject.AddComponent<mineScript>();
        player.MineObj = mine.gameObject;

        // Hero Altar and Castle get no class script, only the common building parts.
        player.HeroAltarObj = Building("Hero Altar", 1000, 200, 50).gameObject;
        player.CastleObj = Building("Castle", 2000, 300, 150).gameObject;
        return player;
    }

    /// <summary>
    /// The port's anchors lie along local z: boats spawn 300 out, dock at 40 and 25, and leave
    /// toward (150, 0, 300), while units appear 8 behind the pivot.
    /// </summary>
    static GameObject PortPrefab()
    {
        BuildingStatusScript port = Building("Port", 800, 150, 0);
        GameObject go = port.gameObject;
        PortScript portScr = go.AddComponent<PortScript>();
        portScr.boatSpawn = Child(go, "boatSpawn").transform;
        portScr.boatSpawn.localPosition = new Vector3(0, 0, 300);
        portScr.boatDock1 = Child(go, "boatDock1").transform;
        portScr.boatDock1.localPosition = new Vector3(0, 0, 40);
        portScr.boatDockWheel = Child(go, "boatDockWheel").transform;
        portScr.boatDockWheel.localPosition = new Vector3(6, 0, 30);
        portScr.boatDock2 = Child(go, "boatDock2").transform;
        portScr.boatDock2.localPosition = new Vector3(6, 0, 25);
        portScr.boatLeaveTarget = Child(go, "boatLeaveTarget").transform;
        portScr.boatLeaveTarget.localPosition = new Vector3(150, 0, 300);
        portScr.unitSpawnPoint = Child(go, "unitSpawnPoint").transform;
        portScr.unitSpawnPoint.localPosition = new Vector3(0, 0, -8);

        // The boat starts inactive, with three crew workers at x -2, 0 and 2, each with its own
        // head and body mesh.
        GameObject boat = Inactive(Child(go, "Boat"));
        Child(boat, "SplashParticles").AddComponent<ParticleSystem>();
        Child(boat, "WaveMovement");
        Transform[] workers = new Transform[3], heads = new Transform[3], meshes = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject worker = Child(boat, "worker" + (i + 1));
            worker.transform.localPosition = new Vector3(-2 + 2 * i, 1, 0);
            GameObject head = Child(worker, "workerhead" + (i + 1));
            // Crew heads get ten variants, without the beardhelmet that player units have.
            foreach (string part in new[] { "hair1", "hair2", "hair3", "hair4", "hair5", "beard1", "beard2", "beard3", "mustache1", "mustache2" })
            {
                Inactive(Child(head, part)).AddComponent<MeshRenderer>();
            }
            Child(head, "Head_end");
            GameObject mesh = Child(worker, "mainbodymesh");
            mesh.AddComponent<SkinnedMeshRenderer>();
            workers[i] = worker.transform;
            heads[i] = head.transform;
            meshes[i] = mesh.transform;
        }
        // The arrays filled in the loop are spread into the port's numbered fields, with index 0
        // going to the ...1 fields.
        portScr.worker1 = workers[0]; portScr.worker2 = workers[1]; portScr.worker3 = workers[2];
        portScr.workerhead1 = heads[0]; portScr.workerhead2 = heads[1]; portScr.workerhead3 = heads[2];
        portScr.worker1mainbodymesh = meshes[0]; portScr.worker2mainbodymesh = meshes[1]; portScr.worker3mainbodymesh = meshes[2];

        GameObject dock = Child(go, "Dock");
        GameObject travelPoints = Child(dock, "travelPoints");
        for (int i = 0; i < 3; i++)
        {
            // The travel points sit at z 25, 30 and 35.
            Child(travelPoints, "travelPoint" + (i + 1)).transform.localPosition = new Vector3(0, 0, 25 + 5 * i);
        }
        GameObject remover = Inactive(Child(dock, "EnvironmentRemover"));
        remover.AddComponent<environmentRemoverScript>();
        BoxCollider removerBox = remover.AddComponent<BoxCollider>();
        // The 8 x 10 x 30 trigger centred at z 15 covers z 0 to 30 in front of the dock.
        removerBox.size = new Vector3(8, 10, 30);
        removerBox.center = new Vector3(0, 0, 15);
        removerBox.isTrigger = true;
        return go;
    }

    static edraFactionScript BuildEnemyFaction(GameManagerScript gameManager)
    {
        GameObject faction = new GameObject("EnemyFaction");
        // Child resets local positions, so the Units and Buildings containers also sit at (0, 400,
        // 0) in the world.
        faction.transform.position = new Vector3(0, 400, 0);
        edraFactionScript edra = faction.AddComponent<edraFactionScript>();
        edra.units = Child(faction, "Units").transform;
        edra.buildings = Child(faction, "Buildings").transform;
        edra.GameManager = gameManager;
        // The enemy starts with 100 power, and its templates carry power costs instead of gold or
        // steel.
        edra.power = 100;

        // Enemy and neutral units pass player false, so they are not selectable and get no head or
        // body mesh parts.
        UnitStatusScript geomancer = Unit("Geomancer", "Geomancer", 150, 0, 8, 3, 30, false, false);
        geomancer.powerCost = 30;
        // The geomancer gets a class script but no Wire call, so it has no behaviour listener.
        geomancer.gameObject.AddComponent<geomancerScript>();
        edra.geomancerObject = geomancer.gameObject;

        UnitStatusScript reaverUnit = Unit("Reaver", "Reaver", 300, 0, 11, 3, 100, false, true);
        reaverUnit.powerCost = 50;
        reaverScript reaver = reaverUnit.gameObject.AddComponent<reaverScript>();
        reaver.rendObj = abilities["Rend"];
        reaver.whirlwindObj = abilities["Whirlwind"];
        reaver.reenergizeObj = abilities["Reenergize"];
        Wire(reaverUnit, reaver.reaverBehaviour, reaver.endAbility);
        edra.reaverObject = reaverUnit.gameObject;

        UnitStatusScript gravelerUnit = Unit("Graveler", "Graveler", 400, 0, 9, 3, 120, false, true);
        gravelerUnit.powerCost = 70;
        gravelerScript graveler = gravelerUnit.gameObject.AddComponent<gravelerScript>();
        graveler.rockThrowObj = abilities["Rock Throw"];
        graveler.leapObj = abilities["Leap"];
        graveler.slapObj = abilities["Slap"];
        Wire(gravelerUnit, graveler.gravelerBehaviour, graveler.endAbility);
        edra.gravelerObject = gravelerUnit.gameObject;

        UnitStatusScript houndUnit = Unit("Rubble Hound", "Rubble Hound", 180, 0, 14, 4, 60, false, true);
        houndUnit.powerCost = 35;
        rubbleHoundScript hound = houndUnit.gameObject.AddComponent<rubbleHoundScript>();
        hound.biteObj = abilities["Bite"];
        Wire(houndUnit, hound.rubbleHoundBehaviour, hound.endAbility);
        edra.rubbleHoundObject = houndUnit.gameObject;

        UnitStatusScript revenantUnit = Unit("Revenant", "Revenant", 900, 0, 8, 3, 300, false, true);
        revenantUnit.powerCost = 150;
        revenantScript revenant = revenantUnit.gameObject.AddComponent<revenantScript>();
        revenant.crushingBlowObj = abilities["Crushing Blow"];
        revenant.shockwaveObj = abilities["Shockwave"];
        revenant.shadowPrisonObj = abilities["Shadow Prison"];
        revenant.enrageObj = abilities["Enrage"];
        revenant.lashObj = abilities["Lash"];
        Wire(revenantUnit, revenant.revenantBehaviour, revenant.endAbility);
        edra.revenantObject = revenantUnit.gameObject;

        edra.shrineObject = Shrine("Shrine");
        edra.obeliskObject = Shrine("Obelisk");
        return edra;
    }

    /// <summary>
    /// Shrine and Obelisk share this builder and script; both cost 150 power, nothing in gold or
    /// steel, and only their destroyed event is wired.
    /// </summary>
    static GameObject Shrine(string type)
    {
        BuildingStatusScript building = Building(type, 600, 0, 0);
        building.powerCost = 150;
        shrineObeliskScript shrine = building.gameObject.AddComponent<shrineObeliskScript>();
        Child(Child(building.transform.Find("Body"), "OBELISK"), "Base");
        building.onDestroyedEvents.AddListener(shrine.onBuildingIsDestroyed);
        return building.gameObject;
    }

    /// <summary>
    /// Neutral units carry no costs, and the faction holds no resource.
    /// </summary>
    static neutralFactionScript BuildNeutralFaction(GameManagerScript gameManager)
    {
        GameObject faction = new GameObject("NeutralFaction");
        neutralFactionScript neutral = faction.AddComponent<neutralFactionScript>();
        neutral.units = Child(faction, "Units").transform;
        neutral.buildings = Child(faction, "Buildings").transform;
        neutral.GameManager = gameManager;

        UnitStatusScript wolfUnit = Unit("Wolf", "Wolf", 180, 0, 14, 4, 60, false, true);
        wolfScript wolf = wolfUnit.gameObject.AddComponent<wolfScript>();
        wolf.biteObj = abilities["Bite"];
        Wire(wolfUnit, wolf.wolfBehaviour, wolf.endAbility);
        neutral.wolfObj = wolfUnit.gameObject;

        UnitStatusScript bearUnit = Unit("Bear", "Bear", 600, 0, 10, 3, 150, false, true);
        bearScript bear = bearUnit.gameObject.AddComponent<bearScript>();
        bear.claws1Obj = abilities["Claws1"];
        bear.claws2Obj = abilities["Claws2"];
        Wire(bearUnit, bear.bearBehaviour, bear.endAbility);
        neutral.bearObj = bearUnit.gameObject;
        return neutral;
    }

    // ---------------------------------------------------------------- player controller and UI

    static void BuildPlayerController(PlayerFactionScript player, proceduralScript procedural)
    {
        // Program finds this object by the name PlayerController.
        GameObject controllerObj = new GameObject("PlayerController");
        PlayerController controller = controllerObj.AddComponent<PlayerController>();
        controller.playerFaction = player;
        controller.UnitsObj = player.units.gameObject;
        player.PlayerControllerObjects.Add(controllerObj);

        GameObject overview = new GameObject("OverviewCamera");
        // The overview camera is pitched 60 degrees down and turned 180 degrees about the
        // vertical, so it faces along -z.
        overview.transform.rotation = Quaternion.Euler(60, 180, 0);
        controller.overviewCamTrans = overview.transform;

        GameObject cameraObj = Child(controllerObj, "Player Camera");
        controller.playerCam = cameraObj.AddComponent<Camera>();
        CameraControllerScript cameraController = cameraObj.AddComponent<CameraControllerScript>();
        cameraController.terrainScript = procedural;
        cameraController.overviewCamTrans = overview.transform;

        // Program's show, button and hover commands search from the child named UI, so this name
        // must stay as it is.
        GameObject ui = Child(controllerObj, "UI");
        ui.AddComponent<RectTransform>();
        UIscript uiScript = ui.AddComponent<UIscript>();
        uiScript.playerFaction = player;
        uiScript.playerController = controller;

        // One description box template, under the prefabs root, is shared by every button.
        GameObject descBox = Prefab("DescriptionBox");
        descBox.AddComponent<RectTransform>();
        descriptionBoxScript description = descBox.AddComponent<descriptionBoxScript>();
        description.titleText = Child(descBox, "Title").AddComponent<Text>();
        description.CostText = Child(descBox, "Cost").AddComponent<Text>();
        description.DescriptionText = Child(descBox, "Description").AddComponent<Text>();

        // Button1 to Button7 start inactive, so FindUI skips them until they are activated.
        for (int i = 1; i <= 7; i++)
        {
            GameObject button = Inactive(UIButton(ui, "Button" + i, player, descBox));
            Child(button, "Text").AddComponent<Text>();
        }
        GameObject buildingButtons = Child(ui, "buildingButtons");
        buildingButtons.AddComponent<RectTransform>();
        // Ten building buttons named after the building plus " Button", as in Rangers Camp Button;
        // each records its building name in its buttonScript.
        foreach (string building in new[] { "Port", "Workshop", "Armory", "Blacksmith", "Rangers Camp", "Hero Altar", "Tower", "Arcane Orb", "Mine", "Castle" })
        {
            GameObject button = UIButton(buildingButtons, building + " Button", player, descBox);
            button.GetComponent<buttonScript>().displayingObjectName = building;
            Child(button, "Icon").AddComponent<Image>();
            Child(button, "Cost").AddComponent<Text>();
        }

        // The selection box and last-stand bar start hidden, while the resource, warning and FPS
        // texts are visible.
        GameObject selectionBox = Inactive(Child(ui, "SelectionBox"));
        controller.selectionBox = selectionBox.AddComponent<RectTransform>();
        selectionBox.AddComponent<Image>();
        uiScript.text = Child(ui, "Resources").AddComponent<Text>();
        controller.warnings = Child(ui, "Warnings").AddComponent<Text>();
        controller.DEBUGFPSCOUNTER = Child(ui, "FPS").AddComponent<Text>();
        GameObject lastStandBar = Inactive(Child(ui, "LastStandBar"));
        uiScript.LastStandBar = lastStandBar.AddComponent<Image>();

        // One schematic per buildable building, with the same ten names as the building buttons.
        controller.PortScheme = Schematic("Port");
        controller.WorkshopScheme = Schematic("Workshop");
        controller.ArmoryScheme = Schematic("Armory");
        controller.HeroAltarScheme = Schematic("Hero Altar");
        controller.BlacksmithScheme = Schematic("Blacksmith");
        controller.TowerScheme = Schematic("Tower");
        controller.ArcaneOrbScheme = Schematic("Arcane Orb");
        controller.RangersCampScheme = Schematic("Rangers Camp");
        controller.CastleScheme = Schematic("Castle");
        controller.MineScheme = Schematic("Mine");
    }

    /// <summary>
    /// Gives a button what Program needs: a Button component for the button command, and
    /// PointerEvents wired to the buttonScript's enter and exit handlers for hover and unhover.
    /// </summary>
    static GameObject UIButton(GameObject parent, string name, PlayerFactionScript player, GameObject descBox)
    {
        GameObject button = Child(parent, name);
        button.AddComponent<RectTransform>();
        button.AddComponent<Button>();
        button.AddComponent<Image>();
        buttonScript script = button.AddComponent<buttonScript>();
        script.playerFaction = player;
        script.descBox = descBox;
        PointerEvents pointer = button.AddComponent<PointerEvents>();
        pointer.onPointerEnter.AddListener(script.OnMouseOverEnter);
        pointer.onPointerExit.AddListener(script.OnMouseOverExit);
        return button;
    }
}
