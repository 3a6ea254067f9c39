// Stand-in for AutoCAD's part in loading a plug-in: runs the start class that
// [assembly: ExtensionApplication] names and registers [CommandMethod] methods as AutoCAD does,
// from the types that [assembly: CommandClass] names, or from every public type when there is none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    public sealed class CommandTable
    {
        private readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public IEnumerable<string> Names => commands.Keys;

        /// <summary>Loads the plug-in: registers its commands, then calls its start class's Initialize.</summary>
        public void Load(Assembly plugin)
        {
            var classes = plugin.GetCustomAttributes<CommandClassAttribute>().Select(a => a.Type).ToList();
            if (classes.Count == 0) classes = plugin.GetExportedTypes().ToList();
            foreach (var type in classes)
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                    foreach (var attr in method.GetCustomAttributes<CommandMethodAttribute>())
                        commands[attr.GlobalName] = method;
            var start = plugin.GetCustomAttribute<ExtensionApplicationAttribute>();
            if (start != null) ((IExtensionApplication)Activator.CreateInstance(start.Type)).Initialize();
        }

        public bool Has(string name) => commands.ContainsKey(name.TrimStart('_', '.'));

        /// <summary>Runs a command by its global name; an instance command gets one object per class, as in AutoCAD's document context.</summary>
        public void Run(string name)
        {
            var method = commands[name.TrimStart('_', '.')];
            object target = null;
            if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }
}
