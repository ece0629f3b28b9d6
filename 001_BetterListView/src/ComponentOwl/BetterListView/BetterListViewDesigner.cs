using System.Windows.Forms.Design;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Design-time support of <see cref="BetterListView" />.
    /// </summary>
    internal class BetterListViewDesigner : ControlDesigner
    {
    }
}
