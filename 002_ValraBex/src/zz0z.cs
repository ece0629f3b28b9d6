using System.Windows.Forms;

namespace ValraBex
{
    /// <summary>
    /// The dialog the options dialog's script button opens.
    /// </summary>
    class zz0z : Form
    {
    }
}
