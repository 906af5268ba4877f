// Stand-in for the weapons of ScriptHookVDotNet's v2 API: not the real library. Every weapon here
// takes every WeaponComponent member.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    /// <summary>
    /// Has no members here, unlike ScriptHookVDotNet's list of tints; Tint below only stores the
    /// value.
    /// </summary>
    public enum WeaponTint { }

    public enum WeaponComponent : uint
    {
        PistolClip02 = 3978713628u,
        AtPiFlsh = 899381934u,
        AtPiSupp02 = 1709866683u
    }

    public sealed class Weapon
    {
        private bool infiniteAmmo;
        internal readonly HashSet<uint> Components = new HashSet<uint>();
        internal readonly Dictionary<uint, int> ComponentTints = new Dictionary<uint, int>();

        internal Weapon(WeaponHash hash) { Hash = hash; }

        public WeaponHash Hash { get; }
        public int Ammo { get; set; }
        public WeaponTint Tint { get; set; }

        public bool InfiniteAmmo
        {
            get => infiniteAmmo;
            set { infiniteAmmo = value; GameState.Log($"Weapon {Hash}.InfiniteAmmo = {value}"); }
        }

        /// <summary>
        /// Counts the three WeaponComponent members for any weapon, where ScriptHookVDotNet counts
        /// the components that weapon's model takes; GetComponent indexes the same member list.
        /// </summary>
        public int MaxComponents => Enum.GetValues(typeof(WeaponComponent)).Length;
        public WeaponComponent GetComponent(int index) => (WeaponComponent)Enum.GetValues(typeof(WeaponComponent)).GetValue(index);

        /// <summary>
        /// Only records the component in Components, which HAS_PED_GOT_WEAPON_COMPONENT reads; no
        /// native is called or logged, unlike the library, which gives or removes the component on
        /// the ped.
        /// </summary>
        public void SetComponent(WeaponComponent component, bool on)
        {
            if (on) Components.Add((uint)component); else Components.Remove((uint)component);
        }
    }

    public sealed class WeaponCollection
    {
        private readonly Ped owner;
        private readonly Dictionary<WeaponHash, Weapon> weapons = new Dictionary<WeaponHash, Weapon>();
        /// <summary>
        /// Unarmed is owned from the start and any other weapon only once Give adds it, since
        /// HasWeapon asks no native.
        /// </summary>
        private readonly HashSet<WeaponHash> owned = new HashSet<WeaponHash> { WeaponHash.Unarmed };
        internal WeaponHash CurrentHash = WeaponHash.Unarmed;

        internal WeaponCollection(Ped owner) { this.owner = owner; }

        public Weapon this[WeaponHash hash]
        {
            get
            {
                if (!weapons.TryGetValue(hash, out Weapon weapon)) weapons[hash] = weapon = new Weapon(hash);
                return weapon;
            }
        }

        public Weapon Current => this[CurrentHash];
        public bool HasWeapon(WeaponHash hash) => owned.Contains(hash);

        /// <summary>
        /// isAmmoLoaded is ignored in this stub.
        /// </summary>
        public Weapon Give(WeaponHash hash, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            owned.Add(hash);
            this[hash].Ammo += ammoCount;
            if (equipNow) CurrentHash = hash;
            GameState.Log($"{owner}.Weapons.Give {hash} {ammoCount}");
            return this[hash];
        }
    }

    /// <summary>The weapons named in Main.defaultValues' WEAPON section, each the hash of its name.</summary>
    public enum WeaponHash : uint
    {
        SnowballLauncher = 2807464486u,
        CombatShotgun = 94989220u,
        SniperRifle = 100416529u,
        FireExtinguisher = 101631238u,
        CompactGrenadeLauncher = 1980066947u,
        Snowball = 126349499u,
        VintagePistol = 137902532u,
        CombatPDW = 171789620u,
        HeavySniperMk2 = 1429927647u,
        HeavySniper = 205991906u,
        SweeperShotgun = 2642900064u,
        MicroSMG = 324215364u,
        TacticalSMG = 951184880u,
        FertilizerCan = 406929569u,
        Wrench = 419712736u,
        Pistol = 453432689u,
        WM29Pistol = 802198701u,
        HackingDevice = 485882440u,
        PumpShotgun = 487013001u,
        APPistol = 584646201u,
        Ball = 600439132u,
        Molotov = 615608432u,
        CeramicPistol = 727643628u,
        SMG = 736523883u,
        StickyBomb = 741814745u,
        PetrolCan = 883325847u,
        StunGun = 911657153u,
        StoneHatchet = 23285809u,
        AssaultrifleMk2 = 1187116551u,
        HeavyShotgun = 984333226u,
        Minigun = 1119849093u,
        GolfClub = 1141786504u,
        StunGunMultiplayer = 2626337445u,
        UnholyHellbringer = 1747754245u,
        FlareGun = 1198879012u,
        Flare = 1233104067u,
        GrenadeLauncherSmoke = 4019100879u,
        Hammer = 1317494643u,
        PumpShotgunMk2 = 2493075491u,
        PericoPistol = 1792218062u,
        CombatPistol = 1593441988u,
        Gusenberg = 1627465347u,
        CompactRifle = 1649403952u,
        HomingLauncher = 1672152130u,
        CandyCane = 1703483498u,
        Nightstick = 1737195953u,
        MarksmanRifleMk2 = 1258730815u,
        Railgun = 1834241177u,
        PrecisionRifle = 1853742572u,
        BattleRifle = 1924557585u,
        SawnOffShotgun = 2017895192u,
        SMGMk2 = 166524245u,
        BullpupRifle = 2132975508u,
        Firework = 2138347493u,
        CombatMG = 2144741730u,
        CarbineRifle = 2210333304u,
        Crowbar = 2227010557u,
        BullpupRifleMk2 = 3180012931u,
        SNSPistolMk2 = 2618056520u,
        Flashlight = 2343591895u,
        NavyRevolver = 2441047180u,
        Dagger = 2460120199u,
        Grenade = 2481070269u,
        PoolCue = 2484171525u,
        Bat = 2508868239u,
        SpecialCarbineMk2 = 1937170182u,
        DoubleActionRevolver = 1146382990u,
        Pistol50 = 2578377531u,
        Knife = 2578778090u,
        MG = 2634544996u,
        MilitaryRifle = 2636060646u,
        BullpupShotgun = 2640438543u,
        BZGas = 2694266206u,
        Unarmed = 2725352035u,
        GrenadeLauncher = 2726580491u,
        NightVision = 2451311726u,
        Musket = 2828843422u,
        ProximityMine = 986082911u,
        AdvancedRifle = 2937143193u,
        UpNAtomizer = 1897832070u,
        RPG = 2982836145u,
        Widowmaker = 2012782945u,
        PipeBomb = 3125143736u,
        HazardousJerryCan = 4213712286u,
        MiniSMG = 3173288789u,
        SNSPistol = 3218215474u,
        PistolMk2 = 813335661u,
        AssaultRifle = 3220176749u,
        SpecialCarbine = 3231910285u,
        Revolver = 3249783761u,
        MarksmanRifle = 3342088282u,
        HeavyRifle = 3347935668u,
        RevolverMk2 = 3681206384u,
        BattleAxe = 3441901897u,
        ServiceCarbine = 872155819u,
        HeavyPistol = 3523564046u,
        KnuckleDuster = 1744261162u,
        MachinePistol = 3675956304u,
        CompactEMPLauncher = 1742997194u,
        MetalDetector = 3684886537u,
        CombatMGMk2 = 3855169088u,
        MarksmanPistol = 3696079510u,
        Machete = 3713923289u,
        SwitchBlade = 3756226112u,
        AssaultShotgun = 3800352039u,
        DoubleBarrelShotgun = 2786451280u,
        AssaultSMG = 4024951519u,
        AcidPackage = 4159824478u,
        Hatchet = 4191993645u,
        Bottle = 4192643659u,
        CarbineRifleMk2 = 1085370391u,
        Parachute = 4098644451u,
        SmokeGrenade = 4256991824u,
        RailgunXmas3 = 910841274u
    }
}
