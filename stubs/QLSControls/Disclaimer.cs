// Stand-in for the printer maker's Disclaimer dialog (namespace QLSControls): a message and an OK button.
using System.Drawing;
using System.Windows.Forms;

namespace QLSControls
{
    public class Disclaimer : Form
    {
        /// <summary>
        /// ShowDialog returns when OK is pressed or the window is closed.
        /// </summary>
        public Disclaimer(string sMessage)
        {
            Label lblMessage = new Label();
            Button btnOK = new Button();

            lblMessage.Text = sMessage;
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(420, 90);
            btnOK.Text = "OK";
            btnOK.Location = new Point(357, 110);
            btnOK.DialogResult = DialogResult.OK;

            this.Text = "Disclaimer";
            this.ClientSize = new Size(444, 145);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = btnOK;
            this.Controls.Add(lblMessage);
            this.Controls.Add(btnOK);
        }
    }
}
