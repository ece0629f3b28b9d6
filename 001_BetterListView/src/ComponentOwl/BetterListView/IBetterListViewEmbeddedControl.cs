using System;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A control that edits a sub-item in place of the list view's label editor.
    /// </summary>
    /// <remarks>
    /// The list view places the control over the cell, seeds it with <see cref="GetData" />,
    /// and on accept writes the value back with <see cref="SetData" />.
    /// </remarks>
    public interface IBetterListViewEmbeddedControl
    {
        /// <summary>Text currently shown by the control.</summary>
        string LabelText { get; }

        /// <summary>Raised when the user accepts the edit.</summary>
        event EventHandler RequestAccept;

        /// <summary>Raised when the user cancels the edit.</summary>
        event EventHandler RequestCancel;

        /// <summary>Loads the label of the sub-item into the control.</summary>
        void GetData(BetterListViewSubItem subItem, string label);

        /// <summary>Stores the edited label in the sub-item.</summary>
        void SetData(BetterListViewSubItem subItem, string label);

        /// <summary>Sizes the control for the sub-item's placement.</summary>
        void SetSize(BetterListViewSubItem subItem, BetterListViewEmbeddedControlPlacement placement);
    }

    /// <summary>
    /// An embedded control that can refuse to end the edit.
    /// </summary>
    public interface IBetterListViewEmbeddedControlExtended : IBetterListViewEmbeddedControl
    {
        /// <summary>Returns false to keep the edit open.</summary>
        bool RequestEndEdit();
    }
}
