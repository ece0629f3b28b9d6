// Stand-in for Community.VisualStudio.Toolkit (not served by the package registry): only the
// members VSIX2022 uses, registering its [Command] classes with the package's menu command service.
using System;
using System.ComponentModel.Design;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;

namespace Community.VisualStudio.Toolkit
{
    /// <summary>
    /// An AsyncPackage that can register the command classes of its own assembly.
    /// </summary>
    public abstract class ToolkitPackage : AsyncPackage
    {
        /// <summary>
        /// Registers every BaseCommand&lt;T&gt; class of the package's assembly that carries
        /// [Command], in the package's command set (its own GUID).
        /// </summary>
        public async Task RegisterCommandsAsync()
        {
            await JoinableTaskFactory.SwitchToMainThreadAsync();
            OleMenuCommandService commandService = (OleMenuCommandService)GetService(typeof(IMenuCommandService));
            foreach (Type type in GetType().Assembly.GetTypes())
            {
                CommandAttribute attribute = type.GetCustomAttribute<CommandAttribute>();
                if (attribute == null || type.IsAbstract || !typeof(BaseCommand).IsAssignableFrom(type)) continue;
                BaseCommand command = (BaseCommand)Activator.CreateInstance(type, true);
                command.Register(commandService, new CommandID(GetType().GUID, attribute.Id));
            }
        }
    }

    /// <summary>
    /// The command id of a command class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// What the package needs of a command class, whatever its T.
    /// </summary>
    public abstract class BaseCommand
    {
        /// <summary>
        /// The menu command that this class handles; its Checked shows the check mark.
        /// </summary>
        public OleMenuCommand Command { get; private set; }

        internal void Register(OleMenuCommandService commandService, CommandID id)
        {
            Command = new OleMenuCommand((sender, e) => Execute(sender, e), id);
            Command.BeforeQueryStatus += (sender, e) => BeforeQueryStatus(e);
            commandService.AddCommand(Command);
        }

        protected abstract void Execute(object sender, EventArgs e);

        protected virtual void BeforeQueryStatus(EventArgs e)
        {
        }
    }

    public abstract class BaseCommand<T> : BaseCommand where T : BaseCommand<T>
    {
    }
}
