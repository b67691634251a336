/*
 * Asks for proxy credentials in a borderless, always-on-top dialog and saves them through
 * AppSettings. OK with an empty user name or password shows a bold warning and keeps the result at
 * None, so the dialog stays open. Otherwise it writes both values to AppSettings.Proxy, saves, and
 * sets OK. Cancel, the close picture and closing the form log or set a Cancel result and close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lanvevo.AntiMalware.Core.Localization;
using Lanvevo.AntiMalware.Core.Rebrands;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Shared.Extensions;
using Lanvevo.AntiMalware.Shared.Logging;
using Lanvevo.AntiMalware.UI.Properties;

namespace Lanvevo.AntiMalware.UI.Dialogs
{
    /// <summary>
    ///     Proxy authenticator dialog.
    /// </summary>
    public class dlgProxyAuthenticator : Form
    {
        #region Fields

        /// <summary>
        ///     Translator
        /// </summary>
        private ITranslator translator = new Translator(RebrandManager.Paths.LanguageFilesDir);

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="dlgProxyAuthenticator"/> class.
        /// </summary>
        public dlgProxyAuthenticator()
        {
            // Must come first, since the lines below use the controls it creates.
            this.InitializeComponent();

            // Replaces the blue background set in the designer with the shared info color.
            this.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
            StartPosition = FormStartPosition.CenterScreen;

            // Enter triggers btnOK_Click and Escape triggers btnCancel_Click, so the keyboard runs
            // the same checks as the mouse.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            this.btnOK.Select();
            this.btnOK.Focus();
            // Keeps the prompt above other windows.
            TopMost = true;
        }

        #region Member Events

        /// <summary>
        ///     OK Event Handler
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!Validate()) DialogResult = DialogResult.OK;
            if (txtProxyUsername.Text.IsNullOrEmpty() || txtProxyPassword.Text.IsNullOrEmpty())
            { 
                // The warning label is hidden by the designer until this first failed attempt.
                lblWarning.Visible = true;
                this.lblWarning.Text = this.translator.Translate("Username or password cannot be empty.");
                this.lblWarning.Font = new Font(this.lblWarning.Font, FontStyle.Bold);
                this.lblWarning.ForeColor = Color.White;
                // No result, so the modal dialog stays open for another try. The OK result is set
                // only below, as Mono closes a modal form as soon as its result is set.
                DialogResult = DialogResult.None;
            }
           else
            {
                // Both values are stored only after both have passed the empty check.
                AppSettings.Proxy.UserName = txtProxyUsername.Text;
                AppSettings.Proxy.Password = txtProxyPassword.Text;
                // Saves the settings before the result is set, so they are already written when
                // the dialog closes.
                AppSettings.Save();
                // Setting the result of a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        ///     Button Cancel Event handler
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Logs only the click; no settings are changed on cancel.
            Logger.Info("User clicked cancel button on proxy authentication required dialog.");

            if (!Validate()) DialogResult = DialogResult.Cancel;

            // btnCancel also has DialogResult.Cancel from the designer, which marks the result on
            // click before this handler closes the form.
            Close();
        }

        /// <summary>
        ///     Form closing event handler
        /// </summary>
        private void dlgProxyAuthenticator_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!Validate()) DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        ///     Close button event handler.
        /// </summary>
        private void picClose_Click(object sender, EventArgs e)
        {
            // Goes through FormClosing just as the other ways of closing do.
            Close();
        }

        #endregion

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing &&  (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgProxyAuthenticator));
            this.lblProxyMessage = new Label();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.grpProxyLogin = new GroupBox();
            this.txtProxyPassword = new TextBox();
            this.txtProxyUsername = new TextBox();
            this.lblPoxyPassword = new Label();
            this.lblProxyUsername = new Label();
            this.lblWarning = new Label();
            this.picClose = new PictureBox();
            this.lblMsgTitle = new Label();
            this.picMsg = new PictureBox();
            this.grpProxyLogin.SuspendLayout();
            ((ISupportInitialize)(this.picClose)).BeginInit();
            ((ISupportInitialize)(this.picMsg)).BeginInit();
            SuspendLayout();
            // 
            // lblProxyMessage
            // 
            this.lblProxyMessage.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyMessage.ForeColor = Color.White;
            this.lblProxyMessage.Location = new Point(70, 55);
            this.lblProxyMessage.Name = "lblProxyMessage";
            this.lblProxyMessage.Size = new Size(345, 20);
            this.lblProxyMessage.TabIndex = 0;
            this.lblProxyMessage.Text = "Please enter username and password to authenticate on the proxy.";
            // 
            // btnCancel
            // 
            this.btnCancel.Cursor = Cursors.Hand;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ForeColor = Color.White;
            this.btnCancel.Location = new Point(320, 225);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 30);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Cursor = Cursors.Hand;
            this.btnOK.FlatStyle = FlatStyle.Flat;
            this.btnOK.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnOK.ForeColor = Color.White;
            this.btnOK.Location = new Point(225, 225);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(90, 30);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // grpProxyLogin
            // 
            this.grpProxyLogin.Controls.Add(this.txtProxyPassword);
            this.grpProxyLogin.Controls.Add(this.txtProxyUsername);
            this.grpProxyLogin.Controls.Add(this.lblPoxyPassword);
            this.grpProxyLogin.Controls.Add(this.lblProxyUsername);
            this.grpProxyLogin.FlatStyle = FlatStyle.Flat;
            this.grpProxyLogin.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.grpProxyLogin.ForeColor = Color.White;
            this.grpProxyLogin.Location = new Point(70, 100);
            this.grpProxyLogin.Name = "grpProxyLogin";
            this.grpProxyLogin.Size = new Size(340, 110);
            this.grpProxyLogin.TabIndex = 7;
            this.grpProxyLogin.TabStop = false;
            this.grpProxyLogin.Text = "Login";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Location = new Point(120, 65);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.PasswordChar = '•';
            this.txtProxyPassword.Size = new Size(190, 21);
            this.txtProxyPassword.TabIndex = 8;
            // 
            // txtProxyUsername
            // 
            this.txtProxyUsername.Location = new Point(120, 35);
            this.txtProxyUsername.Name = "txtProxyUsername";
            this.txtProxyUsername.Size = new Size(190, 21);
            this.txtProxyUsername.TabIndex = 7;
            // 
            // lblPoxyPassword
            // 
            this.lblPoxyPassword.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblPoxyPassword.ForeColor = Color.White;
            this.lblPoxyPassword.Location = new Point(30, 65);
            this.lblPoxyPassword.Name = "lblPoxyPassword";
            this.lblPoxyPassword.Size = new Size(85, 20);
            this.lblPoxyPassword.TabIndex = 6;
            this.lblPoxyPassword.Text = "Password";
            this.lblPoxyPassword.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblProxyUsername
            // 
            this.lblProxyUsername.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyUsername.ForeColor = Color.White;
            this.lblProxyUsername.Location = new Point(30, 35);
            this.lblProxyUsername.Name = "lblProxyUsername";
            this.lblProxyUsername.Size = new Size(85, 20);
            this.lblProxyUsername.TabIndex = 5;
            this.lblProxyUsername.Text = "User Name";
            this.lblProxyUsername.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblWarning.ForeColor = Color.White;
            this.lblWarning.Location = new Point(70, 80);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new Size(57, 13);
            this.lblWarning.TabIndex = 8;
            this.lblWarning.Text = "lblWarning";
            this.lblWarning.Visible = false;
            // 
            // picClose
            // 
            this.picClose.Cursor = Cursors.Hand;
            this.picClose.Image = global::Lanvevo.AntiMalware.UI.Properties.Resources.imgClose;
            this.picClose.Location = new Point(375, 0);
            this.picClose.Name = "picClose";
            this.picClose.Size = new Size(45, 19);
            this.picClose.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picClose.TabIndex = 9;
            this.picClose.TabStop = false;
            this.picClose.Click += new EventHandler(this.picClose_Click);
            // 
            // lblMsgTitle
            // 
            this.lblMsgTitle.Font = new Font("Tahoma", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblMsgTitle.ForeColor = Color.White;
            this.lblMsgTitle.Location = new Point(70, 30);
            this.lblMsgTitle.Name = "lblMsgTitle";
            this.lblMsgTitle.Size = new Size(345, 20);
            this.lblMsgTitle.TabIndex = 13;
            this.lblMsgTitle.Text = "Proxy authentication required";
            // 
            // picMsg
            // 
            this.picMsg.Image = global::Lanvevo.AntiMalware.UI.Properties.Resources.imgInfo;
            this.picMsg.Location = new Point(15, 30);
            this.picMsg.Name = "picMsg";
            this.picMsg.Size = new Size(42, 42);
            this.picMsg.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picMsg.TabIndex = 14;
            this.picMsg.TabStop = false;
            // 
            // dlgProxyAuthenticator
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(47, 121, 168);
            ClientSize = new Size(425, 270);
            this.Controls.Add(this.picMsg);
            this.Controls.Add(this.lblMsgTitle);
            this.Controls.Add(this.picClose);
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.grpProxyLogin);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblProxyMessage);
            FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new Size(425, 270);
            this.MinimumSize = new Size(425, 270);
            this.Name = "dlgProxyAuthenticator";
            SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Authentication Required";
            this.FormClosing += new FormClosingEventHandler(this.dlgProxyAuthenticator_FormClosing);
            this.grpProxyLogin.ResumeLayout(false);
            this.grpProxyLogin.PerformLayout();
            ((ISupportInitialize)(this.picClose)).EndInit();
            ((ISupportInitialize)(this.picMsg)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #region Fields (With Designer Instance)

        /// <summary>
        ///     Label Proxy Message.
        /// </summary>
        private Label lblProxyMessage;

        /// <summary>
        ///     Button Cancel.
        /// </summary>
        private Button btnCancel;

        /// <summary>
        ///     Button OK.
        /// </summary>
        private Button btnOK;

        /// <summary>
        ///     Group box login parameters.
        /// </summary>
        private GroupBox grpProxyLogin;

        /// <summary>
        ///     Text box proxy password.
        /// </summary>
        private TextBox txtProxyPassword;

        /// <summary>
        ///     Text box user name.
        /// </summary>
        private TextBox txtProxyUsername;

        /// <summary>
        ///     Label proxy password.
        /// </summary>
        private Label lblPoxyPassword;

        /// <summary>
        ///     Label proxy username.
        /// </summary>
        private Label lblProxyUsername;

        /// <summary>
        /// Hidden until btnOK_Click finds an empty field, then shows the translated warning in
        /// bold.
        /// </summary>
        private Label lblWarning;
        private PictureBox picClose;
        private Label lblMsgTitle;
        private PictureBox picMsg;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components = null;

        #endregion
    }
}
