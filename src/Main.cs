/*
 * Saves the player's session to scripts/SaveGame.ini and restores it: game clock and weather,
 * position, ped model and appearance, weapons, and the current vehicle with its mods, colors and
 * extras. The constructor makes sure the file exists with every default section, loads it into the
 * shared static SettingsData, and hooks the tick and key handlers. OnTick restores everything once
 * through LoadGameSettings when the player is ready. It then calls SaveGameSettings on a timer,
 * which writes time and position and chains SavePedInfos, SaveVehSettings and SaveWeaponSettings.
 * Most methods reload SettingsData from disk first, so the order of Save and Load calls decides
 * which values reach the file. OnKeyDown teleports to the map waypoint when the configured key is
 * pressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

/// <summary>
/// Runs as a ScriptHookVDotNet script, so the game host creates it and raises its Tick and KeyDown
/// events on the script thread.
/// </summary>
public class Main : Script
{
    
    /// <summary>
    /// Shared settings object for the whole class. Many methods replace it with a fresh Load from
    /// disk, so any SetValue that is not followed by Save before the next Load is lost.
    /// </summary>
    public static ScriptSettings SettingsData;
    /// <summary>
    /// Key names for vehicle mods, paired by position with the VehicleMod values that
    /// Enum.GetValues yields, in both SaveVehSettings and LoadVehSettings. Reordering this array
    /// makes files written earlier load mods into the wrong slots, and the pairing needs at least
    /// as many names as the enum has values.
    /// </summary>
    private readonly string[] modCategories = new string[]
    {
        "Spoilers", "FrontBumper", "RearBumper", "SideSkirt", "Exhaust", "Frame",
        "Grille", "Hood", "Fender", "RightFender", "Roof", "Engine", "Brakes",
        "Transmission", "Horns", "Suspension", "Armor", "FrontWheels", "BackWheels",
        "PlateHolder", "VanityPlates", "TrimDesign", "Ornaments", "Dashboard",
        "DialDesign", "DoorSpeakers", "Seats", "SteeringWheels", "ColumnShifterLevers",
        "Plaques", "Speakers", "Trunk", "Hydraulics", "EngineBlock", "AirFilter",
        "Struts", "ArchCover", "Aerials", "Trim", "Tank", "Windows", "Livery"
    };

    /// <summary>
    /// Turns weather names as the file stores them into the names given to
    /// SET_WEATHER_TYPE_NOW_PERSIST. The comparer ignores case, so "raining" also maps to "RAIN".
    /// Names not listed pass through unchanged.
    /// </summary>
    private readonly Dictionary<string, string> weatherTypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Raining", "RAIN" }, { "ThunderStorm", "THUNDER" }, { "Snowing", "SNOW" }, { "Christmas", "XMAS" }
    };

    /// <summary>
    /// Last model requested by StartUpModel; static, so it is shared across instances.
    /// </summary>
    public static Model pedModel;

    /// <summary>
    /// Default content of the save file, as section name to key to value. EnsureIniFileExists
    /// writes every section when the file is created and appends any whole section later found
    /// missing. WEAPON values use the same slash layout that SaveWeaponSettings writes: owned flag,
    /// ammo, tint, then component and tint pairs.
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string>> defaultValues = new Dictionary<string, Dictionary<string, string>>()
    {
        { "KEYBINDS", new Dictionary<string, string>
            {
                { "MENUKEY", "ALT+L" }
            }
        },
        { "SAVING_INTERVAL", new Dictionary<string, string>
            {
                { "IN_SECONDS", "300" }
            }
        },
        { "GAME_TIME", new Dictionary<string, string>
            {
                { "YEAR", "2024" },
                { "MONTH", "12" },
                { "DAY_OF_MONTH", "28" },
                { "HOUR", "12" },
                { "MINUTE", "21" },
                { "SECOND", "0" },
                { "WEATHER", "Clear" }
            }
        },
        { "PEDMODEL", new Dictionary<string, string>
            {
                { "MODEL", "0x9B22DBAF" }
            }
        },
        { "DRAWABLES", new Dictionary<string, string>
            {
                { "HEAD", "0" },
                { "BEARD", "0" },
                { "HAIR", "0" },
                { "TORSO", "0" },
                { "LEGS", "0" },
                { "HANDS", "0" },
                { "FOOT", "0" },
                { "SCARFS/NECK ACCESSORIES", "0" },
                { "ACCESSORIES 1", "0" },
                { "ACCESSORIES 2", "0" },
                { "DECALS", "0" },
                { "AUXILIARY PARTS FOR TORSO", "0" }
            }
        },
        { "DRAWABLES_TEXTURES", new Dictionary<string, string>
            {
                { "HEAD", "0" },
                { "BEARD", "0" },
                { "HAIR", "0" },
                { "TORSO", "0" },
                { "LEGS", "0" },
                { "HANDS", "0" },
                { "FOOT", "0" },
                { "SCARFS/NECK ACCESSORIES", "0" },
                { "ACCESSORIES 1", "-1" },
                { "ACCESSORIES 2", "-1" },
                { "DECALS", "-1" },
                { "AUXILIARY PARTS FOR TORSO", "-1" }
            }
        },
        { "PROPS", new Dictionary<string, string>
            {
                { "HATS", "-1" },
                { "GLASSES", "-1" },
                { "EARPIECES", "-1" },
                { "WATCHES", "-1" },
                { "BANGLES", "-1" }
            }
        },
        { "PROPSTEXTURES", new Dictionary<string, string>
            {
                { "HATS", "-1" },
                { "GLASSES", "-1" },
                { "EARPIECES", "-1" },
                { "WATCHES", "-1" },
                { "BANGLES", "-1" }
            }
        },
        { "PEDEYECOLOR", new Dictionary<string, string>
            {
                { "EYECOLOR", "0" }
            }
        },
        { "PEDHAIRCOLOR", new Dictionary<string, string>
            {
                { "COLOR1", "0" },
                { "COLOR2", "0" }
            }
        },
        { "PEDFACE", new Dictionary<string, string>
            {
                { "NOSEWIDTH", "0" },
                { "NOSEPEAK", "0" },
                { "NOSELENGTH", "0" },
                { "NOSEBONECURVENESS", "0" },
                { "NOSETIP", "0" },
                { "NOSEBONETWIST", "0" },
                { "EYEBROWUPDOWN", "0" },
                { "EYEBROWLEFTRIGHT", "0" },
                { "CHEEKBONES", "-0" },
                { "CHEEKSIDEWAYSBONESIZE", "0" },
                { "CHEEKBONEWIDTH", "0" },
                { "EYEOPENING", "0" },
                { "LIPTHICKNESS", "-0" },
                { "JAWBONEWIDTH", "-0" },
                { "JAWBONESHAPE", "0" },
                { "CHINBONEUPDOWN", "0" },
                { "CHINBONELENGTH", "0" },
                { "CHINBONESHAPE", "0" },
                { "CHINHOLE", "0" },
                { "NECKTHICKNESS", "0" }
            }
        },
        { "PEDFACEBLEND", new Dictionary<string, string>
            {
                { "SHAPEFATHER", "0" },
                { "SHAPEMOTHER", "0" },
                { "SHAPEOVERRIDE", "0" },
                { "TONEFATHER", "0" },
                { "TONEMOTHER", "0" },
                { "TONEOVERRIDE", "0" },
                { "SHAPEMIX", "0" },
                { "TONEMIX", "0" },
                { "OVERRIDE", "0" },
                { "ISP", "0" }
            }
        },
        { "PEDHEADOVERLAYPARTS", new Dictionary<string, string>
            {
                { "BLEMISHES", "255" },
                { "FACIALHAIR", "255" },
                { "EYEBROWS", "0" },
                { "AGEING", "255" },
                { "MAKEUP", "5" },
                { "BLUSH", "3" },
                { "COMPLEXION", "10" },
                { "SUNDAMAGE", "255" },
                { "LIPSTICK", "1" },
                { "MOLESFRECKLES", "255" },
                { "CHESTHAIR", "255" },
                { "BODYBLEMISHES", "0" },
                { "ADDBODYBLEMISHES", "255" }
            }
        },
        { "OVERLAYSOPACITY", new Dictionary<string, string>
            {
                { "BLEMISHES", "1.0" },
                { "FACIALHAIR", "1.0" },
                { "EYEBROWS", "1.0" },
                { "AGEING", "1.0" },
                { "MAKEUP", "1.0" },
                { "BLUSH", "1.0" },
                { "COMPLEXION", "1.0" },
                { "SUNDAMAGE", "1.0" },
                { "LIPSTICK", "1.0" },
                { "MOLESFRECKLES", "1.0" },
                { "CHESTHAIR", "1.0" },
                { "BODYBLEMISHES", "1.0" },
                { "ADDBODYBLEMISHES", "1.0" }
            }
        },
        { "OVERLAYSCOL1", new Dictionary<string, string>
            {
                { "FACIALHAIR", "0" },
                { "EYEBROWS", "0" },
                { "MAKEUP", "0" },
                { "BLUSH", "0" },
                { "LIPSTICK", "0" },
                { "CHESTHAIR", "0" }
            }
        },
        { "OVERLAYSCOL2", new Dictionary<string, string>
            {
                { "FACIALHAIR", "0" },
                { "EYEBROWS", "0" },
                { "MAKEUP", "0" },
                { "BLUSH", "0" },
                { "LIPSTICK", "0" },
                { "CHESTHAIR", "0" }
            }
        },
        { "TATTOOS", new Dictionary<string, string>
            {
                { "ZONE_BACK", "" },
                { "ZONE_TORSO", "" },
                { "ZONE_NECK", "" },
                { "ZONE_HEAD", "" },
                { "ZONE_LEFT_ARM", "" },
                { "ZONE_RIGHT_ARM", "" },
                { "ZONE_LEFT_LEG", "" },
                { "ZONE_RIGHT_LEG", "" }
            }
        },
        { "HAIRDECALS", new Dictionary<string, string>
            {
                { "ZONE_HEAD", ""}
            }
        },
        { "POSITION", new Dictionary<string, string>
            {
                { "POS_X", "-1001,349" },
                { "POS_Y", "-2711,931" },
                { "POS_Z", "13,72744" },
                { "HEADING", "239,6775" }
            }
        },
        { "VEHICLE", new Dictionary<string, string>
            {
                { "MODEL", "-1" },
                { "MODEL_NAME", "ADDER" },
                { "HEADING", "0.0f" },
                { "COL_1", "MetallicWhite" },
                { "COL_2", "MetallicWhite" },
                { "COL_1_RGB", "Color [A=255, R=240, G=240, B=240]" },
                { "COL_2_RGB", "Color [A=255, R=240, G=240, B=240]" },
                { "TRIM_COLOR", "MetallicBlack" },
                { "DASHBOARD_COL", "MetallicBlack" },
                { "RIM_COLOR", "DefaultAlloyColor" },
                { "SPOILERS", "-1" },
                { "FRONTBUMPER", "-1" },
                { "REARBUMPER", "-1" },
                { "SIDESKIRT", "-1" },
                { "EXHAUST", "-1" },
                { "FRAME", "-1" },
                { "GRILLE", "-1" },
                { "HOOD", "-1" },
                { "FENDER", "-1" },
                { "RIGHTFENDER", "-1" },
                { "ROOF", "-1" },
                { "ENGINE", "-1" },
                { "BRAKES", "-1" },
                { "TRANSMISSION", "-1" },
                { "HORNS", "-1" },
                { "SUSPENSION", "-1" },
                { "ARMOR", "-1" },
                { "FRONTWHEELS", "-1" },
                { "BACKWHEELS", "-1" },
                { "PLATEHOLDER", "-1" },
                { "VANITYPLATES", "-1" },
                { "TRIMDESIGN", "-1" },
                { "ORNAMENTS", "-1" },
                { "DASHBOARD", "-1" },
                { "DIALDESIGN", "-1" },
                { "DOORSPEAKERS", "-1" },
                { "SEATS", "-1" },
                { "STEERINGWHEELS", "-1" },
                { "COLUMNSHIFTERLEVERS", "-1" },
                { "PLAQUES", "-1" },
                { "SPEAKERS", "-1" },
                { "TRUNK", "-1" },
                { "HYDRAULICS", "-1" },
                { "ENGINEBLOCK", "-1" },
                { "AIRFILTER", "-1" },
                { "STRUTS", "-1" },
                { "ARCHCOVER", "-1" },
                { "AERIALS", "-1" },
                { "TRIM", "-1" },
                { "TANK", "-1" },
                { "WINDOWS", "-1" },
                { "LIVERY", "-1" },
                { "PEARLESCENT_COLOR", "MetallicWhite" },
                { "TIRE_SMOKE_COLOR", "Color [A=255, R=255, G=255, B=255]" },
                { "TURBO", "False" },
                { "XENON", "False" },
                { "NEON_L", "False" },
                { "NEON_R", "False" },
                { "NEON_F", "False" },
                { "NEON_B", "False" },
                { "NEON_COL", "Color [A=255, R=255, G=0, B=255]" },
                { "XENON_COL", "0" },
                { "WHEEL_TYPE", "SUV" },
                { "EXTRAS", "10" }
            }
        },
        { "WEAPON", new Dictionary<string, string>
            {
                { "SnowballLauncher", "False/-1/-1/-1/" },
                { "CombatShotgun", "False/-1/-1/-1/" },
                { "SniperRifle", "False/-1/-1/-1/" },
                { "FireExtinguisher", "False/-1/-1/-1/" },
                { "CompactGrenadeLauncher", "False/-1/-1/-1/" },
                { "Snowball", "False/-1/-1/-1/" },
                { "VintagePistol", "False/-1/-1/-1/" },
                { "CombatPDW", "False/-1/-1/-1/" },
                { "HeavySniperMk2", "False/-1/-1/-1/" },
                { "HeavySniper", "False/-1/-1/-1/" },
                { "SweeperShotgun", "False/-1/-1/-1/" },
                { "MicroSMG", "False/-1/-1/-1/" },
                { "TacticalSMG", "False/-1/-1/-1/" },
                { "FertilizerCan", "False/-1/-1/-1/" },
                { "Wrench", "False/-1/-1/-1/" },
                { "Pistol", "False/-1/-1/-1/" },
                { "WM29Pistol", "False/-1/-1/-1/" },
                { "HackingDevice", "False/-1/-1/-1/" },
                { "PumpShotgun", "False/-1/-1/-1/" },
                { "APPistol", "False/-1/-1/-1/" },
                { "Ball", "False/-1/-1/-1/" },
                { "Molotov", "False/-1/-1/-1/" },
                { "CeramicPistol", "False/-1/-1/-1/" },
                { "SMG", "False/-1/-1/-1/" },
                { "StickyBomb", "False/-1/-1/-1/" },
                { "PetrolCan", "False/-1/-1/-1/" },
                { "StunGun", "False/-1/-1/-1/" },
                { "StoneHatchet", "False/-1/-1/-1/" },
                { "AssaultrifleMk2", "False/-1/-1/-1/" },
                { "HeavyShotgun", "False/-1/-1/-1/" },
                { "Minigun", "False/-1/-1/-1/" },
                { "GolfClub", "False/-1/-1/-1/" },
                { "StunGunMultiplayer", "False/-1/-1/-1/" },
                { "UnholyHellbringer", "False/-1/-1/-1/" },
                { "FlareGun", "False/-1/-1/-1/" },
                { "Flare", "False/-1/-1/-1/" },
                { "GrenadeLauncherSmoke", "False/-1/-1/-1/" },
                { "Hammer", "False/-1/-1/-1/" },
                { "PumpShotgunMk2", "False/-1/-1/-1/" },
                { "PericoPistol", "False/-1/-1/-1/" },
                { "CombatPistol", "False/-1/-1/-1/" },
                { "Gusenberg", "False/-1/-1/-1/" },
                { "CompactRifle", "False/-1/-1/-1/" },
                { "HomingLauncher", "False/-1/-1/-1/" },
                { "CandyCane", "False/-1/-1/-1/" },
                { "Nightstick", "False/-1/-1/-1/" },
                { "MarksmanRifleMk2", "False/-1/-1/-1/" },
                { "Railgun", "False/-1/-1/-1/" },
                { "PrecisionRifle", "False/-1/-1/-1/" },
                { "BattleRifle", "False/-1/-1/-1/" },
                { "SawnOffShotgun", "False/-1/-1/-1/" },
                { "SMGMk2", "False/-1/-1/-1/" },
                { "BullpupRifle", "False/-1/-1/-1/" },
                { "Firework", "False/-1/-1/-1/" },
                { "CombatMG", "False/-1/-1/-1/" },
                { "CarbineRifle", "False/-1/-1/-1/" },
                { "Crowbar", "False/-1/-1/-1/" },
                { "BullpupRifleMk2", "False/-1/-1/-1/" },
                { "SNSPistolMk2", "False/-1/-1/-1/" },
                { "Flashlight", "False/-1/-1/-1/" },
                { "NavyRevolver", "False/-1/-1/-1/" },
                { "Dagger", "False/-1/-1/-1/" },
                { "Grenade", "False/-1/-1/-1/" },
                { "PoolCue", "False/-1/-1/-1/" },
                { "Bat", "False/-1/-1/-1/" },
                { "SpecialCarbineMk2", "False/-1/-1/-1/" },
                { "DoubleActionRevolver", "False/-1/-1/-1/" },
                { "Pistol50", "False/-1/-1/-1/" },
                { "Knife", "False/-1/-1/-1/" },
                { "MG", "False/-1/-1/-1/" },
                { "MilitaryRifle", "False/-1/-1/-1/" },
                { "BullpupShotgun", "False/-1/-1/-1/" },
                { "BZGas", "False/-1/-1/-1/" },
                { "Unarmed", "True/1/0/" },
                { "GrenadeLauncher", "False/-1/-1/-1/" },
                { "NightVision", "False/-1/-1/-1/" },
                { "Musket", "False/-1/-1/-1/" },
                { "ProximityMine", "False/-1/-1/-1/" },
                { "AdvancedRifle", "False/-1/-1/-1/" },
                { "UpNAtomizer", "False/-1/-1/-1/" },
                { "RPG", "False/-1/-1/-1/" },
                { "Widowmaker", "False/-1/-1/-1/" },
                { "PipeBomb", "False/-1/-1/-1/" },
                { "HazardousJerryCan", "False/-1/-1/-1/" },
                { "MiniSMG", "False/-1/-1/-1/" },
                { "SNSPistol", "False/-1/-1/-1/" },
                { "PistolMk2", "False/-1/-1/-1/" },
                { "AssaultRifle", "False/-1/-1/-1/" },
                { "SpecialCarbine", "False/-1/-1/-1/" },
                { "Revolver", "False/-1/-1/-1/" },
                { "MarksmanRifle", "False/-1/-1/-1/" },
                { "HeavyRifle", "False/-1/-1/-1/" },
                { "RevolverMk2", "False/-1/-1/-1/" },
                { "BattleAxe", "False/-1/-1/-1/" },
                { "ServiceCarbine", "False/-1/-1/-1/" },
                { "HeavyPistol", "False/-1/-1/-1/" },
                { "KnuckleDuster", "False/-1/-1/-1/" },
                { "MachinePistol", "False/-1/-1/-1/" },
                { "CompactEMPLauncher", "False/-1/-1/-1/" },
                { "MetalDetector", "False/-1/-1/-1/" },
                { "CombatMGMk2", "False/-1/-1/-1/" },
                { "MarksmanPistol", "False/-1/-1/-1/" },
                { "Machete", "False/-1/-1/-1/" },
                { "SwitchBlade", "False/-1/-1/-1/" },
                { "AssaultShotgun", "False/-1/-1/-1/" },
                { "DoubleBarrelShotgun", "False/-1/-1/-1/" },
                { "AssaultSMG", "False/-1/-1/-1/" },
                { "AcidPackage", "False/-1/-1/-1/" },
                { "Hatchet", "False/-1/-1/-1/" },
                { "Bottle", "False/-1/-1/-1/" },
                { "CarbineRifleMk2", "False/-1/-1/-1/" },
                { "Parachute", "True/0/0/" },
                { "SmokeGrenade", "False/-1/-1/-1/" },
                { "RailgunXmas3", "False/-1/-1/-1/" }
            }
        },
        { "MISC", new Dictionary<string, string>
            {
                { "InfiniteAmmos", "False" },
                { "TeleportWaypoint", "True" },
                { "TeleportKey", "Delete" },
                { "SHAKECAM", "0" },
                { "LLP", "True" },
                { "CustomPed", "" }
            }
        }
    };

    /// <summary>
    /// Creates the INI file from defaultValues when it is absent, or appends the sections it lacks.
    /// Keys missing inside a section that already exists are not added, so a new key under an
    /// existing section only appears once a save writes it.
    /// </summary>
    public static void EnsureIniFileExists(string filePath, bool addDefaultValues = true)
    {

        // Creation and repair are exclusive: a newly created file is never scanned, because it
        // already holds every section.
        if (!File.Exists(filePath))
        {

            // A new StreamWriter creates the file and overwrites it. This branch runs only when
            // the file does not exist yet.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // With defaults, each section becomes a "[NAME]" header followed by "KEY = VALUE"
                // lines, for example "[SAVING_INTERVAL]" then "IN_SECONDS = 300".
                if (addDefaultValues)
                {
                    foreach (var section in defaultValues)
                    {
                        writer.WriteLine($"[{section.Key}]");
                        foreach (var keyValue in section.Value)
                        {
                            writer.WriteLine($"{keyValue.Key} = {keyValue.Value}");
                        }
                        writer.WriteLine(); // Blank line between sections
                    }
                }
                else
                {
                    // Without defaults the file holds a single empty line, so later loads find no
                    // sections at all.
                    writer.WriteLine("");
                }
            }
            Console.WriteLine("INI file créé avec les valeurs par défaut.");
        }
        else
        {
            // Loads the fixed path scripts//SaveGame.ini whatever filePath was passed.
            // SettingsData is set only in this branch, before any sections are appended.
            SettingsData = GTA.ScriptSettings.Load($@"scripts//SaveGame.ini");
            // Works on the raw lines instead of ScriptSettings so that existing text and order are
            // kept and missing sections are added at the end.
            List<string> fileLines = new List<string>(File.ReadAllLines(filePath));
            bool modified = false;
            foreach (var section in defaultValues)
            {

                bool sectionExists = false;
                // The header match is exact after trimming, so case counts. A header written as
                // "[vehicle]" does not satisfy VEHICLE, and a second VEHICLE block gets appended.
                for (int i = 0; i < fileLines.Count; i++)
                {
                    string line = fileLines[i].Trim();
                    if (line == $"[{section.Key}]")
                    {
                        sectionExists = true;
                        break;
                    }
                }

                // A missing section is appended whole, with all its default keys and a trailing
                // blank line.
                if (!sectionExists)
                {
                    fileLines.Add($"[{section.Key}]");
                    foreach (var keyValue in section.Value)
                    {
                        fileLines.Add($"{keyValue.Key} = {keyValue.Value}");
                    }
                    fileLines.Add(""); // Add a blank line after adding a missing section
                    modified = true;
                }
            }


            // The file is rewritten only when at least one section was appended, so an intact file
            // is left untouched.
            if (modified)
            {

                File.WriteAllLines(filePath, fileLines);
            }
        }
    }

    /// <summary>
    /// The defaults must be ensured before loading, otherwise the first load would read an empty or
    /// missing file. Interval 200 runs OnTick about five times a second.
    /// </summary>
    public Main()
    {
        // Must run before the Load below: Load on a missing file would give settings without the
        // default sections.
        EnsureIniFileExists($@"scripts//SaveGame.ini");
        SettingsData = GTA.ScriptSettings.Load($@"scripts//SaveGame.ini");
        // Both handlers read SettingsData, which is already loaded at this point.
        KeyDown += OnKeyDown;
        Tick += OnTick;
        Interval = 200;
    }
    /// <summary>
    /// Teleports the player, or the vehicle the player is in, to the active map waypoint. It probes
    /// upward for the ground height because the waypoint blip gives no usable Z.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        
        // Reloads the file on every key press, so edits to TeleportKey or TeleportWaypoint in the
        // INI take effect without a restart.
        SettingsData = GTA.ScriptSettings.Load($@"scripts//SaveGame.ini");
        // TeleportKey is read as a Keys enum name and falls back to Delete when the key is
        // missing.
        if (e.KeyCode == SettingsData.GetValue("Misc", "TeleportKey", Keys.Delete))
        {
            // Teleporting is off unless TeleportWaypoint reads true; a missing key counts as
            // false.
            if(SettingsData.GetValue("Misc", "TeleportWaypoint", false) == true) { 
                if (Game.IsWaypointActive)
                {
                    // Gets the waypoint coordinates in three steps: the waypoint blip sprite id,
                    // then the first blip with that id, then its coordinates.
                    Vector3 waypointPosition = Function.Call<Vector3>(Hash.GET_BLIP_INFO_ID_COORD, Function.Call<Blip>(Hash.GET_FIRST_BLIP_INFO_ID, Function.Call<int>(Hash.GET_WAYPOINT_BLIP_ENUM_ID)));
                    // Z starts at 0 so the first move in the loop below places the entity at
                    // ground level.
                    waypointPosition.Z = 0;
                    float groundZ = 0;
                    Entity player = Game.Player.Character;
                    // The vehicle is moved instead of the ped when the player is driving or
                    // riding, so the player arrives still seated in it.
                    if (Game.Player.Character.IsInVehicle() == true) { player = Game.Player.Character.CurrentVehicle; } else {player = Game.Player.Character; }
                    // Probes 18 heights: 0, 50, 100 and so on up to 850. Each pass moves the
                    // entity to the waypoint at the previous probe height before trying the next
                    // one, so the world around it can load.
                    for (float z = 0; z < 900; z = z + 50)
                    {
                        OutputArgument groundZArg = new OutputArgument();
                        // Asks the game for the ground height below the probe point. The bool
                        // tells whether ground was found, and the height comes back through the
                        // output argument.
                        bool gotGroundZ = Function.Call<bool>(Hash.GET_GROUND_Z_FOR_3D_COORD, waypointPosition.X, waypointPosition.Y, z, groundZArg, false);
                        groundZ = groundZArg.GetResult<float>();
                        // Yields to the game for a moment between probes, so the move takes effect
                        // before the next probe.
                        Wait(1);
                        // Moves the entity to the height left by the previous pass: Z 0 on the
                        // first pass, then 0, 50 and so on.
                        player.Position = waypointPosition;
                        waypointPosition.Z = z;
                        // A found ground height overrides the move just made. The next pass moves
                        // the entity again, so the last pass decides where it ends.
                        if (gotGroundZ == true)
                        {
                            player.Position = new Vector3(waypointPosition.X, waypointPosition.Y, groundZ);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes the current vehicle's model, heading, mods, colors, toggles, neons and extras into
    /// the VEHICLE section of the in-memory settings. Saving to disk is left to the caller,
    /// SaveGameSettings.
    /// </summary>
    private void SaveVehSettings()
    {
        // Enregistrer les paramètres des véhicules
        if (Game.Player.Character.IsInVehicle())
        {
            // IS_IN_VEH works as a flag: LoadVehSettings spawns a vehicle only when it is not 0.
            SettingsData.SetValue("VEHICLE", "IS_IN_VEH", 1);
            Vehicle vehicle = Game.Player.Character.CurrentVehicle;
            // The Model value is written in its string form. LoadVehSettings reads it back as
            // hexadecimal, so the two must keep the same form.
            SettingsData.SetValue("VEHICLE", "MODEL", Game.Player.Character.CurrentVehicle.Model);
            SettingsData.SetValue("VEHICLE", "MODEL_NAME", Game.Player.Character.CurrentVehicle.DisplayName);
            // The heading is stored as text in the current culture, so it may contain a comma.
            // LoadVehSettings replaces commas with dots before parsing.
            SettingsData.SetValue("VEHICLE", "Heading", Game.Player.Character.CurrentVehicle.Heading.ToString());
            int value = 0;
            // value walks modCategories in step with the enum values. For example, the first
            // VehicleMod value is stored under modCategories[0], "Spoilers".
            foreach (VehicleMod mod in Enum.GetValues(typeof(VehicleMod)))
            {
                int modIndex = vehicle.GetMod(mod);
                // GetMod returns the installed index, and -1 matches the file's default for no mod
                // fitted.
                SettingsData.SetValue("VEHICLE", modCategories[value], modIndex);
                value++;
            }

            // Colors are stored as enum names. The RGB variants store Color values, which
            // LoadVehSettings reads back with a regex on the "A=, R=, G=, B=" text.
            SettingsData.SetValue("VEHICLE", "Col_1", vehicle.PrimaryColor);
            SettingsData.SetValue("VEHICLE", "Col_2", vehicle.SecondaryColor);
            SettingsData.SetValue("VEHICLE", "Col_1_rgb", vehicle.CustomPrimaryColor);
            SettingsData.SetValue("VEHICLE", "Col_2_rgb", vehicle.CustomSecondaryColor);
            SettingsData.SetValue("VEHICLE", "Trim_Color", vehicle.TrimColor);
            SettingsData.SetValue("VEHICLE", "DASHBOARD_COL", vehicle.DashboardColor);
            SettingsData.SetValue("VEHICLE", "Rim_Color", vehicle.RimColor);
            SettingsData.SetValue("VEHICLE", "Pearlescent_Color", vehicle.PearlescentColor);
            SettingsData.SetValue("VEHICLE", "Tire_Smoke_Color", vehicle.TireSmokeColor);
            // The paint livery has its own key: "Livery" holds the livery mod, written by the loop above.
            SettingsData.SetValue("VEHICLE", "Paint_Livery", vehicle.Livery);
            SettingsData.SetValue("VEHICLE", "turbo", vehicle.IsToggleModOn(VehicleToggleMod.Turbo));
            SettingsData.SetValue("VEHICLE", "xenon", vehicle.IsToggleModOn(VehicleToggleMod.XenonHeadlights));
            // xenon_col is written only while xenon is on. Otherwise the value from an earlier
            // save stays in the file, and LoadVehSettings ignores it because xenon is false.
            if (vehicle.IsToggleModOn(VehicleToggleMod.XenonHeadlights) == true)
            {
                SettingsData.SetValue("VEHICLE", "xenon_col",
                    Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHTS_COLOR, vehicle));
            }

            // Neon slots 0 to 3 map in order to neonKeys: left, right, front, back.
            for (int index = 0; index < neonKeys.Length; index++)
            {
                // Each neon slot is written as true or false explicitly, so switching a neon off
                // is saved too.
                if (Function.Call<bool>(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, vehicle, index))
                {
                    SettingsData.SetValue("VEHICLE", neonKeys[index], true);
                }
                else
                {
                    SettingsData.SetValue("VEHICLE", neonKeys[index], false);
                }
            }

            SettingsData.SetValue("VEHICLE", "neon_col", vehicle.NeonLightsColor);
            SettingsData.SetValue("VEHICLE", "wheel_type", vehicle.WheelType);

            // Builds a slash-terminated list of the extras that exist and are on. For example,
            // with extras 1 and 3 on the text is "1/3/", and with none on it is "".
            string extras = "";
            // Extras 0 to 19 are checked; LoadVehSettings clears and restores over the same range.
            for (int i = 0; i < 20; i++)
            {
                if (vehicle.ExtraExists(i))
                {
                    if (vehicle.IsExtraOn(i))
                    {
                        extras += i.ToString() + "/";
                    }
                }
            }

            SettingsData.SetValue("VEHICLE", "extras", extras);
        }
        else
        {
            // Only the flag is reset, and the vehicle keys keep their last values. The next load
            // skips the vehicle because of this flag.
            SettingsData.SetValue("VEHICLE", "IS_IN_VEH", 0);
        }
    }
    /// <summary>
    /// Key names for neon slots 0 to 3, used by both save and load so that index and key stay
    /// paired.
    /// </summary>
    private readonly string[] neonKeys = new string[4]
    {
        "neon_l",
        "neon_r",
        "neon_f",
        "neon_b"
    };
    /// <summary>
    /// Recreates the saved vehicle at the player's position and puts the player in the driver seat.
    /// It then reapplies wheel type, mods, livery, colors, tire smoke, neons, xenon and extras from
    /// the VEHICLE section.
    /// </summary>
    private void LoadVehSettings()
    {
        // Reloads from disk so the values just saved by SaveGameSettings, or edited by hand, are
        // the ones used.
        SettingsData = GTA.ScriptSettings.Load($"scripts/SaveGame.ini");
        // Both conditions must hold: a model other than "-1", which is the default, and IS_IN_VEH
        // not 0, which SaveVehSettings writes as 0 when the player was on foot.
        if (SettingsData.GetValue("VEHICLE", "MODEL", "-1") != "-1" &&
            SettingsData.GetValue("VEHICLE", "IS_IN_VEH", 0) != 0)
        {
            Ped player = Game.Player.Character;
            // Every vehicle within 15 units of the player is deleted so the new vehicle does not
            // spawn inside one.
            Vehicle[] nearbyVehs = World.GetNearbyVehicles(player, 15);
            if (nearbyVehs.Length != 0)
            {
                foreach (Vehicle nearbyVeh in nearbyVehs)
                {
                    nearbyVeh.Delete();
                }
            }

            
            Vector3 VehiclePos = player.Position;
            // Convert.ToUInt32 with base 16 accepts an optional "0x" prefix. The cast to int keeps
            // the bits, so values above int.MaxValue become negative, which is how Model takes
            // them. Text that is not hexadecimal throws here.
            var model = new Model((int)Convert.ToUInt32(SettingsData.GetValue("VEHICLE", "MODEL", ""), 16));
            // Waits up to 2500 ms for the model to load. The result is not checked before
            // CreateVehicle.
            model.Request(2500);


            var vehicle = World.CreateVehicle(model, VehiclePos);

            // The heading is read as a float and formatted back to text, then commas are replaced
            // by dots so the invariant parse below accepts it.
            string headingText = SettingsData.GetValue("VEHICLE", "heading", 0f).ToString().Replace(',', '.');
            float heading;
            // On a failed parse TryParse leaves heading at 0, so the vehicle faces heading 0.
            float.TryParse(headingText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out heading);
            vehicle.Heading = heading;
            
            // The rest of the method works on player.CurrentVehicle. If seating fails it is null
            // and nothing more is applied.
            player.SetIntoVehicle(vehicle, VehicleSeat.Driver);

            if (player.CurrentVehicle != null)
            {
                
                Vehicle currentVehicle = player.CurrentVehicle;

                
                // Wheel type is set before the mod loop, so the saved wheel mod indices are
                // applied against the saved wheel type.
                currentVehicle.WheelType = SettingsData.GetValue("VEHICLE", "wheel_type", VehicleWheelType.Muscle);

                
                int i = 0;
                foreach (VehicleMod mod in Enum.GetValues(typeof(VehicleMod)))
                {
                    
                    // The same position pairing as in SaveVehSettings turns the key name back into
                    // its VehicleMod. A missing key gives 0, which is the first variant and not
                    // "none".
                    int modindex = SettingsData.GetValue("VEHICLE", modCategories[i], 0);

                    
                    // A mod kit is installed before each SET_VEHICLE_MOD call, because without one
                    // the native does not apply the mod.
                    currentVehicle.InstallModKit();
                    // The last argument false leaves wheels on their stock variation.
                    Function.Call(Hash.SET_VEHICLE_MOD, currentVehicle, (int)mod, modindex, false);

                    i++;
                }

                
                // Only vehicles with liveries get one. Paint_Livery falls back to -1 when missing.
                if (currentVehicle.LiveryCount > 0)
                {
                    currentVehicle.Livery = SettingsData.GetValue("VEHICLE", "Paint_Livery", -1);
                }

                
                // Missing color keys fall back to MetallicSilver.
                currentVehicle.PrimaryColor = SettingsData.GetValue("VEHICLE", "COL_1", VehicleColor.MetallicSilver);
                currentVehicle.SecondaryColor = SettingsData.GetValue("VEHICLE", "COL_2", VehicleColor.MetallicSilver);

                
                string col1_RGB = SettingsData.GetValue("VEHICLE", "COL_1_RGB", "");
                // Extracts the four numbers from text such as "Color [A=255, R=240, G=240,
                // B=240]". Groups 2 to 4 are R, G and B, and alpha is ignored. Text in another
                // form, such as a named color, does not match, and the custom color is left as is.
                Match COL1_m = Regex.Match(col1_RGB, @"A=(\d+), R=(\d+), G=(\d+), B=(\d+)");
                if (COL1_m.Success)
                {
                    int col1_r = int.Parse(COL1_m.Groups[2].Value);
                    int col1_g = int.Parse(COL1_m.Groups[3].Value);
                    int col1_b = int.Parse(COL1_m.Groups[4].Value);

                    Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, currentVehicle, col1_r, col1_g, col1_b);
                }

                string col2_RGB = SettingsData.GetValue("VEHICLE", "COL_2_RGB", "");
                Match COL2_m = Regex.Match(col2_RGB, @"A=(\d+), R=(\d+), G=(\d+), B=(\d+)");
                if (COL2_m.Success)
                {
                    int col2_r = int.Parse(COL2_m.Groups[2].Value);
                    int col2_g = int.Parse(COL2_m.Groups[3].Value);
                    int col2_b = int.Parse(COL2_m.Groups[4].Value);

                    Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, currentVehicle, col2_r, col2_g, col2_b);
                }


                currentVehicle.TrimColor = SettingsData.GetValue("VEHICLE", "TRIM_COLOR", VehicleColor.MetallicSilver);
                currentVehicle.DashboardColor =
                    SettingsData.GetValue("VEHICLE", "DASHBOARD_COL", VehicleColor.MetallicSilver);
                currentVehicle.RimColor = SettingsData.GetValue("VEHICLE", "RIM_COLOR", VehicleColor.MetallicSilver);
                currentVehicle.PearlescentColor =
                    SettingsData.GetValue("VEHICLE", "Pearlescent_Color", VehicleColor.MetallicSilver);

                // Tire smoke is always switched on, so the saved smoke color below can show.
                currentVehicle.ToggleMod(VehicleToggleMod.TireSmoke, true);

                // Uses the same ARGB parsing as the body colors. A non-matching value leaves the
                // smoke color unchanged.
                string smokeCol = SettingsData.GetValue("VEHICLE", "Tire_Smoke_Color", "");
                Match smokeCol_m = Regex.Match(smokeCol, @"A=(\d+), R=(\d+), G=(\d+), B=(\d+)");
                if (smokeCol_m.Success)
                {
                    int smoke_r = int.Parse(smokeCol_m.Groups[2].Value);
                    int smoke_g = int.Parse(smokeCol_m.Groups[3].Value);
                    int smoke_b = int.Parse(smokeCol_m.Groups[4].Value);

                    Function.Call(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, currentVehicle, smoke_r, smoke_g, smoke_b);
                }

                // Neon Light
                for (int index = 0; index < neonKeys.Length; index++)
                {
                    // Each neon slot is set on or off explicitly; a missing key means off.
                    if (SettingsData.GetValue("VEHICLE", neonKeys[index], false))
                    {
                        Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, currentVehicle, index, true);
                    }
                    else
                    {
                        Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, currentVehicle, index, false);
                    }
                }

                // Neon color is parsed from the same "A=, R=, G=, B=" text. Only R, G and B are
                // passed on.
                string neonCol = SettingsData.GetValue("VEHICLE", "neon_col", "");
                Match neonCol_m = Regex.Match(neonCol, @"A=(\d+), R=(\d+), G=(\d+), B=(\d+)");
                if (neonCol_m.Success)
                {
                    int neon_r = int.Parse(neonCol_m.Groups[2].Value);
                    int neon_g = int.Parse(neonCol_m.Groups[3].Value);
                    int neon_b = int.Parse(neonCol_m.Groups[4].Value);

                    Function.Call(Hash.SET_VEHICLE_NEON_COLOUR, currentVehicle, neon_r, neon_g, neon_b);
                }

                // Xenon color is applied only with xenon on, matching SaveVehSettings, which
                // writes xenon_col only in that case.
                if (SettingsData.GetValue("VEHICLE", "xenon", false))
                {
                    currentVehicle.ToggleMod(VehicleToggleMod.XenonHeadlights, true);
                    Function.Call(Hash.SET_VEHICLE_XENON_LIGHTS_COLOR, currentVehicle,
                        SettingsData.GetValue("VEHICLE", "xenon_col", 0));
                }
                else
                {
                    currentVehicle.ToggleMod(VehicleToggleMod.XenonHeadlights, false);
                }

                // The saved extras text ends with a slash, so splitting "1/3/" gives "1", "3" and
                // an empty last item. An empty value gives one empty item.
                string[] savedExtras = SettingsData.GetValue("vehicle", "extras", "").Split('/');
                // Every existing extra is switched off first, so only the saved ones end up on.
                for (int extra = 0; extra < 20; extra++)
                {
                    if (currentVehicle.ExtraExists(extra))
                    {
                        currentVehicle.ToggleExtra(extra, false);
                    }
                }

                // Stops before the last item, which is the empty text after the final slash. For
                // "1/3/", extras 1 and 3 are switched on. The default "10" has no slash and gives
                // no iterations. An item that is not a number makes int.Parse throw.
                for (int extraIndex = 0; extraIndex < savedExtras.Length - 1; extraIndex++)
                {
                    currentVehicle.ToggleExtra(int.Parse(savedExtras[extraIndex]), true);
                }
            }
        }
    }
    /// <summary>
    /// Named 32-bit weather constants with a uint base type.
    /// </summary>
    public enum WeatherHash : uint
    {
        CLEAR = 0x36A83D84,
        EXTRASUNNY = 0x97AA0A79,
        CLOUDS = 0x30FDAF5C,
        OVERCAST = 0xBB898D2D,
        RAIN = 0x54A69840,
        CLEARING = 0x6DB1A50D,
        THUNDER = 0xB677829F,
        SMOG = 0x10DCF4B5,
        FOGGY = 0xAE737644,
        XMAS = 0xAAC9C895,
        SNOWLIGHT = 0x23FB812B,
        BLIZZARD = 0x27EA2814
    }
    /// <summary>
    /// Writes one WEAPON key per WeaponHash value, named after the enum, plus InHandsWeap for the
    /// weapon in hand. Only the in-memory settings change here.
    /// </summary>
    private void SaveWeaponSettings()
    {
        Ped player = Game.Player.Character;
        // The current weapon hash is stored so LoadWeaponSettings can select it again.
        SettingsData.SetValue("WEAPON", "InHandsWeap", Game.Player.Character.Weapons.Current.Hash);
        foreach (WeaponHash ownedGun in Enum.GetValues(typeof(WeaponHash)))
        {
            // The key is first cleared, then overwritten with the full value at the end of the
            // loop body.
            SettingsData.SetValue("WEAPON", ownedGun.ToString(), "");
            string weapinfos = "";
            if (player.Weapons.HasWeapon(ownedGun))
            {
                weapinfos += "True/";
                // An owned weapon starts as "True/ammo/tint/", for example "True/250/0/".
                weapinfos += player.Weapons[ownedGun].Ammo.ToString() + "/";
                weapinfos += ((int)player.Weapons[ownedGun].Tint).ToString() + "/";
                // Each possible component slot is checked against the ped. Only fitted components
                // are written, each followed by its tint index. For example, one fitted component
                // with tint 2 adds "COMP/2/".
                int maxComponents = player.Weapons[ownedGun].MaxComponents;
                for (int currentComponentsIndex = 0; currentComponentsIndex < maxComponents; currentComponentsIndex++)
                {
                    WeaponComponent currentComponent =
                        player.Weapons[ownedGun].GetComponent(currentComponentsIndex);
                    if (Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, player.Handle, (uint)ownedGun,
                            (uint)currentComponent))
                    {
                        // The component is written under its enum name, which LoadWeaponSettings
                        // parses back with Enum.Parse.
                        weapinfos += currentComponent.ToString() + "/";
                        int currentTint =
                            Function.Call<int>(Hash.GET_PED_WEAPON_COMPONENT_TINT_INDEX, player, (uint)ownedGun,
                                (uint)currentComponent);
                        weapinfos += currentTint.ToString() + "/";
                    }
                }
            }
            else
            {
                // A weapon not owned is written as "False/-1/-1/-1/". Load checks only the first
                // field, so the -1 values are never read.
                weapinfos += "False/";
                weapinfos += "-1/";
                weapinfos += "-1/";
                weapinfos += "-1/";
            }

            SettingsData.SetValue("WEAPON", ownedGun.ToString(), weapinfos);
        }
    }

    /// <summary>
    /// Rebuilds the arsenal from the WEAPON strings. Splitting "True/250/0/COMP/2/" gives six parts
    /// with a trailing "". Index 1 is the ammo and index 2 the weapon tint. From index 3 up to
    /// Length - 3, components and their tints alternate: each component, at an odd index, is
    /// fitted, and at each odd index from 5 the component two places back gets the tint one place
    /// back.
    /// </summary>
    internal void LoadWeaponSettings()
    {
        Ped player = Game.Player.Character;
        foreach (WeaponHash w in Enum.GetValues(typeof(WeaponHash)))
        {
            // A missing key gives "False", which splits to a single item, and the weapon is
            // skipped.
            string[] weaponInfos = SettingsData.GetValue("WEAPON", w.ToString(), "False").Split('/');
            // Any value other than "False" counts as owned. A weapon missing from the file falls
            // back to "False", so it is not given.
            if (weaponInfos[0] != "False")
            {
                // The weapon is given with 0 ammo and the count is then set exactly, so the ammo
                // matches the saved value.
                player.Weapons.Give(w, 0, false, true);
                // A non-numeric ammo or tint field makes int.Parse throw and stops the rest of the
                // loading.
                Function.Call(Hash.SET_PED_AMMO, player, (uint)w, int.Parse(weaponInfos[1]));
                player.Weapons[w].Tint = (WeaponTint)int.Parse(weaponInfos[2]);
                int length = weaponInfos.Length;
                for (int i = 0; i < length; i++)
                {
                    if (i >= 3 && i < length - 2 && i % 2 == 1)
                    {
                        player.Weapons[w].SetComponent((WeaponComponent)Enum.Parse(typeof(WeaponComponent), weaponInfos[i]),
                            true);
                    }

                    if (i >= 5 && i % 2 == 1)
                    {
                        WeaponComponent currentcomp =
                            (WeaponComponent)Enum.Parse(typeof(WeaponComponent), weaponInfos[i - 2]);
                        Function.Call(Hash.SET_PED_WEAPON_COMPONENT_TINT_INDEX, player.Handle, (uint)w, (uint)currentcomp,
                            int.Parse(weaponInfos[i - 1]));
                    }
                }

                // The weapon tint is applied again after the components are set.
                player.Weapons[w].Tint = (WeaponTint)int.Parse(weaponInfos[2]);
            }
        }

        // InHandsWeap is cast to uint for the native. A missing key falls back to the weapon
        // already in hand.
        Function.Call(Hash.SET_CURRENT_PED_WEAPON, player,
            (uint)SettingsData.GetValue("WEAPON", "InHandsWeap", player.Weapons.Current.Hash), true);
        // Delegated to SaveGameMenu after all weapons are given, so it covers the whole loaded
        // arsenal.
        SaveGameMenu.InfiniteAmmos();
    }

    /// <summary>
    /// Reads the ped's model, drawable and texture variations and props from the game and saves
    /// them. It loads filepath fresh, so any value set in memory and not yet saved is dropped.
    /// </summary>
    internal void SavePedInfos(string filepath = "scripts/SaveGame.ini")
    {
        // Replacing SettingsData discards unsaved changes; SaveGameSettings calls Save just before
        // calling this method for that reason.
        SettingsData = GTA.ScriptSettings.Load(filepath);

        // Player is refreshed because the character may have changed since the field was first
        // set.
        Player = Game.Player.Character;
        var currentModel = Player.Model;
        SettingsData.SetValue("PEDMODEL", "MODEL", currentModel);
        Player = Game.Player.Character;
        // Component ids 0 to 11 map by position to DrawableName, so "HEAD" holds component 0 and
        // "AUXILIARY PARTS FOR TORSO" holds 11.
        for (int i = 0; i < DrawableVariations.Length; i++)
        {
            DrawableVariations[i] = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, Player, i);
            SettingsData.SetValue("DRAWABLES", DrawableName[i], DrawableVariations[i]);
        }

        for (int i = 0; i < TextureVariations.Length; i++)
        {
            TextureVariations[i] =
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, Player, i);
            SettingsData.SetValue("DRAWABLES_TEXTURES", DrawableName[i], TextureVariations[i]);
        }

        // Slots 0 to 2 store game prop ids 0 to 2, and slots 3 and 4 store prop ids 6 and 7. Those
        // two are written again on every pass, so the value saved at i 3 and 4 comes from ids 6
        // and 7.
        for (int i = 0; i < PropsVariations.Length; i++)
        {
            PropsVariations[i] =
                Function.Call<int>(Hash.GET_PED_PROP_INDEX, Player, i);
            PropsVariations[3] =
                Function.Call<int>(Hash.GET_PED_PROP_INDEX, Player, 6);
            PropsVariations[4] =
                Function.Call<int>(Hash.GET_PED_PROP_INDEX, Player, 7);
            // Prop keys are saved under the PropsName spellings, such as "Hats".
            SettingsData.SetValue("Props", PropsName[i], PropsVariations[i]);
        }

        // Prop textures follow the same slot mapping as the props, with slots 3 and 4 from ids 6
        // and 7.
        for (int i = 0; i < PropsTextureVariations.Length; i++)
        {
            PropsTextureVariations[i] =
                Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, Player, i);
            PropsTextureVariations[3] =
                Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, Player, 6);
            PropsTextureVariations[4] =
                Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, Player, 7);
            SettingsData.SetValue("PropsTextures", PropsName[i], PropsTextureVariations[i]);
        }

        {
            // Save writes to disk before the reload, so the reload from the fixed path sees these
            // values.
            SettingsData.Save();
            SettingsData = GTA.ScriptSettings.Load($@"scripts/SaveGame.ini");
        }
    }

    /// <summary>
    /// Component names, whose index is the component id passed to the ped variation natives in both
    /// save and load.
    /// </summary>
    private readonly string[] DrawableName = new[]
    {
        "HEAD", "BEARD", "HAIR", "TORSO", "LEGS", "HANDS", "FOOT", "SCARFS/NECK ACCESSORIES", "ACCESSORIES 1",
        "ACCESSORIES 2", "DECALS", "AUXILIARY PARTS FOR TORSO"
    };

    /// <summary>
    /// Scratch buffers for the current game values in SavePedInfos; their lengths must match
    /// DrawableName.
    /// </summary>
    private int[] DrawableVariations = new int[12];
    private int[] TextureVariations = new int[12];
    /// <summary>
    /// Values read back from the file by StartUpModel, indexed like DrawableName.
    /// </summary>
    private int[] SavedDrawableVariations = new int[12];
    private int[] SavedTextureVariations = new int[12];

    /// <summary>
    /// Prop slot names. Slots 0 to 2 are game prop ids 0 to 2, and slots 3 and 4 are ids 6 and 7.
    /// </summary>
    private readonly string[] PropsName = new[]
    {
        "Hats", "Glasses", "EarPieces", "Watches", "Bangles"
    };

    private int[] PropsVariations = new int[5];
    private int[] PropsTextureVariations = new int[5];

    private int[] SavedPropsVariations = new int[5];
    private int[] SavedPropsTextureVariations = new int[5];

    /// <summary>
    /// Face feature names, whose index is the feature id passed to SET_PED_FACE_FEATURE.
    /// </summary>
    private readonly string[] FeaturesNames = new[]
    {
        "NoseWidth", "NosePeak", "NoseLength", "NoseBoneCurveness", "NoseTip", "NoseBoneTwist",
        "EyebrowUpDown", "EyebrowLeftRight", "CheekBones", "CheekSidewaysBoneSize", "CheekBoneWidth",
        "EyeOpening", "LipThickness", "JawBoneWidth", "JawBoneShape", "ChinBoneUpDown",
        "ChinBoneLength", "ChinBoneShape", "ChinHole", "NeckThickness"
    };

    /// <summary>
    /// Cached player ped, set when the script is constructed and reassigned before use in most
    /// methods.
    /// </summary>
    private GTA.Ped Player = Game.Player.Character;

    /// <summary>
    /// Head overlay names, whose index is the overlay id passed to SET_PED_HEAD_OVERLAY and its
    /// tint native.
    /// </summary>
    private readonly string[] PedHeadOverlaysParts =
    {
        "Blemishes", "FacialHair", "Eyebrows", "Ageing", "Makeup", "Blush",
        "Complexion", "SunDamage", "Lipstick", "MolesFreckles", "ChestHair",
        "BodyBlemishes", "AddBodyBlemishes"
    };

    /// <summary>
    /// Performs a full save, with steps whose order matters. Time, weather and position are saved
    /// to disk first, because SavePedInfos reloads the file. Vehicle and weapon values then go onto
    /// the reloaded object and are saved at the end.
    /// </summary>
    internal void SaveGameSettings()
    {
        // Starts from the file on disk so keys that this method does not touch are kept.
        SettingsData = ScriptSettings.Load($@"scripts//SaveGame.ini");
        SettingsData.SetValue("Game_Time", "Year", World.CurrentDate.Year);
        SettingsData.SetValue("Game_Time", "MONTH", World.CurrentDate.Month);
        SettingsData.SetValue("Game_Time", "DAY_OF_MONTH", World.CurrentDate.Day);
        SettingsData.SetValue("Game_Time", "Hour", World.CurrentDate.Hour);
        SettingsData.SetValue("Game_Time", "Minute", World.CurrentDate.Minute);
        SettingsData.SetValue("Game_Time", "Second", World.CurrentDate.Second);
        // The weather is stored as its World.Weather name. LoadGameSettings maps four of those
        // names through weatherTypeNames.
        SettingsData.SetValue("Game_Time", "Weather", World.Weather);

        Player = Game.Player.Character;

        // Coordinates are formatted in the current culture, so the decimal separator may be a
        // comma, as in the defaults.
        string posx = Player.Position.X.ToString();
        string posy = Player.Position.Y.ToString();
        string posz = Player.Position.Z.ToString();
        string heading = Player.Heading.ToString();
        SettingsData.SetValue("POSITION", "pos_x", posx);
        SettingsData.SetValue("POSITION", "pos_y", posy);
        SettingsData.SetValue("POSITION", "pos_z", posz);
        SettingsData.SetValue("POSITION", "heading", heading);
        // Without this Save, SavePedInfos would reload the file and lose the time and position
        // values set above.
        SettingsData.Save();
        // This call replaces SettingsData; the vehicle and weapon writes below go onto the object
        // it leaves behind.
        SavePedInfos($"scripts/SaveGame.ini");
        SaveVehSettings();
        SaveWeaponSettings();
        // The second Save writes the vehicle and weapon values.
        SettingsData.Save();
        GTA.UI.Notify("Game Saved Successfully");
    }

    /// <summary>
    /// Restores the clock, weather and position. It then restores either a custom outfit or the
    /// saved model, appearance, tattoos and weapons, and last the vehicle.
    /// </summary>
    private void LoadGameSettings()
    {
        Player = Game.Player.Character;

        SettingsData = ScriptSettings.Load($@"scripts//SaveGame.ini");

        // The file stores the month as 1 to 12, as DateTime gives it, and the native gets one
        // less. For example, a saved 12 is passed as 11.
        Function.Call(Hash.SET_CLOCK_DATE, SettingsData.GetValue("GAME_TIME", "DAY_OF_MONTH", 0),
            SettingsData.GetValue("Game_time", "MONTH", 0) - 1,
            SettingsData.GetValue("GAME_TIME", "YEAR", 2014));

        Function.Call(Hash.SET_CLOCK_TIME, SettingsData.GetValue("GAME_TIME", "HOUR", 0),
            SettingsData.GetValue("GAME_TIME", "MINUTE", 0),
            SettingsData.GetValue("GAME_TIME", "SECOND", 0));

        // The file holds World.Weather names; the game knows four of them under other names.
        string weather = SettingsData.GetValue("GAME_TIME", "WEATHER", "Clouds");
        // For example, "Raining" becomes "RAIN", while "Clear" has no entry and is passed as it
        // is.
        Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, weatherTypeNames.TryGetValue(weather, out string weatherType) ? weatherType : weather);

        // The saved Z is lowered by 1 unit before the player is placed.
        Player.Position = new Vector3(SettingsData.GetValue("POSITION", "POS_X", 0f),
            SettingsData.GetValue("POSITION", "POS_Y", 0f), SettingsData.GetValue("POSITION", "POS_Z", 0f) - 1);
        Player.Heading = SettingsData.GetValue("POSITION", "HEADING", 0f);


        // With LLP false the outfit comes from a named file under SaveGameMenu.CustomOutfitPath,
        // and weapons are not restored in that branch.
        if (SettingsData.GetValue("Misc", "LLP", true) != true)
        {
            // The file name is the CustomPed value plus ".ini", with "NewOutfit" when the key is
            // missing.
            SaveGameMenu.LoadPed(SaveGameMenu.CustomOutfitPath + SettingsData.GetValue("Misc", "CustomPed", "NewOutfit") + ".ini");
        }
        else
        {
            // The model and appearance are applied before the tattoo overlays and weapons, which
            // then act on the final ped.
            StartUpModel($"scripts/SaveGame.ini");
            TattooMenu.CreateOverlayItems();
            TattooMenu.UpdateOverlay();
            LoadWeaponSettings();
        }

        // Waits half a second before the vehicle is rebuilt and the player is seated in it.
        Wait(500);
        LoadVehSettings();
    }

    /// <summary>
    /// Applies the saved ped model when it differs from the current one, then the drawables,
    /// textures and props. For the two models checked below it also applies head blend, face
    /// features, hair and eye color and head overlays.
    /// </summary>
    internal void StartUpModel(string filepath = "scripts/SaveGame.ini")
    {
        SettingsData = GTA.ScriptSettings.Load(filepath);
        // The model is swapped only for a living, existing ped whose model is valid and loaded.
        if (Game.Player.Character.Exists() && !Game.Player.Character.IsDead &&
            Game.Player.Character.Model.IsValid && Game.Player.Character.Model.IsLoaded)
        {
            
            // The fallback hash is used as text and parsed the same way as a saved value.
            string savedModel = SettingsData.GetValue("PEDMODEL", "MODEL", "0x9B22DBAF");

            
            // Compares text forms, so the model changes only when the saved text differs from the
            // current model's string form.
            if (savedModel != Game.Player.Character.Model.ToString())
            {
                
                // Parses the hex text as for vehicles: an optional "0x" prefix, with the bits kept
                // in the cast to int. Text that is not hexadecimal throws.
                pedModel = new Model((int)Convert.ToUInt32(savedModel, 16));
                // Waits up to 1500 ms. The checks below skip ChangeModel if loading did not finish
                // in that time.
                pedModel.Request(1500);
                if (pedModel.IsLoaded && pedModel.IsInCdImage && pedModel.IsValid)
                {
                    Game.Player.ChangeModel(pedModel);
                }
            }
        }

        // Player is fetched again so the calls below target the character as it is after any model
        // change.
        Player = Game.Player.Character;
        // Missing drawable or texture keys fall back to 0. The last argument 0 is the palette.
        for (int i = 0; i < DrawableName.Length; i++)
        {
            SavedDrawableVariations[i] = SettingsData.GetValue("Drawables", DrawableName[i], 0);
            SavedTextureVariations[i] = SettingsData.GetValue("Drawables_Textures", DrawableName[i], 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Player, i, SavedDrawableVariations[i],
                SavedTextureVariations[i], 0);
        }

        for (int i = 0; i < PropsName.Length; i++)
        {
            // Each prop slot is cleared before it is set, so a slot saved as -1 ends up empty and
            // not left as it was.
            Function.Call(Hash.CLEAR_PED_PROP, Player, i);
            SavedPropsVariations[i] = SettingsData.GetValue("Props", PropsName[i], 0);
            SavedPropsTextureVariations[i] = SettingsData.GetValue("PropsTextures", PropsName[i], 0);
            Function.Call(Hash.SET_PED_PROP_INDEX, Player, i, SavedPropsVariations[i], SavedPropsTextureVariations[i],
                0);
        }

        // Slots 3 and 4 go back to game prop ids 6 and 7, matching SavePedInfos, and are cleared
        // first like the others. The loop above also applied them to ids 3 and 4.
        Function.Call(Hash.CLEAR_PED_PROP, Player, 6);
        Function.Call(Hash.CLEAR_PED_PROP, Player, 7);
        Function.Call(Hash.SET_PED_PROP_INDEX, Player, 6, SavedPropsVariations[3], SavedPropsTextureVariations[3],
            0);
        Function.Call(Hash.SET_PED_PROP_INDEX, Player, 7, SavedPropsVariations[4], SavedPropsTextureVariations[4],
            0);
        // Head blend, face and overlay data apply only to the two models named by these hash
        // strings.
        if (Game.Player.Character.Model.ToString() == "0x9C9EFFD8" ||
            Game.Player.Character.Model.ToString() == "0x705E61F2")
        {
            // Blend ids and mix values come from PEDFACEBLEND; missing keys give 0 and false.
            Function.Call(Hash.SET_PED_HEAD_BLEND_DATA, Player,
                SettingsData.GetValue("PedFaceBlend", "ShapeFather", 0),
                SettingsData.GetValue("PedFaceBlend", "ShapeMother", 0),
                SettingsData.GetValue("PedFaceBlend", "ShapeOverride", 0),
                SettingsData.GetValue("PedFaceBlend", "ToneFather", 0),
                SettingsData.GetValue("PedFaceBlend", "ToneMother", 0),
                SettingsData.GetValue("PedFaceBlend", "ToneOverride", 0),
                SettingsData.GetValue("PedFaceBlend", "ShapeMix", 0f),
                SettingsData.GetValue("PedFaceBlend", "ToneMix", 0f),
                SettingsData.GetValue("PedFaceBlend", "Override", 0f),
                SettingsData.GetValue("PedFaceBlend", "IsP", false)
            );
            // Feature id is the index into FeaturesNames, and the values are read as floats with 0
            // as the fallback.
            for (int featureId = 0; featureId < FeaturesNames.Length; featureId++)
            {
                Function.Call(Hash.SET_PED_FACE_FEATURE, Game.Player.Character, featureId,
                    SettingsData.GetValue("PedFace", FeaturesNames[featureId], 0f));
            }

            Function.Call(Hash.SET_PED_HAIR_TINT, Player, SettingsData.GetValue("PEDHAIRCOLOR", "COLOR1", 0),
                SettingsData.GetValue("PEDHAIRCOLOR", "COLOR2", 0));
            Function.Call(Hash.SET_PED_EYE_COLOR, Player, SettingsData.GetValue("PEDEYECOLOR", "EYECOLOR", 0));
            // Each overlay gets its saved index and opacity. A missing opacity gives 0f, which
            // hides the overlay.
            for (int overlayId = 0; overlayId < PedHeadOverlaysParts.Length; overlayId++)
            {
                Function.Call(Hash.SET_PED_HEAD_OVERLAY, Player, overlayId,
                    SettingsData.GetValue("PEDHEADOVERLAYPARTS", PedHeadOverlaysParts[overlayId], 0),
                    SettingsData.GetValue("OVERLAYSOPACITY", PedHeadOverlaysParts[overlayId], 0f));
                // Eyebrows, chest hair and facial hair use tint type 1 with one color. Makeup,
                // blush and lipstick use type 2 with a primary and a secondary color. Other
                // overlays get no tint.
                if (PedHeadOverlaysParts[overlayId] == "Eyebrows")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 1,
                        SettingsData.GetValue("OVERLAYSCOL1", "EYEBROWS", 0), 0);
                }
                else if (PedHeadOverlaysParts[overlayId] == "ChestHair")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 1,
                        SettingsData.GetValue("OVERLAYSCOL1", "CHESTHAIR", 0), 0);
                }
                else if (PedHeadOverlaysParts[overlayId] == "FacialHair")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 1,
                        SettingsData.GetValue("OVERLAYSCOL1", "FacialHair", 0), 0);
                }
                else if (PedHeadOverlaysParts[overlayId] == "Makeup")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 2,
                        SettingsData.GetValue("OVERLAYSCOL1", "MAKEUP", 0),
                        SettingsData.GetValue("OVERLAYSCOL2", "MAKEUP", 0));
                }
                else if (PedHeadOverlaysParts[overlayId] == "Blush")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 2,
                        SettingsData.GetValue("OVERLAYSCOL1", "Blush", 0),
                        SettingsData.GetValue("OVERLAYSCOL2", "Blush", 0));
                }
                else if (PedHeadOverlaysParts[overlayId] == "Lipstick")
                {
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_TINT, Player, overlayId, 2,
                        SettingsData.GetValue("OVERLAYSCOL1", "LIPSTICK", 0),
                        SettingsData.GetValue("OVERLAYSCOL2", "LIPSTICK", 0));
                }
            }
        }

        // Reloads the default file, so SettingsData ends up on the default file even when filepath
        // pointed elsewhere.
        SettingsData = GTA.ScriptSettings.Load($"scripts/SaveGame.ini");
    }

    /// <summary>
    /// The saved state is restored once, on the first tick after loading where the player exists,
    /// is alive and has a loaded model. Saves then repeat every IN_SECONDS, and only after the
    /// restore. Because lastSaveTime starts at its default value, the first save happens on
    /// the tick after the restore.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        // Nothing runs during loading screens.
        if (Game.IsLoading) return;
        if (!Initialised && Game.Player.Character.Exists() && Game.Player.Character.IsAlive &&
            Game.Player.Character.Model.IsValid && Game.Player.Character.Model.IsLoaded)
        {
            LoadGameSettings();
            Initialised = true;
        }

        // The interval falls back to 10 seconds when SAVING_INTERVAL is missing. For example, with
        // IN_SECONDS 300 and 200 ms ticks, about 1500 ticks pass between saves.
        if (Initialised && (DateTime.Now - lastSaveTime).TotalSeconds >=
            SettingsData.GetValue("SAVING_INTERVAL", "IN_SECONDS", 10))
        {
            // The timestamp is set before saving, so the interval is measured from the start of
            // each save.
            lastSaveTime = DateTime.Now;
            SaveGameSettings();
        }
    }

    /// <summary>
    /// Shows a help message with the game's text-command sequence: begin with the "STRING" format,
    /// add the text, then display it. The three calls must run in this order.
    /// </summary>
    internal static void DisplayHelpTextThisFrame(string text)
    {
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        // Arguments are 0, 0, 1 and -1: no looping, with a sound and the default duration.
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 1, -1);
    }

    /// <summary>
    /// Starts at DateTime.MinValue, so the first interval check after the restore always passes.
    /// </summary>
    private DateTime lastSaveTime;
    /// <summary>
    /// Becomes true after LoadGameSettings has run once. Saving waits for it, so a save never
    /// overwrites the file before its contents have been restored.
    /// </summary>
    private bool Initialised;
}
