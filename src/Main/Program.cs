/*
 * Runs the game without a window from a script of text commands. Main builds the scene through
 * Scene.Build, looks up the PlayerController object it created, then reads standard input line by
 * line and hands each command to Execute. Execute turns commands into simulated key, mouse and UI
 * input, and advances time by calling Engine.Step once per frame through Run, so a command only
 * takes effect once frames are stepped. The controller field is the root for every UI search, path
 * and screen projection, so Main must set it before any command runs.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: builds the scene, then reads commands from standard input and steps the game frame by frame.
public static class Program
{
    static PlayerController controller;

    public static void Main(string[] args)
    {
        // The bound i + 1 < args.Length makes sure a value follows the flag, so a trailing --seed
        // with nothing after it is ignored; a later --seed overrides an earlier one.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--seed")
            {
                UnityEngine.Random.seed = int.Parse(args[i + 1]);
            }
        }
        Scene.Build();
        controller = GameObject.Find("PlayerController").GetComponent<PlayerController>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped before the echo, so comments in a
            // command script never appear in the output.
            if (line == "" || line.StartsWith("#"))
            {
                continue;
            }
            // Each command is echoed with a "> " prefix before it runs, so its output follows it
            // in the transcript; quit is echoed too and then ends the loop.
            Console.WriteLine("> " + line);
            if (line == "quit")
            {
                break;
            }
            try
            {
                // FormatException comes from int.Parse or float.Parse on a non-numeric argument,
                // and IndexOutOfRangeException from reading an argument past the end of words.
                Execute(line);
            }
            catch (FormatException)
            {
                Console.WriteLine("bad arguments: " + line);
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("missing arguments: " + line);
            }
        }
    }

    static void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is everything after the command word with surrounding quotes removed, so names
        // containing spaces pass whole: button "Rangers Camp Button" gives Rangers Camp Button.
        string rest = line.Substring(words[0].Length).Trim().Trim('"');
        switch (words[0])
        {
            case "run":
                Run(int.Parse(words[1]));
                break;
            case "key":
                Engine.SetKey(Key(words[1]), true);
                Run(1);
                Engine.SetKey(Key(words[1]), false);
                Run(1);
                break;
            // hold and release change key state without stepping, so the change is only seen by
            // the next command that runs frames.
            case "hold":
                Engine.SetKey(Key(words[1]), true);
                break;
            case "release":
                Engine.SetKey(Key(words[1]), false);
                break;
            case "mouse":
                Engine.SetMousePosition(Point(words, 1));
                break;
            case "click":
            case "rclick":
                Engine.SetMousePosition(Point(words, 1));
                // The selection is cleared first, so this press starts with no UI object selected,
                // unlike the button command, which selects its target before pressing.
                EventSystem.current.SetSelectedGameObject(null);
                Press(words[0] == "click" ? 0 : 1);
                break;
            case "drag":
                // A drag takes seven frames: a press at from, five moves along the straight line,
                // then the release. With from (0,0) and to (100,50), i = 1 puts the pointer at
                // (20,10) and i = 5 lands exactly on (100,50).
                Vector3 from = Point(words, 1), to = Point(words, 3);
                Engine.SetMousePosition(from);
                EventSystem.current.SetSelectedGameObject(null);
                Engine.SetMouseButton(0, true);
                Run(1);
                for (int i = 1; i <= 5; i++)
                {
                    Engine.SetMousePosition(from + (to - from) * (i / 5f));
                    Run(1);
                }
                Engine.SetMouseButton(0, false);
                Run(1);
                break;
            case "button":
                GameObject button = FindUI(rest);
                if (button == null || button.GetComponent<Button>() == null)
                {
                    Console.WriteLine("no active button: " + rest);
                    return;
                }
                EventSystem.current.SetSelectedGameObject(button);
                Press(0);
                break;
            case "hover":
            case "unhover":
                GameObject element = FindUI(rest);
                if (element == null || element.GetComponent<PointerEvents>() == null)
                {
                    Console.WriteLine("no active UI element: " + rest);
                    return;
                }
                if (words[0] == "hover") { element.GetComponent<PointerEvents>().onPointerEnter.Invoke(); }
                else { element.GetComponent<PointerEvents>().onPointerExit.Invoke(); }
                Run(1);
                break;
            case "show":
                Show(controller.transform.Find("UI"));
                break;
            case "list":
                List(rest);
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// One frame with the button down, then one frame with it up; click passes 0 and rclick passes
    /// 1.
    /// </summary>
    static void Press(int mouseButton)
    {
        Engine.SetMouseButton(mouseButton, true);
        Run(1);
        Engine.SetMouseButton(mouseButton, false);
        Run(1);
    }

    /// <summary>
    /// Commands are split on spaces, so "leftshift" stands for the key name "left shift"; any other
    /// name is lowercased, so "W" becomes "w".
    /// </summary>
    static string Key(string name) => name == "leftshift" ? "left shift" : name.ToLowerInvariant();

    /// <summary>
    /// The two numbers at words[at] and words[at + 1] are read with the invariant culture, so
    /// "12.5" parses the same under any locale; z is always 0.
    /// </summary>
    static Vector3 Point(string[] words, int at) =>
        new Vector3(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture), 0);

    static GameObject FindUI(string name)
    {
        Transform found = Search(controller.transform.Find("UI"), name);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// Searches depth-first in child order. An inactive child is skipped with its whole subtree,
    /// and the first active match wins, so with duplicate names the earlier branch is returned; the
    /// parent itself is never compared.
    /// </summary>
    static Transform Search(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            if (child.name == name)
            {
                return child;
            }
            Transform found = Search(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    static void Show(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            Text text = child.GetComponent<Text>();
            if (text != null && text.enabled && text.text != "")
            {
                Console.WriteLine(PathOf(child) + ": " + text.text);
            }
            Show(child);
        }
    }

    /// <summary>
    /// Joins names up to but not including the controller, so the Resources text under
    /// PlayerController/UI prints as UI/Resources.
    /// </summary>
    static string PathOf(Transform t)
    {
        string path = t.name;
        for (Transform p = t.parent; p != null && p != controller.transform; p = p.parent)
        {
            path = p.name + "/" + path;
        }
        return path;
    }

    static void List(string path)
    {
        GameObject parent = GameObject.Find(path);
        if (parent == null)
        {
            Console.WriteLine("no active object: " + path);
            return;
        }
        Console.WriteLine(path + ": " + parent.transform.childCount + " children");
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            Transform child = parent.transform.GetChild(i);
            Vector3 p = child.position;
            UnitStatusScript unit = child.GetComponent<UnitStatusScript>();
            BuildingStatusScript building = child.GetComponent<BuildingStatusScript>();
            // The 600 below matches the terrain height set in Scene.BuildTerrain, so a tile height
            // of 0.1 gives y = 60. Other objects are aimed 2 above their pivot, the middle of a
            // unit's 4-high collider.
            TileScript tile = child.GetComponent<TileScript>();
            // a point on the object that a click there hits: a tile's centre lies on the ground
            Vector3 target = tile != null ? new Vector3(p.x, tile.height * 600, p.z) : p + new Vector3(0, 2, 0);
            string line = "  " + child.name + " at " + Format(p) + " screen " + Screen(target);
            if (unit != null)
            {
                // HP is cast to int, so 99.7 prints as 99; every unit built by Scene has a Body
                // child, and an inactive Body is reported as hidden.
                line += " | " + unit.type + " HP " + (int)unit.HP + "/" + unit.max_HP + " " + unit.action + " tile " + unit.currentTile + (unit.isRallied ? " rallied" : "")
                    + (child.Find("Body").gameObject.activeSelf ? "" : " hidden");
            }
            else if (building != null)
            {
                line += " | " + building.buildingType + " " + building.status + " HP " + (int)building.HP + "/" + building.max_HP + " tile " + building.currentTile;
            }
            else if (tile != null)
            {
                line += " | " + tile.type + " " + tile.spawn + " vision " + VisionOf(tile.tileNum);
                Transform overlay = child.Find("TileOverheader/buildingsText");
                if (overlay != null && overlay.gameObject.activeSelf)
                {
                    line += " | " + overlay.GetComponent<Text>().text.Replace("\n", " ");
                }
            }
            Console.WriteLine(line);
        }
    }

    static int VisionOf(int tileNum)
    {
        visionManagerScript vision = controller.playerFaction.visionManager;
        // tileNum counts from 1, so tile 1 reads index 0; until tileVision is allocated, every
        // tile reports 0.
        return vision.tileVision == null ? 0 : vision.tileVision[tileNum - 1];
    }

    static string Format(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", p.x, p.y, p.z);

    static string Screen(Vector3 world)
    {
        Vector3 s = controller.playerCam.WorldToScreenPoint(world);
        // A z of 0 or less means the point is behind the camera; a point outside the screen
        // rectangle also counts as off-screen, so printed coordinates can be passed straight to
        // click or mouse.
        if (s.z <= 0 || s.x < 0 || s.y < 0 || s.x > UnityEngine.Screen.width || s.y > UnityEngine.Screen.height)
        {
            return "off-screen";
        }
        return string.Format(CultureInfo.InvariantCulture, "({0:0} {1:0})", s.x, s.y);
    }
}
