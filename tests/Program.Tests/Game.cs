using System;
using System.Diagnostics;
using System.IO;

// Starts the game as a player does, feeds it commands on standard input and returns what it printed.
public static class Game
{
    public static string Play(int seed, string commands)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Program.dll") + "\" --seed " + seed)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using Process game = Process.Start(start);
        var output = game.StandardOutput.ReadToEndAsync();
        game.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
        game.StandardInput.Close();
        if (!game.WaitForExit(300000))
        {
            game.Kill();
            throw new TimeoutException("the game did not end: " + commands);
        }
        return output.Result;
    }
}
