// Stand-in for RAGENativeUI: a small working menu library with the members that the plugin calls.
// ProcessMenus drives the visible menu from the keys (Up, Down, Left, Right, Return, Back) and draws it.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rage;
using RAGENativeUI.Elements;

namespace RAGENativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public class MenuPool
    {
        private readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu) => menus.Add(menu);

        // Adds to the parent an item that opens the new submenu.
        public UIMenu AddSubMenu(UIMenu parent, string text)
        {
            UIMenu menu = new UIMenu(parent.Title, text) { ParentMenu = parent };
            UIMenuItem item = new UIMenuItem(text, "");
            parent.AddItem(item);
            parent.SubMenus[item] = menu;
            Add(menu);
            return menu;
        }

        public bool IsAnyMenuOpen() => menus.Any(menu => menu.Visible);

        public void CloseAllMenus() => menus.ForEach(menu => menu.Visible = false);

        public void ProcessMenus()
        {
            menus.FirstOrDefault(menu => menu.Visible)?.Control();
            menus.FirstOrDefault(menu => menu.Visible)?.Draw();
        }
    }

    public class UIMenu
    {
        internal readonly Dictionary<UIMenuItem, UIMenu> SubMenus = new Dictionary<UIMenuItem, UIMenu>();
        internal UIMenu ParentMenu;
        private readonly List<UIMenuItem> items = new List<UIMenuItem>();
        private int selected;

        public UIMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public event ItemSelectEvent OnItemSelect;

        public string Title { get; }

        public string Subtitle { get; }

        public bool Visible { get; set; }

        /// <summary>
        /// Both flags are only stored in this stub. In RAGENativeUI they decide whether the camera
        /// can move and whether the mouse can drive the menu while it is open.
        /// </summary>
        public bool AllowCameraMovement { get; set; }

        public bool MouseControlsEnabled { get; set; }

        public void AddItem(UIMenuItem item) => items.Add(item);

        internal void Control()
        {
            UIMenuItem item = items[selected];
            if (Game.IsKeyDown(Keys.Up)) selected = (selected + items.Count - 1) % items.Count;
            if (Game.IsKeyDown(Keys.Down)) selected = (selected + 1) % items.Count;
            if (Game.IsKeyDown(Keys.Left)) (item as UIMenuScrollerItem)?.Step(-1);
            if (Game.IsKeyDown(Keys.Right)) (item as UIMenuScrollerItem)?.Step(1);
            if (Game.IsKeyDown(Keys.Back))
            {
                Visible = false;
                if (ParentMenu != null) ParentMenu.Visible = true;
            }
            if (Game.IsKeyDown(Keys.Return))
            {
                if (SubMenus.TryGetValue(item, out UIMenu menu))
                {
                    Visible = false;
                    menu.Visible = true;
                }
                else
                {
                    OnItemSelect?.Invoke(this, item, selected);
                }
            }
        }

        // The title, the subtitle and each item, the selected one marked with ">".
        internal void Draw()
        {
            // This stub draws plain white text lines, where RAGENativeUI draws a banner, a
            // background and styled items.
            Rage.Graphics graphics = new Rage.Graphics();
            string[] lines = new[] { Title, Subtitle }.Concat(items.Select((item, i) => (i == selected ? "> " : "  ") + item)).ToArray();
            for (int i = 0; i < lines.Length; i++)
            {
                graphics.DrawText(lines[i], "Arial", 18f, new PointF(1400f, 40f + 30f * i), Color.White, RectangleF.Empty);
            }
        }
    }
}
