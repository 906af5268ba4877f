/*
 * Tests the blip and marker menus end to end. Each test builds a game folder, drives the host with
 * key lines through GameRun, then reads the ini files the script wrote under scripts/SG and the
 * natives.log lines the stub world recorded. The stub opens natives.log for overwriting, so
 * Natives holds only the most recent run, and the line counts rely on that. Each run is a new game
 * that loads the saved files again, so a later step in a test sees what the earlier runs saved.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Jobs 9 and 10: blip and marker files under scripts/SG, shown on the map and in the world.</summary>
public class BlipMarkerTests
{
    /// <summary>
    /// Saved player position and heading, as section, key, value triples for the GameRun
    /// constructor; the X, Y and heading expected for the blip and the marker destination come from
    /// these.
    /// </summary>
    private static readonly string[] AtTenTwenty = { "POSITION", "POS_X", "10", "POSITION", "POS_Y", "20", "POSITION", "POS_Z", "31", "POSITION", "HEADING", "90" };

    /// <summary>
    /// File names without their extension, sorted, so the assertions do not depend on the order in
    /// which the file system lists them.
    /// </summary>
    private static string[] Names(GameRun game, string folder)
        => Directory.GetFiles(game.PathOf("scripts/SG/" + folder)).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();

    /// <summary>
    /// Returns the text between the first '&lt;' and '&gt;' on the only line holding the label, so
    /// " &gt; Set Blip &lt; Blip0 &gt;" gives "Blip0"; Single throws if no line or several lines
    /// hold the label.
    /// </summary>
    private static string Row(string[] menu, string label) => menu.Single(l => l.Contains(label)).Split('<', '>')[1].Trim();

    [Fact]
    public void BlipsAreAddedEditedRenamedRemovedAndShownAgainAfterARestart()
    {
        var game = new GameRun(AtTenTwenty);
        // Adds one blip and edits it; the shipped Blip Exemple file stays, so two files result.
        string output = game.Run(GameRun.Open(1).Concat(new[] { "Return", "Down", "Right", "Down", "Down", "Return",
            "Down", "Right", "Down", "Right", "Down", "Return" }).ToArray());
        Assert.Equal(new[] { "Blip Exemple", "Blip0" }, Names(game, "Blips"));
        // The new blip is first created at the origin, and its position is then set to the
        // player's, as the Position line below shows.
        Assert.Contains("World.CreateBlip X:0 Y:0 Z:0 -> Blip", game.Natives);
        // The Set Blip row names the blip being edited, which gives the file to read.
        string chosen = "scripts/SG/Blips/" + Row(GameRun.LastMenu(output), "Set Blip <") + ".ini";
        Assert.Equal(new[] { "10", "20", "30", "1", "1", "False" },
            new[] { "POSITION/POS_X", "POSITION/POS_Y", "POSITION/POS_Z", "INFOS/SPRITE", "INFOS/COLOR", "INFOS/SHORT" }
                .Select(k => game.Ini(k.Split('/')[0], k.Split('/')[1], chosen)));
        Assert.Contains(".Position = X:10 Y:20 Z:30", game.Natives);
        Assert.Contains(".Sprite = 1", game.Natives);
        Assert.Contains(".IsShortRange = False", game.Natives);

        // Two keyboard prompts appear in this run: Home is typed into the first and the second is
        // closed with Escape. Because the rename replaces a file rather than adding one, the count
        // stays at two.
        output = game.Run(GameRun.Open(1, 2).Concat(new[] { "type Home", "Return", "Escape", "Down" }).ToArray());
        Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("Keyboard: ")));
        string[] names = Names(game, "Blips");
        Assert.Contains("Home", names);
        Assert.Equal(2, names.Length);
        Assert.Contains(".Name = \"Home\"", game.Natives);

        // Return on row 7 of the blip menu removes one blip, which leaves a single file.
        game.Run(GameRun.Open(1, 7).Concat(new[] { "Return" }).ToArray());
        Assert.Single(Names(game, "Blips"));

        // This file is written outside the menu and has no COLOR or SHORT keys; it must still load
        // on the next start.
        File.WriteAllText(game.PathOf("scripts/SG/Blips/Shop.ini"), "[POSITION]\nPOS_X = 4\nPOS_Y = 5\nPOS_Z = 6\n[INFOS]\nSPRITE = 2\n");
        game.Run("wait 0.1");
        Assert.Contains("World.CreateBlip X:4 Y:5 Z:6", game.Natives);
        // This run's log holds two CreateBlip lines: one for the remaining blip file and one for
        // Shop.
        Assert.Equal(2, game.Natives.Split('\n').Count(l => l.StartsWith("World.CreateBlip")));
    }

    [Fact]
    public void MarkersAreDrawnAndTeleportToTheirDestination()
    {
        var game = new GameRun(AtTenTwenty);
        // The waypoint command places the marker at 60, 70, 5. The destination, text, interior,
        // options, type, rotation, scale and colour are then set row by row, and E at the marker
        // triggers the teleport that the help text offers.
        string output = game.Run(GameRun.Open(2).Concat(new[] { "Down", "Down", "Down", "Down", "Return", "waypoint 60 70 5", "Delete",
            "Up", "Return", "wait 0.1", "Down", "Down", "Return", "Return", "Down", "Return", "type Go inside", "Down", "Return", "type 227329",
            "Down", "Return", "Down", "Return", "Down", "Right", "Down", "Right", "Down", "Down", "Down", "Right", "Down", "Down", "Down",
            "Right", "wait 0.1", "E", "wait 0.1" }).ToArray());
        // All the edits land in the shipped example marker, so its file is the one read.
        string marker = "scripts/SG/Markers/Marker Exemple.ini";
        Assert.Equal(new[] { "60", "70", "5", "10", "20", "30", "90", "True", "Go inside", "227329", "True", "False", "2", "1", "0.9", "1" },
            new[] { "POSITION/POS_X", "POSITION/POS_Y", "POSITION/POS_Z", "DESTINATION/POS_X", "DESTINATION/POS_Y", "DESTINATION/POS_Z",
                "DESTINATION/H", "INFOS/ALLOWTP", "INFOS/TEXT", "INFOS/IPL", "INFOS/FACECAM", "INFOS/Z", "INFOS/TYPE", "ROTATION/X",
                "SCALE/X", "RGBA/R" }.Select(k => game.Ini(k.Split('/')[0], k.Split('/')[1], marker)));
        string log = game.Natives;
        // The first draw shows the marker before its edits, and the second shows its new type,
        // rotation, scale, colour and face-camera flag.
        Assert.Contains("World.DrawMarker 1 X:60 Y:70 Z:4 rot X:0 Y:0 Z:0 scale X:0.8 Y:0.8 Z:0.8", log);
        Assert.Contains("World.DrawMarker 2 X:60 Y:70 Z:5 rot X:1 Y:0 Z:0 scale X:0.9 Y:0.8 Z:0.8 Color [A=255, R=1, G=100, B=255] faceCamera True", log);
        Assert.Contains("Help: Press ~INPUT_CONTEXT~ to TP", output);
        Assert.Contains("Help: Go inside", output);
        // Everything from the last Ped 1 position change onward is the teleport and what follows
        // it.
        string teleport = log.Substring(log.LastIndexOf("Ped 1.Position"));
        Assert.StartsWith("Ped 1.Position = X:10 Y:20 Z:29", teleport);
        Assert.Contains("Ped 1.Heading = 90", teleport);
        // The interior number typed into the IPL row must lead to this IPL request and to an unpin
        // of another interior, but never to an unpin of the typed one.
        Assert.Contains("REQUEST_IPL \"apa_v_mp_h_01_a\"", teleport);
        Assert.Contains("UNPIN_INTERIOR 227585", teleport);
        Assert.DoesNotContain("UNPIN_INTERIOR 227329", teleport);

        // Renames the marker to Door; the file keeps its contents, as the TEXT value shows.
        game.Run(GameRun.Open(2, 2).Concat(new[] { "type Door", "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Down",
            "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Down", "Return" }).ToArray());
        Assert.Equal(new[] { "Door" }, Names(game, "Markers"));
        Assert.Equal("Go inside", game.Ini("INFOS", "TEXT", "scripts/SG/Markers/Door.ini"));
    }

    [Fact]
    public void NewMarkersTakeFreeNamesRemoveKeepsTheLastAndRenameReplacesAFileOfTheNewName()
    {
        var game = new GameRun();
        // Marker1 is taken before the two new markers are added.
        File.WriteAllText(game.PathOf("scripts/SG/Markers/Marker1.ini"), "[INFOS]\nTYPE = 5\n");
        game.Run(GameRun.Open(2).Concat(new[] { "Return", "Return" }).ToArray());
        // New markers take the lowest free numbers: 0, then 2, skipping the existing Marker1.
        Assert.Equal(new[] { "Marker Exemple", "Marker0", "Marker1", "Marker2" }, Names(game, "Markers"));

        // Twenty-one Downs reach the remove row. Four removals against four markers leave one, so
        // removing never deletes the last marker.
        string[] remove = Enumerable.Repeat("Down", 21).Concat(new[] { "Return", "Return", "Return", "Return" }).ToArray();
        game.Run(GameRun.Open(2).Concat(remove).ToArray());
        string last = Names(game, "Markers").Single();

        // Target.ini is a file with the new name, which the rename must replace; TYPE 7 and TYPE 9
        // tell the two files apart.
        File.WriteAllText(game.PathOf("scripts/SG/Markers/Target.ini"), "[INFOS]\nTYPE = 9\n");
        game.Set("INFOS", "TYPE", "7", "scripts/SG/Markers/" + last + ".ini");
        string prompt = game.Run(GameRun.Open(2, 2).Concat(new[] { "Escape" }).ToArray());
        // The prompt line reads "Keyboard: name (...)". Substring(10) drops the ten characters of
        // "Keyboard: ", and the text before '(' is the marker being renamed.
        string current = prompt.Split('\n').Single(l => l.StartsWith("Keyboard: ")).Substring(10).Split('(')[0].Trim();
        string other = current == last ? "Target" : last;
        game.Run(GameRun.Open(2, 2).Concat(new[] { "type " + other }).ToArray());
        Assert.Equal(new[] { other }, Names(game, "Markers"));
        // The surviving file holds the renamed marker's contents: 7 when last was renamed onto
        // Target, and 9 when Target was renamed onto last.
        Assert.Equal(current == last ? "7" : "9", game.Ini("INFOS", "TYPE", "scripts/SG/Markers/" + other + ".ini"));
    }
}
