/*
 * Hides an AutoCAD API difference behind a single extension method, and builds a custom pull-down
 * menu in the Acad menu group using late-bound COM calls. The menu is created if missing, emptied,
 * filled with three commands and two separators, then put back on the menu bar.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Com;

namespace MELROLOR.BaseTools
{
    static class CadVersionHandle
    {
        public static void H_IntersectWith(this Entity ent, Entity entityPointer, Autodesk.AutoCAD.DatabaseServices.Intersect intersectType, Point3dCollection points)
        {
            // Both pointer arguments are zero, and any points found are added to the caller's
            // collection.
            ent.IntersectWith(entityPointer, intersectType, points, IntPtr.Zero, IntPtr.Zero);
        }

        public static void addMenu()
        {

        }

        public static void addMenu1()
        {
            //先把菜单给删了

            object menus = LateBinding.GetProperty(LateBinding.Invoke(Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups, "item", "Acad"), "menus");

            // Adding fails if the menu already exists, so the exception is ignored and the lookup
            // below reuses that menu.
            try
            {
                LateBinding.Invoke(menus, "Add", "信手调孔");
            }
            catch
            {

            }
            var newmenu = LateBinding.Invoke(menus, "Item", "信手调孔"); 
            // Index 0 is deleted each time, because each deletion shifts the remaining items down.
            while (Convert.ToInt32(LateBinding.GetProperty(newmenu, "Count")) > 0) 
            {
                LateBinding.Invoke(LateBinding.Invoke(newmenu, "item", 0), "delete");
            }
            LateBinding.Invoke(newmenu, "AddMenuItem", 0, "开启侧边菜单", "\u0003_showMenu ");
            LateBinding.Invoke(newmenu, "AddSeparator", 7);
            LateBinding.Invoke(newmenu, "AddMenuItem", 8, "版本更新", "\u0003_update ");
            LateBinding.Invoke(newmenu, "AddSeparator", 9);
            LateBinding.Invoke(newmenu, "AddMenuItem", 10, "访问官网", "\u0003_openUrl ");
            // Removing first prevents a second copy on the bar, and the catch covers a menu that
            // is not on the bar.
            try
            {
                LateBinding.Invoke(newmenu, "RemoveFromMenuBar");
            }
            catch
            {

            }
            LateBinding.Invoke(newmenu, "InsertInMenuBar", "");
        }


    }



}
