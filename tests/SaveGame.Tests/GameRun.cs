using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GTA;
using Xunit;

/// <summary>
/// A fresh copy of the built game folder, and runs of the stand-in host in it with lines on its
/// standard input, the way a player drives the game. One run is one game: the scripts keep static state.
/// </summary>
public sealed class GameRun
{
    private static readonly string Built = typeof(GameRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .Single(a => a.Key == "GameDir").Value;

    private static readonly Lazy<string> Defaults = new Lazy<string>(() =>
    {
        var first = new GameRun(false);
        first.Run();
        return File.ReadAllText(first.PathOf("scripts/SaveGame.ini"));
    });

    public readonly string Dir = Path.Combine(Path.GetTempPath(), "sg-" + Guid.NewGuid().ToString("N"));

    private GameRun(bool withSettings)
    {
        Copy(Built, Dir);
        if (withSettings) File.WriteAllText(PathOf("scripts/SaveGame.ini"), Defaults.Value);
    }

    /// <summary>A game folder whose SaveGame.ini holds the defaults, MENUKEY = F5, and the given section, key, value triples.</summary>
    public GameRun(params string[] settings) : this(true)
    {
        Set("KEYBINDS", "MENUKEY", "F5");
        for (int i = 0; i < settings.Length; i += 3) Set(settings[i], settings[i + 1], settings[i + 2]);
    }

    /// <summary>A game folder with no SaveGame.ini.</summary>
    public static GameRun Fresh() => new GameRun(false);

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public string PathOf(string relative) => Path.Combine(Dir, relative);

    public string Natives => File.ReadAllText(PathOf("natives.log"));

    public string Ini(string section, string key, string file = "scripts/SaveGame.ini")
        => ScriptSettings.Load(PathOf(file)).GetValue(section, key);

    public void Set(string section, string key, string value, string file = "scripts/SaveGame.ini")
    {
        ScriptSettings settings = ScriptSettings.Load(PathOf(file));
        settings.SetValue(section, key, value);
        settings.Save();
    }

    /// <summary>Starts the host, types the lines, and gives what it printed.</summary>
    public string Run(params string[] lines)
    {
        var start = new ProcessStartInfo("mono", "GameHost.exe")
        {
            WorkingDirectory = Dir, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            var error = host.StandardError.ReadToEndAsync();
            var output = host.StandardOutput.ReadToEndAsync();
            foreach (string line in lines) host.StandardInput.WriteLine(line);
            host.StandardInput.Close();
            Assert.True(host.WaitForExit(120000), "the host did not end");
            Assert.True(host.ExitCode == 0, output.Result + error.Result);
            return output.Result;
        }
    }

    /// <summary>The last menu drawn in the output, as its lines.</summary>
    public static string[] LastMenu(string output)
        => output.Substring(output.LastIndexOf("== ", StringComparison.Ordinal)).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

    /// <summary>The keys that open the menu at the given rows, one Return per level, from the main menu.</summary>
    public static string[] Open(params int[] rows)
        => new[] { "F5" }.Concat(rows.SelectMany(r => Enumerable.Repeat("Down", r).Concat(new[] { "Return" }))).ToArray();
}
