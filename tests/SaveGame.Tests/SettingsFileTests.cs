/*
 * Checks the settings file the scripts write when they load. A fresh start must create every
 * section in Sections with its defaults. A partial file must gain only its missing sections, while
 * its existing text stays untouched.
 */
using System.IO;
using Xunit;

/// <summary>Job 1: the settings file written from Main.defaultValues when the scripts load.</summary>
public class SettingsFileTests
{
    /// <summary>
    /// The section headers expected in the written file, matched after carriage returns are
    /// stripped.
    /// </summary>
    private static readonly string[] Sections =
    {
        "KEYBINDS", "SAVING_INTERVAL", "GAME_TIME", "PEDMODEL", "DRAWABLES", "DRAWABLES_TEXTURES", "PROPS",
        "PROPSTEXTURES", "PEDEYECOLOR", "PEDHAIRCOLOR", "PEDFACE", "PEDFACEBLEND", "PEDHEADOVERLAYPARTS",
        "OVERLAYSOPACITY", "OVERLAYSCOL1", "OVERLAYSCOL2", "TATTOOS", "HAIRDECALS", "POSITION", "VEHICLE", "WEAPON", "MISC"
    };

    [Fact]
    public void FirstStartWritesEveryDefaultSection()
    {
        GameRun game = GameRun.Fresh();
        game.Run();
        string text = File.ReadAllText(game.PathOf("scripts/SaveGame.ini"));
        foreach (string section in Sections) Assert.Contains("[" + section + "]\n", text.Replace("\r", ""));
        Assert.Equal("ALT+L", game.Ini("KEYBINDS", "MENUKEY"));
        Assert.Equal("True/1/0/", game.Ini("WEAPON", "Unarmed"));
    }

    [Fact]
    public void OnlyMissingSectionsAreAppendedAndACompleteFileIsLeftAsItIs()
    {
        GameRun game = GameRun.Fresh();
        string path = game.PathOf("scripts/SaveGame.ini");
        string partial = "[KEYBINDS]\nMENUKEY = F5\n\n[MISC]\nLLP = False\n";
        File.WriteAllText(path, partial);
        game.Run();
        string text = File.ReadAllText(path).Replace("\r", "");
        Assert.StartsWith(partial, text);
        foreach (string section in Sections)
            Assert.Equal(text.IndexOf("[" + section + "]"), text.LastIndexOf("[" + section + "]"));
        Assert.Equal("False", game.Ini("MISC", "LLP"));
        // Keys missing from a section that already exists are not added.
        Assert.Null(game.Ini("MISC", "TeleportKey"));
        Assert.Equal("Clear", game.Ini("GAME_TIME", "WEATHER"));

        // A second run over the now complete file must leave it byte for byte the same.
        byte[] complete = File.ReadAllBytes(path);
        game.Run();
        Assert.Equal(complete, File.ReadAllBytes(path));
    }
}
