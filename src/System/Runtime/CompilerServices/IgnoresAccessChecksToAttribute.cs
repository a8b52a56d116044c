/*
 * Repeatable assembly-level marker naming an assembly; the constructor stores nothing, so only the
 * attribute's presence and its argument matter.
 */
#nullable enable
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
