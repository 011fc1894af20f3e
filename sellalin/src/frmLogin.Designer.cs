using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellalin
{
    public partial class frmLogin : Form
    {
        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            fra2FA = new GroupBox();
            lbl2FAIdx2 = new Label();
            lbl2FAIdx1 = new Label();
            cmdSubmitAnswers = new Button();
            cmdSubmitAnswers.Click += new EventHandler(cmdSubmitAnswers_Click);
            txtAns2 = new TextBox();
            lblQn2 = new Label();
            txtAns1 = new TextBox();
            lblQn1 = new Label();
            cmdCancel = new Button();
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            cmdOk = new Button();
            cmdOk.Click += new EventHandler(cmdOk_Click);
            txtPassword = new TextBox();
            Label6 = new Label();
            txtLoginId = new TextBox();
            Label5 = new Label();
            txtStatusLogs = new RichTextBox();
            chkSaveAutoLogin = new CheckBox();
            fra2FA.SuspendLayout();
            SuspendLayout();
            // 
            // fra2FA
            // 
            fra2FA.BackColor = Color.Teal;
            fra2FA.Controls.Add(lbl2FAIdx2);
            fra2FA.Controls.Add(lbl2FAIdx1);
            fra2FA.Controls.Add(cmdSubmitAnswers);
            fra2FA.Controls.Add(txtAns2);
            fra2FA.Controls.Add(lblQn2);
            fra2FA.Controls.Add(txtAns1);
            fra2FA.Controls.Add(lblQn1);
            fra2FA.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            fra2FA.ForeColor = Color.Yellow;
            fra2FA.Location = new Point(12, 116);
            fra2FA.Name = "fra2FA";
            fra2FA.Size = new Size(774, 212);
            fra2FA.TabIndex = 7;
            fra2FA.TabStop = false;
            fra2FA.Text = "Please answer the questions";
            // 
            // lbl2FAIdx2
            // 
            lbl2FAIdx2.AutoSize = true;
            lbl2FAIdx2.BackColor = Color.FromArgb(255, 192, 192);
            lbl2FAIdx2.ForeColor = Color.Black;
            lbl2FAIdx2.Location = new Point(712, 103);
            lbl2FAIdx2.Name = "lbl2FAIdx2";
            lbl2FAIdx2.Size = new Size(56, 15);
            lbl2FAIdx2.TabIndex = 6;
            lbl2FAIdx2.Text = "2FAIdx2";
            lbl2FAIdx2.Visible = false;
            // 
            // lbl2FAIdx1
            // 
            lbl2FAIdx1.AutoSize = true;
            lbl2FAIdx1.BackColor = Color.FromArgb(255, 192, 192);
            lbl2FAIdx1.ForeColor = Color.Black;
            lbl2FAIdx1.Location = new Point(712, 28);
            lbl2FAIdx1.Name = "lbl2FAIdx1";
            lbl2FAIdx1.Size = new Size(56, 15);
            lbl2FAIdx1.TabIndex = 5;
            lbl2FAIdx1.Text = "2FAIdx1";
            lbl2FAIdx1.Visible = false;
            // 
            // cmdSubmitAnswers
            // 
            cmdSubmitAnswers.Location = new Point(254, 183);
            cmdSubmitAnswers.Name = "cmdSubmitAnswers";
            cmdSubmitAnswers.Size = new Size(260, 23);
            cmdSubmitAnswers.TabIndex = 4;
            cmdSubmitAnswers.Text = "Submit Answers";
            cmdSubmitAnswers.UseVisualStyleBackColor = false;
            // 
            // txtAns2
            // 
            txtAns2.Location = new Point(9, 143);
            txtAns2.Name = "txtAns2";
            txtAns2.PasswordChar = '*';
            txtAns2.Size = new Size(759, 23);
            txtAns2.TabIndex = 3;
            // 
            // lblQn2
            // 
            lblQn2.AutoEllipsis = true;
            lblQn2.Location = new Point(6, 103);
            lblQn2.Name = "lblQn2";
            lblQn2.Size = new Size(762, 37);
            lblQn2.TabIndex = 2;
            lblQn2.Text = "Second Question  Will Appear Here.";
            // 
            // txtAns1
            // 
            txtAns1.Location = new Point(11, 68);
            txtAns1.Name = "txtAns1";
            txtAns1.PasswordChar = '*';
            txtAns1.Size = new Size(757, 23);
            txtAns1.TabIndex = 1;
            // 
            // lblQn1
            // 
            lblQn1.AutoEllipsis = true;
            lblQn1.Location = new Point(8, 28);
            lblQn1.Name = "lblQn1";
            lblQn1.Size = new Size(760, 37);
            lblQn1.TabIndex = 0;
            lblQn1.Text = "First Question Will Appear Here.";
            // 
            // cmdCancel
            // 
            cmdCancel.BackColor = Color.Teal;
            cmdCancel.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            cmdCancel.ForeColor = Color.Yellow;
            cmdCancel.Location = new Point(467, 70);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 6;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = false;
            // 
            // cmdOk
            // 
            cmdOk.BackColor = Color.Teal;
            cmdOk.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            cmdOk.ForeColor = Color.Yellow;
            cmdOk.Location = new Point(287, 70);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 5;
            cmdOk.Text = "Ok";
            cmdOk.UseVisualStyleBackColor = false;
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(287, 40);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(255, 23);
            txtPassword.TabIndex = 3;
            // 
            // Label6
            // 
            Label6.AutoSize = true;
            Label6.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            Label6.ForeColor = Color.White;
            Label6.Location = new Point(202, 45);
            Label6.Name = "Label6";
            Label6.Size = new Size(63, 15);
            Label6.TabIndex = 2;
            Label6.Text = "Password";
            // 
            // txtLoginId
            // 
            txtLoginId.CharacterCasing = CharacterCasing.Upper;
            txtLoginId.Location = new Point(287, 10);
            txtLoginId.Name = "txtLoginId";
            txtLoginId.Size = new Size(255, 23);
            txtLoginId.TabIndex = 1;
            // 
            // Label5
            // 
            Label5.AutoSize = true;
            Label5.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            Label5.ForeColor = Color.White;
            Label5.Location = new Point(202, 15);
            Label5.Name = "Label5";
            Label5.Size = new Size(63, 15);
            Label5.TabIndex = 0;
            Label5.Text = "Login Id";
            // 
            // txtStatusLogs
            // 
            txtStatusLogs.BackColor = Color.Black;
            txtStatusLogs.ForeColor = Color.FromArgb(224, 224, 224);
            txtStatusLogs.Location = new Point(12, 334);
            txtStatusLogs.Name = "txtStatusLogs";
            txtStatusLogs.Size = new Size(774, 200);
            txtStatusLogs.TabIndex = 8;
            txtStatusLogs.Text = "";
            // 
            // chkSaveAutoLogin
            // 
            chkSaveAutoLogin.AutoSize = true;
            chkSaveAutoLogin.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            chkSaveAutoLogin.ForeColor = Color.Yellow;
            chkSaveAutoLogin.Location = new Point(548, 42);
            chkSaveAutoLogin.Name = "chkSaveAutoLogin";
            chkSaveAutoLogin.Size = new Size(159, 19);
            chkSaveAutoLogin.TabIndex = 9;
            chkSaveAutoLogin.Text = "Save for auto-login";
            chkSaveAutoLogin.UseVisualStyleBackColor = true;
            // 
            // frmLogin
            // 
            AutoScaleDimensions = new SizeF(7.0f, 15.0f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Teal;
            ClientSize = new Size(798, 546);
            ControlBox = false;
            Controls.Add(chkSaveAutoLogin);
            Controls.Add(txtStatusLogs);
            Controls.Add(fra2FA);
            Controls.Add(cmdCancel);
            Controls.Add(cmdOk);
            Controls.Add(txtPassword);
            Controls.Add(Label6);
            Controls.Add(txtLoginId);
            Controls.Add(Label5);
            Font = new Font("Consolas", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Name = "frmLogin";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login window";
            fra2FA.ResumeLayout(false);
            fra2FA.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        internal GroupBox fra2FA;
        internal Button cmdSubmitAnswers;
        internal TextBox txtAns2;
        internal Label lblQn2;
        internal TextBox txtAns1;
        internal Label lblQn1;
        internal Button cmdCancel;
        internal Button cmdOk;
        internal TextBox txtPassword;
        internal Label Label6;
        internal TextBox txtLoginId;
        internal Label Label5;
        private RichTextBox txtStatusLogs;
        private Label lbl2FAIdx2;
        private Label lbl2FAIdx1;
        private CheckBox chkSaveAutoLogin;
    }
}
