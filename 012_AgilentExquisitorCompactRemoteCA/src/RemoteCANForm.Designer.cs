namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    using System;

    public partial class RemoteCANForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Button btnShowStatus;

        private System.Windows.Forms.MainMenu mainMenu2;

        private System.Windows.Forms.Button btnStopStatus;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button btnExitApp;
        private System.Windows.Forms.Button btnPrintIPAddress;
        private System.Windows.Forms.Button btnExportData;

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.btnShowStatus = new System.Windows.Forms.Button();
            this.mainMenu2 = new System.Windows.Forms.MainMenu();
            this.btnStopStatus = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.btnExitApp = new System.Windows.Forms.Button();
            this.btnPrintIPAddress = new System.Windows.Forms.Button();
            this.btnExportData = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnShowStatus
            // 
            this.btnShowStatus.Location = new System.Drawing.Point(684, 392);
            this.btnShowStatus.Name = "btnShowStatus";
            this.btnShowStatus.Size = new System.Drawing.Size(94, 40);
            this.btnShowStatus.TabIndex = 6;
            this.btnShowStatus.Text = "Show Update";
            this.btnShowStatus.Click += new System.EventHandler(this.btnShowStatus_Click);
            // 
            // btnStopStatus
            // 
            this.btnStopStatus.Location = new System.Drawing.Point(584, 392);
            this.btnStopStatus.Name = "btnStopStatus";
            this.btnStopStatus.Size = new System.Drawing.Size(94, 40);
            this.btnStopStatus.TabIndex = 5;
            this.btnStopStatus.Text = "Stop Update";
            this.btnStopStatus.Click += new System.EventHandler(this.btnStopStatus_Click);
            // 
            // listBox1
            // 
            this.listBox1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.listBox1.Location = new System.Drawing.Point(17, 14);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(761, 366);
            this.listBox1.TabIndex = 4;
            // 
            // btnExitApp
            // 
            this.btnExitApp.Location = new System.Drawing.Point(29, 392);
            this.btnExitApp.Name = "btnExitApp";
            this.btnExitApp.Size = new System.Drawing.Size(94, 40);
            this.btnExitApp.TabIndex = 7;
            this.btnExitApp.Text = "Exit";
            this.btnExitApp.Click += new System.EventHandler(this.btnExitApp_Click);
            // 
            // btnPrintIPAddress
            // 
            this.btnPrintIPAddress.Location = new System.Drawing.Point(484, 392);
            this.btnPrintIPAddress.Name = "btnPrintIPAddress";
            this.btnPrintIPAddress.Size = new System.Drawing.Size(94, 40);
            this.btnPrintIPAddress.TabIndex = 8;
            this.btnPrintIPAddress.Text = "Print IPAddress";
            this.btnPrintIPAddress.Click += new System.EventHandler(this.btnPrintIPAddress_Click);
            // 
            // btnExportData
            // 
            this.btnExportData.Enabled = false;
            this.btnExportData.Location = new System.Drawing.Point(129, 392);
            this.btnExportData.Name = "btnExportData";
            this.btnExportData.Size = new System.Drawing.Size(94, 40);
            this.btnExportData.TabIndex = 9;
            this.btnExportData.Text = "Export Data";
            this.btnExportData.Click += new System.EventHandler(this.btnExportData_Click);
            // 
            // RemoteCANForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 472);
            this.Controls.Add(this.btnExportData);
            this.Controls.Add(this.btnPrintIPAddress);
            this.Controls.Add(this.btnExitApp);
            this.Controls.Add(this.btnShowStatus);
            this.Controls.Add(this.btnStopStatus);
            this.Controls.Add(this.listBox1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "RemoteCANForm";
            // From the top left corner, where a form starts on the device.
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(0, 0);
            this.Text = "RemoteCAN TCP Recovery 1.4";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
