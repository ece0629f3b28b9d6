/*
 * Keeps the add-in's configuration in static fields, stores it as XML in a file under the user's
 * application-data folder, and pushes the active part of it to a separate service over a named
 * pipe. Load and Save both hold a named mutex while they touch the file. Each copies field by
 * field between the live objects and a freshly built _Settings graph that XmlSerializer reads or
 * writes. Settings are kept per solution path in AllSolutionSettings, and CurrentSolutionSettings
 * points at the entry for SolutionPath, so SetSolution or Load must run before FindExeSettings or
 * SendUpdate read it. Save ends by calling SendUpdate, which first runs CheckTrial against a count
 * kept in the registry and then builds and sends the exe list.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using EnvDTE80;
using System.Threading;
using System.Runtime.InteropServices;


namespace ValraBex
{

class Settings
{
	/// <summary>
	/// The path is the application-data folder followed by two DecodeString parts, joined with the
	/// platform separator; Save creates the directory when it is missing.
	/// </summary>
	static string SettingsFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + DecodeString("Pmdta2J aZxk6bW 1aXGE.") + Path.DirectorySeparatorChar + DecodeString("T F5t bWJn YGwncWZl");
	/// <summary>
	/// A named mutex lets separate processes that open the same name take turns on the settings
	/// file through LockSettings and UnlockSettings.
	/// </summary>
	static Mutex SettingsMutex = new Mutex(false, DecodeString("XG hmJ15 nbWtiW mcnPmd ta2Ja Z zptbV p cYSdM X m 1tYmdgbEZubV5x"));
	public static bool DefaultAddinEnabled = true;
	public static bool DefaultSuppressAllAccessErrors = false;
	public static bool DefaultSuppressAllAttachErrors = false;
	public static bool DefaultTutorialClicked = false;
	public static string LicenseKey = "";
	public static bool IsLicensed = false;
	public static string LicenseText = DecodeString("TWt iWmUZZWJcX mdsXhkhXG ViXGQZbWgZX mdtX msZZWJcXmds Xhl kXnIi");
	public static string LicenseSummary = DecodeString("IU1r YlplGWVi XF5nbF4i");
	/// <summary>
	/// Both stay null until the first CheckTrial joins the part fields below, in order, into the
	/// registry key path and value name.
	/// </summary>
	static string trialRegistryKey = null;
	static string trialRegistryValue = null;
	static DateTime lastTrialCheck = new DateTime(2000, 1, 1);
	static DateTime lastTrialDay = new DateTime(2000, 1, 1);
	/// <summary>
	/// 999 is a sentinel. TrialDaysLeft at 999 means the registry has not been read yet, and
	/// lastReminderDays at 999 never equals a real count, so the first count of 3 or less gets a
	/// reminder.
	/// </summary>
	static int lastReminderDays = 999;
	public static int TrialDaysLeft = 999;
	static string trialKeyPart0 = DecodeString("QU Q,Ul g8T ktLP kdNWE5MPks.");
	static string trialKeyPart1 = DecodeString("VQ..");
	static string trialKeyPart2 = DecodeString("T GhfbX Baa14.");
	static string trialKeyPart3 = DecodeString("VQ..");
	static string trialKeyPart4 = DecodeString("Rm Jca2hsaF9t");
	static string trialKeyPart5 = DecodeString("VQ..");
	static string trialKeyPart6 = DecodeString("UGJnXW hwbA..");
	static string trialKeyPart7 = DecodeString("VQ..");
	static string trialKeyPart8 = DecodeString("PG5ra15n bQ..");
	static string trialKeyPart9 = DecodeString("T1 5r bGJoZw..");
	static string trialValuePart0 = DecodeString("dCk.");
	static string trialValuePart1 = DecodeString("LC0w XFwp");
	static string trialValuePart2 = DecodeString("LiY vMQ..");
	static string trialValuePart3 = DecodeString("LS4mL TA.");
	static string trialValuePart4 = DecodeString("MFwmW14.");
	static string trialValuePart5 = DecodeString("KSkm Wis.");
	static string trialValuePart6 = DecodeString("XS0 vXCteWzA.");
	static string trialValuePart7 = DecodeString("LDB2");

	public static bool DefaultExeEnabled = true;
	public static ChildDebugging DefaultChildDebugging = ChildDebugging.All;
	public static DebuggerType DefaultDebuggerType = DebuggerType.Native;
	public static OnAttachAction DefaultOnAttachAction = OnAttachAction.Continue;
	public static bool AddinEnabled = DefaultAddinEnabled;
	/// <summary>
	/// Keyed by solution path, with Consts.NoSolution as the key when no solution is open.
	/// </summary>
	public static Dictionary<string, _SolutionSettings> AllSolutionSettings = new Dictionary<string, _SolutionSettings>();
	public static _SolutionSettings CurrentSolutionSettings = null;
	public static bool SuppressAllAccessErrors = DefaultSuppressAllAccessErrors;
	public static List<string> SuppressedAccessErrors = new List<string>();
	public static bool SuppressAllAttachErrors = DefaultSuppressAllAttachErrors;
	public static List<string> SuppressedAttachErrors = new List<string>();
	public static bool TutorialClicked = DefaultTutorialClicked;

	public static DTE2 Dte;
	public static WindowProxy OwnerWindow = null;

	public static string SolutionPath = Consts.NoSolution;

	/// <summary>
	/// Holds the XML of the last send that succeeded; SendToService compares against it when
	/// onlyIfChanged is set.
	/// </summary>
	static string lastSentXml = "";


	#region Settings
	public static string ChildDebuggingToString(ChildDebugging childDebugging)
	{
		switch (childDebugging)
		{
			case ChildDebugging.All: return DecodeString("OmVwWnJs");
			case ChildDebugging.Children: return DecodeString("QiBmGV1eW25gYGJnYBlibWwZYmZmXl1iWm1eGWlaa15nbQ..");
			case ChildDebugging.Grandchildren: return DecodeString("QiBmGV1eW25gYGJnYBlaZ3IZaF8ZYm1sGWlaa15nbWw.");
			case ChildDebugging.NoDuplicates: return DecodeString("QiBmGWdobRlaZWte Wl1yGV1eW25gYGJnYBlibWwZXnFe");
			default: return DecodeString("IU5 nZGdocGci");
		}
	}

	/// <summary>
	/// Compares against the same decoded literals that ChildDebuggingToString returns, and any
	/// unknown text gives All; DecodeString strips spaces, so spaces inside a literal don't change
	/// the match.
	/// </summary>
	public static ChildDebugging ParseChildDebugging(string s)
	{
		if (s == DecodeString("OmVwWnJs")) return ChildDebugging.All;
		else if (s == DecodeString("QiBmGV1eW 25gYGJnYBlibWwZYmZmXl1iWm1eGWlaa15nbQ..")) return ChildDebugging.Children;
		else if (s == DecodeString("QiBmGV1eW25gYGJnYBlaZ3IZaF8ZYm1sGWlaa15nbWw.")) return ChildDebugging.Grandchildren;
		else if (s == DecodeString("QiBmGWdobRla ZWteWl1yGV1eW25gYG JnYBlibWwZXnFe")) return ChildDebugging.NoDuplicates;
		else return ChildDebugging.All;
	}

	/// <summary>
	/// Maps each debugger type to an engine identifier string, and unknown values get the same
	/// fallback text as the ToString methods.
	/// </summary>
	public static string DebuggerTypeToEngine(DebuggerType debuggerType)
	{
		switch (debuggerType)
		{
			case DebuggerType.Managed: return DecodeString("dC0tMj48LTw8 JiwpP SsmLSksKy Y yK y 4vJj4, K j E,Oy0qOy8rO3Y.");
			case DebuggerType.Native: return DecodeString("dCw 7LTAvPSwu JjotKSo mKio9KyY6O j0tJikpPCktPz IyKSowKnY.");
			case DebuggerType.CoreCLR: return DecodeString("dCs,LC8-Kj0tJ jsr LDwmLSwuPSY6Oy0qJiox Pi8pMTItKSksMXY.");
			default: return DecodeString("IU 5nZGdocGci");
		}
	}

	public static string DebuggerTypeToString(DebuggerType debuggerType)
	{
		switch (debuggerType)
		{
			case DebuggerType.Managed: return DecodeString("RlpnWmBeXQ..");
			case DebuggerType.Native: return DecodeString("R1ptYm9e");
			case DebuggerType.CoreCLR: return DecodeString("PGhrXjxFSw..");
			default: return DecodeString("IU5nZGd ocGci");
		}
	}

	public static DebuggerType ParseDebuggerType(string s)
	{
		// Unknown or empty text parses to Native, which is also DefaultDebuggerType.
		if (s == DecodeString("RlpnWmBeXQ..")) return DebuggerType.Managed;
		else if (s == DecodeString("R1ptYm9e")) return DebuggerType.Native;
		else if (s == DecodeString("PGhrXjxFSw..")) return DebuggerType.CoreCLR;
		else return DebuggerType.Native;
	}

	public static string OnAttachActionToString(OnAttachAction action)
	{
		switch (action)
		{
			case OnAttachAction.Break: return DecodeString("O2teWmQ.");
			case OnAttachAction.Continue: return DecodeString("PGhnbWJnbl4.");
			default: return DecodeString("IU5nZGdocGci");
		}
	}

	public static OnAttachAction ParseOnAttachAction(string s)
	{
		// Unknown text parses to Continue, which is also DefaultOnAttachAction.
		if (s == DecodeString("O2teWmQ.")) return OnAttachAction.Break;
		else if (s == DecodeString("PGhnbWJnbl4.")) return OnAttachAction.Continue;
		else return OnAttachAction.Continue;
	}

	public static void SetSolution(string pathname) { SetSolution(pathname, true); }
	public static void SetSolution(string pathname, bool doLoadSave)
	{
		Util.Log_writeLog(Util.LogLevel.INFO, DecodeString("TF5tTGhlbm1iaGdJWm1hZ1pmXiEebCI."), pathname);
		// A null or empty path falls back to the shared Consts.NoSolution key. This means settings are
		// still stored when no solution is open.
		SolutionPath = (pathname == null || pathname == "" ? Consts.NoSolution : pathname);
		// Load selects or creates the entry for the new path, and Save then writes that entry to
		// the file and pushes an update to the service.
		if (doLoadSave)
		{
			Load();
			Save();
		}
	}

	static void SelectSolutionSettings()
	{
		// After this call CurrentSolutionSettings is never null, because a path with no entry gets
		// an empty _SolutionSettings added under it.
		if (!AllSolutionSettings.TryGetValue(SolutionPath, out CurrentSolutionSettings))
		{
			_SolutionSettings settings = new _SolutionSettings();
			AllSolutionSettings.Add(SolutionPath, settings);
			CurrentSolutionSettings = settings;
		}
	}

	/// <summary>
	/// Returns, in list order, every enabled exe entry of the current solution that isMatch
	/// accepts, or an empty list when none match.
	/// </summary>
	public static List<_ExeSettings> FindExeSettings(string exePath)
	{
		List<_ExeSettings> found = new List<_ExeSettings>();
		foreach (_ExeSettings es in CurrentSolutionSettings.exes) if (es.enabled && es.isMatch(exePath)) found.Add(es);
		return found;
	}

	public static void RenameSolution(string newPathname)
	{
		Util.Log_writeLog(Util.LogLevel.INFO, DecodeString("SGdMaGVubWJoZ0teZ1pmXl0hHmwiGSFcbmtrXmdtGWJsGR5sIg.."), newPathname, (CurrentSolutionSettings == null ? DecodeString("Z25l ZQ..") : DecodeString("Z2htGWduZ WU.")));
		// Nothing happens until a solution's settings have been selected.
		if (CurrentSolutionSettings != null)
		{
			// Load re-reads the file first and replaces CurrentSolutionSettings with the stored
			// entry, so the stored entry is the one moved; Dictionary.Add throws ArgumentException
			// if newPathname is already a key.
			Load();
			AllSolutionSettings.Remove(SolutionPath);
			AllSolutionSettings.Add(newPathname, CurrentSolutionSettings);
			// Passing false only changes SolutionPath, and the Save below writes the entry under
			// its new key.
			SetSolution(newPathname, false);
			Save();
		}
	}

	/// <summary>
	/// Copies every live value into a new graph before serializing, so the stored data is a
	/// snapshot of the live lists. Any exception shows a message box instead of propagating, the
	/// mutex is released in finally, and SendUpdate runs after the lock is dropped, even when
	/// writing failed.
	/// </summary>
	public static void Save()
	{
		LockSettings();
		StreamWriter sw = null;
		try
		{
			string directory = Path.GetDirectoryName(SettingsFilePath);
			if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
			sw = new StreamWriter(SettingsFilePath);

			_Settings _settings = new _Settings();
			_settings.suppressAllAccessErrors = SuppressAllAccessErrors;
			_settings.suppressedAccessErrors = new List<string>(SuppressedAccessErrors);
			_settings.suppressAllAttachErrors = SuppressAllAttachErrors;
			_settings.tutorialClicked = TutorialClicked;
			_settings.suppressedAttachErrors = new List<string>(SuppressedAttachErrors);
			_settings.key = LicenseKey;
			foreach (KeyValuePair<string, _SolutionSettings> p in AllSolutionSettings)
			{
				_SolutionSettings newSettings = new _SolutionSettings();
				newSettings.addinEnabled = p.Value.addinEnabled;
				newSettings.exes = new List<_ExeSettings>();
				foreach (_ExeSettings es in p.Value.exes)
				{
					_ExeSettings newES = new _ExeSettings();
					newES.name = es.name;
					newES.enabled = es.enabled;
					newES.childDebugging = es.childDebugging;
					newES.debuggerType = es.debuggerType;
					newES.onAttachAction = es.onAttachAction;
					newES.condition = es.condition;
					newSettings.exes.Add(newES);
				}
				_settings.solutions.Add(new _SolutionAndSettings(p.Key, newSettings));
			}

			XmlSerializer xs = new XmlSerializer(typeof(_Settings));
			xs.Serialize(sw, _settings);
			sw.Close();

			// Re-checks LicenseKey so IsLicensed matches what was just written.
			UpdateLicense();
		}
		catch (Exception ex)
		{
			MessageBox.Show(OwnerWindow, ex.Message, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		finally
		{
			if (sw != null) sw.Dispose();
			UnlockSettings();
		}
		SendUpdate(false, true);
	}

	/// <summary>
	/// Replaces all in-memory settings with the file's content under the lock. An IOException on
	/// opening, which includes a missing file, only resets the current solution's entry and keeps
	/// the others; any later failure, such as malformed XML, shows the path and error text and
	/// resets the current entry.
	/// </summary>
	public static void Load()
	{
		LockSettings();
		StreamReader sr = null;
		try
		{
			try
			{
				sr = new StreamReader(SettingsFilePath);
			}
			catch (IOException)
			{
				CreateDefaultSolutionSettings();
				// Returning inside try still runs finally, so the mutex is released and the reader
				// disposed.
				return;
			}

			XmlSerializer xs = new XmlSerializer(typeof(_Settings));
			_Settings _settings = (_Settings)xs.Deserialize(sr);
			sr.Close();

			SuppressAllAccessErrors = _settings.suppressAllAccessErrors;
			SuppressedAccessErrors = new List<string>(_settings.suppressedAccessErrors);
			SuppressAllAttachErrors = _settings.suppressAllAttachErrors;
			TutorialClicked = _settings.tutorialClicked;
			SuppressedAttachErrors = new List<string>(_settings.suppressedAttachErrors);
			// The stored key has one decoded sequence removed and another replaced before it is
			// verified.
			LicenseKey = _settings.key.Replace(DecodeString("Bg.."), "").Replace(DecodeString("Aw.."), DecodeString("BgM."));
			// Building a new dictionary drops solutions that exist only in memory;
			// SelectSolutionSettings below re-adds the current path if the file lacked it.
			AllSolutionSettings = new Dictionary<string, _SolutionSettings>();
			foreach (_SolutionAndSettings sas in _settings.solutions)
			{
				_SolutionSettings newSettings = new _SolutionSettings();
				newSettings.addinEnabled = sas.settings.addinEnabled;
				newSettings.exes = new List<_ExeSettings>();
				foreach (_ExeSettings es in sas.settings.exes)
				{
					_ExeSettings newES = new _ExeSettings();
					newES.name = es.name;
					newES.enabled = es.enabled;
					newES.childDebugging = es.childDebugging;
					newES.debuggerType = es.debuggerType;
					newES.onAttachAction = es.onAttachAction;
					newES.condition = es.condition;
					newSettings.exes.Add(newES);
				}
				AllSolutionSettings.Add(sas.solution, newSettings);
			}

			SelectSolutionSettings();
			UpdateLicense();
			return;
		}
		catch (Exception ex)
		{
			string message = ex.Message;
			// Appends the inner exception's message, wrapped in two decoded pieces, so the dialog
			// shows both errors.
			if (ex.InnerException != null) message += DecodeString("GSE.") + ex.InnerException.Message + DecodeString("Ig..");
			string error = string.Format(DecodeString("TWFea14Zc FpsG VpnGV 5ra2hrGWVoWl1iZ2A ZbWFeGWx ebW1iZ2BsGV9 iZV4Z dC l2AwM, c VxeaW1iaGczGX Qq dgMDS15sXm1 tYm dgGW1oGV1eX1puZW1sJw.."), SettingsFilePath, message);
			CreateDefaultSolutionSettings();
			MessageBox.Show(OwnerWindow, error, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		finally
		{
			if (sr != null) sr.Dispose();
			UnlockSettings();
		}
	}

	/// <summary>
	/// Returns true at once when licensed and false only when unlicensed with zero days left. A
	/// quiet call always runs the check, while a non-quiet one runs it only after more than
	/// 3,000,000,000 ticks, 300 seconds at 100 ns per tick, since lastTrialCheck; quiet calls never
	/// show a reminder.
	/// </summary>
	public static bool CheckTrial(bool quiet, bool decrement)
	{
		if (IsLicensed) return true;

		DateTime now = DateTime.Now;
		if (trialRegistryValue == null)
		{
			trialRegistryKey = trialKeyPart0 + trialKeyPart1 + trialKeyPart2 + trialKeyPart3 + trialKeyPart4 + trialKeyPart5 + trialKeyPart6 + trialKeyPart7 + trialKeyPart8 + trialKeyPart9;
			trialRegistryValue = trialValuePart0 + trialValuePart1 + trialValuePart2 + trialValuePart3 + trialValuePart4 + trialValuePart5 + trialValuePart6 + trialValuePart7;
		}

		if (quiet || (now.Ticks - lastTrialCheck.Ticks) > (3000000000))
		{
			if (TrialDaysLeft == 999)
			{
				// This is the default used when the registry value is absent. 21769 / 1979 is 11
				// in integer division, so a fresh trial starts at 11 days.
				string tickString = (21769).ToString() + DecodeString("Xw..") + now.Ticks.ToString();
				string actualTicksString = (string)Registry.GetValue(trialRegistryKey, trialRegistryValue, tickString);
                string[] pieces = actualTicksString.Split(new char[] { 'f' });
				// Any stored text that doesn't split on 'f' into exactly two pieces falls back to
				// 11 days and the current time.
				if (pieces.Length != 2) pieces = new string[] { (21769).ToString(), now.Ticks.ToString() };
				TrialDaysLeft = int.Parse(pieces[0]) / (1979);
				lastTrialDay = new DateTime(long.Parse(pieces[1]));
			}
			
			if (decrement)
			{
				if (TrialDaysLeft != 0)
				{
					// Counts down once per calendar day by comparing year and day of year with
					// lastTrialDay, while at 11 the first decrementing call always counts down.
					// The count is stored multiplied, so 10 days is written as 19790 followed by
					// the new tick count.
					if ((TrialDaysLeft == 11) || (now.Year != lastTrialDay.Year) || (now.DayOfYear != lastTrialDay.DayOfYear))
					{
						TrialDaysLeft--;
						lastTrialDay = now;
						string tickString = (TrialDaysLeft * 1979).ToString() + DecodeString("Xw..") + lastTrialDay.Ticks.ToString();
						Registry.SetValue(trialRegistryKey, trialRegistryValue, tickString);
					}
				}
			}

			if (!quiet)
			{
				bool showReminder = false;

				if (TrialDaysLeft == 0)
				{
					// Load re-reads the file and runs UpdateLicense, so a key saved since the last
					// load suppresses the reminder.
					Load();
					showReminder = !IsLicensed;
				}
				else if ((TrialDaysLeft != lastReminderDays) && (TrialDaysLeft <= 3)) showReminder = true;
				if (showReminder)
				{
					new TrialReminder(TrialDaysLeft).ShowDialog();
					lastReminderDays = TrialDaysLeft;
				}
			}

			if (!IsLicensed && (TrialDaysLeft == 0)) return false;
		}

		return true;
	}

	/// <summary>
	/// Licence.Verify decides the result. On success the text and summary come from its out values;
	/// otherwise they return to the unlicensed texts.
	/// </summary>
	static void UpdateLicense()
	{
		string licensedTo, licenseInfo, limit;
		if (Licence.Verify(LicenseKey, out licensedTo, out licenseInfo, out limit))
		{
			IsLicensed = true;
			LicenseText = DecodeString("RWJc XmdsXl0 ZbWgZ") + licensedTo;
			LicenseSummary = licenseInfo;
		}
		else
		{
			IsLicensed = false;
			LicenseText = DecodeString("TWtiW mUZZWJcXmdsXhkhXGViXGQZbWgZXmdtXmsZZWJcXmdsXhlkXnIi");
			LicenseSummary = DecodeString("IU1rYlplGWViXF5nbF4i");
		}
	}

	static void CreateDefaultSolutionSettings()
	{
		// Adds or overwrites only the entry for SolutionPath and leaves other solutions untouched.
		CurrentSolutionSettings = new _SolutionSettings();
		AllSolutionSettings[SolutionPath] = CurrentSolutionSettings;
	}
	#endregion


	/// <summary>
	/// WaitOne throws AbandonedMutexException when a previous owner ended without releasing, but
	/// the calling thread owns the mutex even then, so continuing keeps the later ReleaseMutex
	/// valid; that release must run on the same thread that locked.
	/// </summary>
	static void LockSettings() { try { SettingsMutex.WaitOne(); } catch (AbandonedMutexException) { } }
	static void UnlockSettings() { SettingsMutex.ReleaseMutex(); }

	/// <summary>
	/// Sends data with no exes or process ids, with no trial check or change comparison, and never
	/// shows an error dialog.
	/// </summary>
	public static void SendEmptyUpdate()
	{
		Util.Log_writeLog(Util.LogLevel.INFO, DecodeString("TF5tbWJnYGwnSGdMYW 5tXWhwZyEi"));
		AttachData updateVS = new AttachData();
		SendToService(updateVS, false, false);
	}

	public static void SendUpdate(bool onlyIfChanged, bool displayErrors)
	{
		// Quiet, non-decrementing trial check, so a background update neither shows a reminder nor
		// uses up a day.
		if (!CheckTrial(true, false)) return;
		AttachData updateVS = new AttachData();

		bool isDebugging = (Dte.Debugger.DebuggedProcesses != null && Dte.Debugger.DebuggedProcesses.Count > 0);

		// With the add-in disabled, the data sent stays empty.
		if (CurrentSolutionSettings.addinEnabled)
		{
			foreach (_ExeSettings es in CurrentSolutionSettings.exes)
			{
				if (es.enabled)
				{
					if (es.childDebugging != ChildDebugging.All)
					{
						// Entries set to All are always sent. Children or Grandchildren are sent
						// only while a process is being debugged, and NoDuplicates only when
						// isMatch finds none of the debugged processes.
						if (!((es.childDebugging == ChildDebugging.Children || es.childDebugging == ChildDebugging.Grandchildren) && isDebugging) &&
							(es.childDebugging != ChildDebugging.NoDuplicates || es.isMatch(Dte.Debugger.DebuggedProcesses)))
						{
							continue;
						}
					}

					// Only the file name of each scanned path goes to the service, with the
					// child-debugging mode as its integer value.
					string[] paths = es.scan();
					foreach (string path in paths)
					{
						string name = Path.GetFileName(path);
						updateVS.Exes.Add(new AttachData.ExeSetting(name, (int)es.childDebugging));
					}
				}
			}
			if (isDebugging)
			{
				foreach (Process2 process in Dte.Debugger.DebuggedProcesses)
				{
					updateVS.Pids.Add((uint)process.ProcessID);
				}
			}
		}

		SendToService(updateVS, onlyIfChanged, displayErrors);
	}

	static void SendToService(AttachData updateVS, bool onlyIfChanged, bool displayErrors)
	{
		string cmdLine = Environment.CommandLine.ToLowerInvariant();
		// If the lowercased command line contains either decoded switch, error dialogs are turned
		// off for this send.
		if (cmdLine.IndexOf(DecodeString("GSZeZlteXV1iZ2A.")) >= 0 ||
			cmdLine.IndexOf(DecodeString("GShe ZlteXV1iZ2A.")) >= 0)
		{
			displayErrors = false;
		}
		StringBuilder sb = new StringBuilder();
		updateVS.Serialize(sb);
		string xml = sb.ToString();
		// lastSentXml changes only on success, so a failed send is retried by the next
		// onlyIfChanged call.
		if (!onlyIfChanged || xml != lastSentXml)
		{
			Byte[] bytesToWrite = Encoding.UTF8.GetBytes(DecodeString("TmldWm1eT0wD") + xml);
			Byte[] bytesRead = new Byte[100];
			uint bytesReadCount = 0;
			Util.Log_writeLog(Util.LogLevel.INFO, DecodeString("PFpleWJnYBlOT0wZX2hrGR5d"), updateVS.ProcessId);
			// CallNamedPipe writes the decoded prefix followed by the XML and reads up to 100
			// bytes of reply, waiting up to 2000 ms for the pipe; the reply bytes are not
			// inspected.
			if (NativeMethods.CallNamedPipe(DecodeString("VVUnVWliaV5VXGhmJ15nbWtiWm cnOm1tWlxhJ0xea29iXF4."), bytesToWrite, (uint)bytesToWrite.Length, bytesRead, (uint)bytesRead.Length, out bytesReadCount, 2000))
			{
				lastSentXml = xml;
			}
			else
			{
				Util.Log_writeLog(Util.LogLevel.ERR | Util.LogLevel.GLE, DecodeString("PEdJGV9aYmVeXRkhXWJsaWVacj5ra2 hrbDYebCI."), displayErrors ? DecodeString("bWtuXg..") : DecodeString("X1plbF4."));
				if (displayErrors)
				{
					int lastError = Marshal.GetLastWin32Error();
					string message = string.Format(DecodeString("Pmdt a2JaZ xk6bW1aXGEZXG huZV1nI G0 ZX2J n XRlibWwZbF5 rb2JcXhkm GV1 oGX JobhlnXl5 dGW1oGWxt Wmt tGW1h XhkbPmdta2 JaZxk6bW1aXGEbGWxea 29iXF4 4A 1Q,a2toaxkpcXQpM3F2Vg.."), lastError);
					MessageBox.Show(OwnerWindow, message, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}
	}

	/// <summary>
	/// Removes spaces, maps '-', ',' and '.' to '/', '+' and '=', Base64-decodes, adds 7 to each
	/// byte with byte wraparound, and reads the result as ASCII.
	/// </summary>
	public static string DecodeString(string s)
	{
		s = s.Replace(" ", "").Replace('-', '/').Replace(',', '+').Replace('.', '=');
		Byte[] a = Convert.FromBase64String(s);
		for (int i = 0; i < a.Length; i++) a[i] += 7;
		return Encoding.ASCII.GetString(a);
	}
	
    }
}
