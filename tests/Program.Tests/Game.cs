using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

// Starts the game as a player does, feeds it commands on standard input and returns what it printed.
public static class Game
{
    public static string Play(int seed, string commands)
    {
        // This runs the built Program.dll beside the test assembly as a separate process.
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Program.dll") + "\" --seed " + seed)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using Process game = Process.Start(start);
        // Reading starts before any input is written, so a full output pipe cannot block the game
        // while commands go in.
        var output = game.StandardOutput.ReadToEndAsync();
        // Each "; " becomes a line, and quit ends the game so the read can finish.
        game.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
        game.StandardInput.Close();
        // The wait is 300000 ms, 5 minutes.
        if (!game.WaitForExit(300000))
        {
            game.Kill();
            throw new TimeoutException("the game did not end: " + commands);
        }
        return output.Result;
    }

    // seed 2 at frame 5, before anything moves: the screen points of the units, the Port and the tiles
    static readonly Lazy<string> opening = new Lazy<string>(() => Play(2, "run 5; list PlayerFaction/Units; list PlayerFaction/Buildings; list Tiles"));

    public static string At(string name) => ScreenOf(opening.Value, name);

    // the screen position that `list` printed for the first child whose line starts with name
    public static string ScreenOf(string output, string name)
    {
        // List lines are indented by two spaces. Names like "Tile 15 " carry a trailing space so
        // "Tile 1" cannot match them.
        Match m = Regex.Match(output, "  " + Regex.Escape(name) + @"[^\n]* screen \((\d+) (\d+)\)");
        if (!m.Success)
        {
            throw new InvalidOperationException("not on screen: " + name);
        }
        return m.Groups[1].Value + " " + m.Groups[2].Value;
    }

    // the value of a number that follows label in the last line containing it
    public static float Last(string output, string pattern)
    {
        MatchCollection all = Regex.Matches(output, pattern);
        // The culture is invariant so "1.5" parses on any machine. With no match, the index is -1
        // and this throws.
        return float.Parse(all[all.Count - 1].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }
}
