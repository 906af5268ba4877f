/*
 * Drives the save-game scripts through GameRun, seeding the settings file with section, key, value
 * triples and then checking either the recorded native calls in game.Natives or the values written
 * back, read with game.Ini. Each test runs "wait 0.8" or a key sequence. Restore checks inspect
 * what the first tick applied. Save checks read the file afterwards, so they cover the restore
 * followed by the write-back. InOrder checks that expected calls occur in sequence within the log.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Jobs 2 and 3: the restore on the first tick and the saves after it.</summary>
public class SaveRestoreTests
{
    /// <summary>
    /// A full save as triples, shared by the restore and write-back tests, so each triple doubles
    /// as an expected value; POS_Z is the one exception and is expected back as 29.
    /// </summary>
    private static readonly string[] Saved =
    {
        "SAVING_INTERVAL", "IN_SECONDS", "300",
        "POSITION", "POS_X", "100.5", "POSITION", "POS_Y", "200.25", "POSITION", "POS_Z", "30", "POSITION", "HEADING", "90",
        "GAME_TIME", "YEAR", "2023", "GAME_TIME", "MONTH", "5", "GAME_TIME", "DAY_OF_MONTH", "17",
        "GAME_TIME", "HOUR", "8", "GAME_TIME", "MINUTE", "30", "GAME_TIME", "WEATHER", "Clouds",
        "PEDMODEL", "MODEL", "0x705E61F2", "DRAWABLES", "HAIR", "2", "DRAWABLES_TEXTURES", "HAIR", "1",
        "PROPS", "WATCHES", "2", "PROPSTEXTURES", "WATCHES", "1",
        "WEAPON", "Pistol", "True/45/3/AtPiFlsh/2/", "WEAPON", "InHandsWeap", "Pistol",
        "VEHICLE", "IS_IN_VEH", "1", "VEHICLE", "MODEL", "0xB779A091", "VEHICLE", "ENGINE", "3", "VEHICLE", "LIVERY", "2", "VEHICLE", "PAINT_LIVERY", "1",
        "VEHICLE", "COL_1", "MetallicBlack", "VEHICLE", "COL_1_RGB", "Color [A=255, R=10, G=20, B=30]",
        "VEHICLE", "NEON_L", "True", "VEHICLE", "XENON", "True", "VEHICLE", "XENON_COL", "5", "VEHICLE", "EXTRAS", "1/3/",
        "VEHICLE", "WHEEL_TYPE", "Muscle"
    };

    private static void InOrder(string log, params string[] lines)
    {
        int at = 0;
        foreach (string line in lines)
        {
            // Each search starts where the previous match began, so a line found only earlier in
            // the log fails the assert; Ordinal keeps the match exact and independent of culture.
            at = log.IndexOf(line, at, System.StringComparison.Ordinal);
            Assert.True(at >= 0, "missing or out of order: " + line);
        }
    }

    [Fact]
    public void RestoreAppliesTheSavedGame()
    {
        var game = new GameRun(Saved);
        game.Run("wait 0.8");
        // Saved month 5 is expected as 4 in SET_CLOCK_DATE and POS_Z 30 as Z:29; the vehicle is
        // expected at the ped's position, with the ped put into its driver seat.
        InOrder(game.Natives, "SET_CLOCK_DATE 17 4 2023", "SET_CLOCK_TIME 8 30 0", "SET_WEATHER_TYPE_NOW_PERSIST \"Clouds\"",
            "Ped 1.Position = X:100.5 Y:200.25 Z:29", "Ped 1.Heading = 90", "Player.ChangeModel 0x705E61F2",
            "SET_PED_COMPONENT_VARIATION Ped 1 2 2 1 0", "SET_PED_PROP_INDEX Ped 1 6 2 1 0", "SET_PED_HEAD_BLEND_DATA Ped 1",
            "SET_PED_HEAD_OVERLAY_TINT Ped 1 4 2 0 0", "Ped 1.Weapons.Give Pistol 0", "SET_PED_AMMO Ped 1 453432689 45",
            "SET_PED_WEAPON_COMPONENT_TINT_INDEX 1 453432689 899381934 2", "SET_CURRENT_PED_WEAPON Ped 1 453432689 True",
            "World.CreateVehicle 0xB779A091 X:100.5 Y:200.25 Z:29", "Ped 1.SetIntoVehicle Vehicle 2 Driver",
            "SET_VEHICLE_MOD Vehicle 2 11 3 False", "SET_VEHICLE_MOD Vehicle 2 48 2 False", "Vehicle 2.Livery = 1",
            "SET_VEHICLE_CUSTOM_PRIMARY_COLOUR Vehicle 2 10 20 30", "SET_VEHICLE_NEON_LIGHT_ENABLED Vehicle 2 0 True",
            "Vehicle 2.ToggleMod XenonHeadlights True", "SET_VEHICLE_XENON_LIGHTS_COLOR Vehicle 2 5",
            "Vehicle 2.ToggleExtra 1 True", "Vehicle 2.ToggleExtra 3 True");
    }

    [Fact]
    public void FirstSaveWritesTheRestoredGameBack()
    {
        var game = new GameRun(Saved);
        string output = game.Run("wait 0.8");
        Assert.Contains("Notification: Game Saved Successfully", output);
        // Walks the triples: every saved value must come back unchanged except POS_Z, which is
        // expected as 29.
        for (int i = 0; i < Saved.Length; i += 3)
            Assert.Equal(Saved[i] == "POSITION" && Saved[i + 1] == "POS_Z" ? "29" : Saved[i + 2], game.Ini(Saved[i], Saved[i + 1]));
        Assert.Equal("Clouds", game.Ini("GAME_TIME", "WEATHER"));
    }

    [Fact]
    public void SaveGameInTheMenuSavesAtOnceAndOnFootWritesNoVehicle()
    {
        var game = new GameRun("SAVING_INTERVAL", "IN_SECONDS", "300");
        // Components > Head: Variation 1, then Misc options > Save Game.
        string output = game.Run(GameRun.Open(0, 7, 0).Concat(new[] { "Right", "F5", "F5", "Down", "Down", "Down", "Return", "Return" }).ToArray());
        // Counting matching lines rather than using Contains pins the number of saves to exactly
        // two.
        Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("Notification: Game Saved Successfully")));
        Assert.Equal("1", game.Ini("DRAWABLES", "HEAD"));
        // Only SAVING_INTERVAL was seeded and the player stays on foot, so the save must record no
        // vehicle.
        Assert.Equal("0", game.Ini("VEHICLE", "IS_IN_VEH"));
    }

    [Fact]
    public void LoadLastPedOffAppliesTheChosenOutfit()
    {
        var game = new GameRun("PEDMODEL", "MODEL", "0x705E61F2", "MISC", "LLP", "False", "MISC", "CustomPed", "Work");
        // With LLP False, the outfit named by CustomPed is read from Outfits/Work.ini in place of
        // the saved model, so that file is written before the run.
        File.WriteAllText(game.PathOf("scripts/SG/Outfits/Work.ini"), "[PEDMODEL]\nMODEL = 0x9C9EFFD8\n[DRAWABLES]\nTORSO = 2\n");
        game.Run("wait 0.8");
        Assert.Contains("Player.ChangeModel 0x9C9EFFD8", game.Natives);
        Assert.DoesNotContain("Player.ChangeModel 0x705E61F2", game.Natives);
        // TORSO = 2 from the outfit is expected as slot 3 with drawable 2.
        Assert.Contains("SET_PED_COMPONENT_VARIATION Ped 1 3 2 0 0", game.Natives);
        // The next save writes the outfit's model back into PEDMODEL.
        Assert.Equal("0x9C9EFFD8", game.Ini("PEDMODEL", "MODEL"));
    }

    [Fact]
    public void WeaponStringsRoundTripForEachKindOfWeapon()
    {
        var game = new GameRun("WEAPON", "Pistol", "True/45/3/AtPiFlsh/2/", "WEAPON", "SMG", "True/120/1/", "WEAPON", "Knife", "False/-1/-1/-1/");
        // A weapon missing from the file is not owned.
        string ini = game.PathOf("scripts/SaveGame.ini");
        // Drops the Bat line so Bat is absent from the file; it must be written back as the
        // not-owned string and never given.
        File.WriteAllLines(ini, File.ReadAllLines(ini).Where(l => !l.StartsWith("Bat =")));
        game.Run("wait 0.8");
        Assert.Equal("True/45/3/AtPiFlsh/2/", game.Ini("WEAPON", "Pistol"));
        Assert.Equal("True/120/1/", game.Ini("WEAPON", "SMG"));
        Assert.Equal("False/-1/-1/-1/", game.Ini("WEAPON", "Knife"));
        // Unarmed was not seeded but is still written with its default string.
        Assert.Equal("True/1/0/", game.Ini("WEAPON", "Unarmed"));
        Assert.DoesNotContain("Give Knife", game.Natives);
        Assert.Equal("False/-1/-1/-1/", game.Ini("WEAPON", "Bat"));
        Assert.DoesNotContain("Give Bat", game.Natives);
    }

    [Fact]
    public void VehicleWithNoExtrasAndAnUnreadableColourKeepsTheGameValues()
    {
        // An empty EXTRAS list, a colour that is not in the Color [...] form, and a xenon colour
        // with no XENON entry.
        var game = new GameRun("VEHICLE", "IS_IN_VEH", "1", "VEHICLE", "MODEL", "0xB779A091", "VEHICLE", "EXTRAS", "",
            "VEHICLE", "COL_2_RGB", "red", "VEHICLE", "XENON_COL", "7");
        game.Run("wait 0.8");
        Assert.DoesNotContain("SET_VEHICLE_CUSTOM_SECONDARY_COLOUR", game.Natives);
        Assert.DoesNotContain("True", string.Join("\n", game.Natives.Split('\n').Where(l => l.Contains("ToggleExtra"))));
        Assert.Equal("", game.Ini("VEHICLE", "EXTRAS"));
        // The unreadable colour is never applied, and the save writes the game's own value, black,
        // rather than keeping "red".
        Assert.Equal("Color [A=255, R=0, G=0, B=0]", game.Ini("VEHICLE", "COL_2_RGB"));
        Assert.Equal("False", game.Ini("VEHICLE", "XENON"));
        // XENON_COL keeps 7 even though XENON is saved as False.
        Assert.Equal("7", game.Ini("VEHICLE", "XENON_COL"));
    }
}
