/*
 * Builds tattoo and hair-decal choices for the player character from the JSON file
 * scripts/SaveGameTattoos.json and applies the saved ones to the ped. Both public methods re-read
 * and re-parse that file on every call. They keep only the Ped entries whose upper-cased name
 * equals the player's model. CreateOverlayItems fills the nine SaveGameMenu submenus with
 * checkboxes, ticked from SaveGameMenu.SettingsData. UpdateOverlay reads the same settings, wipes
 * the ped's decorations and puts back each saved overlay through native calls. Both methods depend
 * on these shared menus and settings, and the nested classes mirror the JSON layout for
 * Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using GTA;
using GTA.Native;
using NativeUI;
static partial class TattooMenu
{
    /// <summary>
    /// Rebuilds every tattoo submenu from scratch, so calling it again never stacks duplicate
    /// items, except from several Ped entries matching the same model.
    /// </summary>
    public static void CreateOverlayItems()
    {
        // The path is relative, so it resolves against the process working directory; a missing
        // file throws here, and nothing in this method catches it.
        string jsonText = File.ReadAllText("scripts/SaveGameTattoos.json");

        // Désérialisation du fichier JSON en objets
        TattooRoot jsonData = JsonConvert.DeserializeObject<TattooRoot>(jsonText);

        // Vérification si le fichier JSON est valide
        if (jsonData?.PedDecalOverlays?.Ped is null)
        {
            Console.WriteLine("Format JSON invalide !");
            return;
        }

        // Vider le menu avant d'y ajouter de nouveaux éléments
        SaveGameMenu._ps_TAD_Head.MenuItems.Clear();
        SaveGameMenu._ps_TAD_Neck.MenuItems.Clear();
        SaveGameMenu._ps_TAD_Back.MenuItems.Clear();
        SaveGameMenu._ps_TAD_Torso.MenuItems.Clear();
        SaveGameMenu._ps_TAD_L_Arm.MenuItems.Clear();
        SaveGameMenu._ps_TAD_R_Arm.MenuItems.Clear();
        SaveGameMenu._ps_TAD_L_Leg.MenuItems.Clear();
        SaveGameMenu._ps_TAD_R_Leg.MenuItems.Clear();
        SaveGameMenu._ps_TAD_HairDecals.MenuItems.Clear();
        // Every Ped entry whose name matches is processed, not just the first, so two matching
        // entries add their items twice.
        foreach (var overlay in jsonData.PedDecalOverlays.Ped)
        {
            if (overlay.Name.ToUpper() == Game.Player.Character.Model)
            {
                foreach (KeyValuePair<string, Zone> entry in overlay.TypeTattoo)
                {
                    string key = entry.Key;
                    Zone zone = entry.Value;
                    if (zone.Overlays != null)
                    {
                        foreach (var item in zone.Overlays)
                        {
                            // A checkbox starts unticked and is ticked below only if the saved
                            // string lists its caption.
                            UIMenuCheckboxItem checkboxItem = new UIMenuCheckboxItem(item.Caption, false);
                            switch (key)
                            {
                                case "ZONE_HEAD":
                                    SaveGameMenu._ps_TAD_Head.AddItem(checkboxItem);
                                    break;
                                case "ZONE_NECK":
                                    SaveGameMenu._ps_TAD_Neck.AddItem(checkboxItem);
                                    break;
                                case "ZONE_BACK":
                                    SaveGameMenu._ps_TAD_Back.AddItem(checkboxItem);
                                    break;
                                case "ZONE_TORSO":
                                    SaveGameMenu._ps_TAD_Torso.AddItem(checkboxItem);
                                    break;
                                case "ZONE_LEFT_ARM":
                                    SaveGameMenu._ps_TAD_L_Arm.AddItem(checkboxItem);
                                    break;
                                case "ZONE_RIGHT_ARM":
                                    SaveGameMenu._ps_TAD_R_Arm.AddItem(checkboxItem);
                                    break;
                                case "ZONE_LEFT_LEG":
                                    SaveGameMenu._ps_TAD_L_Leg.AddItem(checkboxItem);
                                    break;
                                case "ZONE_RIGHT_LEG":
                                    SaveGameMenu._ps_TAD_R_Leg.AddItem(checkboxItem);
                                    break;
                                // An unknown zone key still builds a checkbox and checks its saved
                                // state, but the checkbox is attached to no menu.
                                default:
                                    break;
                            }
                            // The saved value for a zone is a single string. A checkbox is ticked
                            // when the item's caption is one of its "/"-ended names, so several
                            // captions can be stored under one key.
                            string savedCaptions = SaveGameMenu.SettingsData.GetValue("tattoos",key,"");
                            // Example: saved "Skull/Rose/" becomes "/Skull/Rose/", which contains
                            // "/Rose/" but not "/Ros/", so a caption that is only part of a name
                            // is never ticked.
                            if (("/" + savedCaptions).Contains("/" + checkboxItem.Text + "/")) // Vérifier s'il était coché
                            {
                                checkboxItem.Checked = true;
                            }
                        }
                    }
                }
                // Hair decals are optional per ped, unlike TypeTattoo, which is enumerated without
                // a null check.
                if (overlay.HairDecal != null)
                {
                    foreach (KeyValuePair<string, Zone> entry in overlay.HairDecal)
                    {
                        string key = entry.Key;
                        Zone zone = entry.Value;
                        if (zone.Overlays != null)
                        {
                            foreach (var item in zone.Overlays)
                            {
                                UIMenuCheckboxItem checkboxItem = new UIMenuCheckboxItem(item.Caption, false);
                                // Only the ZONE_HEAD hair-decal zone is used; entries under other
                                // keys are skipped without any menu item.
                                if (key == "ZONE_HEAD")
                                {
                                    SaveGameMenu._ps_TAD_HairDecals.AddItem(checkboxItem);
                                    string savedCaptions = SaveGameMenu.SettingsData.GetValue("HairDecals",key,"");
                                    if (("/" + savedCaptions).Contains("/" + checkboxItem.Text + "/")) // Vérifier s'il était coché
                                    {
                                        checkboxItem.Checked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Applies the saved choices to the live ped. It reads captions from settings, not from the
    /// menu checkboxes, so it reflects whatever was last written to SettingsData.
    /// </summary>
    public static void UpdateOverlay()
    {
        // Both body and facial decorations are cleared first so that unticked overlays disappear;
        // without this, each call would only add on top of the old ones.
        Function.Call(Hash.CLEAR_PED_DECORATIONS, Game.Player.Character);
        Function.Call(Hash._CLEAR_PED_FACIAL_DECORATIONS, Game.Player.Character);
        string jsonText = File.ReadAllText("scripts/SaveGameTattoos.json");

        // Désérialisation du fichier JSON en objets
        TattooRoot jsonData = JsonConvert.DeserializeObject<TattooRoot>(jsonText);

        // Vérification si le fichier JSON est valide
        if (jsonData?.PedDecalOverlays?.Ped is null)
        {
            Console.WriteLine("Format JSON invalide !");
            return;
        }

        foreach (var overlay in jsonData.PedDecalOverlays.Ped)
        {
            if (overlay.Name.ToUpper() == Game.Player.Character.Model)
            {
                foreach (KeyValuePair<string, Zone> entry in overlay.TypeTattoo)
                {
                    string key = entry.Key;
                    Zone zone = entry.Value;
                    if (zone?.Overlays != null)
                    {
                        foreach (var item in zone.Overlays)
                        {
                            // Reads from the TATTOOS section; the lookup key is the zone name from
                            // the JSON, such as ZONE_HEAD.
                            var savedCaptions = SaveGameMenu.SettingsData.GetValue("TATTOOS",key,"");
                            if (("/" + savedCaptions).Contains("/" + item.Caption + "/")) // Vérifier s'il était coché
                            {
                                // The game identifies decorations by the joaat hashes of the
                                // collection and overlay names, so both strings are hashed before
                                // the decoration call.
                                uint colHash = Function.Call<uint>(Hash.GET_HASH_KEY, item.Collection);
                                uint overlayHash = Function.Call<uint>(Hash.GET_HASH_KEY, item.Name);
                                Function.Call(Hash._SET_PED_DECORATION, Game.Player.Character, colHash, overlayHash);
                            }
                        }
                    }
                }
                // Hair decals go through the facial-decoration native, which is why the facial
                // clear at the top of the method is also needed.
                if (overlay.HairDecal != null)
                {
                    foreach (KeyValuePair<string, Zone> entry in overlay.HairDecal)
                    {
                        string key = entry.Key;
                        Zone zone = entry.Value;
                        if (zone?.Overlays != null)
                        {
                            foreach (var item in zone.Overlays)
                            {
                                var savedCaptions = SaveGameMenu.SettingsData.GetValue("HairDecals",key,"");
                                if (("/" + savedCaptions).Contains("/" + item.Caption + "/")) // Vérifier s'il était coché
                                {
                                    uint colHash = Function.Call<uint>(Hash.GET_HASH_KEY, item.Collection);
                                    uint overlayHash = Function.Call<uint>(Hash.GET_HASH_KEY, item.Name);
                                    Function.Call(Hash._SET_PED_FACIAL_DECORATION, Game.Player.Character, colHash, overlayHash);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    // Structures pour correspondre à la structure du JSON
    private class TattooRoot
    {
        /// <summary>
        /// Top-level object of the JSON; if it or its Ped list is missing, both methods print a
        /// message and stop.
        /// </summary>
        [JsonProperty("PedDecalOverlays")]
        public PedDecalOverlays PedDecalOverlays { get; set; }
    }

    private class PedDecalOverlays
    {
        [JsonProperty("Ped")]
        public List<Ped> Ped { get; set; }
    }

    private class Ped
    {
        /// <summary>
        /// The leading hyphen in these JSON names matches attribute-style keys in the file; Hash is
        /// read but never used by the methods shown.
        /// </summary>
        [JsonProperty("-hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Compared after ToUpper against the player model, so the JSON value may use any letter
        /// case.
        /// </summary>
        [JsonProperty("-name")]
        public string Name { get; set; }

        /// <summary>
        /// Maps zone keys such as ZONE_TORSO to their overlays; the switch in CreateOverlayItems
        /// recognises eight of them.
        /// </summary>
        [JsonProperty("TYPE_TATTOO")]
        public Dictionary<string, Zone> TypeTattoo { get; set; }

        /// <summary>
        /// Read from USERTYPE_HAIR; stays null when the key is absent, which both methods check
        /// before looping.
        /// </summary>
        [JsonProperty("USERTYPE_HAIR")]
        public Dictionary<string, Zone> HairDecal { get; set; }
    }

    private partial class Zone
    {
        /// <summary>
        /// Kept as object so that the JSON value can take more than one shape.
        /// </summary>
        [JsonProperty("OVERLAY")]
        private object Overlay { get; set; }
    }

    /// <summary>
    /// One decoration: Collection and Name are hashed for the natives, and Caption is the menu text
    /// and the token stored in settings.
    /// </summary>
    private class Overlay
    {
        [JsonProperty("-collection")]
        public string Collection { get; set; }

        [JsonProperty("-name")]
        public string Name { get; set; }

        [JsonProperty("-caption")]
        public string Caption { get; set; }
    }

}
