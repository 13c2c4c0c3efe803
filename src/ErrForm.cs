/*
 * Lays out an error box in code: the given text centred in a label above an OK button, in a
 * fixed-size window without minimize or maximize buttons, kept off the taskbar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUart
{
    /// <summary>
    /// Modal dialog that shows an error text with an OK button.
    /// </summary>
    public class ErrForm : Form
    {
        internal Label lblErrInfo;
        private Button btnOk;

        public ErrForm(string strErrInfo)
        {
            this.lblErrInfo = new Label();
            this.btnOk = new Button();
            this.SuspendLayout();

            this.lblErrInfo.Location = new Point(12, 12);
            this.lblErrInfo.Size = new Size(296, 60);
            this.lblErrInfo.TextAlign = ContentAlignment.MiddleCenter;
            this.lblErrInfo.Text = strErrInfo;

            // x = 122 centres the 75-pixel button in the 320-pixel client width: (320 - 75) / 2 =
            // 122.5, rounded down.
            this.btnOk.Location = new Point(122, 80);
            this.btnOk.Size = new Size(75, 25);
            this.btnOk.Text = "OK";
            // A click sets the form's DialogResult to OK, which closes a form shown with
            // ShowDialog; Enter does the same through AcceptButton.
            this.btnOk.DialogResult = DialogResult.OK;

            this.AcceptButton = this.btnOk;
            this.ClientSize = new Size(320, 115);
            this.Controls.Add(this.lblErrInfo);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Error";
            this.ResumeLayout(false);
        }
    }
}
