using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellalin
{
    public partial class frmDBPwd : Form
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
            cmdCancel = new Button();
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            cmdOk = new Button();
            cmdOk.Click += new EventHandler(cmdOk_Click);
            txtPassword = new TextBox();
            Label6 = new Label();
            txtLoginId = new TextBox();
            Label5 = new Label();
            SuspendLayout();
            // 
            // cmdCancel
            // 
            cmdCancel.BackColor = Color.Teal;
            cmdCancel.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            cmdCancel.ForeColor = Color.Yellow;
            cmdCancel.Location = new Point(285, 72);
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
            cmdOk.Location = new Point(204, 72);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new Size(75, 23);
            cmdOk.TabIndex = 5;
            cmdOk.Text = "Save";
            cmdOk.UseVisualStyleBackColor = false;
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(105, 42);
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
            Label6.Location = new Point(20, 47);
            Label6.Name = "Label6";
            Label6.Size = new Size(49, 15);
            Label6.TabIndex = 2;
            Label6.Text = "DB Pwd";
            // 
            // txtLoginId
            // 
            txtLoginId.Location = new Point(105, 12);
            txtLoginId.Name = "txtLoginId";
            txtLoginId.Size = new Size(255, 23);
            txtLoginId.TabIndex = 1;
            // 
            // Label5
            // 
            Label5.AutoSize = true;
            Label5.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            Label5.ForeColor = Color.White;
            Label5.Location = new Point(20, 17);
            Label5.Name = "Label5";
            Label5.Size = new Size(56, 15);
            Label5.TabIndex = 0;
            Label5.Text = "DB User";
            // 
            // frmDBPwd
            // 
            AutoScaleDimensions = new SizeF(7.0f, 15.0f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Teal;
            ClientSize = new Size(388, 108);
            ControlBox = false;
            Controls.Add(cmdCancel);
            Controls.Add(cmdOk);
            Controls.Add(txtPassword);
            Controls.Add(Label6);
            Controls.Add(txtLoginId);
            Controls.Add(Label5);
            Font = new Font("Consolas", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Name = "frmDBPwd";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DB credentials window";
            ResumeLayout(false);
            PerformLayout();
        }

        internal Button cmdCancel;
        internal Button cmdOk;
        internal TextBox txtPassword;
        internal Label Label6;
        internal TextBox txtLoginId;
        internal Label Label5;
    }
}
