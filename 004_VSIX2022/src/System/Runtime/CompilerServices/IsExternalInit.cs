/*
 * Declares the marker type the C# compiler needs to emit init-only setters on older target
 * frameworks.
 */
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit { }
}
