/*
 * Shows a borderless, fixed-size message dialog whose title, body and button captions all pass
 * through the translator before display. The constructor builds the controls, then SetMessageType
 * picks the icon and one shared color for the form and both buttons, and SetButtons picks the
 * captions or hides the reject button. A caller may then call SetLinkLabel to show a link under
 * the text; its URL is kept in the label's Tag and opened on click. Each way of closing gives its
 * own DialogResult: accept gives OK, reject gives Cancel and the close picture gives Abort, so
 * callers can tell a dismissal from a refusal.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lanvevo.AntiMalware.Core.Localization;
using Lanvevo.AntiMalware.Core.Notifications;
using Lanvevo.AntiMalware.Core.Rebrands;
using Lanvevo.AntiMalware.Shared.Utils;
using Lanvevo.AntiMalware.UI.Properties;
using LinkLabel = System.Windows.Forms.LinkLabel;

#endregion

namespace Lanvevo.AntiMalware.UI.Dialogs
{
    /// <summary>
    ///     Represents the predefined msg box.
    /// </summary>
    public class dlgMessageBox : Form
    {
        #region Fields

        /// <summary>
        ///     Provides the translator property for this dialog.
        /// </summary>
        private ITranslator translator = new Translator(RebrandManager.Paths.LanguageFilesDir);

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="dlgMessageBox"/> class.
        /// </summary>
        public dlgMessageBox(string title, string text, MessageType messageType, MessageBoxButtonPair buttons, bool topMost, bool btnCloseVisible = true)
        {
            // Must run first: it creates every control that the following lines set.
            InitializeComponent();

            // Title and text are treated as translation keys, so callers pass the source-language
            // strings.
            this.lblMsgTitle.Text = this.translator.Translate(title);
            this.lblMsgText.Text = this.translator.Translate(text);
            this.SetMessageType(messageType);
            this.SetButtons(buttons);
            // CenterParent centers on the owner only when the dialog is shown with an owner.
            StartPosition = FormStartPosition.CenterParent;
            TopMost = topMost;
            TopLevel = true;
            // Hiding the close picture leaves the buttons as the only mouse way out; the picture's
            // click is the sole source of the Abort result.
            this.picClose.Visible = btnCloseVisible;
        }

        /// <summary>
        ///     Adds a link to the dialog.
        /// </summary>
        public void SetLinkLabel(string text, string url)
        {
            this.lnkLabel.Visible = true;
            // lblMsgText is AutoSize with a maximum of 435 by 135, so its Height follows the
            // wrapped text; for example, text at Y 60 that wraps to 42 pixels puts the link at Y
            // 112, 10 pixels below it.
            this.lnkLabel.Location = new Point(this.lblMsgText.Location.X, (this.lblMsgText.Location.Y + this.lblMsgText.Height) + 10);
            this.lnkLabel.Text = text;
            // The URL is kept in Tag and read back by lnkLabel_LinkClicked.
            this.lnkLabel.Tag = url;
        }

        #region Member Events

        /// <summary>
        ///     OK Event Handler
        /// </summary>
        private void btnAccept_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        ///     cancel or no button event handler
        /// </summary>
        private void btnReject_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        ///     close button event handler
        /// </summary>
        private void picClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Abort;
            Close();
        }

        /// <summary>
        ///     LinkLabel LinkClicked event handler.
        /// </summary>
        private void lnkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link stays hidden until SetLinkLabel runs, and that call also fills Tag.
            Helper.OpenURL(this.lnkLabel.Tag.ToString());
        }

        /// <summary>
        ///     Drag the form from any point.
        /// </summary>
        private void dlgMessageBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left press starts a drag; other buttons are ignored.
            if (e.Button == MouseButtons.Left)
            {
                // Releases the mouse capture so that the next message is handled as a fresh press.
                Win32.ReleaseCapture();

                // Reports the press as a click on a title bar, so Windows starts its own window
                // move; this is needed because FormBorderStyle.None leaves the form without a
                // title bar.
                Win32.SendMessage(Handle, Win32.WM_NCLBUTTONDOWN, Win32.HT_CAPTION, 0);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Initializes the message box type.
        /// </summary>
        private void SetMessageType(MessageType messageType)
        {
            switch (messageType)
            {
                // OK keeps the designer look: no icon and the orange background set in
                // InitializeComponent.
                case MessageType.OK:
                    break;

                case MessageType.Success:
                    this.picMsg.Image = Resources.imgSuccess;
                    this.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    // The buttons take the form color so that only their white flat border
                    // outlines them.
                    this.btnAccept.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    this.btnReject.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    break;

                case MessageType.Information:
                    this.picMsg.Image = Resources.imgInfo;
                    this.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    this.btnAccept.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    this.btnReject.BackColor = UIConstants.Dialog.DEFAULT_INFO_COLOR;
                    break;

                // Warning shares the error color with Error and differs from it only in the icon.
                case MessageType.Warning:
                    this.picMsg.Image = Resources.imgWarning;
                    this.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    this.btnAccept.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    this.btnReject.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    break;

                case MessageType.Error:
                    this.picMsg.Image = Resources.imgError;
                    this.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    this.btnAccept.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    this.btnReject.BackColor = UIConstants.Dialog.DEFAULT_ERROR_COLOR;
                    break;

                // Any other value leaves the designer look unchanged, as OK does.
                default:
                    break;
            }
        }

        /// <summary>
        ///     Initializes the buttons types.
        /// </summary>
        private void SetButtons(MessageBoxButtonPair buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtonPair.OK:
                    // With a single button, the accept button moves to the reject button's spot, X
                    // 415, so it sits at the right edge rather than leaving a gap.
                    this.btnReject.Hide();
                    this.btnAccept.Text = this.translator.Translate("OK");
                    this.btnAccept.Location = this.btnReject.Location;
                    break;

                // btnAccept is the form's AcceptButton, so Enter gives OK in every pair.
                case MessageBoxButtonPair.OKCancel:
                    this.btnAccept.Text = this.translator.Translate("OK");
                    this.btnReject.Text = this.translator.Translate("Cancel");
                    break;

                case MessageBoxButtonPair.ApplyNo:
                    this.btnAccept.Text = this.translator.Translate("Apply");
                    this.btnReject.Text = this.translator.Translate("No");
                    break;

                case MessageBoxButtonPair.YesNo:
                    this.btnAccept.Text = this.translator.Translate("Yes");
                    this.btnReject.Text = this.translator.Translate("No");
                    break;
                case MessageBoxButtonPair.DownloadCancel:
                    this.btnAccept.Text = this.translator.Translate("Download");
                    this.btnReject.Text = this.translator.Translate("Cancel");
                    // There is no default branch; any other value keeps the designer captions "OK"
                    // and "Cancel", which are not translated.
                    break;
            }
        }

        #endregion

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container if one exists; base.Dispose then handles the
            // controls added to the form.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgMessageBox));
            this.btnReject = new Button();
            this.lblMsgTitle = new Label();
            this.btnAccept = new Button();
            this.lblMsgText = new Label();
            this.picMsg = new PictureBox();
            this.picClose = new PictureBox();
            this.lnkLabel = new LinkLabel();
            ((ISupportInitialize)(this.picMsg)).BeginInit();
            ((ISupportInitialize)(this.picClose)).BeginInit();
            SuspendLayout();
            // 
            // btnReject
            // 
            this.btnReject.BackColor = Color.FromArgb(213, 84, 1);
            this.btnReject.Cursor = Cursors.Hand;
            this.btnReject.FlatAppearance.BorderColor = Color.White;
            this.btnReject.FlatStyle = FlatStyle.Flat;
            this.btnReject.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnReject.ForeColor = Color.White;
            this.btnReject.Location = new Point(415, 205);
            this.btnReject.Name = "btnReject";
            this.btnReject.Size = new Size(90, 30);
            this.btnReject.TabIndex = 5;
            this.btnReject.Text = "Cancel";
            this.btnReject.UseVisualStyleBackColor = false;
            this.btnReject.Click += new EventHandler(this.btnReject_Click);
            // 
            // lblMsgTitle
            // 
            this.lblMsgTitle.Font = new Font("Tahoma", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblMsgTitle.ForeColor = Color.White;
            this.lblMsgTitle.Location = new Point(70, 30);
            this.lblMsgTitle.Name = "lblMsgTitle";
            this.lblMsgTitle.Size = new Size(435, 25);
            this.lblMsgTitle.TabIndex = 4;
            this.lblMsgTitle.Text = "lblMsgTitle";
            // 
            // btnAccept
            // 
            this.btnAccept.BackColor = Color.FromArgb(213, 84, 1);
            this.btnAccept.Cursor = Cursors.Hand;
            this.btnAccept.FlatAppearance.BorderColor = Color.White;
            this.btnAccept.FlatStyle = FlatStyle.Flat;
            this.btnAccept.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnAccept.ForeColor = Color.White;
            this.btnAccept.Location = new Point(320, 205);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new Size(90, 30);
            this.btnAccept.TabIndex = 7;
            this.btnAccept.Text = "OK";
            this.btnAccept.UseVisualStyleBackColor = false;
            this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
            // 
            // lblMsgText
            // 
            this.lblMsgText.AutoSize = true;
            this.lblMsgText.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblMsgText.ForeColor = Color.White;
            this.lblMsgText.Location = new Point(70, 60);
            this.lblMsgText.MaximumSize = new Size(435, 135);
            this.lblMsgText.Name = "lblMsgText";
            this.lblMsgText.Size = new Size(65, 14);
            this.lblMsgText.TabIndex = 9;
            this.lblMsgText.Text = "lblMsgText";
            // 
            // picMsg
            // 
            this.picMsg.Location = new Point(15, 30);
            this.picMsg.Name = "picMsg";
            this.picMsg.Size = new Size(40, 40);
            this.picMsg.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picMsg.TabIndex = 10;
            this.picMsg.TabStop = false;
            // 
            // picClose
            // 
            this.picClose.Cursor = Cursors.Hand;
            this.picClose.Image = global::Lanvevo.AntiMalware.UI.Properties.Resources.imgClose;
            this.picClose.Location = new Point(470, 0);
            this.picClose.Name = "picClose";
            this.picClose.Size = new Size(45, 19);
            this.picClose.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picClose.TabIndex = 8;
            this.picClose.TabStop = false;
            this.picClose.Click += new EventHandler(this.picClose_Click);
            // 
            // lnkLabel
            // 
            this.lnkLabel.AutoSize = true;
            this.lnkLabel.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lnkLabel.LinkColor = Color.White;
            this.lnkLabel.Location = new Point(70, 80);
            this.lnkLabel.MaximumSize = new Size(435, 0);
            this.lnkLabel.Name = "lnkLabel";
            this.lnkLabel.Size = new Size(57, 13);
            this.lnkLabel.TabIndex = 11;
            this.lnkLabel.TabStop = true;
            this.lnkLabel.Text = "lnkLabel";
            this.lnkLabel.Visible = false;
            this.lnkLabel.VisitedLinkColor = Color.FromArgb(224, 224, 224);
            this.lnkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLabel_LinkClicked);
            // 
            // dlgMessageBox
            // 
            AcceptButton = this.btnAccept;
            AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.FromArgb(213, 84, 1);
            ClientSize = new Size(520, 250);
            this.Controls.Add(this.lnkLabel);
            this.Controls.Add(this.picMsg);
            this.Controls.Add(this.lblMsgText);
            this.Controls.Add(this.picClose);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.btnReject);
            this.Controls.Add(this.lblMsgTitle);
            FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new Size(520, 250);
            this.MinimumSize = new Size(520, 250);
            this.Name = "dlgMessageBox";
            this.Text = "AntiMalware";
            this.MouseDown += new MouseEventHandler(this.dlgMessageBox_MouseDown);
            ((ISupportInitialize)(this.picMsg)).EndInit();
            ((ISupportInitialize)(this.picClose)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #region Fields (With Designer Instance)

        /// <summary>
        ///     Button Reject.
        /// </summary>
        private Button btnReject;

        /// <summary>
        ///     Label Message Title.
        /// </summary>
        private Label lblMsgTitle;

        /// <summary>
        ///     Button Accept.
        /// </summary>
        private Button btnAccept;

        /// <summary>
        /// Visible is set from the constructor's btnCloseVisible argument.
        /// </summary>
        private PictureBox picClose;
        /// <summary>
        /// Its Height after layout decides where SetLinkLabel puts the link.
        /// </summary>
        private Label lblMsgText;
        private PictureBox picMsg;
        /// <summary>
        /// Hidden by the designer until SetLinkLabel shows it.
        /// </summary>
        private LinkLabel lnkLabel;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components = null;

        #endregion
    }
}
