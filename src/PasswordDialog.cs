/*
 * A modal dialog that collects a password. The dialog closes through the DialogResult its buttons
 * set, after which GetPassword reads the typed text.
 */
using System;
using System.Windows.Forms;

namespace ParameterDispatcher
{
    /// <summary>
    /// Shown with ShowDialog; the caller checks the returned result before reading the password.
    /// </summary>
    public class PasswordDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox PasswordText;
        private System.Windows.Forms.Label PasswordErrorInfoLabel;
        private System.Windows.Forms.PictureBox PasswordErrorPicture;
        private System.Windows.Forms.Label PasswordGuideLabel;
        private System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.Button Cancel_Button;
        private System.ComponentModel.Container components = null;

        public PasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Stays null unless container-owned components are added, so the check avoids
                // disposing a null reference.
                if (components != null) 
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordDialog));
            this.PasswordText = new System.Windows.Forms.TextBox();
            this.PasswordErrorInfoLabel = new System.Windows.Forms.Label();
            this.OK_Button = new System.Windows.Forms.Button();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.PasswordErrorPicture = new System.Windows.Forms.PictureBox();
            this.PasswordGuideLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.PasswordErrorPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // PasswordText
            // 
            resources.ApplyResources(this.PasswordText, "PasswordText");
            this.PasswordText.Name = "PasswordText";
            // 
            // PasswordErrorInfoLabel
            // 
            resources.ApplyResources(this.PasswordErrorInfoLabel, "PasswordErrorInfoLabel");
            this.PasswordErrorInfoLabel.Name = "PasswordErrorInfoLabel";
            // 
            // OK_Button
            // 
            resources.ApplyResources(this.OK_Button, "OK_Button");
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // Cancel_Button
            // 
            resources.ApplyResources(this.Cancel_Button, "Cancel_Button");
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Click += new System.EventHandler(this.Cancel_Button_Click);
            // 
            // PasswordErrorPicture
            // 
            resources.ApplyResources(this.PasswordErrorPicture, "PasswordErrorPicture");
            this.PasswordErrorPicture.Name = "PasswordErrorPicture";
            this.PasswordErrorPicture.TabStop = false;
            // 
            // PasswordGuideLabel
            // 
            resources.ApplyResources(this.PasswordGuideLabel, "PasswordGuideLabel");
            this.PasswordGuideLabel.Name = "PasswordGuideLabel";
            // 
            // PasswordDialog
            // 
            this.AcceptButton = this.OK_Button;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.PasswordGuideLabel);
            this.Controls.Add(this.PasswordErrorPicture);
            this.Controls.Add(this.Cancel_Button);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.PasswordErrorInfoLabel);
            this.Controls.Add(this.PasswordText);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordDialog";
            ((System.ComponentModel.ISupportInitialize)(this.PasswordErrorPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void OK_Button_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and the value becomes the ShowDialog
            // return value.
            this.DialogResult = DialogResult.OK;
            return;
        }

        public string GetPassword()
        {
            // Still readable after the dialog closes, because the form's controls remain until the
            // form is disposed.
            return this.PasswordText.Text;
        }

        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            // Cancel closes the dialog the same way. The entered text stays readable, and the
            // returned result tells the caller the input was cancelled.
            this.DialogResult = DialogResult.Cancel;
            return;
        }
    }
}
