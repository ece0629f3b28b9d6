// Stands in for the IDE: its start. Leaves the add-in's install folder in the registry as an
// installer would, then opens the main window, which loads the package named on the command line.
//
//   IdeHost.exe CynoBex|VSIX2022 [--no-install-dir] [--close-dialogs] [steps...]
//   steps, run in order once the package is loaded:
//     --solution PATH   --close-solution   --rename-solution PATH
//     --exec Configure|AttachNow|EnableDisable   --debug run|break|design   --exit
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IdeHost
{
    static class Program
    {
        private const string Usage = "usage: IdeHost.exe CynoBex|VSIX2022 [--no-install-dir] [--close-dialogs] "
            + "[--solution PATH] [--close-solution] [--rename-solution PATH] [--exec Configure|AttachNow|EnableDisable] "
            + "[--debug run|break|design] [--exit]";

        [STAThread]
        static int Main(string[] args)
        {
            string packageName = null;
            bool installDir = true;
            bool closeDialogs = false;
            var steps = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string value = null;
                switch (arg)
                {
                    case "--no-install-dir": installDir = false; continue;
                    case "--close-dialogs": closeDialogs = true; continue;
                    case "--close-solution":
                    case "--exit":
                        break;
                    case "--solution":
                    case "--rename-solution":
                    case "--exec":
                    case "--debug":
                    case "/rootsuffix": // read by the packages themselves
                        if (i + 1 >= args.Length)
                            return Fail("missing value after " + arg);
                        value = args[++i];
                        if (arg == "/rootsuffix")
                            continue;
                        if (arg == "--exec" && !PackageHost.Commands.ContainsKey(value))
                            return Fail("unknown command " + value);
                        if (arg == "--debug" && value != "run" && value != "break" && value != "design")
                            return Fail("unknown debugger mode " + value);
                        break;
                    default:
                        if (packageName != null || (arg != "CynoBex" && arg != "VSIX2022"))
                            return Fail("unknown argument " + arg);
                        packageName = arg;
                        continue;
                }
                steps.Add(new KeyValuePair<string, string>(arg, value));
            }
            if (packageName == null)
                return Fail("which package? CynoBex or VSIX2022");

            InstallFolder.Write(installDir);
            Application.EnableVisualStyles();
            // As the IDE, report what an add-in's handler lets escape and go on; the mode is set
            // before the first window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.Run(new MainForm(packageName, steps, closeDialogs));
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }

    /// <summary>
    /// The value an installer leaves for the packages: HKCU\Software\Solmeria Solutions\Solmeria
    /// Attach, InstallDirectory = the folder that holds the built add-in (bin/addin in the repo).
    /// </summary>
    public static class InstallFolder
    {
        public const string KeyPath = "Software\\Solmeria Solutions\\Solmeria Attach";
        public const string ValueName = "InstallDirectory";

        /// <summary>bin/addin of the repo that holds this host (the first folder above it with ValraBex.sln).</summary>
        public static string AddinFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "ValraBex.sln")))
                    return Path.Combine(dir.FullName, "bin", "addin");
            }
            throw new DirectoryNotFoundException("no ValraBex.sln above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Sets the value to the add-in folder, or removes it (a broken install).</summary>
        public static void Write(bool present)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (present)
                    key.SetValue(ValueName, AddinFolder());
                else
                    key.DeleteValue(ValueName, false);
            }
        }
    }
}
