/*
 * Shows a borderless, top-most splash window with an image from the application's Images folder,
 * centred on the primary screen. The loader updates its status text through LoadingLabel while
 * start-up work runs. The image is disposed when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIImaging;

namespace Agilent.Instrumentation.Framework.Core.Menu
{
    public class frmSplash : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox picLogo;

        /// <summary>
        /// The executable's folder, AppSetting.AppFolder and "Images/" are joined without added
        /// separators.
        /// </summary>
        private string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                             + AppSetting.AppFolder + "Images/";

        private UIImage splashImage = null;

        private Agilent.Instrumentation.Framework.Core.Settings.SplashScreen splashScreen = null;

        private System.Windows.Forms.Label lblFWVersion;
        private System.Windows.Forms.Label lblLoading;

        private System.ComponentModel.IContainer components = null;

        #region Constructors

        /// <summary>
        /// The image is loaded before InitializeComponent because that method assigns its bitmap to
        /// the picture box.
        /// </summary>
        public frmSplash(SplashScreen splashScreen)
        {
            this.splashScreen = splashScreen;
            this.splashImage = new UIImage(this.path + splashScreen.Image);
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Refresh repaints at once, so each status shows even while the same thread keeps loading.
        /// </summary>
        public string LoadingLabel
        {
            set
            {
                this.lblLoading.Text = value;
                this.Refresh();
            }
        }
        #endregion

        #region Internal Methods
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.splashImage != null)
            {
                this.splashImage.Dispose();
                this.splashImage = null;
            }
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The window is centred from the configured size. For example, a 600x400 splash on a
        /// 1280x1024 screen is placed at (340, 312). The loading label is 300 pixels narrower than
        /// the splash.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = this.splashScreen.Size;

            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblFWVersion = new System.Windows.Forms.Label();
            this.lblLoading = new System.Windows.Forms.Label();

            this.SuspendLayout();


            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.White;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Dock = DockStyle.Fill;
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = this.splashScreen.Size;
            this.picLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picLogo.Image = this.splashImage.Bitmap;
            // Placed where Location says, as a form is on the device, not where the desktop puts new windows.
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - Width)/2, (Screen.PrimaryScreen.Bounds.Height - Height)/2);
            this.picLogo.TabIndex = 0;
            this.picLogo.TabStop = false;

            //Show Version
            this.lblFWVersion.BackColor = System.Drawing.Color.White;
            if (splashScreen.isMaximized)
            {
                this.lblFWVersion.Font = new System.Drawing.Font("Tahoma", 12, FontStyle.Regular);
            }
            else
            {
                this.lblFWVersion.Font = new System.Drawing.Font("Tahoma", 10, FontStyle.Regular);
            }
            this.lblFWVersion.Size = new System.Drawing.Size(300, 30);
            if (Screen.PrimaryScreen.Bounds.Width == 1024)
            {
                this.lblFWVersion.Location = new System.Drawing.Point(700, 570);
            }
            else
            {
                this.lblFWVersion.Location = new System.Drawing.Point(900, 700);
            }
            this.lblFWVersion.Name = "lblFWVersion";
            this.lblFWVersion.TabIndex = 1;
            this.lblFWVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //Show Loading label
            this.lblLoading.BackColor = System.Drawing.Color.White;
            this.lblLoading.Font = new System.Drawing.Font("Tahoma", 12, FontStyle.Regular);
            this.lblLoading.Size = new System.Drawing.Size(this.splashScreen.Size.Width - this.lblFWVersion.Width, 30);
            this.lblLoading.Location = new System.Drawing.Point(150, this.Height - this.lblLoading.Height);
            this.lblLoading.Name = "lblFWVersion";
            this.lblLoading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = Color.FromArgb(255, 255, 255);
            if (splashScreen.isMaximized)
            {
                this.ClientSize = new System.Drawing.Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            }
            else
            {
                this.ClientSize = this.splashScreen.Size;
            }
            this.TopMost = true;
            this.ControlBox = false;

            this.Controls.Add(this.lblLoading);
            this.Controls.Add(this.picLogo);

            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmSplash";
            this.Text = "Splash";

            this.ResumeLayout(false);

        }


        #endregion
    }
}
