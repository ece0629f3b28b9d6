/*
 * Collects shared helpers: logging that formats printf-style strings in managed code before
 * handing them to a native DLL, painting of a menu's left strip and separator, flashing the IDE
 * main window, and a test for a shared key between two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

namespace ValraBex
{
    internal partial class Util
    {
        #region Logging
        [DllImport("ValraBexNative.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Log_setModuleName(string name);

        /// <summary>
        /// The native entry "Log_writeLog" is bound to the name Log_writeLine, so the managed
        /// Log_writeLog below formats first and then passes a finished line to it.
        /// </summary>
        [DllImport("ValraBexNative.dll", EntryPoint = "Log_writeLog", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void Log_writeLine(LogLevel level, string line);

        /// <summary>
        /// The formats are printf-style: each %s, %d, %u or %x takes the next argument, and %% is a
        /// plain percent sign.
        /// </summary>
        public static void Log_writeLog(LogLevel level, string format, params object[] args)
        {
            // Worked example: "pid %u is %x, 50%%" with args (7, 255) gives "pid 7 is ff, 50%".
            // Flags and widths such as %-5d are matched but ignored, and a specifier with no
            // argument left stays as written.
            int next = 0;
            string line = Regex.Replace(format, "%%|%[-+ 0-9.l]*[sdiux]", match =>
            {
                if (match.Value == "%%") return "%";
                if (next >= args.Length) return match.Value;
                object arg = args[next++];
                return match.Value.EndsWith("x") && arg is IFormattable ? ((IFormattable)arg).ToString("x", null) : Convert.ToString(arg);
            });
            Log_writeLine(level, line);
        }

        /// <summary>
        /// Only GLE has a bit none of the others use, so ERR | GLE is 0x1B and the native side can
        /// still find ERR's 0x0B in it.
        /// </summary>
        [Flags]
        public enum LogLevel : int { DBG = 0x02, INFO = 0x05, WARN = 0x08, ERR = 0x0B, GLE = 0x10 };
        #endregion

        public static void PaintMenuBackground(object sender, PaintEventArgs e)
        {
            Brush brush = new SolidBrush(Color.FromArgb(236, 233, 226));
            Brush separatorBrush = new SolidBrush(Color.FromArgb(212, 205, 186));
            // The fill is a 79-pixel column and the separator is the single pixel column at x =
            // 79, both reaching the clip rectangle's bottom.
            Rectangle menu = new Rectangle(0, 0, 79, e.ClipRectangle.Bottom);
            Rectangle sep = new Rectangle(79, 0, 1, e.ClipRectangle.Bottom);
            e.Graphics.FillRectangle(brush, menu);
            e.Graphics.FillRectangle(separatorBrush, sep);
            brush.Dispose();
            separatorBrush.Dispose();
        }

        public static void FlashMainWindow()
        {
            NativeMethods.FLASHWINFO flashInfo = new NativeMethods.FLASHWINFO();
            flashInfo.cbSize = (uint)Marshal.SizeOf(flashInfo);
            flashInfo.hwnd = (System.IntPtr)(Settings.Dte.MainWindow.HWnd);
            // 2 is the Win32 FLASHW_TRAY flag, so the taskbar button flashes.
            flashInfo.dwFlags = 2;
            flashInfo.uCount = 0;
            flashInfo.dwTimeout = 0;
            NativeMethods.FlashWindowEx(ref flashInfo);
        }

        /// <summary>
        /// Returns true at the first key of first that second also holds, and false when either
        /// dictionary is empty.
        /// </summary>
        public static bool HaveCommonKey(Dictionary<int, int> first, Dictionary<int, int> second)
        {
            foreach (int parent in first.Keys)
            {
                if (second.ContainsKey(parent)) return true;
            }
            return false;
        }

    }
}
