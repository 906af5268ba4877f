// Small working replacement for the NativeUI menu library: not the real library. Menus take the
// frontend controls pressed this frame and are drawn as text on standard output when they change.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
    public delegate void CheckboxChangeEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);
    public delegate void ItemListEvent(UIMenuListItem sender, int newIndex);

    public class UIMenuItem
    {
        public UIMenuItem(string text, string description = "") { Text = text; Description = description; }

        public string Text { get; set; }
        /// <summary>
        /// Kept but never drawn: Draw in this stub shows only titles and item text, while NativeUI
        /// shows the selected item's description under the menu.
        /// </summary>
        public string Description { get; set; }
        public UIMenu Parent { get; internal set; }

        internal virtual string Draw() => Text;
    }

    public class UIMenuCheckboxItem : UIMenuItem
    {
        public UIMenuCheckboxItem(string text, bool check, string description = "") : base(text, description) { Checked = check; }

        public bool Checked { get; set; }

        internal override string Draw() => (Checked ? "[x] " : "[ ] ") + Text;
    }

    public class UIMenuListItem : UIMenuItem
    {
        private int index;

        public UIMenuListItem(string text, List<dynamic> items, int index, string description = "") : base(text, description)
        {
            Items = items;
            Index = index;
        }

        public List<dynamic> Items { get; set; }

        /// <summary>Wraps around the items, so -1 is the last one.</summary>
        public int Index
        {
            get => Items.Count == 0 ? 0 : (index % Items.Count + Items.Count) % Items.Count;
            set => index = value;
        }

        public event ItemListEvent OnListChanged;

        internal void Step(int by)
        {
            if (Items.Count == 0) return;
            Index += by;
            OnListChanged?.Invoke(this, Index);
        }

        internal override string Draw() => Text + " < " + (Items.Count == 0 ? "" : Items[Index]?.ToString()) + " >";
    }

    public class UIMenu
    {
        private int selection;
        internal readonly Dictionary<UIMenuItem, UIMenu> Children = new Dictionary<UIMenuItem, UIMenu>();

        public UIMenu(string title, string subtitle) { Title = title; Subtitle = subtitle; }

        public string Title { get; }
        public string Subtitle { get; }
        public List<UIMenuItem> MenuItems { get; } = new List<UIMenuItem>();
        public bool Visible { get; set; }
        public UIMenu ParentMenu { get; internal set; }
        public UIMenuItem ParentItem { get; internal set; }
        /// <summary>
        /// Stored and never read in this stub, where the mouse plays no part.
        /// </summary>
        public bool MouseControlsEnabled { get; set; } = true;

        public int CurrentSelection
        {
            get => MenuItems.Count == 0 ? 0 : (selection % MenuItems.Count + MenuItems.Count) % MenuItems.Count;
            set => selection = value;
        }

        public event ItemSelectEvent OnItemSelect;
        public event CheckboxChangeEvent OnCheckboxChange;

        public void AddItem(UIMenuItem item)
        {
            item.Parent = this;
            MenuItems.Add(item);
        }

        internal void Process()
        {
            UIMenuItem item = MenuItems.Count == 0 ? null : MenuItems[CurrentSelection];
            // Acts on at most one control per frame, the first that matches in this order;
            // NativeUI also takes mouse input.
            if (Game.IsControlJustPressed(2, Control.FrontendUp)) CurrentSelection--;
            else if (Game.IsControlJustPressed(2, Control.FrontendDown)) CurrentSelection++;
            else if (Game.IsControlJustPressed(2, Control.FrontendLeft)) (item as UIMenuListItem)?.Step(-1);
            else if (Game.IsControlJustPressed(2, Control.FrontendRight)) (item as UIMenuListItem)?.Step(1);
            else if (Game.IsControlJustPressed(2, Control.FrontendAccept) && item is UIMenuCheckboxItem box)
            {
                box.Checked = !box.Checked;
                OnCheckboxChange?.Invoke(this, box, box.Checked);
            }
            else if (Game.IsControlJustPressed(2, Control.FrontendAccept) && item != null)
            {
                OnItemSelect?.Invoke(this, item, CurrentSelection);
                if (Children.TryGetValue(item, out UIMenu child))
                {
                    Visible = false;
                    child.Visible = true;
                }
            }
            else if (Game.IsControlJustPressed(2, Control.FrontendCancel))
            {
                Visible = false;
                if (ParentMenu != null) ParentMenu.Visible = true;
            }
        }

        internal string Draw()
        {
            var lines = new List<string> { $"== {Title}{(string.IsNullOrEmpty(Subtitle) ? "" : " / " + Subtitle)} ==" };
            for (int i = 0; i < MenuItems.Count; i++)
                lines.Add((i == CurrentSelection ? " > " : "   ") + MenuItems[i].Draw());
            return string.Join(Environment.NewLine, lines);
        }
    }

    public class MenuPool
    {
        private readonly List<UIMenu> menus = new List<UIMenu>();
        private string drawn;

        /// <summary>
        /// Both are stored and never read in this stub, while NativeUI acts on them when a menu is
        /// open.
        /// </summary>
        public bool MouseEdgeEnabled { get; set; } = true;
        public bool ControlDisablingEnabled { get; set; } = true;

        public void Add(UIMenu menu) => menus.Add(menu);

        public UIMenu AddSubMenu(UIMenu menu, string text, string description = "")
        {
            var item = new UIMenuItem(text, description);
            menu.AddItem(item);
            var submenu = new UIMenu(menu.Title, text.ToUpperInvariant()) { ParentMenu = menu, ParentItem = item };
            menu.Children[item] = submenu;
            Add(submenu);
            return submenu;
        }

        public List<UIMenu> ToList() => menus.ToList();
        public bool IsAnyMenuOpen() => menus.Any(m => m.Visible);

        public void CloseAllMenus()
        {
            foreach (UIMenu menu in menus) menu.Visible = false;
            Console.WriteLine("(menu closed)");
            drawn = null;
        }

        /// <summary>Handles this frame's controls for the visible menu, then draws it when it changed.</summary>
        public void ProcessMenus()
        {
            // Only the first visible menu is processed and drawn here, where NativeUI processes
            // and draws every visible menu in the pool.
            menus.FirstOrDefault(m => m.Visible)?.Process();
            UIMenu visible = menus.FirstOrDefault(m => m.Visible);
            string text = visible?.Draw() ?? "(menu closed)";
            if (text != drawn) Console.WriteLine(text);
            drawn = text;
        }
    }
}
