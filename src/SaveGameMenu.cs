/*
 * Builds a NativeUI menu tree for a ScriptHookVDotNet script that edits the player ped (face
 * features, head blend, overlays, eye and hair colours, clothing components, props, tattoos, saved
 * outfits), custom map blips, teleport markers and a few misc options, and it writes every change
 * to ini files under scripts/. The constructor builds each submenu in turn and attaches its
 * handlers. Most handlers write to SettingsData or to a per-item ini and apply the change to the
 * game at once. OnTick resyncs the outfit, blip and marker lists with the files on disk, drives
 * the open menus, polls the on-screen keyboard, applies camera shake, and draws markers and runs
 * their teleport. Nearly all state is static and shared, so a keyboard request must set
 * IsWaitingForInput, InputActionType, FileToRename, FileToRenamePath and currentTextMenu together
 * before OnTick reads them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;
using Newtonsoft.Json;
using static SaveGameMenu;

/// <summary>
/// Menus, list items and lookup tables are static fields, so the static helpers (UpdateBlips,
/// UpdateMarkers, LoadPed, UpdateComps) and the many lambdas can reach them without an instance;
/// the instance only owns the tick and key handlers and a few misc items.
/// </summary>
public class SaveGameMenu : Script
{
    #region Variables

    // Scripts settings
    public static ScriptSettings SettingsData;
    /// <summary>
    /// Each of these points at the ini file last loaded for the selected outfit, blip or marker.
    /// Handlers often reload them from disk right before writing, so a value held here can be older
    /// than the file.
    /// </summary>
    public static ScriptSettings CustomPedData;
    public static ScriptSettings CustomBlipData;
    public static ScriptSettings CustomMarkerData;

    // Main Menu
    internal static MenuPool _menuPool;
    /// <summary>
    /// Root of the tree; OnKeyDown opens it when no remembered menu exists, and every other menu
    /// hangs below it through AddSubMenu.
    /// </summary>
    internal static UIMenu _mainMenu;

    // Sub Menus
    #region Player Menus
    internal static UIMenu _ps;
    /// <summary>
    /// Filled by UpdatePedFaceFeatures, UpdatePedFaceBlendDatas and UpdatePedFaceOverlayParts; the
    /// position of an item in these menus is passed to the game as the feature or overlay index.
    /// </summary>
    internal static UIMenu _ps_PedFaceFeature;
    internal static UIMenu _ps_PedFaceBlend;
    internal static UIMenu _ps_FaceOverlays;
    #region Tattoos Menus
    /// <summary>
    /// Each zone menu under _ps_TAD_Tattoos forwards its checkbox changes to OnOverlayChange with a
    /// fixed zone name; the zone menus get their checkbox items from TattooMenu.CreateOverlayItems.
    /// </summary>
    internal static UIMenu _ps_TattoosAndDecals;
    internal static UIMenu _ps_TAD_Tattoos;
    internal static UIMenu _ps_TAD_HairDecals;
    internal static UIMenu _ps_TAD_Torso;
    internal static UIMenu _ps_TAD_Head;
    internal static UIMenu _ps_TAD_L_Arm;
    internal static UIMenu _ps_TAD_R_Arm;
    internal static UIMenu _ps_TAD_L_Leg;
    internal static UIMenu _ps_TAD_R_Leg;
    internal static UIMenu _ps_TAD_Neck;
    internal static UIMenu _ps_TAD_Back;

    // Misc Additonnal Menus
    internal static UIMenu _comp;
    #endregion
    /// <summary>
    /// Parent of one submenu per propName entry, built by DoOutfitProps.
    /// </summary>
    internal static UIMenu _prop;
    #endregion
    /// <summary>
    /// Blip editor; CustomBlipList holds blip file names without the .ini extension, and its
    /// selected entry picks currentBlip and CustomBlipData.
    /// </summary>
    internal static UIMenu _bs;
    internal static UIMenuListItem CustomBlipList;
    /// <summary>
    /// Shared so the blip list handler can reset its tick state when another blip is selected.
    /// </summary>
    internal static UIMenuCheckboxItem BlipIsShort;
    /// <summary>
    /// Marker editor; CustomMarkerList holds marker file names and decides which file
    /// CustomMarkerData points at.
    /// </summary>
    internal static UIMenu _ms;
    internal static UIMenuListItem CustomMarkerList;

    // Misc
    private UIMenu _misc;
    /// <summary>
    /// Misc items; their handlers live in DoShakeCam and OnCheckboxChange.
    /// </summary>
    private UIMenuItem _saveGame;
    private UIMenuCheckboxItem _infiniteAmmos;
    private UIMenuCheckboxItem _teleportWaypoint;
    /// <summary>
    /// The list value equals its index (0, 1, 2), and that number is the stored shake mode.
    /// </summary>
    private UIMenuListItem _shakecam;

    /// <summary>
    /// InputWindowOpen and IsWaitingForInput are set together when a keyboard opens and cleared
    /// together in OnTick.
    /// </summary>
    internal static bool InputWindowOpen = false;
    /// <summary>
    /// The menu hidden while the on-screen keyboard is up; OnTick sets it visible again once input
    /// is confirmed or cancelled.
    /// </summary>
    internal static UIMenu currentTextMenu = null;
    /// <summary>
    /// Name (no extension) and folder of the ini the keyboard result applies to; RenameFile joins
    /// them as path + name + ".ini".
    /// </summary>
    internal static string FileToRename = null;
    internal static string FileToRenamePath = null;

    internal static bool IsWaitingForInput = false; // waiting for user input
    internal static string InputText = null; // the text to change
    internal static string InputActionType = null; // what to do with text (rename, text, ipl)

    /// <summary>
    /// Tracked only by OnKeyDown, so a key-toggle can reopen the menu recorded when it last closed.
    /// </summary>
    private UIMenu _currentlyVisibleMenu = null;
    private UIMenu _previousMenu = null;
    /// <summary>
    /// Shake mode read each tick: 0 off, 1 always when not aiming, 2 only in a vehicle when not
    /// aiming.
    /// </summary>
    private int _shakecamID;
    #endregion


    /// <summary>
    /// Builds every menu once, in an order where later builders depend on data made by earlier
    /// ones, then hooks Tick and KeyDown.
    /// </summary>
    public SaveGameMenu()
    {
        // Loaded first because nearly every builder below reads its initial values from
        // SettingsData.
        SettingsData = ScriptSettings.Load(@"scripts//SaveGame.ini");


        // The pool owns every menu so ProcessMenus and IsAnyMenuOpen in OnTick cover all of them.
        _menuPool = new MenuPool();
        _mainMenu = new UIMenu("Save Game Settings", "");
        _menuPool.Add(_mainMenu);
        #region Player Menu
        _ps = _menuPool.AddSubMenu(_mainMenu, "Player Settings", "");
        // Must run before the three Update* calls below: it fills pedFaceFeatures,
        // pedFaceBlendDatas and pedFaceOverlayParts, which those methods enumerate.
        ReloadPedValues();
        _ps_PedFaceFeature = _menuPool.AddSubMenu(_ps, "Ped Face Features", "");
        // Each Update* fills the submenu created on the line above it, so the submenu must exist
        // first.
        UpdatePedFaceFeatures();
        _ps_PedFaceBlend = _menuPool.AddSubMenu(_ps, "Ped Face Blend", "");
        UpdatePedFaceBlendDatas();
        _ps_FaceOverlays = _menuPool.AddSubMenu(_ps, "Face Overlays", "");
        UpdatePedFaceOverlayParts();
        // Adds Eye color and Hair Color 1/2 list items directly to _ps, after the face submenus.
        DoEyeAndHairColors();
        #endregion
        // Both are empty here; DoBlips and DoMarkers fill them at the end of the constructor.
        _bs = _menuPool.AddSubMenu(_mainMenu, "Blips Settings", "");
        _ms = _menuPool.AddSubMenu(_mainMenu, "Marker Settings", "");
        _misc = _menuPool.AddSubMenu(_mainMenu, "Misc options", "");
        _saveGame = new UIMenuItem("Save Game");
        _misc.AddItem(_saveGame);
        // Initial checked states come from the Misc section; OnCheckboxChange writes them back.
        _infiniteAmmos = new UIMenuCheckboxItem("Infinite Ammos (not in clip)", SettingsData.GetValue<bool>("Misc", "InfiniteAmmos", false));
        _misc.AddItem(_infiniteAmmos);
        _teleportWaypoint = new UIMenuCheckboxItem("Teleport to Waypoint", SettingsData.GetValue<bool>("Misc", "TeleportWayPoint", false));
        _misc.AddItem(_teleportWaypoint);
        #region Tattoos
        // Submenu entries are added in call order, so Tattoos and Decals appears in _ps before
        // Components and Props.
        _ps_TattoosAndDecals = _menuPool.AddSubMenu(_ps, "Tattoos and Decals");

        // Both read drawable counts from the player ped as it is now, so the list lengths match
        // the model loaded at script start.
        DoOutfitComps();
        DoOutfitProps();
        _ps_TAD_Tattoos = _menuPool.AddSubMenu(_ps_TattoosAndDecals, "Tattoos");
        _ps_TAD_Torso = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Torso Zone");
        _ps_TAD_Head = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Head Zone");
        _ps_TAD_L_Arm = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Left Arm");
        _ps_TAD_R_Arm = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Right Arm");
        _ps_TAD_L_Leg = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Left Leg");
        _ps_TAD_R_Leg = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Right Leg");
        _ps_TAD_Neck = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Neck Zone");
        _ps_TAD_Back = _menuPool.AddSubMenu(_ps_TAD_Tattoos, "Back Zone");
        // Hair decals sit one level deeper than tattoos: Tattoos and Decals > Hair Decals > Head
        // Zone.
        _ps_TAD_HairDecals = _menuPool.AddSubMenu(_menuPool.AddSubMenu(_ps_TattoosAndDecals, "Hair Decals"), "Head Zone");

        // One handler serves both menus; it tells the checkboxes apart by item identity, which
        // also covers LoadLastPed added later by DoCustomOutfit.
        _ps.OnCheckboxChange += OnCheckboxChange;
        _misc.OnCheckboxChange += OnCheckboxChange;

        // Each zone lambda passes type 0, so the toggle is stored in the TATTOOS section under the
        // zone name.
        _ps_TAD_Back.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_BACK", selectedTattoo, checked_, 0);
        _ps_TAD_Torso.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_TORSO", selectedTattoo, checked_, 0);
        _ps_TAD_Neck.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_NECK", selectedTattoo, checked_, 0);
        _ps_TAD_Head.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_HEAD", selectedTattoo, checked_, 0);
        _ps_TAD_L_Arm.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_LEFT_ARM", selectedTattoo, checked_, 0);
        _ps_TAD_R_Arm.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_RIGHT_ARM", selectedTattoo, checked_, 0);
        _ps_TAD_L_Leg.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_LEFT_LEG", selectedTattoo, checked_, 0);
        _ps_TAD_R_Leg.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_RIGHT_LEG", selectedTattoo, checked_, 0);
        // Type 1 sends the toggle to the HAIRDECALS section, still keyed by ZONE_HEAD.
        _ps_TAD_HairDecals.OnCheckboxChange += (sender, selectedTattoo, checked_) => OnOverlayChange("ZONE_HEAD", selectedTattoo, checked_, 1);
        #endregion
        // Needs _misc and _saveGame, which exist by now, and adds Camera Shake to the end of the
        // Misc menu.
        DoShakeCam();
        DoCustomOutfit();
        // DoBlips and DoMarkers create CustomBlipList and CustomMarkerList, which OnTick and
        // RenameFile read, so they must run before the Tick hook below.
        DoBlips();
        DoMarkers();

        SettingsData = ScriptSettings.Load(@"scripts//SaveGame.ini");
        // Hooked last, so no tick or key press can reach a menu field that is still null.
        Tick += OnTick;
        KeyDown += OnKeyDown;

        // A short interval makes OnTick run very often, which the per-frame marker drawing and
        // control disabling need.
        Interval = 5;
    }

    #region Variables
    /// <summary>
    /// Folder scanned by GetAllPathFiles for outfit ini files.
    /// </summary>
    internal static string CustomOutfitPath = "scripts/SG/Outfits/";
    #endregion

    /// <summary>
    /// Builds one submenu per component, each with a Variation and a Texture list, then wires
    /// handlers that apply a choice to the player ped at once.
    /// </summary>
    internal static void DoOutfitComps()
    {
        _comp = _menuPool.AddSubMenu(_ps, "Components");
        // Loop index i is passed as the component id, so compName must stay in component-id order
        // (12 entries, ids 0 to 11).
        for (int i = 0; i < compName.Length; i++)
        {
            // A count of 5 gives drawables 0..4; -1 is then added as a last choice.
            int drawableCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, Game.Player.Character, i);
            List<dynamic> drawables = new List<dynamic>();
            foreach (int drawable in Enumerable.Range(0, drawableCount))
            {
                drawables.Add(drawable);
            }
            // The trailing -1 is an extra "none" entry after the real drawables.
            drawables.Add(-1);

            List<dynamic> textures = new List<dynamic>();
            // 27 placeholder textures (0..26) until a variation is picked; the variation handler
            // replaces this list with the real count.
            foreach (int texture in Enumerable.Range(0, 27))
            {
                textures.Add(texture);
            }

            UIMenuListItem MenuVarItem = new UIMenuListItem("Variation : ", drawables, 0);
            UIMenuListItem MenuTexItem = new UIMenuListItem("Texture : ", textures, 0);

            // The submenu label is the component name; the handlers find the component id through
            // list position, not the label.
            UIMenu compMenu = _menuPool.AddSubMenu(_comp, compName[i]);
            {
                // The three lists grow together, so index i in each refers to component i; the
                // handlers depend on that with IndexOf.
                _compMenus.Add(compMenu);
                _compMenuVariationItems.Add(MenuVarItem);
                _compMenuTextureItems.Add(MenuTexItem);
                // _compMenus[i] is the menu just added because the loop appends exactly one entry
                // per pass.
                _compMenus[i].AddItem(_compMenuVariationItems[i]);
                _compMenus[i].AddItem(_compMenuTextureItems[i]);
            }
        }
        foreach (UIMenuListItem MenuVarItem in _compMenuVariationItems) // For Variations
        {
            // Applies a new drawable and then rebuilds that component's texture list for it.
            MenuVarItem.OnListChanged += (sender, index) =>
            {
                // IndexOf on the captured item recovers the component id, since list position
                // equals id.
                int componentId = _compMenuVariationItems.IndexOf(MenuVarItem);
                // Reads the texture currently shown so the drawable change keeps the chosen
                // texture where possible.
                dynamic texture = _compMenuTextureItems[componentId].Items[_compMenuTextureItems[componentId].Index];
                // The list index is passed directly as the drawable id, since the entries start at
                // 0 and count up.
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, componentId, index, (int)texture, 0);
                // Texture count for the drawable just applied, e.g. 3 gives textures 0, 1, 2 plus
                // the trailing -1.
                int textureCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_TEXTURE_VARIATIONS, Game.Player.Character, componentId, index);
                List<dynamic> compTextures = new List<dynamic>();
                foreach (int textureId in Enumerable.Range(0, textureCount))
                {
                    compTextures.Add(textureId);
                }
                compTextures.Add(-1);
                // The texture list is replaced and reset to 0, so the shown texture no longer
                // matches the one applied one line above until the user picks again.
                _compMenuTextureItems[componentId].Items = compTextures;
                _compMenuTextureItems[componentId].Index = 0;
            };
        }

        foreach (UIMenuListItem MenuTexItem in _compMenuTextureItems) // For Textures
        {
            // Texture changes only re-apply the component with the current drawable; the lists are
            // not rebuilt.
            MenuTexItem.OnListChanged += (sender, index) =>
            {
                int componentId = _compMenuTextureItems.IndexOf(MenuTexItem);
                // The drawable value is read from the items rather than the index, so the -1 entry
                // passes -1.
                dynamic drawable = _compMenuVariationItems[componentId].Items[_compMenuVariationItems[componentId].Index];
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, componentId, (int)drawable, index, 0);
            };
        }
    }

   
    /// <summary>
    /// Re-reads every component of the live ped into the menus, used after an outfit load.
    /// </summary>
    internal static void UpdateComps()
    {
        for (int i = 0; i < compName.Length; i++)
        {
            // Same shape as in DoOutfitComps: 0..count-1 then -1.
            List<dynamic> drawables = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, Game.Player.Character, i))));
            drawables.Add(-1);
            _compMenuVariationItems[i].Items = drawables;
            // Position equals drawable id because the list starts at 0, so the ped's current
            // drawable can be used as the index.
            _compMenuVariationItems[i].Index = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, Game.Player.Character, i);
            // Texture count comes from the drawable value now selected, so it follows the line
            // above.
            List<dynamic> textures = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, Function.Call<int>(Hash.GET_NUMBER_OF_PED_TEXTURE_VARIATIONS, Game.Player.Character, i, (int)_compMenuVariationItems[i].Items[_compMenuVariationItems[i].Index]))));
            textures.Add(-1);

            _compMenuTextureItems[i].Items = textures;
            // As above, the texture id doubles as the index.
            _compMenuTextureItems[i].Index = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, Game.Player.Character, i);
        }
    }
    /// <summary>
    /// Builds one submenu per prop with the same Variation/Texture pattern as components, using a
    /// different prop slot for the last two entries.
    /// </summary>
    internal static void DoOutfitProps()
    {
        _prop = _menuPool.AddSubMenu(_ps, "Props");
        // Five prop entries; entries 0..2 use their own index as slot.
        for (int i = 0; i < propName.Length; i++)
        {
            int drawableCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS, Game.Player.Character, i);
            // Entry 3 queries slot 6 and entry 4 slot 7; entries 0, 1 and 2 keep the first call's
            // result.
            if (i > 2)
            {
                drawableCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS, Game.Player.Character, i + 3);
            }
            List<dynamic> drawables = new List<dynamic>();
            foreach (int drawable in Enumerable.Range(0, drawableCount))
            {
                drawables.Add(drawable);
            }
            // The trailing -1 is the choice that removes the prop (see the variation handler).
            drawables.Add(-1);

            List<dynamic> textures = new List<dynamic>();
            foreach (int texture in Enumerable.Range(0, 27))
            {
                textures.Add(texture);
            }

            UIMenuListItem MenuVarItem = new UIMenuListItem("Variation : ", drawables, 0);
            UIMenuListItem MenuTexItem = new UIMenuListItem("Texture : ", textures, 0);

            UIMenu propMenu = _menuPool.AddSubMenu(_prop, propName[i]);
            {
                // As with components, the three lists stay in step so index i means prop entry i.
                _propMenus.Add(propMenu);
                _propMenuVariationItems.Add(MenuVarItem);
                _propMenuTextureItems.Add(MenuTexItem);
                _propMenus[i].AddItem(_propMenuVariationItems[i]);
                _propMenus[i].AddItem(_propMenuTextureItems[i]);
            }
        }
        foreach (UIMenuListItem item in _propMenuVariationItems) // For Variations
        {
            // Applies the new prop drawable in its real slot, clears the prop on -1, and rebuilds
            // the texture list for the new drawable.
            item.OnListChanged += (sender, index) =>
            {
                // List position of the item is the prop entry number; propSlot starts equal and is
                // shifted below for the last two.
                int propIndex = _propMenuVariationItems.IndexOf(item);
                int propSlot = propIndex;
                dynamic texture = _propMenuTextureItems[propIndex].Items[_propMenuTextureItems[propIndex].Index];

                if (_propMenuVariationItems.IndexOf(item) > 2)
                {
                    propSlot = propIndex + 3; // watches and bangles sit in prop slots 6 and 7
                }

                // The drawable value comes from the item list, so choosing -1 passes -1 here
                // before the clear below.
                Function.Call(Hash.SET_PED_PROP_INDEX, Game.Player.Character, propSlot, (int)item.Items[item.Index], (int)texture, 0);

                // Compared as text because the list holds dynamic values; "-1" means no prop, so
                // the slot is cleared.
                if (item.Items[item.Index].ToString() == "-1")
                {
                    Function.Call(Hash.CLEAR_PED_PROP, Game.Player.Character, propSlot);
                }
                // Texture count for the new drawable in the shifted slot; the list index stands in
                // for the drawable id.
                int textureCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_TEXTURE_VARIATIONS, Game.Player.Character, propSlot, index);
                List<dynamic> compTextures = new List<dynamic>();
                foreach (int textureId in Enumerable.Range(0, textureCount))
                {
                    compTextures.Add(textureId);
                }
                compTextures.Add(-1);
                // New texture list replaces the placeholder and resets to the first texture.
                _propMenuTextureItems[propIndex].Items = compTextures;
                _propMenuTextureItems[propIndex].Index = 0;
            };
        }

        foreach (UIMenuListItem item in _propMenuTextureItems) // For Textures
        {
            // Texture changes re-apply the prop with the drawable value already shown, in the same
            // shifted slot.
            item.OnListChanged += (sender, index) =>
            {
                int propIndex = _propMenuTextureItems.IndexOf(item);
                int propSlot = propIndex;
                dynamic drawable = _propMenuVariationItems[propIndex].Items[_propMenuVariationItems[propIndex].Index];

                if (_propMenuTextureItems.IndexOf(item) > 2)
                {
                    propSlot = propIndex + 3;
                }

                Function.Call(Hash.SET_PED_PROP_INDEX, Game.Player.Character, propSlot, (int)drawable, index, 0);
            };
        }
    }

    // update props infos
    internal static void UpdateOutfitProps()
    {
        // Reads the live ped's props into the menus, using the same slot shift as DoOutfitProps.
        for (int i = 0; i < propName.Length; i++)
        {
            // Slot shift matching DoOutfitProps: entry i = 4 reads slot 7.
            int propSlot = i;

            if (i > 2)
            {
                propSlot = i + 3; // watches and bangles sit in prop slots 6 and 7
            }


            // Drawable choices for the slot, then -1 at the end as in the builder.
            List<dynamic> drawables = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS, Game.Player.Character, propSlot))));
            drawables.Add(-1);
            _propMenuVariationItems[i].Items = drawables;
            // GET_PED_PROP_INDEX gives the drawable id, used directly as the list index since the
            // list starts at 0.
            _propMenuVariationItems[i].Index = Function.Call<int>(Hash.GET_PED_PROP_INDEX, Game.Player.Character, propSlot);
            // Texture count for the drawable value at that index.
            int textureCount = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_TEXTURE_VARIATIONS, Game.Player.Character, propSlot, (int)_propMenuVariationItems[i].Items[_propMenuVariationItems[i].Index]);
            List<dynamic> textures = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, textureCount)));
            textures.Add(-1);
            _propMenuTextureItems[i].Items = textures;
            // Texture id of the worn prop, used as its index in the 0-based list.
            _propMenuTextureItems[i].Index = Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, Game.Player.Character, propSlot);
        }
    }

    #region Var
    /// <summary>
    /// Folder holding one ini per custom blip; file names are the blip names shown in
    /// CustomBlipList.
    /// </summary>
    internal static string CustomBlipsPath = "scripts/SG/Blips/";

    /// <summary>
    /// Reassigned by DoBlips and on every tick, then pushed into CustomBlipList when it differs.
    /// </summary>
    internal static List<dynamic> BlipList = new List<dynamic>(); // Blip List, get blips paths in scripts/SG/Blips

    /// <summary>
    /// UpdateBlips removes every game blip in here and rebuilds the list; Item2 is the file name
    /// used to match the selected list entry.
    /// </summary>
    internal static List<(Blip, string)> blips = new List<(Blip, string)>(); // a blip list to edit in real time while the menu is opend and things

    /// <summary>
    /// Item1 is the game blip that the sprite, colour, short-range and position handlers change
    /// directly; Item2 is its file name.
    /// </summary>
    internal static (Blip, string) currentBlip = (null, null); // current blip 

    /// <summary>
    /// Folder holding one ini per marker; file names are the marker names.
    /// </summary>
    internal static string CustomMarkersPath = "scripts/SG/Markers/";

    /// <summary>
    /// Reassigned on every tick and compared with CustomMarkerList.Items.
    /// </summary>
    internal static List<dynamic> MarkerList = new List<dynamic>(); // Marker List, get markers paths in scripts/SG/markers

    /// <summary>
    /// Rebuilt only by UpdateMarkers and read every tick by OnTick for drawing and teleport; the
    /// last seven fields sit in a nested tuple.
    /// </summary>
    internal static List<(string, Vector3, int, Vector3, int, int, bool, (bool, bool, Vector3, Vector3, Color, int, string))> markers = new List<(string MarkerName, Vector3 pos, int heading, Vector3 destpos, int destheading, int type, bool allowTP, (bool FaceCam, bool z, Vector3 rot, Vector3 scal, Color color, int IPL, string Text))>();
    // the marker List with (Name, pos, heading, destpos, destheading, Type, allowTP, (FaceCam, z, Vector3Rot, Vector3Scale, Color color, IPL, Text))

    internal static bool canUpdateTick = false;

    /// <summary>
    /// Each pair is an IPL name and an interior id; on teleport the pair whose id equals the
    /// marker's IPL value is requested and enabled, and every other pair is disabled.
    /// </summary>
    internal static List<(string, int)> customApa = new List<(string, int)>() { ("apa_v_mp_h_01_a", 227329), ("apa_v_mp_h_01_b", 227585), ("apa_v_mp_h_01_c", 227841), ("apa_v_mp_h_02_a", 228097), ("apa_v_mp_h_02_b", 228353), ("apa_v_mp_h_02_c", 228609), ("apa_v_mp_h_03_a", 228865), ("apa_v_mp_h_03_b", 229121), ("apa_v_mp_h_03_c", 229377), ("apa_v_mp_h_04_a", 229633), ("apa_v_mp_h_04_b", 229889), ("apa_v_mp_h_04_c", 230145), ("apa_v_mp_h_05_a", 230401), ("apa_v_mp_h_05_b", 230657), ("apa_v_mp_h_05_c", 230913), ("apa_v_mp_h_06_a", 231169), ("apa_v_mp_h_06_b", 231425), ("apa_v_mp_h_06_c", 231681), ("apa_v_mp_h_07_a", 231937), ("apa_v_mp_h_07_b", 232193), ("apa_v_mp_h_07_c", 232449), ("apa_v_mp_h_08_a", 232705), ("apa_v_mp_h_08_b", 232961), ("apa_v_mp_h_08_c", 233217) };

    #endregion

    /// <summary>
    /// Sets up the blip editor: loads the file list, creates game blips, picks the current blip and
    /// wires handlers that change the game blip and save its ini.
    /// </summary>
    private void DoBlips()
    {
        {
            // get all blips and init main Blip stuffs
            BlipList = GetAllPathFiles(CustomBlipsPath);
            // An empty or missing folder gets one example file so the list always has an entry to
            // select.
            if (BlipList.Count == 0)
            {
                Main.EnsureIniFileExists(CustomBlipsPath + "Blip Exemple.ini", false);
                BlipList = GetAllPathFiles(CustomBlipsPath);
            }
            CustomBlipList = new UIMenuListItem("Set Blip", BlipList, 0);
            // Creates the game blips first, because currentBlip is chosen from the rebuilt blips
            // list below.
            UpdateBlips();

            // Picks the blip whose file name equals the selected list entry; with index 0 that is
            // the first file found.
            foreach ((Blip, string) blip in blips)
            {
                if (blip.Item2 == (string)CustomBlipList.Items[CustomBlipList.Index])
                {
                    currentBlip = blip;
                }
            }

            // Loaded from the current blip's name; the sprite, colour and short-range items below
            // read their first values from it.
            CustomBlipData = ScriptSettings.Load(CustomBlipsPath + currentBlip.Item2 + ".ini");
        }

        UIMenuItem AddBlip = new UIMenuItem("Add new Blip");
        UIMenuItem SetBlipPos = new UIMenuItem("Set Blip Position", "update current blip position to character position");
        UIMenuItem RemoveBlip = new UIMenuItem("Remove current Blip");

        List<dynamic> sprites = new List<dynamic>();
        List<dynamic> listColors = new List<dynamic>();

        // One loop fills both lists: sprites 0..920 (921 entries) and colours 0..85 (86 entries),
        // so each index equals its value.
        for (int i = 0; i <= 920; i++)
        {
            if (i <= 85)
            {
                listColors.Add(i);
            }
            sprites.Add(i);
        }
        // get sprite ans colour list
        UIMenuListItem BlipSpriteList = new UIMenuListItem("Blip Sprite", sprites, CustomBlipData.GetValue<int>("INFOS", "Sprite", 0));
        // Because the lists start at 0, the stored number can be used directly as the start index.
        UIMenuListItem BlipColorList = new UIMenuListItem("Blip Color", listColors, CustomBlipData.GetValue<int>("INFOS", "Color", 0));

        // get if is short blip (appear on map when is near)
        BlipIsShort = new UIMenuCheckboxItem("Short Blip", CustomBlipData.GetValue<bool>("INFOS", "SHORT", false), "Check if you want the blip to only appear when is in minimap range");

        // Opens the on-screen keyboard; the rename is done later by OnTick through RenameFile.
        UIMenuItem SetBlipName = new UIMenuItem("Change Blip Name");


        // Items appear in this order in the Blips menu.
        _bs.AddItem(AddBlip);
        _bs.AddItem(CustomBlipList);
        _bs.AddItem(SetBlipName);
        _bs.AddItem(SetBlipPos);
        _bs.AddItem(BlipSpriteList);
        _bs.AddItem(BlipColorList);
        _bs.AddItem(BlipIsShort);
        _bs.AddItem(RemoveBlip);

        // On a new selection the game blips are rebuilt, then the matching blip and its file
        // become current and the sprite, colour and short items are set from it.
        CustomBlipList.OnListChanged += (sender, index) =>
        {
            UpdateBlips();
            foreach ((Blip, string) blip in blips)
            {
                if (blip.Item2 == (string)CustomBlipList.Items[CustomBlipList.Index])
                {
                    currentBlip = blip;
                    CustomBlipData = ScriptSettings.Load(CustomBlipsPath + currentBlip.Item2 + ".ini");
                    BlipSpriteList.Index = CustomBlipData.GetValue<int>("INFOS", "SPRITE", 0);
                    BlipColorList.Index = CustomBlipData.GetValue<int>("INFOS", "COLOR", 0);
                    BlipIsShort.Checked = CustomBlipData.GetValue<bool>("INFOS", "SHORT", true);
                }
            }
        };

        // Dispatches Blips menu selections by item identity.
        _bs.OnItemSelect += (sender, item, index) =>
        {
            if (item == SetBlipPos)
            {
                // Moves the live blip first, then stores the player position in POSITION so
                // UpdateBlips recreates it there.
                currentBlip.Item1.Position = Game.Player.Character.Position;
                Vector3 position = Game.Player.Character.Position;
                CustomBlipData.SetValue<float>("POSITION", "POS_X", position.X);
                CustomBlipData.SetValue<float>("POSITION", "POS_Y", position.Y);
                CustomBlipData.SetValue<float>("POSITION", "POS_Z", position.Z);
                CustomBlipData.Save();
            }
            else if (item == AddBlip)
            {
                // First free name: with Blip0 and Blip1 listed the loop stops at num = 2 and picks
                // Blip2.
                int num = 0;
                string text = "Blip" + num;
                while (CustomBlipList.Items.Contains("Blip" + num))
                {
                    num++;
                    text = "Blip" + num;
                }
                // Added to the list and as a file before UpdateBlips, which creates game blips
                // from the list items.
                CustomBlipList.Items.Add(text);
                Main.EnsureIniFileExists(CustomBlipsPath + text + ".ini", false);
                UpdateBlips();

                // The selection is not moved to the new entry; this reloads the controls for the
                // blip still selected.
                foreach ((Blip, string) blip in blips)
                {
                    if (blip.Item2 == (string)CustomBlipList.Items[CustomBlipList.Index])
                    {
                        currentBlip = blip;
                        CustomBlipData = ScriptSettings.Load(CustomBlipsPath + currentBlip.Item2 + ".ini");
                        BlipSpriteList.Index = CustomBlipData.GetValue<int>("INFOS", "SPRITE", 0);
                        BlipColorList.Index = CustomBlipData.GetValue<int>("INFOS", "COLOR", 0);
                        BlipIsShort.Checked = CustomBlipData.GetValue<bool>("INFOS", "SHORT", true);
                    }
                }
            }
            else if (item == RemoveBlip)
            {
                // At least one entry is kept, and the entry is dropped only when its file exists,
                // so the list and folder stay matched.
                if (CustomBlipList.Items.Count > 1)
                {
                    string text = CustomBlipsPath + CustomBlipList.Items[CustomBlipList.Index] + ".ini";
                    if (System.IO.File.Exists(text))
                    {
                        CustomBlipList.Items.RemoveAt(CustomBlipList.Index);
                        System.IO.File.Delete(text);
                    }
                }


                // The removed file's blip is gone after this rebuild, and currentBlip moves to
                // whatever entry is now selected.
                UpdateBlips();

                foreach ((Blip, string) blip in blips)
                {
                    if (blip.Item2 == (string)CustomBlipList.Items[CustomBlipList.Index])
                    {
                        currentBlip = blip;
                    }
                }
            }
            else if (item == SetBlipName)
            {
                // InputWindowOpen stops a second keyboard from opening while one is shown. OnTick
                // polls the keyboard and clears the flag. Names are limited to 30 characters.
                if (!InputWindowOpen)
                {
                    // The keyboard is prefilled with the current name, at most 30 characters.
                    Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, false, "FMMC_KEY_TIP8", "", CustomBlipList.Items[CustomBlipList.Index].ToString(), "", "", "", 30);
                    InputWindowOpen = true;
                    IsWaitingForInput = true;
                    currentTextMenu = _bs;
                    FileToRename = (string)CustomBlipList.Items[CustomBlipList.Index];
                    FileToRenamePath = SaveGameMenu.CustomBlipsPath;
                    InputActionType = "Name";
                    // Makes the next tick rebuild markers; set here too, as with every keyboard
                    // request.
                    canUpdateTick = true;
                }
            }
        };

        // Sets the sprite on the live blip, saves it, and reapplies the colour read from the file.
        BlipSpriteList.OnListChanged += (sender, index) =>
        {
            currentBlip.Item1.Sprite = (BlipSprite)index;
            CustomBlipData = ScriptSettings.Load(CustomBlipsPath + currentBlip.Item2 + ".ini");
            CustomBlipData.SetValue<int>("INFOS", "SPRITE", index);
            currentBlip.Item1.Color = (BlipColor)CustomBlipData.GetValue<int>("INFOS", "COLOR", 0);
            CustomBlipData.Save();

        };

        // The index equals the colour id because the list is 0..85.
        BlipColorList.OnListChanged += (sender, index) =>
        {
            currentBlip.Item1.Color = (BlipColor)index;
            CustomBlipData = ScriptSettings.Load(CustomBlipsPath + currentBlip.Item2 + ".ini");
            CustomBlipData.SetValue<int>("INFOS", "COLOR", index);
            CustomBlipData.Save();
        };

        // Blip Short is the only checkbox in the Blips menu, so every change here is taken as the
        // short-range flag of the current blip.
        _bs.OnCheckboxChange += (sender, BlipIsShort, _checked) =>
        {
            currentBlip.Item1.IsShortRange = _checked;
            CustomBlipData.SetValue<bool>("INFOS", "SHORT", _checked);
            CustomBlipData.Save();
        };
    }

    /// <summary>
    /// Adds the outfit controls to _ps: load-last-ped flag, create, save, select/load, rename and
    /// delete; outfits are ini files in CustomOutfitPath.
    /// </summary>
    private void DoCustomOutfit()
    {

        // Initial state from Misc/LLP, default true; OnCheckboxChange stores changes.
        LoadLastPed = new UIMenuCheckboxItem("Load last ped", SettingsData.GetValue<bool>("Misc", "LLP", true));
        {
            UIMenuItem SavePedAs = new UIMenuItem("Save outfit as :");
            // File names without extension; the folder gets a default outfit file when empty.
            PedList = GetAllPathFiles(CustomOutfitPath);

            if (PedList.Count == 0)
            {
                Main.EnsureIniFileExists(CustomOutfitPath + "Default Outfit.ini", false);
                PedList = GetAllPathFiles(CustomOutfitPath);
            }
            CustomPedList = new UIMenuListItem("Load outfit", PedList, 0);
            // Selects the entry named in Misc/CustomPed, the name the list handler writes on each
            // change.
            CustomPedList.Index = CustomPedList.Items.IndexOf(SettingsData.GetValue("Misc", "CustomPed", "NewOutfit"));
            UIMenuItem CreateNewOutfit = new UIMenuItem("Create New Outfit");
            UIMenuItem ChangeOutfitName = new UIMenuItem("Change Outfit Name");
            UIMenuItem DeleteOutfit = new UIMenuItem("Delete Current Outfit");

            // Items appear in this order in Player Settings.
            _ps.AddItem(LoadLastPed);
            _ps.AddItem(CreateNewOutfit);
            _ps.AddItem(SavePedAs);
            _ps.AddItem(CustomPedList);
            _ps.AddItem(ChangeOutfitName);
            _ps.AddItem(DeleteOutfit);

            // Changing the list only stores the chosen name in Misc/CustomPed; loading happens
            // when the list item itself is selected.
            CustomPedList.OnListChanged += (sender, index) =>
            {
                SettingsData = ScriptSettings.Load(@"scripts/SaveGame.ini");
                SettingsData.SetValue("Misc", "CustomPed", CustomPedList.Items[index].ToString());
                SettingsData.Save();
            };

            // Save and load both build the path from Misc/CustomPed, so they act on the name the
            // list handler stored.
            _ps.OnItemSelect += (sender, item, index) =>
            {
                if (item == SavePedAs)
                {
                    // An empty stored name is replaced by NewOutfit before the path is built.
                    if (SettingsData.GetValue("Misc", "CustomPed", "NewOutfit") == "") SettingsData.SetValue("Misc", "CustomPed", "NewOutfit");
                    SettingsData.Save();
                    SavePed(CustomOutfitPath + SettingsData.GetValue("Misc", "CustomPed", "NewOutfit") + ".ini");
                }
                else if (item == CustomPedList)
                {
                    // Pressing Enter on the outfit list loads the stored outfit through LoadPed.
                    LoadPed(CustomOutfitPath + SettingsData.GetValue("Misc", "CustomPed", "NewOutfit") + ".ini");
                }
                else if (item == CreateNewOutfit)
                {
                    // First free name among the outfits: with Outfit0 present, Outfit1 is created.
                    int num = 0;
                    string text = "Outfit" + num;
                    while (PedList.Contains("Outfit" + num))
                    {
                        num++;
                        text = "Outfit" + num;
                    }
                    Main.EnsureIniFileExists(CustomOutfitPath + text + ".ini", false);
                    // OnTick notices the new file and pushes the new names into CustomPedList.
                    PedList = GetAllPathFiles(CustomOutfitPath);
                }
                else if (item == ChangeOutfitName)
                {
                    // Same keyboard flow as the blip rename; RenameFile later moves the outfit
                    // file in CustomOutfitPath.
                    if (!InputWindowOpen)
                    {
                        Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, false, "FMMC_KEY_TIP8", "", CustomPedList.Items[CustomPedList.Index].ToString(), "", "", "", 30);
                        InputWindowOpen = true;
                        IsWaitingForInput = true;
                        currentTextMenu = _ps;
                        FileToRename = (string)CustomPedList.Items[CustomPedList.Index];
                        FileToRenamePath = CustomOutfitPath;
                        InputActionType = "Name";
                    }
                }
                else if (item == DeleteOutfit)
                {
                    // The last outfit is never deleted, and only an entry whose file exists is
                    // removed.
                    if (CustomPedList.Items.Count > 1)
                    {
                        string text = CustomOutfitPath + CustomPedList.Items[CustomPedList.Index] + ".ini";
                        if (System.IO.File.Exists(text))
                        {
                            CustomPedList.Items.RemoveAt(CustomPedList.Index);
                            System.IO.File.Delete(text);
                        }
                    }
                }
            };
        }
    }

    /// <summary>
    /// Adds the camera shake list and the Save Game handler to the Misc menu.
    /// </summary>
    private void DoShakeCam()
    {
        // Values 0, 1, 2 equal their indexes, and the tooltip below spells out the modes.
        List<dynamic> _shakecamlist = new List<dynamic> { 0, 1, 2 };

        _shakecam = new UIMenuListItem("Camera Shake", _shakecamlist, SettingsData.GetValue<int>("Misc", "SHAKECAM", 2), "0 Disabled // 1 Always // 2 Vehicles");
        // Stores the mode and updates _shakecamID, which OnTick reads on the next tick.
        _shakecam.OnListChanged += (sender, index) =>
        {
            SettingsData = ScriptSettings.Load(@"scripts//SaveGame.ini");
            _shakecamID = index;
            SettingsData.SetValue<int>("Misc", "SHAKECAM", _shakecamID);
            SettingsData.Save();
        };

        _misc.AddItem(_shakecam);
        // The field starts with the stored mode, default 2 (vehicles only).
        _shakecamID = SettingsData.GetValue<int>("Misc", "SHAKECAM", 2);

        // Save Game is delegated to instanceMain.SaveGameSettings.
        _misc.OnItemSelect += (sender, item, index) =>
        {
            if (item == _saveGame)
            {
                instanceMain.SaveGameSettings();
            }
        };
    }

    /// <summary>
    /// Sets up the marker editor; every change is saved to the selected marker's ini and sets
    /// canUpdateTick so OnTick rebuilds the markers list from the files.
    /// </summary>
    private void DoMarkers()
    {
        {
            MarkerList = GetAllPathFiles(CustomMarkersPath);

            // An empty folder gets one example marker file so there is always something to select.
            if (MarkerList.Count == 0)
            {
                Main.EnsureIniFileExists(CustomMarkersPath + "Marker Exemple.ini", false);
                MarkerList = GetAllPathFiles(CustomMarkersPath);
            }
            CustomMarkerList = new UIMenuListItem("Set Marker", MarkerList, 0);

            // The markers list is built before CustomMarkerData is loaded; the controls below
            // start from that data.
            UpdateMarkers();
            CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + CustomMarkerList.Items[CustomMarkerList.Index] + ".ini");
        }

        UIMenuItem AddNewMarker = new UIMenuItem("Add new Marker");
        UIMenuItem SetMarkerPos = new UIMenuItem("Set Marker Position", "update marker position to ped position");
        UIMenuItem RemoveMarker = new UIMenuItem("Remove current Marker");
        UIMenuItem SetMarkerDest = new UIMenuItem("Set Marker Destination", "update marker destination to ped position");


        #region Misc Stuffs

        // Marker types 0..28; the index is the type id passed to DrawMarker.
        List<dynamic> markerType = Enumerable.Range(0, 29).Select(x => (dynamic)x).ToList();
        UIMenuListItem SetMarkerType = new UIMenuListItem("Set Marker Type", markerType, CustomMarkerData.GetValue<int>("INFOS", "TYPE", 1));

        // 361 entries, so index equals degrees 0..360.
        List<dynamic> markerRot = Enumerable.Range(0, 361).Select(i => (dynamic)i).ToList();
        UIMenuListItem markerRotX = new UIMenuListItem("Rotation X", markerRot, CustomMarkerData.GetValue<int>("ROTATION", "X", 0));
        UIMenuListItem markerRotY = new UIMenuListItem("Rotation Y", markerRot, CustomMarkerData.GetValue<int>("ROTATION", "Y", 0));
        UIMenuListItem markerRotZ = new UIMenuListItem("Rotation Z", markerRot, CustomMarkerData.GetValue<int>("ROTATION", "Z", 0));

        // Scale strings: i = 1 gives "0.10", i = 8 gives "0.80", i = 20 gives "2.00".
        List<dynamic> markerScaleX = Enumerable.Range(1, 20).Select(i => ((i * 0.1f).ToString("0.00"))).Cast<dynamic>().ToList();
        List<dynamic> markerScaleY = Enumerable.Range(1, 20).Select(i => ((i * 0.1f).ToString("0.00"))).Cast<dynamic>().ToList();
        List<dynamic> markerScaleZ = Enumerable.Range(1, 20).Select(i => ((i * 0.1f).ToString("0.00"))).Cast<dynamic>().ToList();

        // The stored float is formatted the same way so IndexOf can find it; the default 0.8 gives
        // "0.80" at index 7.
        UIMenuListItem SetMarkerScaleX = new UIMenuListItem("Scale X", markerScaleX, markerScaleX.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "X", 0.8f).ToString("0.00")));
        UIMenuListItem SetMarkerScaleY = new UIMenuListItem("Scale Y", markerScaleY, markerScaleY.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "Y", 0.8f).ToString("0.00")));
        UIMenuListItem SetMarkerScaleZ = new UIMenuListItem("Scale Z", markerScaleZ, markerScaleZ.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "Z", 0.8f).ToString("0.00")));

        // 0..255, so each index equals the colour channel value.
        List<dynamic> _colorsRGBA = Enumerable.Range(0, 256).Select(x => (dynamic)x).ToList();
        UIMenuListItem SetMarkerR = new UIMenuListItem("Red", _colorsRGBA, CustomMarkerData.GetValue<int>("RGBA", "R", 0));
        UIMenuListItem SetMarkerG = new UIMenuListItem("Green", _colorsRGBA, CustomMarkerData.GetValue<int>("RGBA", "G", 100));
        UIMenuListItem SetMarkerB = new UIMenuListItem("Blue", _colorsRGBA, CustomMarkerData.GetValue<int>("RGBA", "B", 255));
        UIMenuListItem SetMarkerA = new UIMenuListItem("Alpha", _colorsRGBA, CustomMarkerData.GetValue<int>("RGBA", "A", 190));

        // Checkbox defaults match the keys read by UpdateMarkers.
        UIMenuCheckboxItem AllowTP = new UIMenuCheckboxItem("Allow TP", CustomMarkerData.GetValue<bool>("INFOS", "ALLOWTP", true));
        UIMenuCheckboxItem FaceCam = new UIMenuCheckboxItem("Face Camera", CustomMarkerData.GetValue<bool>("INFOS", "FACECAM", false));
        UIMenuCheckboxItem ZOffset = new UIMenuCheckboxItem("Z-1 to match floor", CustomMarkerData.GetValue<bool>("INFOS", "Z", true));

        // These three open the on-screen keyboard with different InputActionType values.
        UIMenuItem SetMarkerName = new UIMenuItem("Set Marker Name");
        UIMenuItem SetTPText = new UIMenuItem("Set TP Text");
        UIMenuItem SetIPL = new UIMenuItem("Set Destination IPL");
        #endregion

        // Items appear in this order in the Marker menu.
        _ms.AddItem(AddNewMarker);
        _ms.AddItem(CustomMarkerList);
        _ms.AddItem(SetMarkerName);
        _ms.AddItem(SetMarkerPos);
        _ms.AddItem(SetMarkerDest);
        _ms.AddItem(AllowTP);
        _ms.AddItem(SetTPText);
        _ms.AddItem(SetIPL);
        _ms.AddItem(FaceCam);
        _ms.AddItem(ZOffset);
        _ms.AddItem(SetMarkerType);
        _ms.AddItem(markerRotX);
        _ms.AddItem(markerRotY);
        _ms.AddItem(markerRotZ);
        _ms.AddItem(SetMarkerScaleX);
        _ms.AddItem(SetMarkerScaleY);
        _ms.AddItem(SetMarkerScaleZ);
        _ms.AddItem(SetMarkerR);
        _ms.AddItem(SetMarkerG);
        _ms.AddItem(SetMarkerB);
        _ms.AddItem(SetMarkerA);
        _ms.AddItem(RemoveMarker);

        // On a new selection the file of the matching markers entry is loaded and all controls are
        // set from it, so later edits go to that file.
        CustomMarkerList.OnListChanged += (sender, index) =>
        {
            foreach ((string, Vector3, int, Vector3, int, int, bool, (bool FaceCam, bool z, Vector3, Vector3 scale, Color color, int, string)) item in markers)
            {
                if (item.Item1 == CustomMarkerList.Items[CustomMarkerList.Index].ToString())
                {
                    CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + item.Item1 + ".ini");
                    AllowTP.Checked = CustomMarkerData.GetValue<bool>("INFOS", "ALLOWTP", false);
                    FaceCam.Checked = CustomMarkerData.GetValue<bool>("INFOS", "FACECAM", false);
                    ZOffset.Checked = CustomMarkerData.GetValue<bool>("INFOS", "Z", true);
                    SetMarkerType.Index = CustomMarkerData.GetValue<int>("INFOS", "TYPE", 1);
                    markerRotX.Index = CustomMarkerData.GetValue<int>("ROTATION", "X", 0);
                    markerRotY.Index = CustomMarkerData.GetValue<int>("ROTATION", "Y", 0);
                    markerRotZ.Index = CustomMarkerData.GetValue<int>("ROTATION", "Z", 0);
                    SetMarkerScaleX.Index = markerScaleX.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "X", 0.8f).ToString("0.00"));
                    SetMarkerScaleY.Index = markerScaleY.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "Y", 0.8f).ToString("0.00"));
                    SetMarkerScaleZ.Index = markerScaleZ.IndexOf(CustomMarkerData.GetValue<float>("SCALE", "Z", 0.8f).ToString("0.00"));
                    SetMarkerA.Index = CustomMarkerData.GetValue<int>("RGBA", "A", 190);
                    SetMarkerR.Index = CustomMarkerData.GetValue<int>("RGBA", "R", 0);
                    SetMarkerG.Index = CustomMarkerData.GetValue<int>("RGBA", "G", 100);
                    SetMarkerB.Index = CustomMarkerData.GetValue<int>("RGBA", "B", 255);
                    canUpdateTick = true;
                }
            }
        };

        // Dispatches Marker menu selections; any selection also sets canUpdateTick at the end.
        _ms.OnItemSelect += (sender, selectedItem, index) =>
        {
            if (selectedItem == SetMarkerPos)
            {
                // Stores the marker's own spot and heading (rounded to an int) in POSITION.
                CustomMarkerData.SetValue<float>("POSITION", "POS_X", Game.Player.Character.Position.X);
                CustomMarkerData.SetValue<float>("POSITION", "POS_Y", Game.Player.Character.Position.Y);
                CustomMarkerData.SetValue<float>("POSITION", "POS_Z", Game.Player.Character.Position.Z);
                CustomMarkerData.SetValue<int>("POSITION", "H", (int)Game.Player.Character.Heading);
                CustomMarkerData.Save();
            }
            else if (selectedItem == SetMarkerDest)
            {
                // DESTINATION is where the teleport in OnTick places the player.
                CustomMarkerData.SetValue<float>("DESTINATION", "POS_X", Game.Player.Character.Position.X);
                CustomMarkerData.SetValue<float>("DESTINATION", "POS_Y", Game.Player.Character.Position.Y);
                CustomMarkerData.SetValue<float>("DESTINATION", "POS_Z", Game.Player.Character.Position.Z);
                CustomMarkerData.SetValue<int>("DESTINATION", "H", (int)Game.Player.Character.Heading);
                CustomMarkerData.Save();
            }
            else if (selectedItem == AddNewMarker)
            {
                // First free name, e.g. Marker0 and Marker1 taken gives Marker2.
                int num = 0;
                string text = "Marker" + num;
                while (CustomMarkerList.Items.Contains("Marker" + num))
                {
                    num++;
                    text = "Marker" + num;
                }
                CustomMarkerList.Items.Add(text);
                Main.EnsureIniFileExists(CustomMarkersPath + text + ".ini", false);
                UpdateMarkers();
            }
            else if (selectedItem == RemoveMarker)
            {
                // At least one marker stays, and an entry is removed only when its file exists.
                if (CustomMarkerList.Items.Count > 1)
                {
                    string text = CustomMarkersPath + CustomMarkerList.Items[CustomMarkerList.Index] + ".ini";
                    if (System.IO.File.Exists(text))
                    {
                        CustomMarkerList.Items.RemoveAt(CustomMarkerList.Index);
                        System.IO.File.Delete(text);
                    }
                }
                UpdateMarkers();
            }
            else if (selectedItem == SetMarkerName)
            {
                if (!InputWindowOpen)
                {
                    // Rename flow, same as for blips and outfits.
                    Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, false, "FMMC_KEY_TIP8", "", CustomMarkerList.Items[CustomMarkerList.Index].ToString(), "", "", "", 30);
                    InputWindowOpen = true;
                    IsWaitingForInput = true;
                    currentTextMenu = _ms;
                    FileToRename = (string)CustomMarkerList.Items[CustomMarkerList.Index];
                    FileToRenamePath = CustomMarkersPath;
                    InputActionType = "Name";
                }
            }
            else if (selectedItem == SetTPText)
            {
                // The file is reloaded so the keyboard shows the current text; up to 60 characters
                // are allowed.
                CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + CustomMarkerList.Items[CustomMarkerList.Index].ToString() + ".ini");
                Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, false, "FMMC_KEY_TIP8", "", CustomMarkerData.GetValue("INFOS", "TEXT", "Press ~INPUT_CONTEXT~ to TP"), "", "", "", 60);
                InputWindowOpen = true;
                IsWaitingForInput = true;
                currentTextMenu = _ms;
                FileToRename = (string)CustomMarkerList.Items[CustomMarkerList.Index];
                FileToRenamePath = CustomMarkersPath;
                InputActionType = "Text";
            }
            else if (selectedItem == SetIPL)
            {
                // Prefilled with the stored IPL value as text, default "0".
                CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + CustomMarkerList.Items[CustomMarkerList.Index].ToString() + ".ini");
                Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, false, "FMMC_KEY_TIP8", "", CustomMarkerData.GetValue("INFOS", "IPL", "0"), "", "", "", 30);
                InputWindowOpen = true;
                IsWaitingForInput = true;
                currentTextMenu = _ms;
                FileToRename = (string)CustomMarkerList.Items[CustomMarkerList.Index];
                FileToRenamePath = CustomMarkersPath;
                InputActionType = "IPL";
            }
            // Marks the marker list for a rebuild on the next tick, whatever was selected.
            canUpdateTick = true;
        };

        // Each checkbox writes its own INFOS key to the selected marker file.
        _ms.OnCheckboxChange += (sender, checkboxitem, checked_) =>
        {
            if (checkboxitem == AllowTP)
            {
                CustomMarkerData.SetValue<bool>("INFOS", "ALLOWTP", checked_);
                CustomMarkerData.Save();
                canUpdateTick = true;
            }
            else if (checkboxitem == FaceCam)
            {
                CustomMarkerData.SetValue<bool>("INFOS", "FACECAM", checked_);
                CustomMarkerData.Save();
                canUpdateTick = true;
            }
            else if (checkboxitem == ZOffset)
            {
                CustomMarkerData.SetValue<bool>("INFOS", "Z", checked_);
                CustomMarkerData.Save();
                canUpdateTick = true;
            }
            canUpdateTick = true;
        };

        // Type, rotation and RGBA lists use the index itself as the stored value.
        SetMarkerType.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("INFOS", "TYPE", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };

        markerRotX.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("ROTATION", "X", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        markerRotY.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("ROTATION", "Y", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        markerRotZ.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("ROTATION", "Z", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };

        SetMarkerA.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("RGBA", "A", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        SetMarkerR.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("RGBA", "R", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        SetMarkerG.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("RGBA", "G", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        SetMarkerB.OnListChanged += (sender, index) =>
        {
            CustomMarkerData.SetValue<int>("RGBA", "B", index);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };

        // The scale list holds strings, so the shown text is parsed back to a float, e.g. "0.80"
        // is stored as 0.8.
        SetMarkerScaleX.OnListChanged += (sender, index) =>
        {
            float value = float.Parse(SetMarkerScaleX.Items[SetMarkerScaleX.Index].ToString());
            CustomMarkerData.SetValue<float>("SCALE", "X", value);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        SetMarkerScaleY.OnListChanged += (sender, index) =>
        {
            float value = float.Parse(SetMarkerScaleY.Items[SetMarkerScaleY.Index].ToString());
            CustomMarkerData.SetValue<float>("SCALE", "Y", value);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
        SetMarkerScaleZ.OnListChanged += (sender, index) =>
        {
            float value = float.Parse(SetMarkerScaleZ.Items[SetMarkerScaleZ.Index].ToString());
            CustomMarkerData.SetValue<float>("SCALE", "Z", value);
            CustomMarkerData.Save();
            canUpdateTick = true;
        };
    }
    #region Update Lists
    /// <summary>
    /// Removes every game blip this script created and recreates one per CustomBlipList entry from
    /// its ini file.
    /// </summary>
    internal static void UpdateBlips()
    {
        // Removal comes first so repeated calls do not leave duplicate blips.
        foreach ((Blip, string) item in blips)
        {
            item.Item1.Remove();
        }
        blips.Clear();

        // Names come from the list items, not from the folder, so an entry without a file still
        // gets a blip at the defaults.
        foreach (dynamic item in CustomBlipList.Items) // for each saved blips in /scripts/SG/Blips
        {
            ScriptSettings blipData = ScriptSettings.Load(CustomBlipsPath + item.ToString() + ".ini");

            Vector3 blipVar = new Vector3(blipData.GetValue<float>("POSITION", "POS_X", 0f), blipData.GetValue<float>("POSITION", "POS_Y", 0f), blipData.GetValue<float>("POSITION", "POS_Z", 0f));
            int blipSprite = blipData.GetValue<int>("INFOS", "SPRITE", 0);
            int blipColor = blipData.GetValue<int>("INFOS", "COLOR", 0);
            bool isShort = blipData.GetValue<bool>("INFOS", "SHORT", true);

            // Any active blip within 0.2 units (2D) with the same colour and sprite is removed, so
            // a blip left at that spot from earlier is not shown twice.
            foreach (Blip b in GTA.World.GetActiveBlips())
            {
                if ((b.Position).DistanceTo2D(blipVar) < 0.2f && (int)b.Color == blipColor && (int)b.Sprite == blipSprite)
                {
                    b.Remove();
                }
            }

            // Settings are applied to the new blip, whose name is the file name.
            Blip actualblip = World.CreateBlip(blipVar);
            actualblip.Sprite = (BlipSprite)blipSprite;
            actualblip.Color = (BlipColor)blipColor;
            actualblip.IsShortRange = isShort;
            actualblip.Name = item.ToString();

            // Stored with its file name so the selection handlers can find it again.
            blips.Add((actualblip, item.ToString()));
        }
    }

    /// <summary>
    /// Rebuilds the markers list from the ini files named in CustomMarkerList.Items; OnTick draws
    /// only what is in this list.
    /// </summary>
    internal static void UpdateMarkers()
    {
        markers.Clear();

        // A name with no file still gets an entry built from defaults, since each value has a
        // default.
        foreach (dynamic item in SaveGameMenu.CustomMarkerList.Items)
        {
            ScriptSettings marker = ScriptSettings.Load(SaveGameMenu.CustomMarkersPath + item.ToString() + ".ini");
            Vector3 markerVar = new Vector3(marker.GetValue<float>("POSITION", "POS_X", 0f), marker.GetValue<float>("POSITION", "POS_Y", 0f), marker.GetValue<float>("POSITION", "POS_Z", 0f));
            int markerHeading = marker.GetValue<int>("POSITION", "H", 0);
            Vector3 markerDestination = new Vector3(marker.GetValue<float>("DESTINATION", "POS_X", 0f), marker.GetValue<float>("DESTINATION", "POS_Y", 0f), marker.GetValue<float>("DESTINATION", "POS_Z", 0f));
            int markerDestHeading = marker.GetValue<int>("DESTINATION", "H", 0);
            bool allowtp = marker.GetValue<bool>("INFOS", "ALLOWTP", false);
            bool faceCam = marker.GetValue<bool>("INFOS", "FACECAM", false);
            bool allowZ = marker.GetValue<bool>("INFOS", "Z", true);
            int type = marker.GetValue<int>("INFOS", "TYPE", 1);
            // Rotation is stored as whole degrees and widened into a vector here.
            Vector3 markerRot = new Vector3(marker.GetValue<int>("ROTATION", "X", 0), marker.GetValue<int>("ROTATION", "Y", 0), marker.GetValue<int>("ROTATION", "Z", 0));
            Vector3 markerScale = new Vector3(marker.GetValue<float>("SCALE", "X", 0.8f), marker.GetValue<float>("SCALE", "Y", 0.8f), marker.GetValue<float>("SCALE", "Z", 0.8f));
            // FromArgb takes alpha first, then red, green and blue.
            Color markerColor = Color.FromArgb(marker.GetValue<int>("RGBA", "A", 255), marker.GetValue<int>("RGBA", "R", 0), marker.GetValue<int>("RGBA", "G", 100), marker.GetValue<int>("RGBA", "B", 255));
            int markerIPL = marker.GetValue<int>("INFOS", "IPL", 0);
            // The ?? gives an empty help text if the read returns null.
            string markerText = marker.GetValue("INFOS", "TEXT", "Press ~INPUT_CONTEXT~ to TP") ?? "";

            // Order must match the markers tuple: name, pos, heading, destination, dest heading,
            // type, allowTP, then the nested part.
            markers.Add((item.ToString(), markerVar, markerHeading, markerDestination, markerDestHeading, type, allowtp, (faceCam, allowZ, markerRot, markerScale, markerColor, markerIPL, markerText)));
        }
    }

    /// <summary>
    ///  Infinite Ammos
    /// </summary>
    public static void InfiniteAmmos()
    {
        // Goes through every WeaponHash value and changes only weapons the player holds, so it
        // must run again for weapons picked up later.
        foreach (WeaponHash weapon in System.Enum.GetValues(typeof(WeaponHash)))
        {
            if (Game.Player.Character.Weapons.HasWeapon(weapon))
            {
                Game.Player.Character.Weapons[weapon].InfiniteAmmo = SettingsData.GetValue<bool>("Misc", "InfiniteAmmos", false);
            }
        }
    }
    #endregion

    #region Checks and actions
    /// <summary>
    /// Handles the Player Settings and Misc checkboxes; each maps to one Misc key.
    /// </summary>
    private void OnCheckboxChange(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool checked_)
    {
        // Reloaded first so the save at the end keeps what other handlers wrote to the file.
        SettingsData = ScriptSettings.Load(@"scripts//SaveGame.ini");

        if (checkboxItem == _infiniteAmmos)
        {
            SettingsData.SetValue<bool>("Misc", "InfiniteAmmos", checked_);
            // Applies at once, reading the value just set in SettingsData.
            InfiniteAmmos();
        }
        else if (checkboxItem == _teleportWaypoint)
        {
            SettingsData.SetValue<bool>("Misc", "TeleportWaypoint", checked_);
        }
        else if (checkboxItem == LoadLastPed)
        {
            SettingsData.SetValue<bool>("Misc", "LLP", checked_);
        }

        // One save covers any of the three branches; an unknown checkbox still re-saves the
        // reloaded file.
        SettingsData.Save();
    }

    /// <summary>
    /// Adds or removes one overlay name in a slash-ended list kept per zone, then asks TattooMenu
    /// to reapply overlays.
    /// </summary>
    private void OnOverlayChange(string zoneName, UIMenuCheckboxItem selectedOverlay, bool checked_, int type)
    {
        SettingsData = ScriptSettings.Load(@"scripts//SaveGame.ini");
        // Both sections are read; type decides which one is edited.
        string tattoo = SettingsData.GetValue("TATTOOS", zoneName);
        string hairDecal = SettingsData.GetValue("HairDecals", zoneName);

        string selectedValue = type switch
        {
            0 => tattoo,
            1 => hairDecal,
            _ => null
        };

        string valueType = type switch
        {
            0 => "TATTOOS",
            1 => "HAIRDECALS",
            _ => null
        };

        // Only a zone that already has a stored string is edited; nothing is written otherwise.
        if (selectedValue != null)
        {
            if (checked_)
            {
                // A leading slash makes every name slash-bounded, so "ab" is not found inside
                // "xab/". Adding "c" to "a/b/" gives "a/b/c/".
                if (!("/" + selectedValue).Contains("/" + selectedOverlay.Text + "/"))
                {
                    SettingsData.SetValue(valueType, zoneName, selectedValue + selectedOverlay.Text + "/");
                }
            }
            else
            {
                if (("/" + selectedValue).Contains("/" + selectedOverlay.Text + "/"))
                {
                    // Removing "b" from "a/b/": "/a/b/" becomes "/a/", then Substring(1) gives
                    // "a/".
                    string @new = ("/" + selectedValue).Replace("/" + selectedOverlay.Text + "/", "/").Substring(1);
                    SettingsData.SetValue(valueType, zoneName, @new);
                }
            }
        }

        SettingsData.Save();

        // Called after Save so the overlay update sees the new list.
        TattooMenu.UpdateOverlay();
    }

    /// <summary>
    /// Applies a confirmed keyboard result by InputActionType: "Name" renames the ini file in path,
    /// "Text" and "IPL" write into the marker file named FileToRename.
    /// </summary>
    private void RenameFile(string path)
    {
        // Both indexes are kept because the branches below can replace list items, and they are
        // restored at the end.
        int blipIndex = CustomBlipList.Index;
        int markerIndex = CustomMarkerList.Index;

        switch (InputActionType)
        {
            case "Name":
                string newFilePath = path + InputText + ".ini";
                // Confirming the same name does nothing.
                if (newFilePath != path + FileToRename + ".ini")
                {
                    if (System.IO.File.Exists(path + FileToRename + ".ini"))
                    {
                        // An existing file with the new name is removed before the move, so the
                        // rename overwrites it.
                        if (System.IO.File.Exists(newFilePath))
                        {
                            System.IO.File.Delete(newFilePath);
                        }
                        // The file keeps its contents under the new name; OnTick then sees a
                        // changed folder and refreshes the list.
                        System.IO.File.Move(path + FileToRename + ".ini", newFilePath);
                        System.IO.File.Delete(path + FileToRename + ".ini");
                    }
                }
                break;
            case "Text":
                // Stores the help text shown near the marker when teleport is allowed.
                CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + FileToRename + ".ini");
                CustomMarkerData.SetValue("INFOS", "TEXT", InputText);
                CustomMarkerData.Save();
                // The list is reread from disk before UpdateMarkers builds from its items.
                CustomMarkerList.Items = GetAllPathFiles(CustomMarkersPath);
                UpdateMarkers();
                break;
            // Stores the number that selects which customApa entry is enabled on teleport.
            case "IPL":
                CustomMarkerData = ScriptSettings.Load(CustomMarkersPath + FileToRename + ".ini");
                CustomMarkerData.SetValue("INFOS", "IPL", InputText);
                CustomMarkerData.Save();
                CustomMarkerList.Items = GetAllPathFiles(CustomMarkersPath);
                UpdateMarkers();
                break;
        }

        // Forces a marker rebuild on the next tick, whatever the branch.
        canUpdateTick = true;
        CustomBlipList.Index = blipIndex;
        CustomMarkerList.Index = markerIndex;
    }

    /// <summary>
    /// Runs on every script tick; steps run in this order: list resync, menu drawing, keyboard
    /// polling, camera shake, marker rebuild, then marker drawing and teleport.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        // refresh the outfit list when files changed
        PedList = GetAllPathFiles(CustomOutfitPath);
        // Lists are compared element by element, so a file added, removed or renamed changes the
        // result.
        if (!PedList.SequenceEqual(CustomPedList.Items))
        {
            // The index is kept across the swap so the selection stays on the same position.
            int pedIndex = CustomPedList.Index;
            CustomPedList.Items = PedList;
            CustomPedList.Index = pedIndex;
            // The selected outfit name is written back after the list changes.
            SettingsData.SetValue("MISC", "CustomPed", CustomPedList.Items[CustomPedList.Index].ToString());
            SettingsData.Save();
        }

        // refresh the blip list when files changed
        BlipList = GetAllPathFiles(CustomBlipsPath);
        if (BlipList != null)
        {
            // On a change the game blips are rebuilt from the new names before the index is
            // restored.
            if (!BlipList.SequenceEqual(CustomBlipList.Items))
            {
                int blipIndex = CustomBlipList.Index;
                CustomBlipList.Items = BlipList;
                UpdateBlips();
                CustomBlipList.Index = blipIndex;
            }
        }
        // An empty list gets a placeholder entry so indexing into Items stays possible.
        if (CustomBlipList.Items.Count == 0)
        {
            CustomBlipList.Items.Add("Blip");
        }

        // refresh the marker list when files changed
        MarkerList = GetAllPathFiles(CustomMarkersPath);
        if (MarkerList != null)
        {
            if (!MarkerList.SequenceEqual(CustomMarkerList.Items))
            {
                int markerIndex = CustomMarkerList.Index;
                CustomMarkerList.Items = MarkerList;
                UpdateMarkers();
                CustomMarkerList.Index = markerIndex;
            }
        }
        // Same placeholder rule for markers.
        if (CustomMarkerList.Items.Count == 0)
        {
            CustomMarkerList.Items.Add("Marker");
        }

        // Menus are drawn and take input only while one is open; the phone control is blocked so
        // the menu keys do not open it.
        if (_menuPool.IsAnyMenuOpen())
        {
            _menuPool.ProcessMenus();
            Game.DisableControlThisFrame(2, Control.Phone);
            // Mouse control is turned off on every menu each tick.
            foreach (UIMenu menu in _menuPool.ToList())
            {
                menu.MouseControlsEnabled = false;
            }
            _menuPool.MouseEdgeEnabled = false;
            _menuPool.ControlDisablingEnabled = false;
        }

        // Polls the keyboard opened by a menu handler; the menu stays hidden until it closes.
        if (IsWaitingForInput)
        {
            // All controls are blocked so typing does not move the player.
            Game.DisableAllControlsThisFrame(0);
            currentTextMenu.Visible = false;
            // Only states 1 and 2 end the wait; any other value leaves it open for the next tick.
            int keyboardState = Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD);
            if (keyboardState == 1) // confirmed
            {
                InputText = Function.Call<string>(Hash.GET_ONSCREEN_KEYBOARD_RESULT);
                // Uses FileToRename and InputActionType from the handler that opened the keyboard.
                RenameFile(FileToRenamePath);
                IsWaitingForInput = false;
                InputWindowOpen = false;
                currentTextMenu.Visible = true;
            }
            else if (keyboardState == 2) // cancelled
            {
                IsWaitingForInput = false;
                InputWindowOpen = false;
                currentTextMenu.Visible = true;
            }
        }

        // camera shake (0 Disabled // 1 Always // 2 Vehicles)
        if (_shakecamID == 1 && !Game.Player.IsAiming)
        {
            // Started only when no shake runs, so a running shake is not restarted each tick.
            if (!GameplayCamera.IsShaking)
            {
                GameplayCamera.Shake(CameraShake.Hand, 1.5f);
            }
        }
        else if (_shakecamID == 2 && Game.Player.Character.IsInVehicle() && !Game.Player.IsAiming)
        {
            if (!GameplayCamera.IsShaking)
            {
                GameplayCamera.Shake(CameraShake.Hand, 1.5f);
            }
        }
        else if (GameplayCamera.IsShaking)
        {
            // Any state where the active mode does not apply, including aiming, stops a running
            // shake.
            GameplayCamera.StopShaking();
        }

        // Set by marker handlers and RenameFile so changes reach the drawn markers one tick later.
        if (canUpdateTick)
        {
            MarkerList = GetAllPathFiles(CustomMarkersPath);
            UpdateMarkers();
            canUpdateTick = false;
        }

        // Every marker is checked each tick; only those near the player are drawn.
        foreach (var marker in markers)
        {
            // Markers over 100 units away are skipped.
            if (Game.Player.Character.Position.DistanceTo(marker.Item2) < 100f)
            {
                // With the Z flag on, the marker is drawn 1 unit lower, e.g. z = 30 is drawn at
                // 29.
                Vector3 markerPos = marker.Item8.Item2 ? marker.Item2 - new Vector3(0f, 0f, 1f) : marker.Item2;
                // Rotation, scale and colour come from the nested tuple; the FaceCam flag is
                // passed as the face-camera argument.
                World.DrawMarker((MarkerType)marker.Item6, markerPos, Vector3.Zero, marker.Item8.Item3, marker.Item8.Item4, marker.Item8.Item5, false, marker.Item8.Item1, 2, false, null, null, false);

                // Help text and teleport need the player within 1 unit and ALLOWTP on.
                if (Game.Player.Character.Position.DistanceTo(marker.Item2) < 1f && marker.Item7)
                {
                    Main.DisplayHelpTextThisFrame(marker.Item8.Item7);
                    // Context press starts the teleport.
                    if (Game.IsControlJustPressed(2, Control.Context))
                    {
                        // A short yield before the player is moved.
                        Script.Wait(10);
                        // The player is placed 1 unit below the stored destination, facing its
                        // stored heading, and the camera is turned behind them.
                        Game.Player.Character.Position = marker.Item4 - new Vector3(0f, 0f, 1f);
                        Game.Player.Character.Heading = marker.Item5;
                        Function.Call(Hash.SET_GAMEPLAY_CAM_RELATIVE_HEADING, 0f);

                        // Enables only the customApa entry whose id equals the marker's IPL value
                        // and disables every other; with the default 0 none match, so all are
                        // disabled.
                        foreach ((string, int) apa in customApa)
                        {
                            if (apa.Item2 != marker.Item8.Item6)
                            {
                                Function.Call(Hash.UNPIN_INTERIOR, apa.Item2);
                                Function.Call(Hash.DISABLE_INTERIOR, apa.Item2, true);
                                Function.Call(Hash.SET_INTERIOR_ACTIVE, apa.Item2, false);
                            }
                            else
                            {
                                Function.Call(Hash.REQUEST_IPL, apa.Item1);
                                Function.Call(Hash.DISABLE_INTERIOR, apa.Item2, false);
                                Function.Call(Hash.SET_INTERIOR_ACTIVE, apa.Item2, true);
                            }
                        }

                        // The marker's IPL id is pinned and refreshed after the loop.
                        Function.Call(Hash.PIN_INTERIOR_IN_MEMORY, marker.Item8.Item6);
                        Function.Call(Hash.REFRESH_INTERIOR, marker.Item8.Item6);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the menu tree when the configured key and modifiers are pressed.
    /// </summary>
    private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // Read from the file on every key press, so a changed keybind applies without a restart.
        string menuKey = SettingsData.GetValue<string>("KEYBINDS", "MENUKEY", "L");
        bool needShift = menuKey.Contains("SHIFT+");
        bool needCtrl = menuKey.Contains("CTRL+");
        bool needAlt = menuKey.Contains("ALT+");
        // "CTRL+F5" sets needCtrl and leaves "F5" for parsing; plain "L" needs no modifiers.
        string keyName = menuKey.Replace("SHIFT+", "").Replace("CTRL+", "").Replace("ALT+", "");

        // A name that is not a Keys value is ignored and the menu cannot be opened by key.
        if (Enum.TryParse(keyName, out System.Windows.Forms.Keys key))
        {
            bool shiftDown = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0;
            bool ctrlDown = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0;
            bool altDown = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) != 0;

            // Modifiers must match exactly: with "L" set, Shift+L does not toggle.
            if (needShift == shiftDown && needCtrl == ctrlDown && needAlt == altDown && e.KeyCode == key)
            {
                // Closing records the remembered menu so the next open can reuse it.
                if (_menuPool.IsAnyMenuOpen())
                {
                    _previousMenu = _currentlyVisibleMenu;
                    _menuPool.CloseAllMenus();
                    _currentlyVisibleMenu = null;
                }
                else
                {
                    // Tattoo items are rebuilt before the menu shows, so they match the current
                    // saved lists.
                    TattooMenu.CreateOverlayItems();
                    if (_previousMenu != null)
                    {
                        _previousMenu.Visible = true;
                        _currentlyVisibleMenu = _previousMenu;
                    }
                    else
                    {
                        _mainMenu.Visible = true;
                        _currentlyVisibleMenu = _mainMenu;
                    }
                }
            }
        }
    }

    #endregion

    #region Ped Face Menu

    /// <summary>
    /// Adds one list item per face feature; values run from -1.00 to 1.00 in 0.05 steps.
    /// </summary>
    internal static void UpdatePedFaceFeatures() // Fill _ps_PedFaceFeature UIMenu
    {
        foreach (KeyValuePair<string, (string, dynamic, dynamic, dynamic, dynamic)> featureInfo in pedFaceFeatures)
        {
            // Range(-20, 41) gives i = -20..20, so 41 strings from "-1.00" to "1.00".
            List<dynamic> Indexes = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Select<int, string>(Enumerable.Range(-20, 41), new System.Func<int, string>(i => (i * 0.05f).ToString("0.00")))));
            // The stored value is formatted the same way to find its index, e.g. -0.5 gives
            // "-0.50" at index 10.
            int inIndex = Indexes.IndexOf(featureInfo.Value.Item2.ToString("0.00"));
            UIMenuListItem featureMenuListItem = new UIMenuListItem(featureInfo.Key, Indexes, inIndex);
            _ps_PedFaceFeature.AddItem(featureMenuListItem);
            // Saves the new value under PEDFACE and applies it to the ped.
            featureMenuListItem.OnListChanged += (sender, newindex) =>
            {
                // The item label finds the ini key, so labels must stay equal to the dictionary
                // keys.
                string actualFeatureValue = pedFaceFeatures[featureMenuListItem.Text].Item1;
                SettingsData.SetValue("PEDFACE", actualFeatureValue, featureMenuListItem.Items[featureMenuListItem.Index]);
                SettingsData.Save();
                // The feature index sent to the game is the item's position in the menu, which
                // follows the order of entries in pedFaceFeatures.
                Function.Call(Hash.SET_PED_FACE_FEATURE, Game.Player.Character, _ps_PedFaceFeature.CurrentSelection, SettingsData.GetValue<float>("PEDFACE", actualFeatureValue, 0));
            };
        }
    }

    /// <summary>
    /// Adds one list item per head-blend value; float values get 0.05 steps, int values get one
    /// entry per id.
    /// </summary>
    internal static void UpdatePedFaceBlendDatas() // Fill _ps_PedFaceBlend UIMenu
    {
        foreach (KeyValuePair<string, (string, dynamic, dynamic, dynamic, dynamic)> blendData in pedFaceBlendDatas)
        {
            List<dynamic> Indexes;
            dynamic actualValue;

            // The kind of list depends on the step value's type: 0.05f rows get strings, 1 rows
            // get ints.
            if (blendData.Value.Item5 is float)
            {
                // 21 strings "0.00".."1.00"; a stored 0.75 gives "0.75" at index 15.
                Indexes = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Select<int, string>(Enumerable.Range(0, 21), new System.Func<int, string>(i => (i * 0.05f).ToString("0.00")))));
                actualValue = blendData.Value.Item2.ToString("0.00");
            }
            else
            {
                // Ids 0..max inclusive; Shape from Father with max 46 gives 47 entries and a
                // stored 37 sits at index 37.
                Indexes = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, (int)blendData.Value.Item4 + 1)));
                actualValue = blendData.Value.Item2;
            }

            int inIndex = Indexes.IndexOf(actualValue);

            // An unmatched stored value falls back to the first entry.
            if (inIndex == -1)
            {
                inIndex = 0;
            }

            UIMenuListItem blendDataMenuListItem = new UIMenuListItem(blendData.Key, Indexes, inIndex);
            _ps_PedFaceBlend.AddItem(blendDataMenuListItem);
            blendDataMenuListItem.OnListChanged += (sender, newindex) =>
            {
                string actualBlendDataValue = pedFaceBlendDatas[blendDataMenuListItem.Text].Item1;
                // Float rows store the shown string, int rows the number itself.
                SettingsData.SetValue("PEDFACEBLEND", actualBlendDataValue, blendDataMenuListItem.Items[blendDataMenuListItem.Index]);
                SettingsData.Save();
                // All ten blend values are read back from SettingsData, so any one change
                // re-applies the whole blend; ISP is stored as 0/1 and turned into a bool.
                Function.Call(Hash.SET_PED_HEAD_BLEND_DATA, Game.Player.Character, SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEFATHER", 0), SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEMOTHER", 0), SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEOVERRIDE", 0), SettingsData.GetValue<int>("PEDFACEBLEND", "TONEFATHER", 0), SettingsData.GetValue<int>("PEDFACEBLEND", "TONEMOTHER", 0), SettingsData.GetValue<int>("PEDFACEBLEND", "TONEOVERRIDE", 0), SettingsData.GetValue<float>("PEDFACEBLEND", "SHAPEMIX", 0), SettingsData.GetValue<float>("PEDFACEBLEND", "TONEMIX", 0), SettingsData.GetValue<float>("PEDFACEBLEND", "OVERRIDE", 0), Convert.ToBoolean(SettingsData.GetValue<int>("PEDFACEBLEND", "ISP", 0)));
            };
        }
    }

    /// <summary>
    /// Builds one submenu per overlay part the first time, then attaches handlers that store each
    /// change and apply overlay and colour to the ped.
    /// </summary>
    internal static void UpdatePedFaceOverlayParts()
    {
        // A null dictionary marks the first build; the submenus are made only then.
        if (FaceOverlayInfosDict == null)
        {
            FaceOverlayInfosDict = new Dictionary<UIMenu, (UIMenuListItem VariationListItem, UIMenuListItem OpacityListItem, UIMenuListItem Color1ListItem, UIMenuListItem Color2ListItem)>();
            {
                foreach (KeyValuePair<string, (string, int, float, bool, int, int, int)> overlayPart in pedFaceOverlayParts)
                {
                    UIMenu overlayMenu = _menuPool.AddSubMenu(_ps_FaceOverlays, overlayPart.Key);
                    {
                        UIMenuListItem VariationItem, OpacityItem, color1, color2;
                        // Init variables
                        #region Variables
                        List<dynamic> VariationItems = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, overlayPart.Value.Item7)));
                        // 255 is added after ids 0..max-1; Blemishes with 24 gives 0..23 then 255.
                        VariationItems.Add(255);
                        // The stored id is looked up by value, so a stored 255 selects the last
                        // entry.
                        int actualVariationValue = VariationItems.IndexOf(overlayPart.Value.Item2);

                        VariationItem = new UIMenuListItem("Variation", VariationItems, actualVariationValue);
                        overlayMenu.AddItem(VariationItem);

                        // 101 strings "0.00".."1.00" in 0.01 steps; 0.5 gives "0.50" at index 50.
                        List<dynamic> OpacityItems = Enumerable.ToList<dynamic>(Enumerable.Select<int, string>(Enumerable.Range(0, 101), new System.Func<int, string>(i => (i * 0.01f).ToString("0.00"))));
                        int actualOpacityValue = OpacityItems.IndexOf(overlayPart.Value.Item3.ToString("0.00"));
                        OpacityItem = new UIMenuListItem("Opacity", OpacityItems, actualOpacityValue);
                        overlayMenu.AddItem(OpacityItem);

                        // Palettes 0..63, so index equals the colour id.
                        List<dynamic> paletteCol1 = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, 64)));
                        List<dynamic> paletteCol2 = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, 64)));
                        int actualCol1Value = paletteCol1.IndexOf(overlayPart.Value.Item5);
                        int actualCol2Value = paletteCol2.IndexOf(overlayPart.Value.Item6);

                        color1 = new UIMenuListItem("Color 1", paletteCol1, actualCol1Value);
                        color2 = new UIMenuListItem("Color 2", paletteCol2, actualCol2Value);
                        // Colour items exist for every part but are added to the menu only when
                        // the part allows colours.
                        if (overlayPart.Value.Item4)
                        {
                            overlayMenu.AddItem(color1);
                            overlayMenu.AddItem(color2);
                        }
                        #endregion

                        // Keys are the overlay submenus; LoadPed and the handler loop walk these
                        // keys.
                        FaceOverlayInfosDict.Add(overlayMenu, (VariationItem, OpacityItem, color1, color2));
                    }
                }
            }
        }
        #region Functions

        // Attaches a handler to every list item found in each overlay submenu.
        foreach (UIMenu menu in FaceOverlayInfosDict.Keys)
        {
            foreach (UIMenuListItem menuItem in Enumerable.OfType<UIMenuListItem>(menu.MenuItems))
            {
                menuItem.OnListChanged += (sender, newIndex) =>
                {
                    // The value is read by the new index because the list's own Index may not be
                    // updated yet.
                    dynamic value = menuItem.Items[newIndex];

                    // Only opacity items hold strings; they are parsed and reformatted so the
                    // stored text matches the list, e.g. "0.50".
                    if (value is string)
                    {
                        value = float.Parse(value); // for player face stuffs
                        value = value.ToString("0.00");
                    }
                    
                    // The submenu's parent item label finds the ini key for this part.
                    string actualMenuType = pedFaceOverlayParts[menu.ParentItem.Text].Item1;
                    
                    switch (menuItem.Text)
                    {
                        case "Variation":
                            SettingsData.SetValue("PEDHEADOVERLAYPARTS", actualMenuType, value);
                            SettingsData.Save();
                            break;
                        case "Opacity":
                            SettingsData.SetValue("OVERLAYSOPACITY", actualMenuType, value);
                            SettingsData.Save();
                            break;
                        case "Color 1":
                            SettingsData.SetValue("OVERLAYSCOL1", actualMenuType, value);
                            SettingsData.Save();
                            break;
                        case "Color 2":
                            SettingsData.SetValue("OVERLAYSCOL2", actualMenuType, value);
                            SettingsData.Save();
                            break;
                    }

                    // The overlay index is the selected row in Face Overlays, which follows the
                    // order of pedFaceOverlayParts; variation and opacity come back from
                    // SettingsData.
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY, Game.Player.Character, menu.ParentMenu.CurrentSelection, SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", actualMenuType, 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", actualMenuType, 0f));

                    int colorType = 0; // [0 : none] [1 : hair] [2 : makeup]
                    switch(actualMenuType)
                    {
                        case "EYEBROWS":
                        case "FACIALHAIR":
                        case "CHESTHAIR":
                            colorType = 1;
                            break;
                        case "BLUSH":
                        case "LIPSTICK":
                        case "MAKEUP":
                            colorType = 2;
                            break;
                        default:
                            colorType = 0;
                            break;
                    }

                    // Colours are applied on every change, even for parts without colour items,
                    // using the stored values.
                    Function.Call(Hash.SET_PED_HEAD_OVERLAY_COLOR, Game.Player.Character, menu.ParentMenu.CurrentSelection, colorType, SettingsData.GetValue<int>("OVERLAYSCOL1", actualMenuType, 0), SettingsData.GetValue<int>("OVERLAYSCOL2", actualMenuType, 0));
                };
            }
        }
        #endregion
    }

    /// <summary>
    /// Adds eye and hair colour lists to _ps and applies each change at once.
    /// </summary>
    internal static void DoEyeAndHairColors()
    {
        List<dynamic> Eye;
        List<dynamic> Hair1;
        List<dynamic> Hair2;
        // Eye colours 0..31, hair colours 0..62, so each index equals its id.
        Eye = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, 32)));
        Hair1 = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, 63)));
        Hair2 = Enumerable.ToList<dynamic>(Enumerable.Cast<dynamic>(Enumerable.Range(0, 63)));
        // The stored ids are used directly as start indexes.
        Eyecolor = new UIMenuListItem("Eye color", Eye, SettingsData.GetValue<int>("PEDEYECOLOR", "EYECOLOR", 0));
        HairColor1 = new UIMenuListItem("Hair Color 1", Hair1, SettingsData.GetValue<int>("PEDHAIRCOLOR", "COLOR1", 0));
        HairColor2 = new UIMenuListItem("Hair Color 2", Hair2, SettingsData.GetValue<int>("PEDHAIRCOLOR", "COLOR2", 0));
        _ps.AddItem(Eyecolor);
        _ps.AddItem(HairColor1);
        _ps.AddItem(HairColor2);

        Eyecolor.OnListChanged += (sender, nextIndex) =>
        {
            Function.Call(Hash.SET_PED_EYE_COLOR, Game.Player.Character, nextIndex);
            SettingsData.SetValue<int>("PEDEYECOLOR", "EYECOLOR", nextIndex);
            SettingsData.Save();
        };
        HairColor1.OnListChanged += (sender, nextIndex) =>
        {
            // Hair tint takes both colours, so the other one is read from SettingsData.
            Function.Call(Hash.SET_PED_HAIR_TINT, Game.Player.Character, nextIndex, SettingsData.GetValue<int>("PEDHAIRCOLOR", "COLOR2", 0));
            SettingsData.SetValue<int>("PEDHAIRCOLOR", "COLOR1", nextIndex);
            SettingsData.Save();
        };
        HairColor2.OnListChanged += (sender, nextIndex) =>
        {
            // Color 1 comes from the file while Color 2 comes from the new index.
            Function.Call(Hash.SET_PED_HAIR_TINT, Game.Player.Character, SettingsData.GetValue<int>("PEDHAIRCOLOR", "COLOR1", 0), nextIndex);
            SettingsData.SetValue<int>("PEDHAIRCOLOR", "COLOR2", nextIndex);
            SettingsData.Save();
        };

    }

    /// <summary>
    /// Rebuilds the three lookup tables from SettingsData; the face builders and LoadPed need them
    /// filled first.
    /// </summary>
    internal static void ReloadPedValues() // Reloard the dictionaries and the datas
    {
        // Key is the menu label; Item1 is the ini key under PEDFACE and Item2 the stored or
        // default value.
        pedFaceFeatures = new Dictionary<string, (string, dynamic, dynamic, dynamic, dynamic)>
        {
            { "Nose Width (Thin/Wide)", ("NOSEWIDTH", SettingsData.GetValue<float>("PEDFACE", "NOSEWIDTH", -0.5f), -1.0f, 1.0f, 0.05f) },
            { "Nose Peak (Up/Down)", ("NOSEPEAK", SettingsData.GetValue<float>("PEDFACE", "NOSEPEAK", -0.2f), -1.0f, 1.0f, 0.05f) },
            { "Nose Length (Long/Short)", ("NOSELENGTH", SettingsData.GetValue<float>("PEDFACE", "NOSELENGTH", 0.15f), -1.0f, 1.0f, 0.05f) },
            { "Nose Bone Curveness", ("NOSEBONECURVENESS", SettingsData.GetValue<float>("PEDFACE", "NOSEBONECURVENESS", 0f), -1.0f, 1.0f, 0.05f) },
            { "Nose Tip (Up/Down)", ("NOSETIP", SettingsData.GetValue<float>("PEDFACE", "NOSETIP", -0.25f), -1.0f, 1.0f, 0.05f) },
            { "Nose Bone Twist (Left/Right)", ("NOSEBONETWIST", SettingsData.GetValue<float>("PEDFACE", "NOSEBONETWIST", 0f), -1.0f, 1.0f, 0.05f) },
            { "Eyebrow (Up/Down)", ("EYEBROWUPDOWN", SettingsData.GetValue<float>("PEDFACE", "EYEBROWUPDOWN", 0.4f), -1.0f, 1.0f, 0.05f) },
            { "Eyebrow (In/Out)", ("EYEBROWLEFTRIGHT", SettingsData.GetValue<float>("PEDFACE", "EYEBROWLEFTRIGHT", 0.4f), -1.0f, 1.0f, 0.05f) },
            { "Cheek Bones (Up/Down)", ("CHEEKBONES", SettingsData.GetValue<float>("PEDFACE", "CHEEKBONES", -0.9f), -1.0f, 1.0f, 0.05f) },
            { "Cheek Sideways Bone Size (In/Out)", ("CHEEKSIDEWAYSBONESIZE", SettingsData.GetValue<float>("PEDFACE", "CHEEKSIDEWAYSBONESIZE", 0.6f), -1.0f, 1.0f, 0.05f) },
            { "Cheek Bones Width (Puffed/Gaunt)", ("CHEEKBONEWIDTH", SettingsData.GetValue<float>("PEDFACE", "CHEEKBONEWIDTH", -0.9f), -1.0f, 1.0f, 0.05f) },
            { "Eye Opening (Wide/Squinted)", ("EYEOPENING", SettingsData.GetValue<float>("PEDFACE", "EYEOPENING", 0.4f), -1.0f, 1.0f, 0.05f) },
            { "Lip Thickness (Fat/Thin)", ("LIPTHICKNESS", SettingsData.GetValue<float>("PEDFACE", "LIPTHICKNESS", -0.8f), -1.0f, 1.0f, 0.05f) },
            { "Jaw Bone Width (Narrow/Wide)", ("JAWBONEWIDTH", SettingsData.GetValue<float>("PEDFACE", "JAWBONEWIDTH", -0.9f), -1.0f, 1.0f, 0.05f) },
            { "Jaw Bone Shape (Round/Square)", ("JAWBONESHAPE", SettingsData.GetValue<float>("PEDFACE", "JAWBONESHAPE", -0.9f), -1.0f, 1.0f, 0.05f) },
            { "Chin Bone (Up/Down)", ("CHINBONEUPDOWN", SettingsData.GetValue<float>("PEDFACE", "CHINBONEUPDOWN", -0.4f), -1.0f, 1.0f, 0.05f) },
            { "Chin Bone Length (In/Out)", ("CHINBONELENGTH", SettingsData.GetValue<float>("PEDFACE", "CHINBONELENGTH", -0.4f), -1.0f, 1.0f, 0.05f) },
            { "Chin Bone Shape (Pointed/Square)", ("CHINBONESHAPE", SettingsData.GetValue<float>("PEDFACE", "CHINBONESHAPE", -0.15f), -1.0f, 1.0f, 0.05f) },
            { "Chin Hole (Chin Bum)", ("CHINHOLE", SettingsData.GetValue<float>("PEDFACE", "CHINHOLE", -1f), -1.0f, 1.0f, 0.05f) },
            { "Neck Thickness (Thin/Thick)", ("NECKTHICKNESS", SettingsData.GetValue<float>("PEDFACE", "NECKTHICKNESS", 0f), -1.0f, 1.0f, 0.05f) }
        };

        // Int rows carry a step of 1 and float rows 0.05f, which is how UpdatePedFaceBlendDatas
        // picks the list kind.
        pedFaceBlendDatas = new Dictionary<string, (string, dynamic, dynamic, dynamic, dynamic)>
        {
            { "Shape from Father", ("SHAPEFATHER", SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEFATHER", 37), 0, 46, 1) },
            { "Shape from Mother", ("SHAPEMOTHER", SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEMOTHER", 25), 0, 46, 1) },
            { "Shape Override", ("SHAPEOVERRIDE", SettingsData.GetValue<int>("PEDFACEBLEND", "SHAPEOVERRIDE", 0), 0, 46, 1) },
            { "Tone from Father", ("TONEFATHER", SettingsData.GetValue<int>("PEDFACEBLEND", "TONEFATHER", 6), 0, 46, 1) },
            { "Tone from Mother", ("TONEMOTHER", SettingsData.GetValue<int>("PEDFACEBLEND", "TONEMOTHER", 8), 0, 46, 1) },
            { "Tone Override", ("TONEOVERRIDE", SettingsData.GetValue<int>("PEDFACEBLEND", "TONEOVERRIDE", 1), 0, 1, 1) },
            { "Shape Mix", ("SHAPEMIX", SettingsData.GetValue<float>("PEDFACEBLEND", "SHAPEMIX", 1f), 0f, 1f, 0.05f) },
            { "Tone Mix", ("TONEMIX", SettingsData.GetValue<float>("PEDFACEBLEND", "TONEMIX", 0.75f), 0f, 1f, 0.05f) },
            { "Override", ("OVERRIDE", SettingsData.GetValue<float>("PEDFACEBLEND", "OVERRIDE", 0f), 0f, 1f, 0.05f) },
            { "Is Parent", ("ISP", SettingsData.GetValue<int>("PEDFACEBLEND", "ISP", 0), 0, 1, 1) }
        };

        // Item4 says whether colour items are shown, and the last value is how many variation ids
        // are listed before 255.
        pedFaceOverlayParts = new Dictionary<string, (string, int, float, bool, int, int, int)>
        {
            { "Blemishes", ("BLEMISHES", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "BLEMISHES", 2), SettingsData.GetValue<float>("OVERLAYSOPACITY", "BLEMISHES", 0f), false, 0, 0, 24)},
            { "Facial Hair", ("FACIALHAIR", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "FACIALHAIR", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "FACIALHAIR", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "FACIALHAIR", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "FACIALHAIR", 0), 28 + 1)},
            { "Eyebrows", ("EYEBROWS", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "EYEBROWS", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "EYEBROWS", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "EYEBROWS", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "EYEBROWS", 0), 33 + 1)},
            { "Ageing", ("AGEING", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "AGEING", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "AGEING", 0f), false, 0, 0, 14 + 1)},
            { "Makeup", ("MAKEUP", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "MAKEUP", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "MAKEUP", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "MAKEUP", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "MAKEUP", 0), 93 + 1)},
            { "Blush", ("BLUSH", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "BLUSH", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "BLUSH", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "BLUSH", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "BLUSH", 0), 32 + 1)},
            { "Complexion", ("COMPLEXION", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "COMPLEXION", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "COMPLEXION", 0f), false, 0, 0, 11 + 1)},
            { "Sun Damage", ("SUNDAMAGE", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "SUNDAMAGE", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "SUNDAMAGE", 0f), false, 0, 0, 10 + 1)},
            { "Lipstick", ("LIPSTICK", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "LIPSTICK", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "LIPSTICK", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "LIPSTICK", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "LIPSTICK", 0), 9 + 1)},
            { "Moles/Freckles", ("MOLESFRECKLES", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "MOLESFRECKLES", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "MOLESFRECKLES", 0f), false, 0, 0, 17 + 1)},
            { "Chest Hair", ("CHESTHAIR", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "CHESTHAIR", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "CHESTHAIR", 0f), true, SettingsData.GetValue<int>("OVERLAYSCOL1", "CHESTHAIR", 0), SettingsData.GetValue<int>("OVERLAYSCOL2", "CHESTHAIR", 0), 16 + 1)},
            { "Body Blemishes", ("BODYBLEMISHES", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "BODYBLEMISHES", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "BODYBLEMISHES", 0f), false, 0, 0, 11 + 1)},
            { "Additional Body Blemishes", ("ADDBODYBLEMISHES", SettingsData.GetValue<int>("PEDHEADOVERLAYPARTS", "ADDBODYBLEMISHES", 0), SettingsData.GetValue<float>("OVERLAYSOPACITY", "ADDBODYBLEMISHES", 0f), false, 0, 0, 1 + 1)},
        };
    }
    #endregion

    /// <summary>
    /// Copies an outfit file into SettingsData and the menus, saves, then has instanceMain load the
    /// model and reapplies tattoos, weapons, components and props.
    /// </summary>
    internal static void LoadPed(string filepath)
    {
        // SettingsData is reloaded so values copied below go into a fresh view of the main file.
        SettingsData = ScriptSettings.Load(@"scripts/SaveGame.ini");
        CustomPedData = ScriptSettings.Load(filepath);

        // For each feature item the label finds the ini key, and the outfit value (or current
        // default) is copied.
        foreach (UIMenuListItem item in _ps_PedFaceFeature.MenuItems)
        {
            string actualValue = pedFaceFeatures.FirstOrDefault(kv => kv.Key == item.Text).Value.Item1;
            dynamic ItemValue = CustomPedData.GetValue("PEDFACE", actualValue, pedFaceFeatures.FirstOrDefault(kv => kv.Key == item.Text).Value.Item2);
            // Items are strings like "-0.50", so each is parsed and compared with the loaded
            // value.
            item.Index = item.Items.FindIndex(x => float.Parse(x.ToString()) == ItemValue);
            SettingsData.SetValue("PEDFACE", actualValue, ItemValue);
        }

        // Same copy for head-blend values under PEDFACEBLEND.
        foreach (UIMenuListItem item in _ps_PedFaceBlend.MenuItems)
        {
            string actualValue = pedFaceBlendDatas.FirstOrDefault(kv => kv.Key == item.Text).Value.Item1;
            dynamic ItemValue = CustomPedData.GetValue("PEDFACEBLEND", actualValue, pedFaceBlendDatas.FirstOrDefault(kv => kv.Key == item.Text).Value.Item2);
            item.Index = item.Items.FindIndex(x => float.Parse(x.ToString()) == ItemValue);
            SettingsData.SetValue("PEDFACEBLEND", actualValue, ItemValue);
        }

        // Walks every overlay item and copies the matching section value from the outfit.
        foreach (UIMenu menu in FaceOverlayInfosDict.Keys)
        {
            foreach (UIMenuListItem menuItem in Enumerable.OfType<UIMenuListItem>(menu.MenuItems))
            {
                // The item's parent submenu label is the overlay part name used as dictionary key.
                string parentMenuType = menuItem.Parent.ParentItem.Text;
                dynamic value = null;

                switch (menuItem.Text)
                {
                    case "Variation":
                        {
                            string actualName = pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item1;
                            value = CustomPedData.GetValue("PEDHEADOVERLAYPARTS", actualName, pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item2);
                            SettingsData.SetValue("PEDHEADOVERLAYPARTS", actualName, value);
                            break;
                        }
                    case "Opacity":
                        {
                            string actualName = pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item1;
                            value = CustomPedData.GetValue("OVERLAYSOPACITY", actualName, pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item3);
                            SettingsData.SetValue("OVERLAYSOPACITY", actualName, value);
                            break;
                        }
                    case "Color 1":
                        {
                            string actualName = pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item1;
                            value = CustomPedData.GetValue("OVERLAYSCOL1", actualName, pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item5);
                            SettingsData.SetValue("OVERLAYSCOL1", actualName, value);
                            break;
                        }
                    case "Color 2":
                        {
                            string actualName = pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item1;
                            value = CustomPedData.GetValue("OVERLAYSCOL2", actualName, pedFaceOverlayParts.FirstOrDefault(kv => kv.Key == parentMenuType).Value.Item6);
                            SettingsData.SetValue("OVERLAYSCOL2", actualName, value);
                            break;
                        }
                }

                // Entries are parsed before comparing, so both int and "0.00" string lists can
                // match.
                menuItem.Index = menuItem.Items.FindIndex(x => float.Parse(x.ToString()) == value);
            }
        }

        // Colour lists start at 0, so stored ids can be used as indexes.
        Eyecolor.Index = CustomPedData.GetValue<int>("PEDEYECOLOR", "EYECOLOR", 0);
        HairColor1.Index = CustomPedData.GetValue<int>("PEDHAIRCOLOR", "COLOR1", 0);
        HairColor2.Index = CustomPedData.GetValue<int>("PEDHAIRCOLOR", "COLOR2", 0);

        SettingsData.SetValue("PEDEYECOLOR", "EYECOLOR", CustomPedData.GetValue<int>("PEDEYECOLOR", "EYECOLOR", 0));
        SettingsData.SetValue("PEDHAIRCOLOR", "COLOR1", CustomPedData.GetValue<int>("PEDHAIRCOLOR", "COLOR1", 0));
        SettingsData.SetValue("PEDHAIRCOLOR", "COLOR2", CustomPedData.GetValue<int>("PEDHAIRCOLOR", "COLOR2", 0));

        // Eight tattoo zones copied, with an empty string where the outfit has none.
        List<string> zoneNameList = new List<string> { "ZONE_BACK", "ZONE_TORSO", "ZONE_NECK", "ZONE_HEAD", "ZONE_LEFT_ARM", "ZONE_RIGHT_ARM", "ZONE_LEFT_LEG", "ZONE_RIGHT_LEG" };
        foreach (string item in zoneNameList)
        {
            SettingsData.SetValue("TATTOOS", item, CustomPedData.GetValue("TATTOOS", item, ""));
        }

        SettingsData.SetValue("HAIRDECALS", "ZONE_HEAD", CustomPedData.GetValue("HAIRDECALS", "ZONE_HEAD", ""));

        // Saved before the calls below so they see the outfit's values in the main file.
        SettingsData.Save();

        instanceMain.StartUpModel(filepath);

        // Tattoo items are rebuilt and reapplied from the copied lists.
        TattooMenu.CreateOverlayItems();
        TattooMenu.UpdateOverlay();
        instanceMain.LoadWeaponSettings();
        // Comps and props run last so the menus read the ped as it stands after the model load.
        UpdateComps();
        UpdateOutfitProps();
    }

    /// <summary>
    /// Copies ped-related sections of the main settings into an outfit file, creating the file
    /// first if needed.
    /// </summary>
    internal void SavePed(string filepath)
    {
        // An empty file is created so ScriptSettings has something to load.
        if (!System.IO.File.Exists(filepath))
        {
            System.IO.FileStream file = System.IO.File.Create(filepath);
            file.Close();
        }

        SettingsData = ScriptSettings.Load(@"scripts/SaveGame.ini");
        CustomPedData = ScriptSettings.Load(filepath);
        // Only these sections are copied; other sections of the main file are not written to
        // outfits.
        List<string> list = new List<string> { "PEDMODEL", "DRAWABLES", "DRAWABLES_TEXTURES", "PROPS", "PROPSTEXTURES", "PEDEYECOLOR", "PEDHAIRCOLOR", "PEDFACE", "PEDFACEBLEND", "PEDHEADOVERLAYPARTS", "OVERLAYSOPACITY", "OVERLAYSCOL1", "OVERLAYSCOL2", "TATTOOS", "HAIRDECALS" };
        // Keys come from Main.defaultValues, so only keys listed there are saved.
        foreach (var section in Main.defaultValues)
        {
            if (list.Contains(section.Key))
            {
                foreach (var key in section.Value.Keys)
                {
                    dynamic value = null;
                    // Each key is copied with a null default.
                    CustomPedData.SetValue(section.Key, key, SettingsData.GetValue(section.Key, key, value));
                }
            }
        }

        CustomPedData.Save();

        // Further ped data is written by Main after the sections above are saved.
        instanceMain.SavePedInfos(filepath);
    }

    /// <summary>
    /// Returns the names (without extension) of every .ini file in the folder; a missing folder
    /// gives an empty list.
    /// </summary>
    internal List<dynamic> GetAllPathFiles(string folderPath)
    {
        List<dynamic> fileNames = new List<dynamic>();

        if (System.IO.Directory.Exists(folderPath))
        {
            string[] iniFiles = System.IO.Directory.GetFiles(folderPath, "*.ini");
            foreach (string filePath in iniFiles)
            {
                // The name without extension is what the menus show and what path + name + ".ini"
                // rebuilds.
                string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                fileNames.Add(fileName);
            }
        }

        return fileNames;
    }


    #region Vars
    /// <summary>
    /// Shared Main object used for model loading, weapon settings and save actions.
    /// </summary>
    public static Main instanceMain = new Main();

    /// <summary>
    /// Reread from disk on every tick and compared with CustomPedList.Items.
    /// </summary>
    internal static List<dynamic> PedList = new List<dynamic>(); // Outfit List, get outfits paths in scripts/SG/Outfits

    /// <summary>
    /// Index i in each list is component i; filled by DoOutfitComps.
    /// </summary>
    internal static List<UIMenu> _compMenus = new List<UIMenu>(); // Stock Components menus
    internal static List<UIMenuListItem> _compMenuVariationItems = new List<UIMenuListItem>(); // Stock Components Variations new items list
    internal static List<UIMenuListItem> _compMenuTextureItems = new List<UIMenuListItem>(); // Stock Components Textures new items list

    /// <summary>
    /// Index i is prop entry i; the handlers shift entries 3 and 4 to other slots.
    /// </summary>
    internal static List<UIMenu> _propMenus = new List<UIMenu>(); // Stock Props menus
    internal static List<UIMenuListItem> _propMenuVariationItems = new List<UIMenuListItem>(); // Stock Props Variations new items list
    internal static List<UIMenuListItem> _propMenuTextureItems = new List<UIMenuListItem>(); // Stock Props Textures new items list

    /// <summary>
    /// Position in this array is the component id, 0 to 11.
    /// </summary>
    internal static string[] compName = new string[12] { "Head", "Beard", "Hair", "Torso", "Legs", "Hands", "Foot", "Teeth/Scarf/Necklace/Bracelets", "Accessories/Tops", "Task/Armor", "Decals and mask", "Auxiliary parts for torso" };
    /// <summary>
    /// Five entries; the last two map to prop slots 6 and 7.
    /// </summary>
    internal static string[] propName = new string[5] { "Hats", "Glasses", "Ear pieces", "Watches", "Bangles" };

    /// <summary>
    /// Created by DoEyeAndHairColors; LoadPed sets their indexes.
    /// </summary>
    internal static UIMenuListItem Eyecolor, HairColor1, HairColor2;

    /// <summary>
    /// Keyed by menu label, enumerated in insertion order to fill the face feature menu.
    /// </summary>
    internal static Dictionary<string, (string // Ped Menu value
        , dynamic // Actual value
        , dynamic // Min value
        , dynamic // Max value
        , dynamic // Interval value
        )> pedFaceFeatures;

    /// <summary>
    /// Items are outfit file names; Misc/CustomPed holds the chosen one.
    /// </summary>
    internal static UIMenuListItem CustomPedList;
    /// <summary>
    /// Same shape as pedFaceFeatures; the step value's type chooses int or float lists.
    /// </summary>
    internal static Dictionary<string, (string // Ped Menu value
        , dynamic // Actual value
        , dynamic // Min value
        , dynamic // Max value
        , dynamic // Interval value
        )> pedFaceBlendDatas;
    /// <summary>
    /// Keyed by overlay label; Item1 is the ini key in the overlay sections.
    /// </summary>
    internal static Dictionary<string, (string // Ped Menu value
        , int // ID Value
        , float // Opacity value
        , bool // Change color ?
        , int // Color 1 value
        , int // Color 2 value
        , int // Max ID Value
        )> pedFaceOverlayParts;
    /// <summary>
    /// Set by DoCustomOutfit; OnCheckboxChange stores it in Misc/LLP.
    /// </summary>
    internal static UIMenuCheckboxItem LoadLastPed;

    /// <summary>
    /// Null until UpdatePedFaceOverlayParts builds the overlay submenus; later used by LoadPed.
    /// </summary>
    internal static Dictionary<UIMenu
        , (UIMenuListItem VariationListItem
        , UIMenuListItem OpacityListItem
        , UIMenuListItem Color1ListItem
        , UIMenuListItem Color2ListItem)> FaceOverlayInfosDict;

    internal static List<UIMenu> zoneMenus = new List<UIMenu>() { _ps_TAD_Torso, _ps_TAD_Head, _ps_TAD_L_Arm, _ps_TAD_R_Arm, _ps_TAD_L_Leg, _ps_TAD_R_Leg, _ps_TAD_Neck, _ps_TAD_Back };
    #endregion

}
