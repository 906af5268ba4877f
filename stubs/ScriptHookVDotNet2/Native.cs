// Stand-in for ScriptHookVDotNet's v2 native calls (GTA.Native): not the real library. Every call is
// logged to natives.log; the natives that set or read state the scripts read back act on the world
// stand-in, every other native is logged only.
using System;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public class InputArgument
    {
        internal object Value;

        internal InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Blip value) => new InputArgument(value);

        public override string ToString() => GameState.Text(Value);
    }

    public sealed class OutputArgument : InputArgument
    {
        public OutputArgument() : base(null) { }

        /// <summary>
        /// Only GET_GROUND_Z_FOR_3D_COORD writes an output in this stub; after any other native the
        /// value stays null and GetResult gives default(T), where the game's natives fill their
        /// outputs.
        /// </summary>
        public T GetResult<T>() => Value == null ? default(T) : (T)Convert.ChangeType(Value, typeof(T));

        public override string ToString() => "out";
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Run(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Run(hash, arguments);
            if (result == null) return default(T);
            return result is T value ? value : (T)Convert.ChangeType(result, typeof(T));
        }

        private static object Run(Hash hash, InputArgument[] args)
        {
            GameState.Log(hash + (args.Length == 0 ? "" : " " + string.Join(" ", args.Select(a => a.ToString()))));
            int Int(int i) => Convert.ToInt32(args[i].Value);
            uint UInt(int i) => args[i].Value is int n ? (uint)n : Convert.ToUInt32(args[i].Value);
            float Float(int i) => Convert.ToSingle(args[i].Value);
            Entity Ent(int i) => args[i].Value as Entity ?? GameState.Entities[Int(i)];
            Ped P() => (Ped)Ent(0);
            Vehicle V() => (Vehicle)Ent(0);
            Color Rgb() => Color.FromArgb(255, Int(1), Int(2), Int(3));
            Weapon W() => P().Weapons[(WeaponHash)UInt(1)];

            switch (hash)
            {
                case Hash.GET_HASH_KEY: return GameState.Joaat((string)args[0].Value);
                case Hash.SET_CLOCK_DATE:
                    World.CurrentDate = new DateTime(Int(2), 1, 1).AddMonths(Int(1)).AddDays(Int(0) - 1) + World.CurrentDate.TimeOfDay;
                    break;
                case Hash.SET_CLOCK_TIME: World.CurrentDate = World.CurrentDate.Date + new TimeSpan(Int(0), Int(1), Int(2)); break;
                case Hash.SET_WEATHER_TYPE_NOW_PERSIST:
                    // The game takes its own weather type names, in any case, and ignores any other name.
                    string type = ((string)args[0].Value).ToUpperInvariant();
                    if (World.WeatherTypes.Contains(type)) World.WeatherType = type;
                    break;

                case Hash.SET_PED_COMPONENT_VARIATION: P().Drawables[Int(1)] = Int(2); P().Textures[Int(1)] = Int(3); break;
                case Hash.GET_PED_DRAWABLE_VARIATION: return P().Drawables[Int(1)];
                case Hash.GET_PED_TEXTURE_VARIATION: return P().Textures[Int(1)];
                // A prop is removed only by CLEAR_PED_PROP: setting drawable -1 leaves the slot as it is.
                case Hash.SET_PED_PROP_INDEX:
                    if (Int(2) >= 0) { P().Props[Int(1)] = Int(2); P().PropTextures[Int(1)] = Int(3); }
                    break;
                case Hash.CLEAR_PED_PROP: P().Props[Int(1)] = P().PropTextures[Int(1)] = -1; break;
                case Hash.GET_PED_PROP_INDEX: return P().Props[Int(1)];
                case Hash.GET_PED_PROP_TEXTURE_INDEX: return P().PropTextures[Int(1)];
                // Every slot has three drawables; drawable n has n + 2 textures.
                case Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS:
                case Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS: return 3;
                case Hash.GET_NUMBER_OF_PED_TEXTURE_VARIATIONS:
                case Hash.GET_NUMBER_OF_PED_PROP_TEXTURE_VARIATIONS: return Int(2) < 0 ? 0 : Int(2) + 2;

                case Hash.SET_PED_AMMO: W().Ammo = Int(2); break;
                case Hash.SET_CURRENT_PED_WEAPON:
                    if (P().Weapons.HasWeapon((WeaponHash)UInt(1))) P().Weapons.CurrentHash = (WeaponHash)UInt(1);
                    break;
                case Hash.HAS_PED_GOT_WEAPON_COMPONENT:
                    return P().Weapons.HasWeapon((WeaponHash)UInt(1)) && W().Components.Contains(UInt(2));
                case Hash.GET_PED_WEAPON_COMPONENT_TINT_INDEX: return W().ComponentTints.TryGetValue(UInt(2), out int tint) ? tint : 0;
                case Hash.SET_PED_WEAPON_COMPONENT_TINT_INDEX: W().ComponentTints[UInt(2)] = Int(3); break;

                case Hash.SET_VEHICLE_MOD: V().Mods[Int(1)] = Int(2); break;
                case Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR: V().CustomPrimaryColor = Rgb(); break;
                case Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR: V().CustomSecondaryColor = Rgb(); break;
                case Hash.SET_VEHICLE_TYRE_SMOKE_COLOR: V().TireSmokeColor = Rgb(); break;
                case Hash.SET_VEHICLE_NEON_COLOUR: V().NeonLightsColor = Rgb(); break;
                case Hash.SET_VEHICLE_NEON_LIGHT_ENABLED: V().Neons[Int(1)] = (bool)args[2].Value; break;
                case Hash.GET_VEHICLE_NEON_LIGHT_ENABLED: return V().Neons[Int(1)];
                case Hash.SET_VEHICLE_XENON_LIGHTS_COLOR: V().XenonColor = Int(1); break;
                case Hash.GET_VEHICLE_XENON_LIGHTS_COLOR: return V().XenonColor;

                case Hash.GET_WAYPOINT_BLIP_ENUM_ID: return 8;
                case Hash.GET_FIRST_BLIP_INFO_ID:
                    // Only the waypoint exists as a blip here: any other sprite gives null, and
                    // each call makes a new Blip object rather than returning the game's blip
                    // handle.
                    return Int(0) == 8 && GameState.Waypoint.HasValue ? new Blip(GameState.Waypoint.Value) : null;
                case Hash.GET_BLIP_INFO_ID_COORD: return ((Blip)args[0].Value)?.Position ?? Vector3.Zero;
                case Hash.GET_GROUND_Z_FOR_3D_COORD:
                    // The ground is known only under the waypoint, and found once the probe is at or above it.
                    if (GameState.Waypoint is Vector3 ground && ground.DistanceTo2D(new Vector3(Float(0), Float(1), 0f)) < 1f && Float(2) >= ground.Z)
                    {
                        args[3].Value = ground.Z;
                        return true;
                    }
                    return false;

                case Hash.DISPLAY_ONSCREEN_KEYBOARD:
                    GameState.KeyboardOpen = true;
                    GameState.KeyboardState = 0;
                    // The length limit is only printed: the host's "type" command hands over text
                    // of any length, while the game's keyboard stops at the limit.
                    Console.WriteLine($"Keyboard: {args[3].Value} (up to {args[7].Value} characters)");
                    break;
                case Hash.UPDATE_ONSCREEN_KEYBOARD: return GameState.KeyboardState;
                case Hash.GET_ONSCREEN_KEYBOARD_RESULT: return GameState.KeyboardResult;

                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME: GameState.HelpText = (string)args[0].Value; break;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    // Help text lasts one frame: it is printed when it appears or changes.
                    if (GameState.HelpText != GameState.ShownHelp || DateTime.Now - GameState.HelpShownAt > TimeSpan.FromMilliseconds(250))
                        Console.WriteLine("Help: " + GameState.HelpText);
                    GameState.ShownHelp = GameState.HelpText;
                    GameState.HelpShownAt = DateTime.Now;
                    break;
            }
            return null;
        }
    }

    /// <summary>The natives that the scripts call.</summary>
    public enum Hash : ulong
    {
        /// <summary>
        /// Members take their place in this list as their value, not the native hashes that
        /// ScriptHookVDotNet uses, so the numbers mean nothing outside this stub.
        /// </summary>
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, BEGIN_TEXT_COMMAND_DISPLAY_HELP, CLEAR_PED_DECORATIONS,
        CLEAR_PED_PROP, DISABLE_INTERIOR, DISPLAY_ONSCREEN_KEYBOARD, END_TEXT_COMMAND_DISPLAY_HELP,
        GET_BLIP_INFO_ID_COORD, GET_FIRST_BLIP_INFO_ID, GET_GROUND_Z_FOR_3D_COORD, GET_HASH_KEY,
        GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS,
        GET_NUMBER_OF_PED_PROP_TEXTURE_VARIATIONS, GET_NUMBER_OF_PED_TEXTURE_VARIATIONS,
        GET_ONSCREEN_KEYBOARD_RESULT, GET_PED_DRAWABLE_VARIATION, GET_PED_PROP_INDEX, GET_PED_PROP_TEXTURE_INDEX,
        GET_PED_TEXTURE_VARIATION, GET_PED_WEAPON_COMPONENT_TINT_INDEX, GET_VEHICLE_NEON_LIGHT_ENABLED,
        GET_VEHICLE_XENON_LIGHTS_COLOR, GET_WAYPOINT_BLIP_ENUM_ID, HAS_PED_GOT_WEAPON_COMPONENT,
        PIN_INTERIOR_IN_MEMORY, REFRESH_INTERIOR, REQUEST_IPL, SET_CLOCK_DATE, SET_CLOCK_TIME,
        SET_CURRENT_PED_WEAPON, SET_GAMEPLAY_CAM_RELATIVE_HEADING, SET_INTERIOR_ACTIVE, SET_PED_AMMO,
        SET_PED_COMPONENT_VARIATION, SET_PED_EYE_COLOR, SET_PED_FACE_FEATURE, SET_PED_HAIR_TINT,
        SET_PED_HEAD_BLEND_DATA, SET_PED_HEAD_OVERLAY, SET_PED_HEAD_OVERLAY_COLOR, SET_PED_HEAD_OVERLAY_TINT,
        SET_PED_PROP_INDEX, SET_PED_WEAPON_COMPONENT_TINT_INDEX, SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
        SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, SET_VEHICLE_MOD, SET_VEHICLE_NEON_COLOUR,
        SET_VEHICLE_NEON_LIGHT_ENABLED, SET_VEHICLE_TYRE_SMOKE_COLOR, SET_VEHICLE_XENON_LIGHTS_COLOR,
        SET_WEATHER_TYPE_NOW_PERSIST, UNPIN_INTERIOR, UPDATE_ONSCREEN_KEYBOARD, _CLEAR_PED_FACIAL_DECORATIONS,
        _SET_PED_DECORATION, _SET_PED_FACIAL_DECORATION
    }
}
