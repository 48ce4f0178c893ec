/*
 * Shows a borderless, topmost message window sized to its text. The message constructor captures a
 * snapshot of the main application window as the background image, builds a rounded,
 * solid-bordered, solid-filled title layer holding the centered message, and hands that layer to a
 * usrDialogPanel child. OnResize keeps the panel the same size as the form. Redraw centers the
 * form on the primary screen and then repaints the panel through Event_MyLoadMain. The form paints
 * nothing itself; the snapshot is released when the form closes, and the panel is disposed with
 * the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.Core.Forms
{
	public class frmMessage: System.Windows.Forms.Form,
							 UI.IControlBackground
	{
		#region fields

		private usrDialogPanel PanelDialog = null;
		private bool _centerScreen = true;
		private bool _blnDarkenBackground = true;

		private System.Drawing.Image mBackground = null;

		private System.ComponentModel.IContainer components = null;
		#endregion
		#region No_Constructor

		public frmMessage()
		{
			InitializeComponent();
		}

		#endregion

		#region Constructor

		public frmMessage(string Message)
		{
			InitializeComponent();
			// The snapshot is taken before any sizing or painting, so it shows the main window as
			// it looks when the message appears; it is exposed through BackgroundImage for the
			// IControlBackground contract.
			mBackground = ControlBitMap.GetSnapshot(CoreForm.CoreForm.getMainApp());
			
			// show rounded dialog box
			UI.UITitleLayer.UITitleLayerProperties layerProp = new UI.UITitleLayer.UITitleLayerProperties();

			layerProp.LayerTexts = new System.Collections.Generic.List<UI.UITitleLayer.LText>();
			// With a null message no text is added and the form keeps its designer size of 292 by
			// 91.
			if (Message != null)
			{
				UI.UITitleLayer.LText text = new UI.UITitleLayer.LText();
				text.Text = Message;
				text.Alignment.Alignment = StringAlignment.Center;
				text.Alignment.LineAlignment = StringAlignment.Center;
				text.Font = new System.Drawing.Font("Tahoma", 16, FontStyle.Regular);
				text.Multiline = true;
				layerProp.LayerTexts.Add(text);

                // dialog size depends on the text's length
				Graphics grp = CreateGraphics();
				SizeF strSize = grp.MeasureString(text.Text, text.Font);
				// Fixed margins are added around the measured text: a message measuring 300 by 25
				// gives a 500 by 105 form. This raises OnResize, but PanelDialog is still null
				// here, so the guard there skips it.
				Size = new System.Drawing.Size((int)strSize.Width + 200, (int)strSize.Height + 80);
				grp.Dispose();
				grp = null;
			}

			layerProp.LayerBorder = new UI.UITitleLayer.LBorder();
			layerProp.LayerBorder.Style = UI.LBorderStyle.BORDER_SOLID;
			layerProp.LayerBorder.IsRounded = true;

			layerProp.LayerFill = new UI.UITitleLayer.LFill();
			layerProp.LayerFill.Style = UI.LFillStyle.FILL_SOLID;
			layerProp.LayerFill.SolidColor = Color.FromArgb(224, 234, 234);

			PanelDialog = new usrDialogPanel(Message, layerProp);
			PanelDialog.Parent = this;

			// Redraw must run after the panel exists, because Event_MyLoadMain calls into
			// PanelDialog.
			Redraw();
		}

		#endregion

		#region UI.IControlBackground Members

		public System.Drawing.Image BackgroundImage
		{
			get
			{
				return mBackground;
			}
			set
			{
				mBackground = value;
			}
		}
		#endregion

		protected override void OnResize(EventArgs e)
		{
			if ( PanelDialog != null )
				PanelDialog.Size = this.Size;
			
			base.OnResize (e);
		}

		/// <summary>
		/// Both paint overrides are empty, so the form draws no surface of its own; everything
		/// visible comes from the child panel.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if ( mBackground != null )
			{
				mBackground.Dispose();
				mBackground = null;
			}
			
			base.OnClosing (e);
		}
		#region Properties
		public bool DialogCenterScreen
		{
			get{ return _centerScreen; }
			set{ _centerScreen = value; }
		}
		#endregion

		#region Methods
		public void Redraw()
		{
            ControlBitMap.DrawActual = false;
			
			Application.DoEvents();
			// Centering uses the current size, so it follows the text-based sizing: a 500-wide
			// form on a 640-wide screen gets X = (640 - 500) / 2 = 70.
			if (_centerScreen)
			{
				Location = new Point((Screen.PrimaryScreen.Bounds.Width - Width) / 2,
										(Screen.PrimaryScreen.Bounds.Height - Height)/2);
			}
			Event_MyLoadMain();
		}

		#region Event_MyLoadMain

		public void Event_MyLoadMain()
		{
            ControlBitMap.DrawActual = true;
            PanelDialog.RepaintTitle();
			Application.DoEvents();
			// The title is repainted twice, once plainly and once with true, with pending messages
			// pumped between the two calls.
			PanelDialog.RepaintTitle(true);
			Refresh();
			Application.DoEvents();
		}

		#endregion	
		#endregion

		protected override void Dispose(bool disposing)
		{
			if( PanelDialog != null )
				PanelDialog.Dispose();

			if( disposing && (components != null) )
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// frmMessage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(292, 91);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMessage";
			this.Text = "frmMessage";
			this.TopMost = true;

			this.ResumeLayout(false);

		}
		#endregion
		

	}
}
