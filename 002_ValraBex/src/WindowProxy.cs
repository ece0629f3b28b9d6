using System;
using System.Windows.Forms;

namespace ValraBex
{
    /// <summary>
    /// Lets the IDE main window, known only by its handle, own the add-in's dialogs.
    /// </summary>
    class WindowProxy : IWin32Window
    {
        private readonly IntPtr handle;

        public WindowProxy(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }
    }
}
