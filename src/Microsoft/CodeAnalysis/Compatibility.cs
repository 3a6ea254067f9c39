/*
 * Declares the attribute types the C# compiler looks for when embedded attributes, readonly
 * references, nullable reference types and ref-safety rules are used, so that newer language
 * features build on targets whose libraries lack them. Each class is internal and sealed, and its
 * constructors only store their arguments.
 */
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// 主要是兼容.net c# 
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() : base() { }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Used to mark readonly structs and in or readonly-ref parameters and returns.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
        public IsReadOnlyAttribute() : base() { }
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Event | System.AttributeTargets.Field | System.AttributeTargets.GenericParameter | System.AttributeTargets.Parameter | System.AttributeTargets.Property | System.AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : System.Attribute
    {
        /// <summary>
        /// Holds one flag per type position, while the single-byte constructor wraps its one flag
        /// in a one-element array.
        /// </summary>
        public readonly byte[] NullableFlags;
        public NullableAttribute(byte flag) { this.NullableFlags = new byte[] { flag }; }
        public NullableAttribute(byte[] flags) : base() { this.NullableFlags = flags; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Delegate | System.AttributeTargets.Interface | System.AttributeTargets.Method | System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : System.Attribute
    {
        /// <summary>
        /// Holds the default nullability applied to members inside the marked type or method.
        /// </summary>
        public readonly byte Flag;
        public NullableContextAttribute(byte flag) : base() { this.Flag = flag; }
    }

    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : System.Attribute
    {
        /// <summary>
        /// Holds the ref-safety rules version the module was built with.
        /// </summary>
        public readonly int Version;
        public RefSafetyRulesAttribute(int version) : base() { this.Version = version; }
    }
}
