/*
 * Drives the menus with the menu key, arrows, Return and Back, and reads the drawn menus and the
 * saved settings back from the output.
 */
using System.Linq;
using Xunit;

/// <summary>Job 4: the menu key opens and closes the menus, which the arrows, Return and Back drive.</summary>
public class MenuKeyTests
{
    [Fact]
    public void MenuKeyOpensTheMainMenuAndClosesAllMenus()
    {
        var game = new GameRun();
        string output = game.Run("F5", "Down", "Down", "Down", "Return", "Down", "Down", "Down", "Right", "Back", "F5");
        // Each key redraws one menu, so after splitting on "== " the index counts keys: F5 gives
        // 0, three Downs give 3, Return gives 4, three more Downs and Right give 8, and Back gives
        // 9. The last F5 closes everything.
        string[] menus = output.Split(new[] { "== " }, System.StringSplitOptions.None).Skip(1).ToArray();
        Assert.StartsWith("Save Game Settings ==", menus[0]);
        Assert.Contains(" > Player Settings", menus[0]);
        Assert.Contains(" > Misc options", menus[3]);
        Assert.StartsWith("Save Game Settings / MISC OPTIONS ==", menus[4]);
        Assert.Contains(" > Camera Shake < 1 >", menus[8]);
        Assert.Equal("1", game.Ini("MISC", "SHAKECAM"));
        Assert.StartsWith("Save Game Settings ==", menus[9]);
        Assert.EndsWith("(menu closed)", output.Trim());
    }

    [Fact]
    public void ModifiedMenuKeyDoesNotFireOnThePlainKey()
    {
        var game = new GameRun("KEYBINDS", "MENUKEY", "CTRL+F5");
        // With the key bound to Ctrl+F5, neither F5 alone nor Return may draw any menu.
        Assert.DoesNotContain("==", game.Run("F5", "Return", "wait 0.1"));
    }

    [Fact]
    public void TattooRowsAreRebuiltAtEachOpening()
    {
        var game = new GameRun("PEDMODEL", "MODEL", "0x705E61F2");
        // Menus keep their selected rows, so the second way there is four Returns.
        string output = game.Run(new[] { "wait 0.3" }.Concat(GameRun.Open(0, 6, 1, 0))
            .Concat(new[] { "F5", "F5", "Return", "Return", "Return", "Return" }).ToArray());
        Assert.Equal(new[] { "== Save Game Settings / HEAD ZONE ==", " > [ ] Fade", "   [ ] Shaved Sides", "" }, GameRun.LastMenu(output));
    }
}
