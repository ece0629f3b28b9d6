// Stands in for WPF's System.Windows.Application (PresentationFramework), which Mono lacks. The
// IDE's Shell framework (ThreadHelper.CheckAccess) asks for Application.Current; outside the IDE
// there is no WPF application, so it is null.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]

namespace System.Windows
{
    public class Application : System.Windows.Threading.DispatcherObject
    {
        public static Application Current => null;
    }
}
