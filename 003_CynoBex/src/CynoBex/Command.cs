using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace CynoBex
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class Command
    {
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int Command_ValraBexConfigure = 0x0100;
        public const int Command_ValraBexAttachNow = 0x0101;
        public const int Command_ValraBexEnableDisable = 0x0102;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        public static readonly Guid MenuGroup = new Guid("f65066cf-6904-45ff-a903-ff5abc88a1ee");

        /// <summary>
        /// VSPackage that provides this command, not null.
        /// </summary>
        private readonly Package _package;

        /// <summary>
        /// Solmeria Attach addin object.
        /// </summary>
        private dynamic _addin;
        
        /// <summary>
        /// Maps each menu command ID to the add-in's command name. The constructor registers
        /// exactly these keys, so every ID added here gets a handler, and both lookups by ID always
        /// find it.
        /// </summary>
        static private Dictionary<int, string> vsixCommandToAddinCommand = new Dictionary<int, string>()
        {
            {Command_ValraBexConfigure, "Addin.Configure"},
            {Command_ValraBexAttachNow, "Addin.AttachNow"},
            {Command_ValraBexEnableDisable, "Addin.EnableDisable"}
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        private Command(Package package, dynamic addin)
        {
            // Only package is checked. The add-in is stored as given, and the handlers call into
            // it without a null check.
            if (package == null)
                throw new ArgumentNullException("package");

            _package = package;
            _addin = addin;

            // If the package offers no OleMenuCommandService, no handlers are registered and the
            // menu items get no status or action.
            OleMenuCommandService commandService = ServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (commandService != null)
            {
                foreach (int menuCommandId in vsixCommandToAddinCommand.Keys)
                {
                    CommandID menuCommandID = new CommandID(MenuGroup, menuCommandId);
                    OleMenuCommand menuItem = new OleMenuCommand(this.OnCommand, menuCommandID);
                    commandService.AddCommand(menuItem);
                    // Addin's QueryStatus relies on sender being a MenuCommand, so let's make it!
                    menuItem.BeforeQueryStatus += delegate (object sender, EventArgs evt)
                    {
                        // This cast holds because the handler is only attached to OleMenuCommand
                        // items created in this loop.
                        OleMenuCommand menuCommand = (OleMenuCommand) sender;
                        object objName = null;
                        // Status starts as supported and enabled, and the add-in may change it
                        // through the ref argument. Only the latched bit is read back, to set the
                        // check mark.
                        vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                        _addin.QueryStatus(vsixCommandToAddinCommand[menuCommand.CommandID.ID], vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref objName);
                        menuCommand.Checked = (status & vsCommandStatus.vsCommandStatusLatched) != 0;
                    };
                }
            }
        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static Command Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the service provider from the owner package.
        /// </summary>
        private IServiceProvider ServiceProvider
        {
            get
            {
                return this._package;
            }
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static void Initialize(Package package, dynamic addin)
        {
            // Call this only after the add-in object exists, since every menu click and status
            // query goes straight to it.
            Instance = new Command(package, addin);
        }

        /// <summary>
        /// This function is the callback used to execute the command when the menu item is clicked.
        /// See the constructor to see how the menu item is associated with this function using
        /// OleMenuCommandService service and MenuCommand class.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly")]
        private void OnCommand(object sender, EventArgs e)
        {
            // sender is one of the items registered in the constructor, so the dictionary lookup
            // finds its ID. The same null variable is passed for both variant arguments.
            MenuCommand menuCommand = sender as MenuCommand;
            object variantIn = null;
            bool handled = false;
            _addin.Exec(vsixCommandToAddinCommand[menuCommand.CommandID.ID], vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantIn, ref handled);
        }
    }
}
