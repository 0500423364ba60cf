/*
 * Builds a fixed-size password dialog entirely in code: a prompt naming the file and whether it is
 * the source or the destination store, a masked text box, and OK and Cancel buttons whose
 * DialogResult closes the form when it is shown with ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JaldaRel.Merger {
    /// <summary>
    /// Asks for the password of a password-protected PST/OST file.
    /// </summary>
    public class FormLogon : Form {
        public TextBox TextBoxPass { get; }

        public Button OK { get; }

        public Button Cancel { get; }

        /// <summary>
        /// Password typed by the user
        /// </summary>
        public string Password {
            // Reads the text box live, so the value is whatever the box holds when it is read.
            get { return TextBoxPass.Text; }
        }

        public FormLogon(string fileName, bool isSourcePst) {
            Text = "PST/OST password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 110);

            var label = new Label {
                Text = string.Format("Enter the password of the {0} PST/OST file \"{1}\":", isSourcePst ? "source" : "destination", fileName),
                Location = new Point(10, 10),
                Size = new Size(340, 30)
            };
            TextBoxPass = new TextBox { UseSystemPasswordChar = true, Location = new Point(10, 45), Width = 340 };
            OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 78) };
            Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 78) };

            Controls.AddRange(new Control[] { label, TextBoxPass, OK, Cancel });
            // Enter acts as OK and Escape as Cancel, each giving the matching DialogResult.
            AcceptButton = OK;
            CancelButton = Cancel;
        }
    }
}
