// Stands in for the product's attach service, a separate program that receives the add-in's rules
// through CallNamedPipe (Settings.SendToService). It listens on the AF_UNIX socket where the native
// stand-in's CallNamedPipe connects for that pipe name, reads each message as AttachData.Serialize
// writes it, prints the rule set it now holds for the sender and answers "OK" ("ERR" when the
// message cannot be read). The hidden pipe name, message prefix and separator come from the
// add-in's own decoder (ValraBex.Settings.DecodeString), called by reflection.
//
// Usage: mono AttachService.exe [path to ValraBex_17.dll]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace AttachService
{
    class Program
    {
        // The same encoded literals as Settings.SendToService and AttachData.Serialize.
        const string PipeNameLiteral = "VVUnVWliaV5VXGhmJ15nbWtiWm cnOm1tWlxhJ0xea29iXF4.";
        const string PrefixLiteral = "TmldWm1eT0wD";
        const string SeparatorLiteral = "Aw..";

        class RuleSet
        {
            public List<KeyValuePair<string, int>> Exes = new List<KeyValuePair<string, int>>();
            public List<uint> Pids = new List<uint>();
        }

        static MethodInfo decodeString;
        static Type childDebugging;
        static string prefix;
        static string separator;
        static readonly Dictionary<uint, RuleSet> rules = new Dictionary<uint, RuleSet>();

        static int Main(string[] args)
        {
            string addinPath = args.Length > 0 ? args[0] : FindAddin();
            if (addinPath == null || !File.Exists(addinPath))
            {
                Console.Error.WriteLine("AttachService: add-in DLL not found; give its path as the argument.");
                return 1;
            }
            LoadDecoder(Path.GetFullPath(addinPath));
            prefix = Decode(PrefixLiteral);
            separator = Decode(SeparatorLiteral);
            string socketPath = SocketPath(Decode(PipeNameLiteral));

            if (File.Exists(socketPath)) File.Delete(socketPath);
            Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            listener.Bind(new UnixEndPoint(socketPath));
            listener.Listen(5);
            Console.WriteLine("AttachService: listening in " + Path.GetDirectoryName(socketPath));
            Console.Out.Flush();

            Thread acceptThread = new Thread(() => AcceptLoop(listener));
            acceptThread.IsBackground = true;
            acceptThread.Start();

            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            UnixSignal.WaitAny(signals);
            if (File.Exists(socketPath)) File.Delete(socketPath);
            Console.WriteLine("AttachService: stopped");
            Console.Out.Flush();
            return 0;
        }

        /// <summary>
        /// ValraBex_17.dll next to the service, else in bin/addin/ of the first folder above it
        /// that has one (the install folder of the repository).
        /// </summary>
        static string FindAddin()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (File.Exists(Path.Combine(dir, "ValraBex_17.dll"))) return Path.Combine(dir, "ValraBex_17.dll");
            for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "bin", "addin", "ValraBex_17.dll");
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        static void LoadDecoder(string addinPath)
        {
            string addinDir = Path.GetDirectoryName(addinPath);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string candidate = Path.Combine(addinDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            Assembly addin = Assembly.LoadFrom(addinPath);
            decodeString = addin.GetType("ValraBex.Settings", true).GetMethod("DecodeString",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            childDebugging = addin.GetType("ValraBex.ChildDebugging", true);
        }

        static string Decode(string literal)
        {
            return (string)decodeString.Invoke(null, new object[] { literal });
        }

        /// <summary>
        /// The rule of the native stand-in's CallNamedPipe: ($VALRABEX_PIPE_DIR or /tmp) + "/" +
        /// the pipe name with every '\' and '/' replaced by '_'.
        /// </summary>
        static string SocketPath(string pipeName)
        {
            string dir = Environment.GetEnvironmentVariable("VALRABEX_PIPE_DIR");
            if (string.IsNullOrEmpty(dir)) dir = "/tmp";
            return dir + "/" + pipeName.Replace('\\', '_').Replace('/', '_');
        }

        static void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket client = listener.Accept();
                try
                {
                    client.ReceiveTimeout = 5000;
                    client.SendTimeout = 5000;
                    bool ok = Handle(ReadAll(client));
                    client.Send(Encoding.ASCII.GetBytes(ok ? "OK" : "ERR"));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("AttachService: connection failed: " + ex.Message);
                    Console.Out.Flush();
                }
                finally
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// The request ends when the caller shuts down its writing side.
        /// </summary>
        static string ReadAll(Socket client)
        {
            MemoryStream ms = new MemoryStream();
            byte[] buf = new byte[4096];
            int n;
            while ((n = client.Receive(buf)) > 0) ms.Write(buf, 0, n);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Reads prefix, sender id, separator; each exe and its child-debugging value, each
        /// followed by the separator; an extra separator; each debugged id followed by the
        /// separator; an extra separator. The sender's rule set is replaced and printed.
        /// </summary>
        static bool Handle(string message)
        {
            RuleSet set = new RuleSet();
            uint sender;
            try
            {
                if (!message.StartsWith(prefix, StringComparison.Ordinal)) throw new FormatException("unknown prefix");
                string[] tokens = message.Substring(prefix.Length).Split(new[] { separator }, StringSplitOptions.None);
                int i = 0;
                sender = uint.Parse(tokens[i++]);
                while (tokens[i] != "")
                {
                    string exe = tokens[i++];
                    set.Exes.Add(new KeyValuePair<string, int>(exe, int.Parse(tokens[i++])));
                }
                i++;
                while (tokens[i] != "") set.Pids.Add(uint.Parse(tokens[i++]));
                i++;
                if (i != tokens.Length - 1 || tokens[i] != "") throw new FormatException("trailing data");
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                Console.WriteLine("AttachService: unreadable message (" + ex.Message + "), " + message.Length + " characters");
                Console.Out.Flush();
                return false;
            }

            lock (rules) rules[sender] = set;
            StringBuilder sb = new StringBuilder();
            sb.Append("Rules from process ").Append(sender).Append(": ").Append(set.Exes.Count).Append(" exe(s), ")
                .Append(set.Pids.Count).Append(" debugged process(es)").AppendLine();
            foreach (KeyValuePair<string, int> exe in set.Exes)
            {
                string mode = Enum.IsDefined(childDebugging, exe.Value) ? Enum.GetName(childDebugging, exe.Value) : exe.Value.ToString();
                sb.Append("  exe ").Append(exe.Key).Append(" child debugging ").Append(mode).AppendLine();
            }
            foreach (uint pid in set.Pids) sb.Append("  debugged pid ").Append(pid).AppendLine();
            Console.Write(sb.ToString());
            Console.Out.Flush();
            return true;
        }
    }
}
