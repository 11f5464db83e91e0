/*
 * Declares internal attribute classes: an empty marker attribute, and one that stores nullability
 * flags as a byte array.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsageAttribute(System.AttributeTargets.Class | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue | System.AttributeTargets.GenericParameter, AllowMultiple=false, Inherited=false)]
    internal sealed class NullableAttribute : System.Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single-byte form wraps its flag in a one-element array, and the array form keeps the
        /// given array.
        /// </summary>
        public NullableAttribute(byte value) { NullableFlags = new byte[] { value }; }
        public NullableAttribute(byte[] value) { NullableFlags = value; }
    }
}
