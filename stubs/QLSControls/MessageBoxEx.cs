// Stand-in for the printer maker's MessageBoxEx (namespace QLSControls): a message box.
using System.Windows.Forms;

namespace QLSControls
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows a modal message box and returns the button the user pressed.
        /// </summary>
        public static DialogResult Show(string sText, string sCaption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(sText, sCaption, buttons, icon);
        }
    }
}
