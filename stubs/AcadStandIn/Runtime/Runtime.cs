// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: the attributes a plug-in declares its commands
// and start class with, the start interface, and the API's exception.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// Only the global-name constructor exists here; AutoCAD's attribute also has constructors
        /// that take a group name, a local name and command flags.
        /// </summary>
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus { OK = 0, InvalidInput, NotInDatabase, KeyNotFound, DuplicateKey, PointNotOnEntity, InvalidIndex, WasErased, NotApplicable, NullObjectId, WrongObjectType, DegenerateGeometry, InvalidExtents }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }
}
