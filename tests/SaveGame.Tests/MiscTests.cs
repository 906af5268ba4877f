/*
 * Tests infinite ammo, teleport to waypoint and camera shake by driving the host and reading
 * natives.log and SaveGame.ini. Each run waits before its keys, so the saved game is restored
 * before the options change.
 */
using System.Linq;
using Xunit;

/// <summary>Jobs 11 to 13: infinite ammo, teleport to waypoint and camera shake.</summary>
public class MiscTests
{
    /// <summary>
    /// These settings start the player in a vehicle. The vehicle gets handle 2 because the player's
    /// Ped has already taken handle 1.
    /// </summary>
    private static readonly string[] Vehicle = { "VEHICLE", "IS_IN_VEH", "1", "VEHICLE", "MODEL", "0xB779A091" };

    [Fact]
    public void InfiniteAmmoIsSetOnHeldWeaponsAndAfterTheRestore()
    {
        var game = new GameRun("WEAPON", "Pistol", "True/45/3/");
        // Return is pressed twice on the infinite ammo row, turning it on and then off.
        game.Run("wait 0.8", "F5", "Down", "Down", "Down", "Return", "Down", "Return", "Return");
        string log = game.Natives.Replace("\r", "");
        Assert.Contains("Weapon Pistol.InfiniteAmmo = True\nWeapon Unarmed.InfiniteAmmo = True\nWeapon Parachute.InfiniteAmmo = True\n", log);
        Assert.EndsWith("Weapon Pistol.InfiniteAmmo = False\nWeapon Unarmed.InfiniteAmmo = False\nWeapon Parachute.InfiniteAmmo = False\n", log);
        Assert.Equal("False", game.Ini("MISC", "InfiniteAmmos"));

        game.Set("MISC", "InfiniteAmmos", "True");
        game.Run("wait 0.8");
        log = game.Natives;
        // Infinite ammo must be set again after the saved pistol is given back, not only before.
        Assert.True(log.IndexOf("Weapon Pistol.InfiniteAmmo = True") > log.IndexOf("Weapons.Give Pistol"));
    }

    [Fact]
    public void WaypointTeleportPutsThePlayerOrTheVehicleOnTheGround()
    {
        var game = new GameRun();
        // Delete teleports with the default settings, and the player lands at the waypoint's Z of
        // 40.
        game.Run("wait 0.8", "waypoint 500 -300 40", "Delete");
        Assert.EndsWith("Ped 1.Position = X:500 Y:-300 Z:40", game.Natives.Trim().Split('\n').Last(l => l.Contains("Position")).Trim());

        game = new GameRun(Vehicle);
        game.Run("wait 0.8", "waypoint 500 -300 40", "Delete");
        Assert.EndsWith("Vehicle 2.Position = X:500 Y:-300 Z:40", game.Natives.Trim().Split('\n').Last(l => l.Contains("Position")).Trim());
    }

    [Fact]
    public void TeleportNeedsItsKeyTheFlagAndAWaypoint()
    {
        var game = new GameRun("MISC", "TeleportKey", "F7");
        // The first F7 has no waypoint and Delete is no longer the key, so only the second F7
        // teleports. The TeleportWaypoint option is then switched off, so the last F7, at 700,
        // -100, must not move anyone.
        game.Run("wait 0.8", "F7", "waypoint 500 -300 40", "Delete", "F7",
            "F5", "Down", "Down", "Down", "Return", "Down", "Down", "Return", "waypoint 700 -100 20", "F7");
        string log = game.Natives;
        Assert.Equal("False", game.Ini("MISC", "TeleportWaypoint"));
        Assert.Equal(18, log.Split('\n').Count(l => l.StartsWith("GET_GROUND_Z_FOR_3D_COORD 500 -300")));
        Assert.DoesNotContain("X:700", log);
    }

    [Fact]
    public void CameraShakesAlwaysOrInAVehicle()
    {
        var game = new GameRun();
        // Two Rights move SHAKECAM from 0 to 1, which shakes at once, and then to 2, the
        // vehicle-only mode, which stops the shake because the player is on foot.
        game.Run("wait 0.8", "F5", "Down", "Down", "Down", "Return", "Down", "Down", "Down", "Right", "Right", "wait 0.1");
        Assert.Equal("2", game.Ini("MISC", "SHAKECAM"));
        Assert.Equal(new[] { "GameplayCamera.Shake Hand 1.5", "GameplayCamera.StopShaking" },
            game.Natives.Split('\n').Where(l => l.StartsWith("GameplayCamera")).Select(l => l.Trim()));
    }

    [Fact]
    public void VehicleModeShakesOnlyInAVehicleAndModeZeroStops()
    {
        var game = new GameRun(Vehicle.Concat(new[] { "MISC", "SHAKECAM", "2" }).ToArray());
        // One Right moves SHAKECAM from 2 round to 0, and 0 stops the shake that the vehicle mode
        // began.
        game.Run("wait 0.8", "F5", "Down", "Down", "Down", "Return", "Down", "Down", "Down", "Right", "wait 0.1");
        Assert.Equal("0", game.Ini("MISC", "SHAKECAM"));
        Assert.Equal(new[] { "GameplayCamera.Shake Hand 1.5", "GameplayCamera.StopShaking" },
            game.Natives.Split('\n').Where(l => l.StartsWith("GameplayCamera")).Select(l => l.Trim()));
    }
}
