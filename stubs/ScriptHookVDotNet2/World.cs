// Stand-in for the game world behind ScriptHookVDotNet's v2 API (GTA namespace): not the real game.
// It keeps the state the scripts read back, prints what a player would see to standard output and
// logs what the game is told to natives.log in the game folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using GTA.Math;

namespace GTA
{
    /// <summary>The host's side of the world: frames, pressed controls, waypoint, keyboard and log.</summary>
    internal static class GameState
    {
        internal static int Frame;
        internal static Control? Pressed;
        internal static int PressedFrame = -1;
        internal static Vector3? Waypoint;
        internal static bool KeyboardOpen;
        internal static int KeyboardState;
        internal static string KeyboardResult;
        internal static string HelpText;
        internal static string ShownHelp;
        internal static DateTime HelpShownAt;
        internal static int NextHandle = 1;
        internal static readonly Dictionary<int, Entity> Entities = new Dictionary<int, Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        private static StreamWriter log;

        internal static void Log(string line)
        {
            if (log == null) log = new StreamWriter("natives.log", false) { AutoFlush = true };
            log.WriteLine(line);
        }

        internal static string Text(object value)
            => value is float f ? f.ToString(CultureInfo.InvariantCulture) : value is string s ? "\"" + s + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static uint Joaat(string name)
        {
            uint h = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                h += c; h += h << 10; h ^= h >> 6;
            }
            h += h << 3; h ^= h >> 11; h += h << 15;
            return h;
        }
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();
        /// <summary>
        /// Fixed at false in this stub; in ScriptHookVDotNet it reports whether the game is still
        /// loading.
        /// </summary>
        public static bool IsLoading => false;
        public static bool IsWaypointActive => GameState.Waypoint.HasValue;

        public static bool IsControlJustPressed(int index, Control control)
            => GameState.Pressed == control && GameState.PressedFrame == GameState.Frame;

        /// <summary>
        /// Both disable methods have empty bodies here, so no control is ever blocked; in
        /// ScriptHookVDotNet they stop the control from acting for the current frame.
        /// </summary>
        public static void DisableControlThisFrame(int index, Control control) { }
        public static void DisableAllControlsThisFrame(int index) { }
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped(new Model("player_one"));
        /// <summary>
        /// Fixed at false here, while ScriptHookVDotNet asks the game whether the player is aiming.
        /// </summary>
        public bool IsAiming => false;

        /// <summary>
        /// Returns true every time and swaps the model at once; in ScriptHookVDotNet the call loads
        /// the model first and returns false when it cannot.
        /// </summary>
        public bool ChangeModel(Model model)
        {
            Character.Model = model;
            Character.ResetClothes();
            GameState.Log($"Player.ChangeModel {model}");
            return true;
        }
    }

    public static class UI
    {
        public static void Notify(string message) => Console.WriteLine("Notification: " + message);
    }

    public struct Model
    {
        public Model(int hash) { Hash = hash; }
        public Model(string name) : this((int)GameState.Joaat(name)) { }

        public int Hash { get; }
        // Any model loads here.
        public bool IsValid => true;
        public bool IsInCdImage => true;
        public bool IsLoaded => true;
        public bool Request(int timeout) => true;

        public static implicit operator Model(string name) => new Model(name);
        public static bool operator ==(Model left, Model right) => left.Hash == right.Hash;
        public static bool operator !=(Model left, Model right) => left.Hash != right.Hash;
        public override bool Equals(object obj) => obj is Model m && m.Hash == Hash;
        public override int GetHashCode() => Hash;
        public override string ToString() => "0x" + ((uint)Hash).ToString("X8");
    }

    public abstract class Entity
    {
        private Vector3 position;
        private float heading;
        private bool deleted;

        protected Entity(Model model)
        {
            Model = model;
            Handle = GameState.NextHandle++;
            GameState.Entities[Handle] = this;
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        /// <summary>
        /// Fixed at false, so every entity here counts as alive; ScriptHookVDotNet reads the
        /// entity's death state from the game.
        /// </summary>
        public bool IsDead => false;
        public bool IsAlive => !IsDead;
        public bool Exists() => !deleted;

        public virtual Vector3 Position
        {
            get => position;
            set { position = value; GameState.Log($"{this}.Position = {value}"); }
        }

        public float Heading
        {
            get => heading;
            set { heading = value; GameState.Log($"{this}.Heading = {GameState.Text(value)}"); }
        }

        public void Delete()
        {
            deleted = true;
            GameState.Entities.Remove(Handle);
            GameState.Log($"{this}.Delete");
        }

        public override string ToString() => GetType().Name + " " + Handle;
    }

    public enum VehicleSeat { Driver = -1 }

    public sealed class Ped : Entity
    {
        internal readonly int[] Drawables = new int[12];
        internal readonly int[] Textures = new int[12];
        internal readonly int[] Props = new int[8];
        internal readonly int[] PropTextures = new int[8];

        internal Ped(Model model) : base(model)
        {
            Weapons = new WeaponCollection(this);
            ResetClothes();
        }

        internal void ResetClothes()
        {
            Array.Clear(Drawables, 0, 12);
            Array.Clear(Textures, 0, 12);
            for (int i = 0; i < 8; i++) Props[i] = PropTextures[i] = -1;
        }

        public WeaponCollection Weapons { get; }
        public Vehicle CurrentVehicle { get; private set; }
        public bool IsInVehicle() => CurrentVehicle != null && CurrentVehicle.Exists();

        public override Vector3 Position
        {
            get => IsInVehicle() ? CurrentVehicle.Position : base.Position;
            set { CurrentVehicle = null; base.Position = value; }
        }

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            GameState.Log($"{this}.SetIntoVehicle {vehicle} {seat}");
        }
    }

    public enum VehicleColor { MetallicBlack = 0, MetallicSilver = 4, MetallicWhite = 111, DefaultAlloyColor = 156 }
    public enum VehicleWheelType { Muscle = 1, SUV = 3 }
    public enum VehicleToggleMod { Turbo = 18, TireSmoke = 20, XenonHeadlights = 22 }

    /// <summary>Mod types, in the order of Main.modCategories.</summary>
    public enum VehicleMod
    {
        Spoilers, FrontBumper, RearBumper, SideSkirt, Exhaust, Frame, Grille, Hood, Fender, RightFender,
        Roof, Engine, Brakes, Transmission, Horns, Suspension, Armor, FrontWheels = 23, BackWheels,
        PlateHolder, VanityPlates, TrimDesign, Ornaments, Dashboard, DialDesign, DoorSpeakers, Seats,
        SteeringWheels, ColumnShifterLevers, Plaques, Speakers, Trunk, Hydraulics, EngineBlock, AirFilter,
        Struts, ArchCover, Aerials, Trim, Tank, Windows, Livery = 48
    }

    public sealed class Vehicle : Entity
    {
        internal readonly Dictionary<int, int> Mods = new Dictionary<int, int>();
        internal readonly HashSet<int> Toggles = new HashSet<int>();
        internal readonly bool[] Neons = new bool[4];
        internal readonly bool[] Extras = new bool[20];
        internal int XenonColor = 255;

        internal Vehicle(Model model) : base(model) { }

        // A vehicle here has extras 1 to 4 and three liveries.
        public bool ExtraExists(int extra) => extra >= 1 && extra <= 4;
        public bool IsExtraOn(int extra) => ExtraExists(extra) && Extras[extra];
        public void ToggleExtra(int extra, bool on)
        {
            if (ExtraExists(extra)) Extras[extra] = on;
            GameState.Log($"{this}.ToggleExtra {extra} {on}");
        }

        /// <summary>
        /// Gives the model hash in hex here, where ScriptHookVDotNet gives the game's display name
        /// for the model.
        /// </summary>
        public string DisplayName => Model.ToString();
        public int GetMod(VehicleMod mod) => Mods.TryGetValue((int)mod, out int index) ? index : -1;
        /// <summary>
        /// Empty in this stub; in ScriptHookVDotNet it sets the vehicle's mod kit.
        /// </summary>
        public void InstallModKit() { }
        public bool IsToggleModOn(VehicleToggleMod mod) => Toggles.Contains((int)mod);
        public void ToggleMod(VehicleToggleMod mod, bool on)
        {
            if (on) Toggles.Add((int)mod); else Toggles.Remove((int)mod);
            GameState.Log($"{this}.ToggleMod {mod} {on}");
        }

        public int LiveryCount => 3;
        private int livery = -1;
        public int Livery { get => livery; set { livery = value; GameState.Log($"{this}.Livery = {value}"); } }
        public VehicleWheelType WheelType { get; set; } = VehicleWheelType.SUV;
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor TrimColor { get; set; }
        public VehicleColor DashboardColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public Color CustomPrimaryColor { get; internal set; } = Color.FromArgb(255, 0, 0, 0);
        public Color CustomSecondaryColor { get; internal set; } = Color.FromArgb(255, 0, 0, 0);
        public Color TireSmokeColor { get; internal set; } = Color.FromArgb(255, 255, 255, 255);
        public Color NeonLightsColor { get; internal set; } = Color.FromArgb(255, 255, 0, 255);
    }

    public enum BlipSprite { }
    public enum BlipColor { }

    public sealed class Blip
    {
        private static int next = 1;
        private readonly int id = next++;
        private Vector3 position;
        private BlipSprite sprite;
        private BlipColor color;
        private bool isShortRange;
        private string name;

        internal Blip(Vector3 position) { this.position = position; }

        private void Log(string what) => GameState.Log($"{this}.{what}");

        public Vector3 Position { get => position; set { position = value; Log($"Position = {value}"); } }
        public BlipSprite Sprite { get => sprite; set { sprite = value; Log($"Sprite = {(int)value}"); } }
        public BlipColor Color { get => color; set { color = value; Log($"Color = {(int)value}"); } }
        public bool IsShortRange { get => isShortRange; set { isShortRange = value; Log($"IsShortRange = {value}"); } }
        public string Name { get => name; set { name = value; Log($"Name = \"{value}\""); } }

        public void Remove()
        {
            GameState.Blips.Remove(this);
            Log("Remove");
        }

        public override string ToString() => "Blip " + id;
    }

    public enum Weather
    {
        Unknown = -1, ExtraSunny, Clear, Clouds, Smog, Foggy, Overcast, Raining, ThunderStorm, Clearing, Neutral,
        Snowing, Blizzard, Snowlight, Christmas, Halloween
    }
    public enum MarkerType { }

    public static class World
    {
        private static readonly List<Vehicle> vehicles = new List<Vehicle>();

        public static DateTime CurrentDate { get; internal set; } = new DateTime(2014, 1, 1, 12, 0, 0);
        // The game's weather type names, in the order of the Weather members, and the current one.
        internal static readonly string[] WeatherTypes =
        {
            "EXTRASUNNY", "CLEAR", "CLOUDS", "SMOG", "FOGGY", "OVERCAST", "RAIN", "THUNDER", "CLEARING", "NEUTRAL",
            "SNOW", "BLIZZARD", "SNOWLIGHT", "XMAS", "HALLOWEEN"
        };
        internal static string WeatherType = "CLEAR";

        public static Weather Weather => (Weather)Array.IndexOf(WeatherTypes, WeatherType);

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            var vehicle = new Vehicle(model);
            vehicles.Add(vehicle);
            GameState.Log($"World.CreateVehicle {model} {position}");
            vehicle.Position = position;
            return vehicle;
        }

        /// <summary>
        /// Only vehicles made through CreateVehicle are searched, unlike ScriptHookVDotNet, which
        /// looks at the vehicles in the game world.
        /// </summary>
        public static Vehicle[] GetNearbyVehicles(Ped ped, float radius)
            => vehicles.Where(v => v.Exists() && v.Position.DistanceTo(ped.Position) <= radius).ToArray();

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip(position);
            GameState.Blips.Add(blip);
            GameState.Log($"World.CreateBlip {position} -> {blip}");
            return blip;
        }

        public static Blip[] GetActiveBlips() => GameState.Blips.ToArray();

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color,
            bool bobUpAndDown, bool faceCamera, int unk, bool rotate, string textueDict, string textureName, bool drawOnEnt)
            => GameState.Log($"World.DrawMarker {(int)type} {pos} rot {rot} scale {scale} {color} faceCamera {faceCamera}");
    }

    public enum CameraShake { Hand = 0 }

    public static class GameplayCamera
    {
        public static bool IsShaking { get; private set; }

        public static void Shake(CameraShake shakeType, float amplitude)
        {
            IsShaking = true;
            GameState.Log($"GameplayCamera.Shake {shakeType} {GameState.Text(amplitude)}");
        }

        public static void StopShaking()
        {
            IsShaking = false;
            GameState.Log("GameplayCamera.StopShaking");
        }
    }

    public enum Control
    {
        Phone = 27, Context = 51, FrontendDown = 187, FrontendUp = 188, FrontendLeft = 189, FrontendRight = 190,
        FrontendAccept = 201, FrontendCancel = 202
    }
}
