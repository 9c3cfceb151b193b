namespace TelreBex
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gridMonitor = new System.Windows.Forms.DataGridView();
            this.CallAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.WinNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Ticket = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Message = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RefreshTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnLanguage = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridMonitor)).BeginInit();
            this.SuspendLayout();
            // 
            // gridMonitor
            // 
            this.gridMonitor.AllowUserToAddRows = false;
            this.gridMonitor.AllowUserToDeleteRows = false;
            this.gridMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridMonitor.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CallAddress,
            this.Status,
            this.WinNumber,
            this.Ticket,
            this.Message,
            this.RefreshTime});
            this.gridMonitor.Location = new System.Drawing.Point(12, 41);
            this.gridMonitor.Name = "gridMonitor";
            this.gridMonitor.ReadOnly = true;
            this.gridMonitor.RowHeadersVisible = false;
            this.gridMonitor.Size = new System.Drawing.Size(660, 308);
            this.gridMonitor.TabIndex = 1;
            // 
            // CallAddress
            // 
            this.CallAddress.DataPropertyName = "CallAddress";
            this.CallAddress.HeaderText = "CallAddress";
            this.CallAddress.Name = "CallAddress";
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            // 
            // WinNumber
            // 
            this.WinNumber.DataPropertyName = "WinNumber";
            this.WinNumber.HeaderText = "WinNumber";
            this.WinNumber.Name = "WinNumber";
            // 
            // Ticket
            // 
            this.Ticket.DataPropertyName = "Ticket";
            this.Ticket.HeaderText = "Ticket";
            this.Ticket.Name = "Ticket";
            // 
            // Message
            // 
            this.Message.DataPropertyName = "Message";
            this.Message.HeaderText = "Message";
            this.Message.Name = "Message";
            this.Message.Width = 140;
            // 
            // RefreshTime
            // 
            this.RefreshTime.DataPropertyName = "RefreshTime";
            this.RefreshTime.HeaderText = "RefreshTime";
            this.RefreshTime.Name = "RefreshTime";
            this.RefreshTime.Width = 120;
            // 
            // btnLanguage
            // 
            this.btnLanguage.Location = new System.Drawing.Point(12, 12);
            this.btnLanguage.Name = "btnLanguage";
            this.btnLanguage.Size = new System.Drawing.Size(100, 23);
            this.btnLanguage.TabIndex = 0;
            this.btnLanguage.UseVisualStyleBackColor = true;
            this.btnLanguage.Click += new System.EventHandler(this.btnLanguage_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 361);
            this.Controls.Add(this.btnLanguage);
            this.Controls.Add(this.gridMonitor);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.gridMonitor)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView gridMonitor;
        private System.Windows.Forms.DataGridViewTextBoxColumn CallAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn WinNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn Ticket;
        private System.Windows.Forms.DataGridViewTextBoxColumn Message;
        private System.Windows.Forms.DataGridViewTextBoxColumn RefreshTime;
        private System.Windows.Forms.Button btnLanguage;
    }
}
