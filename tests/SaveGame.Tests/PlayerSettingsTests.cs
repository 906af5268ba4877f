/*
 * Drives the Player Settings menus for face, clothes, props, tattoos and outfits. Each test then
 * checks the native calls in natives.log and the values saved in SaveGame.ini or in the outfit
 * files. Keys puts "wait 0.8" before every key list, so the saved look is applied before the menus
 * are used.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Jobs 5 to 8: face, clothes, tattoos and outfits in Player Settings.</summary>
public class PlayerSettingsTests
{
    private static string[] Keys(string[] open, params string[] then) => new[] { "wait 0.8" }.Concat(open).Concat(then).ToArray();

    [Fact]
    public void FaceChangesReachThePedAndTheSettings()
    {
        var game = new GameRun("PEDMODEL", "MODEL", "0x705E61F2", "OVERLAYSOPACITY", "MAKEUP", "0.5");
        game.Run(Keys(GameRun.Open(0, 0), "Down", "Right", "Back", "Down", "Return", "Right", "Back",
            "Down", "Return", "Down", "Down", "Return", "Down", "Down", "Right", "Back",
            "Down", "Down", "Return", "Right", "Down", "Right", "Down", "Right", "Down", "Right", "Back", "Back",
            "Down", "Right", "Down", "Right", "Down", "Right"));
        string log = game.Natives;
        // Each change is checked twice: once as the native call the ped received and once as the
        // value saved under its ini key.
        Assert.Contains("SET_PED_FACE_FEATURE Ped 1 1 0.05", log);
        Assert.Equal("0.05", game.Ini("PEDFACE", "NOSEPEAK"));
        Assert.Contains("SET_PED_HEAD_BLEND_DATA Ped 1 1 0 0 0 0 0 0 0 0 False", log);
        Assert.Equal("1", game.Ini("PEDFACEBLEND", "SHAPEFATHER"));
        Assert.Contains("SET_PED_HEAD_OVERLAY_COLOR Ped 1 2 1 1 0", log);
        Assert.Equal("6", game.Ini("PEDHEADOVERLAYPARTS", "MAKEUP"));
        // The opacity row starts at the saved 0.50.
        Assert.Equal("0.51", game.Ini("OVERLAYSOPACITY", "MAKEUP"));
        Assert.Contains("SET_PED_HEAD_OVERLAY Ped 1 4 6 0.51", log);
        Assert.Contains("SET_PED_HEAD_OVERLAY_COLOR Ped 1 4 2 1 1", log);
        Assert.Equal("1", game.Ini("OVERLAYSCOL2", "MAKEUP"));
        Assert.Contains("SET_PED_EYE_COLOR Ped 1 1", log);
        Assert.Contains("SET_PED_HAIR_TINT Ped 1 1 1", log);
        Assert.Equal("1", game.Ini("PEDEYECOLOR", "EYECOLOR"));
        Assert.Equal("1", game.Ini("PEDHAIRCOLOR", "COLOR2"));
    }

    [Fact]
    public void ClothesListsFollowTheChosenDrawable()
    {
        var game = new GameRun();
        string output = game.Run(Keys(GameRun.Open(0, 7, 2), "Right", "Right", "Down", "Right", "Right", "Right", "Right",
            "Back", "Back", "Down", "Return", "Down", "Down", "Down", "Return", "Right", "Left", "Left"));
        string log = game.Natives;
        // The component 2 drawable steps to 2 with texture 0. Four Rights on the texture row then
        // go 1, 2, 3 and finally -1.
        Assert.Contains("SET_PED_COMPONENT_VARIATION Ped 1 2 2 0 0", log);
        Assert.Contains("SET_PED_COMPONENT_VARIATION Ped 1 2 2 3 0", log);
        // Drawable 2 has four textures, and the list ends with -1.
        Assert.Contains(" > Texture :  < -1 >", output);
        Assert.Contains("SET_PED_PROP_INDEX Ped 1 6 1 0 0", log);
        // A prop index of -1 is followed directly by CLEAR_PED_PROP on the same slot.
        Assert.Contains("SET_PED_PROP_INDEX Ped 1 6 -1 0 0\nCLEAR_PED_PROP Ped 1 6", log.Replace("\r", ""));
    }

    [Fact]
    public void PropRowsThreeAndFourActOnGameSlotsSixAndSeven()
    {
        var game = new GameRun();
        game.Run(Keys(GameRun.Open(0, 8, 0), "Right", "Back", "Down", "Down", "Down", "Down", "Return", "Down", "Right"));
        // Prop row 0 sets game slot 0, while the texture change on prop row 4 goes to game slot 7.
        Assert.Contains("SET_PED_PROP_INDEX Ped 1 0 1 0 0", game.Natives);
        Assert.Contains("SET_PED_PROP_INDEX Ped 1 7 0 1 0", game.Natives);
    }

    [Fact]
    public void TattoosAreTickedSavedAppliedAndKeptAfterARestart()
    {
        var game = new GameRun("PEDMODEL", "MODEL", "0x705E61F2");
        game.Run(Keys(GameRun.Open(0, 6, 0, 0), "Return", "Down", "Return", "Up", "Return", "Back", "Back", "Down", "Return", "Return", "Return"));
        // Ticked tattoos are saved as names that each end in '/', and hair decals are saved in a
        // section of their own.
        Assert.Equal("Eagle/", game.Ini("TATTOOS", "ZONE_TORSO"));
        Assert.Equal("Fade/", game.Ini("HAIRDECALS", "ZONE_HEAD"));
        string log = game.Natives.Replace("\r", "");
        // Applying first clears the facial decorations, then hashes the collection and overlay
        // names, then sets the decoration, in this order.
        Assert.Contains("_CLEAR_PED_FACIAL_DECORATIONS Ped 1\nGET_HASH_KEY \"sg_overlays\"\nGET_HASH_KEY \"SG_M_Torso_000\"\n_SET_PED_DECORATION Ped 1 1986855641 2055941017", log);
        Assert.Contains("_SET_PED_FACIAL_DECORATION Ped 1 3492442123 2028488820", log);

        // With two tattoos saved, a new run ticks both rows and applies the saved decorations
        // again.
        game.Set("TATTOOS", "ZONE_TORSO", "Skull/Eagle/");
        string output = game.Run(Keys(GameRun.Open(0, 6, 0, 0)));
        Assert.Equal(new[] { "== Save Game Settings / TORSO ZONE ==", " > [x] Skull", "   [x] Eagle", "" }, GameRun.LastMenu(output));
        Assert.Contains("_SET_PED_DECORATION Ped 1 1986855641 2055941017", game.Natives);
        Assert.Contains("_SET_PED_FACIAL_DECORATION Ped 1 3492442123 2028488820", game.Natives);
    }

    [Fact]
    public void OutfitsAreMadeChosenSavedLoadedRenamedAndDeleted()
    {
        var game = new GameRun("PEDMODEL", "MODEL", "0x705E61F2");
        string down10 = string.Join("\n", Enumerable.Repeat("Down", 10));
        string output = game.Run(Keys(GameRun.Open(0), (down10 + "\nReturn\nDown\nDown\nRight\nUp\nReturn").Split('\n')));
        // The Load outfit row names the new outfit, which is also the one saved as CustomPed.
        string chosen = GameRun.LastMenu(output).Single(l => l.Contains("Load outfit")).Split('<', '>')[1].Trim();
        Assert.True(File.Exists(game.PathOf("scripts/SG/Outfits/Outfit0.ini")));
        Assert.Equal(chosen, game.Ini("MISC", "CustomPed"));
        string outfit = "scripts/SG/Outfits/" + chosen + ".ini";
        // The outfit file keeps the model, the drawables and the overlay opacities.
        Assert.Equal("0x705E61F2", game.Ini("PEDMODEL", "MODEL", outfit));
        Assert.Equal("0", game.Ini("DRAWABLES", "HEAD", outfit));
        Assert.Equal("1.0", game.Ini("OVERLAYSOPACITY", "MAKEUP", outfit));

        // Head variation 1, then Load outfit brings variation 0 back, in the game and in the menu row.
        output = game.Run(Keys(GameRun.Open(0, 7, 0), "Right", "Back", "Back", "Down", "Down", "Down", "Down", "Down", "Return",
            "Up", "Up", "Up", "Up", "Up", "Return", "Return"));
        // Variation 1 reached the ped before loading the outfit set it back to 0.
        Assert.Contains("SET_PED_COMPONENT_VARIATION Ped 1 0 1 0 0", game.Natives);
        Assert.EndsWith("SET_PED_COMPONENT_VARIATION Ped 1 0 0 0 0", game.Natives.Split('\n').Where(l => l.StartsWith("SET_PED_COMPONENT_VARIATION Ped 1 0 ")).Last().Trim());
        Assert.Contains(" > Variation :  < 0 >", GameRun.LastMenu(output));

        output = game.Run(Keys(GameRun.Open(0), (down10 + "\nDown\nDown\nDown\nReturn\ntype Work\nUp\nRight").Split('\n')));
        // The rename prompt starts with the current name and allows up to 30 characters, and
        // Work.ini replaces the old file.
        Assert.Contains("Keyboard: " + chosen + " (up to 30 characters)", output);
        Assert.True(File.Exists(game.PathOf("scripts/SG/Outfits/Work.ini")));
        Assert.False(File.Exists(game.PathOf(outfit)));
        Assert.Contains("Load outfit < Work >", output);

        // Deleting the outfit leaves one file in the folder and sets LLP to False.
        game.Run(Keys(GameRun.Open(0), (down10 + "\nDown\nDown\nDown\nDown\nReturn\nReturn\nUp\nUp\nUp\nUp\nUp\nReturn").Split('\n')));
        Assert.Single(Directory.GetFiles(game.PathOf("scripts/SG/Outfits")));
        Assert.Equal("False", game.Ini("MISC", "LLP"));
    }

    [Fact]
    public void NewOutfitTakesTheFirstFreeName()
    {
        var game = new GameRun();
        File.WriteAllText(game.PathOf("scripts/SG/Outfits/Outfit0.ini"), "");
        File.WriteAllText(game.PathOf("scripts/SG/Outfits/Outfit2.ini"), "");
        // The two new outfits fill the gaps in order: Outfit1 first, then Outfit3, past the
        // existing Outfit2.
        game.Run(Keys(GameRun.Open(0), Enumerable.Repeat("Down", 10).Concat(new[] { "Return", "Return" }).ToArray()));
        Assert.True(File.Exists(game.PathOf("scripts/SG/Outfits/Outfit1.ini")));
        Assert.True(File.Exists(game.PathOf("scripts/SG/Outfits/Outfit3.ini")));
    }
}
