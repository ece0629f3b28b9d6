using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IdeHost;
using Xunit;

namespace ValraBex.Tests
{
    /// <summary>
    /// What the tests share: the attach service stand-in, started once, and the IDE stand-in's DTE
    /// handed to the add-in's settings.
    /// </summary>
    static class TestHost
    {
        static readonly List<string> serviceLines = new List<string>();
        static Process service;
        static Form mainWindow;

        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        public static HostDte NewDte()
        {
            StartService();
            if (mainWindow == null) mainWindow = new Form();
            HostDte dte = new HostDte(mainWindow.Handle);
            Settings.Dte = dte;
            return dte;
        }

        public static void StartService()
        {
            if (service != null) return;
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("VALRABEX_PIPE_DIR"));
            service = Run("AttachService.exe", "\"" + Path.Combine(Folder, "ValraBex.dll") + "\"", serviceLines);
            WaitFor(serviceLines, "listening");
        }

        public static void StopService()
        {
            if (service != null && !service.HasExited) service.Kill();
        }

        /// <summary>
        /// Waits until a line holding the text has come, and gives the lines from the one before
        /// the wait on.
        /// </summary>
        public static string WaitForService(int from, string text)
        {
            WaitFor(serviceLines, text, from);
            lock (serviceLines) return string.Join("\n", serviceLines.GetRange(from, serviceLines.Count - from));
        }

        public static int ServiceLineCount
        {
            get { lock (serviceLines) return serviceLines.Count; }
        }

        public static Process Run(string program, string arguments, List<string> lines)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Folder,
            };
            Process process = Process.Start(info);
            DataReceivedEventHandler add = (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.OutputDataReceived += add;
            process.ErrorDataReceived += add;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static void WaitFor(List<string> lines, string text, int from = 0)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (lines)
                {
                    for (int j = from; j < lines.Count; j++) if (lines[j].Contains(text)) return;
                }
                Thread.Sleep(100);
            }
            lock (lines) throw new TimeoutException("no \"" + text + "\" in:\n" + string.Join("\n", lines));
        }
    }

    /// <summary>
    /// The test classes that use the stand-ins share one run of the service, stopped at the end.
    /// </summary>
    [CollectionDefinition("IDE")]
    public class IdeCollection : ICollectionFixture<IdeCollection>, IDisposable
    {
        public void Dispose()
        {
            TestHost.StopService();
        }
    }
}
