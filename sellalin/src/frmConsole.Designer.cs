namespace sellalin
{
    partial class frmConsole
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tpgStatusLogs;
        private System.Windows.Forms.RichTextBox txtStatusLogs;
        private System.Windows.Forms.NotifyIcon oNotifyIcon1;
        private System.Windows.Forms.Label lblStartingMsg;
        private System.Windows.Forms.Label lblTerminatingMsg;
        private System.Windows.Forms.ContextMenuStrip oContextMenu1;
        private System.Windows.Forms.ToolStripMenuItem mnuCntxtRestore;
        private System.Windows.Forms.ToolStripMenuItem mnuCntxtClose;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConsole));
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tpgStatusLogs = new System.Windows.Forms.TabPage();
            this.lblTerminatingMsg = new System.Windows.Forms.Label();
            this.lblStartingMsg = new System.Windows.Forms.Label();
            this.txtStatusLogs = new System.Windows.Forms.RichTextBox();
            this.oNotifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.oContextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuCntxtRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCntxtClose = new System.Windows.Forms.ToolStripMenuItem();
            this.tabMain.SuspendLayout();
            this.tpgStatusLogs.SuspendLayout();
            this.oContextMenu1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tpgStatusLogs);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(1165, 607);
            this.tabMain.TabIndex = 18;
            // 
            // tpgStatusLogs
            // 
            this.tpgStatusLogs.Controls.Add(this.lblTerminatingMsg);
            this.tpgStatusLogs.Controls.Add(this.lblStartingMsg);
            this.tpgStatusLogs.Controls.Add(this.txtStatusLogs);
            this.tpgStatusLogs.Location = new System.Drawing.Point(4, 24);
            this.tpgStatusLogs.Name = "tpgStatusLogs";
            this.tpgStatusLogs.Padding = new System.Windows.Forms.Padding(3);
            this.tpgStatusLogs.Size = new System.Drawing.Size(1157, 579);
            this.tpgStatusLogs.TabIndex = 1;
            this.tpgStatusLogs.Text = "Status Logs";
            this.tpgStatusLogs.UseVisualStyleBackColor = true;
            // 
            // lblTerminatingMsg
            // 
            this.lblTerminatingMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTerminatingMsg.AutoSize = true;
            this.lblTerminatingMsg.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lblTerminatingMsg.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTerminatingMsg.ForeColor = System.Drawing.Color.Red;
            this.lblTerminatingMsg.Location = new System.Drawing.Point(495, 3);
            this.lblTerminatingMsg.Name = "lblTerminatingMsg";
            this.lblTerminatingMsg.Size = new System.Drawing.Size(621, 19);
            this.lblTerminatingMsg.TabIndex = 6;
            this.lblTerminatingMsg.Text = "PLEASE WAIT while the application terminates (DO NOT FORCE CLOSE)...";
            this.lblTerminatingMsg.Visible = false;
            // 
            // lblStartingMsg
            // 
            this.lblStartingMsg.AutoSize = true;
            this.lblStartingMsg.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lblStartingMsg.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartingMsg.ForeColor = System.Drawing.Color.Red;
            this.lblStartingMsg.Location = new System.Drawing.Point(6, 3);
            this.lblStartingMsg.Name = "lblStartingMsg";
            this.lblStartingMsg.Size = new System.Drawing.Size(423, 19);
            this.lblStartingMsg.TabIndex = 7;
            this.lblStartingMsg.Text = "PLEASE WAIT while the application starts up...";
            this.lblStartingMsg.Visible = false;
            // 
            // txtStatusLogs
            // 
            this.txtStatusLogs.BackColor = System.Drawing.Color.Black;
            this.txtStatusLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtStatusLogs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.txtStatusLogs.Location = new System.Drawing.Point(3, 3);
            this.txtStatusLogs.Name = "txtStatusLogs";
            this.txtStatusLogs.Size = new System.Drawing.Size(1151, 573);
            this.txtStatusLogs.TabIndex = 1;
            this.txtStatusLogs.Text = "";
            // 
            // oNotifyIcon1
            // 
            this.oNotifyIcon1.ContextMenuStrip = this.oContextMenu1;
            this.oNotifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("oNotifyIcon1.Icon")));
            this.oNotifyIcon1.Text = "notifyIcon1";
            this.oNotifyIcon1.Visible = true;
            // 
            // oContextMenu1
            // 
            this.oContextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCntxtRestore,
            this.mnuCntxtClose});
            this.oContextMenu1.Name = "oContextMenu1";
            this.oContextMenu1.Size = new System.Drawing.Size(113, 48);
            // 
            // mnuCntxtRestore
            // 
            this.mnuCntxtRestore.Name = "mnuCntxtRestore";
            this.mnuCntxtRestore.Size = new System.Drawing.Size(112, 22);
            this.mnuCntxtRestore.Text = "&Restore";
            // 
            // mnuCntxtClose
            // 
            this.mnuCntxtClose.Name = "mnuCntxtClose";
            this.mnuCntxtClose.Size = new System.Drawing.Size(112, 22);
            this.mnuCntxtClose.Text = "Cl&ose";
            // 
            // frmConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1165, 607);
            this.Controls.Add(this.tabMain);
            this.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "frmConsole";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmConsole";
            this.Load += new System.EventHandler(this.frmConsole_Load);
            this.tabMain.ResumeLayout(false);
            this.tpgStatusLogs.ResumeLayout(false);
            this.tpgStatusLogs.PerformLayout();
            this.oContextMenu1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
