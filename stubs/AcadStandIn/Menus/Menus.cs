// Stand-in for AutoCAD's menu object model reached through COM (Application.MenuGroups): menu groups,
// their pull-down menus with items and separators, and the menu bar those menus are inserted in.
// Members are found by name in any case through IFoxCAD.Com.LateBinding, as COM finds them.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Interop
{
    public sealed class AcadMenuGroups
    {
        private readonly List<AcadMenuGroup> groups = new List<AcadMenuGroup>();

        public AcadMenuGroups() { groups.Add(new AcadMenuGroup("ACAD", MenuBar)); }

        /// <summary>The pull-down menus on the menu bar, in order.</summary>
        public List<AcadPopupMenu> MenuBar { get; } = new List<AcadPopupMenu>();

        public AcadMenuGroup Item(object index) => Menus.Find(groups, index, g => g.Name);
    }

    public sealed class AcadMenuGroup
    {
        internal AcadMenuGroup(string name, List<AcadPopupMenu> bar) { Name = name; Menus = new AcadPopupMenus(bar); }
        public string Name { get; }
        public AcadPopupMenus Menus { get; }
    }

    public sealed class AcadPopupMenus
    {
        private readonly List<AcadPopupMenu> menus = new List<AcadPopupMenu>();
        private readonly List<AcadPopupMenu> bar;

        internal AcadPopupMenus(List<AcadPopupMenu> bar) { this.bar = bar; }

        public AcadPopupMenu Item(object index) => Menus.Find(menus, index, m => m.Name);

        /// <summary>Adds a new menu; a menu of that name already in the group is an error.</summary>
        public AcadPopupMenu Add(string name)
        {
            if (menus.Exists(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) throw new ArgumentException("菜单已存在: " + name);
            var menu = new AcadPopupMenu(name, bar);
            menus.Add(menu);
            return menu;
        }
    }

    public sealed class AcadPopupMenu
    {
        private readonly List<AcadPopupMenu> bar;

        internal AcadPopupMenu(string name, List<AcadPopupMenu> bar) { Name = name; this.bar = bar; }

        public string Name { get; }
        public List<AcadPopupMenuItem> Items { get; } = new List<AcadPopupMenuItem>();
        public int Count => Items.Count;
        public bool OnMenuBar => bar.Contains(this);
        public AcadPopupMenuItem Item(object index) => Menus.Find(Items, index, i => i.Label);

        /// <summary>Inserts an item at the index, or at the end when the index is past it.</summary>
        public AcadPopupMenuItem AddMenuItem(object index, string label, string macro) => Insert(index, new AcadPopupMenuItem(this, label, macro));
        public AcadPopupMenuItem AddSeparator(object index) => Insert(index, new AcadPopupMenuItem(this, null, null));

        private AcadPopupMenuItem Insert(object index, AcadPopupMenuItem item)
        {
            Items.Insert(Math.Min(Convert.ToInt32(index), Items.Count), item);
            return item;
        }

        /// <summary>Puts the menu on the bar at the index, or at its end for a name or past the end.</summary>
        public void InsertInMenuBar(object index)
        {
            bar.Insert(index is int at ? Math.Min(at, bar.Count) : bar.Count, this);
        }

        public void RemoveFromMenuBar()
        {
            if (!bar.Remove(this)) throw new InvalidOperationException("菜单不在菜单栏上: " + Name);
        }
    }

    public sealed class AcadPopupMenuItem
    {
        private readonly AcadPopupMenu parent;

        internal AcadPopupMenuItem(AcadPopupMenu parent, string label, string macro) { this.parent = parent; Label = label; Macro = macro; }

        /// <summary>The text shown; null for a separator.</summary>
        public string Label { get; }
        public string Macro { get; }
        public bool IsSeparator => Label == null;
        public void Delete() => parent.Items.Remove(this);
    }

    internal static class Menus
    {
        /// <summary>An item by its position or, for a string, by its name in any case.</summary>
        internal static T Find<T>(List<T> list, object index, Func<T, string> name)
        {
            if (!(index is string text)) return list[Convert.ToInt32(index)];
            return list.Find(x => string.Equals(name(x), text, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("找不到: " + text);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        static Application() { MenuGroups = new Interop.AcadMenuGroups(); }
    }
}
