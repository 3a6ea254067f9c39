// Stand-in for IFoxCAD's late-bound COM calls (IFoxCAD.Com.LateBinding): members are found by name,
// in any case, as COM finds them.
using System;
using System.Reflection;

namespace IFoxCAD.Com
{
    public static partial class LateBinding
    {
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public static object GetProperty(object obj, string name, params object[] args)
        {
            var property = obj.GetType().GetProperty(name, Flags) ?? throw new MissingMemberException(obj.GetType().Name, name);
            return property.GetValue(obj, args.Length == 0 ? null : args);
        }

        public static object Invoke(object obj, string name, params object[] args)
        {
            try
            {
                return obj.GetType().InvokeMember(name, Flags | BindingFlags.InvokeMethod, null, obj, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
