/*
 * Wraps a standard ComboBox inside a RoundedPanel so the list shows as a rounded box, and forwards
 * the common ComboBox members and events through this control. The constructor creates the inner
 * combo box, strips its native edge styles through coredll.dll calls, and places it inside the
 * panel. Every Resize and every TextFont change reruns modifyControl, which keeps the panel
 * filling the control and the combo box inset within it. In DropDown style, a printable key press
 * arms a flag, and the next TextChanged then completes the typed prefix from the item list.
 */
using System;
using System.Drawing;

using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>デフォルトのUserControlから継承したクラス 今後の拡張用に使用します</summary>
    public class RoundedComboBoxControl : UserControl
    {
        #region DllImport

        /// <summary>
        /// Window message numbers passed to SendMessage; the ItemHeight setter sends
        /// CB_SETITEMHEIGHT, and the constructor sends the key messages.
        /// </summary>
        private const uint CB_SETITEMHEIGHT = 339u;
        private const uint WM_KEYDOWN = 0x0100u;
        private const uint WM_KEYUP = 0x0101u;

        /// <summary>SendMessage(Native)</summary>
        /// <param name="hWnd">ウィンドウ</param>
        /// <param name="msg">メッセージ</param>
        /// <param name="wParam">パラメータ</param>
        /// <param name="lParam">パラメータ</param>
        /// <returns>成功したか</returns>
        [DllImport("Coredll.dll", EntryPoint = "SendMessage", SetLastError = true)]
        private static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>ウィンドウの現在のスタイルを返します。 /GetWindowLong</summary>
        /// <param name="hWnd">ウィンドウのハンドル</param>
        /// <param name="nIndex">取得する値のオフセット</param>
        /// <returns>種々の値</returns>
        [DllImport("coredll.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>ウィンドウの現在のスタイルを変更 /SetWindowLong</summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="nIndex">変更する値のオフセット</param>
        /// <param name="dwNewLong">新しい値</param>
        /// <returns>以前の値</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hwnd, int nIndex, IntPtr dwNewLong);

        /// <summary>ウィンドウの現在のスタイルを変更 /SetWindowLong</summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="nIndex">変更する値のオフセット</param>
        /// <param name="dwNewLong">新しい値</param>
        [DllImport("coredll.dll")]

        private static extern void SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        /// <summary>ウィンドウの位置、サイズ、Z オーダーを変更する /SetWindowPos</summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="hWndInsertAfter">前に置くウィンドウ</param>
        /// <param name="x">左位置</param>
        /// <param name="uflags">ウィンドウサイズと位置のオプション</param>
        [DllImport("coredll.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uflags);

        private const int KEYEVENTF_KEYUP = 0x0002;
        private const int KEYEVENTF_KEYDOWN = 0x0000;

        /// <summary>キーを自動入力</summary>
        /// <param name="bVk">仮想キーコード</param>
        /// <param name="bScan">ハードウェアスキャンコード</param>
        /// <param name="dwFlags">フラグ</param>
        /// <param name="dwExtraInfo">追加情報</param>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern void keybd_event(byte bVk, byte bScan,
        int dwFlags, int dwExtraInfo);

        #endregion

        #region Event

        /// <summary>Rounded用イベント</summary>
        public event EventHandler OnRoundedTextBoxTextChanged;

        /// <summary>
        /// Both events are raised again from the inner combo box's handlers, with this control as
        /// the sender rather than the combo box.
        /// </summary>
        public event EventHandler OnSelectedValueChanged;
        public event EventHandler OnSelectedIndexChanged;
        #endregion

        #region member

        /// <summary>
        /// Vertical inset of the combo box inside the panel: it sits m_Radius pixels from the top
        /// and is 2 × m_Radius shorter than the control.
        /// </summary>
        private int m_Radius = 4;

        #endregion

        #region Function 

        /// <summary>変更する値のオフセット</summary>
        public const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Extended-style bits that ComboBoxChangeBorder always sets together or clears together.
        /// </summary>
        public const int WS_EX_WINDOWEDGE = 0x00000100;
        public const int WS_EX_CLIENTEDGE = 0x00000200;

        /// <summary>
        /// ComboBoxChangeBorder combines these SetWindowPos flags so the call only makes the window
        /// recompute its frame after the style change, without moving, resizing, reordering or
        /// activating it.
        /// </summary>
        public const int SWP_NOZORDER = 0x4;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int GWL_STYLE = -16;

        public const int WS_BORDER = 0x00800000;

        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_FRAMECHANGED = 0x0020;

        /// <summary>境界線の再描画</summary>
        /// <param name="hWnd">ハンドル</param>
        /// <param name="borderEnabled">枠を付けるか</param>
        public static void ComboBoxChangeBorder(IntPtr hWnd, bool borderEnabled)
        {
            //GET CURRENT STYLE
            int l_Style = GetWindowLong(hWnd, GWL_EXSTYLE);

            // ADD/ REMOVE BORDER
            if (borderEnabled)
            {
                // OR-ing leaves the style unchanged if the bits are already set, so enabling the
                // border twice gives the same result as once.
                l_Style = l_Style | WS_EX_WINDOWEDGE;
                l_Style = l_Style | WS_EX_CLIENTEDGE;
            }
            else
            {
                // AND with the complement clears only these two bits and keeps every other
                // extended style.
                l_Style = l_Style & ~WS_EX_WINDOWEDGE;
                l_Style = l_Style & ~WS_EX_CLIENTEDGE;
            }

            // NEW STYLE
            SetWindowLong(hWnd, GWL_EXSTYLE, l_Style);
            //SET EX_PLSUH TO UPDATE BOARDER REMOVAL
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE | SWP_FRAMECHANGED | SWP_NOACTIVATE);
        }

        #endregion

        /// <summary>Focused</summary>
        public override bool Focused
        {
            // Reports the inner combo box's focus, because that child, not this container, takes
            // keyboard input.
            get { return this.comboBox1.Focused; }
        }

        /// <summary>TextBoxFont</summary>
        public Font TextFont
        {
            get { return this.myFont; }
            set
            {
                this.myFont = value;
                // Storing the font alone has no effect; modifyControl copies it onto the combo box
                // and reapplies the layout.
                this.modifyControl();
            }
        }

        /// <summary>Enabled</summary>
        public new bool Enabled
        {
            // Hides Control.Enabled, so the state lives only on the inner combo box. The setter
            // also recolours the combo box and the panel (White/Black when enabled,
            // Gainsboro/DarkGray when disabled) and then invalidates so the panel repaints with
            // its new BackColor.
            get { return this.comboBox1.Enabled; }
            set
            {
                this.comboBox1.Enabled = value;
                this.comboBox1.BackColor = value ? System.Drawing.Color.White : System.Drawing.Color.Gainsboro;
                this.comboBox1.ForeColor = value ? System.Drawing.Color.Black : System.Drawing.Color.DarkGray;

                this.roundedPanel1.BackColor = value ? System.Drawing.Color.White : System.Drawing.Color.Gainsboro;
                this.roundedPanel1.ForeColor = value ? System.Drawing.Color.Black : System.Drawing.Color.DarkGray;
                this.Invalidate();
            }
        }

        /// <summary>DataSource</summary>
        public object DataSource
        {
            get
            {
                return this.comboBox1.DataSource;
            }
            set
            {
                this.comboBox1.DataSource = value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this.comboBox1.SelectedIndex;
            }
            set
            {
                this.comboBox1.SelectedIndex = value;
            }
        }

        public int ItemHeight
        {
            set
            {
                // Write-only; the value goes straight to the combo box window as lParam of the
                // item-height message, and reading the height back is not supported. Accessing
                // Handle creates the native window if it does not exist yet.
                SendMessage(comboBox1.Handle, CB_SETITEMHEIGHT, 1, value);
            }
        }

        /// <summary>入力方式(編集可能か)</summary>
        public System.Windows.Forms.ComboBoxStyle DropDownStyle
        {
            get { return this.comboBox1.DropDownStyle; }
            set { this.comboBox1.DropDownStyle = value; }
        }

        /// <summary>SelectedItem</summary>
        public object SelectedItem
        {
            get { return this.comboBox1.SelectedItem; }
            set { this.comboBox1.SelectedItem = value; }
        }

        /// <summary>SelectValue</summary>
        public object SelectValue
        {
            get { return this.comboBox1.SelectedValue; }
            set { this.comboBox1.SelectedValue = value; }
        }

        /// <summary>Items</summary>
        public ComboBox.ObjectCollection Items
        {
            get { return comboBox1.Items; }
        }

        public override string Text
        {
            get { return this.comboBox1.Text; }
            set
            {
                this.comboBox1.Text = value;
                // After the text is set, the caret goes to the end with nothing selected; for
                // example, Text = "abc" leaves the caret at 3.
                this.comboBox1.Select(this.comboBox1.Text.Length, 0);
            }
        }

        public override string ToString()
        {
            // Returns the inner combo box's string form, not this control's.
            return this.comboBox1.ToString();
        }

        /// <summary>Border</summary>
        public bool Border
        {
            get { return this.m_Border; }
            set
            {
                // The value is stored and pushed to the native window at once; the getter returns
                // the stored flag and does not read the style back from the window.
                m_Border = value;
                ComboBoxChangeBorder(this.comboBox1.Handle, value);

            }
        }
        /// <summary>
        /// Starts false, which matches the constructor removing the combo box's edge styles.
        /// </summary>
        private bool m_Border = false;

        /// <summary>
        /// Re-entry guard: assigning Text inside comboBox1_TextChanged raises TextChanged again,
        /// and this flag makes that nested call skip completion.
        /// </summary>
        private bool textChangedInProcess = false;
        /// <summary>
        /// comboBox1_KeyPress sets this flag and the next TextChanged consumes it, so only typed
        /// characters trigger completion; programmatic Text changes and Backspace do not.
        /// </summary>
        private bool autoComplete = false;

        private System.ComponentModel.IContainer components = null;

        #region Constructor

        /// <summary>コンストラクタ</summary>
        public RoundedComboBoxControl()
            : base()
        {
            // Has to run first: it creates roundedPanel1, which the rest of the constructor adds
            // the combo box to. Resize is not yet hooked while it sets the initial size.
            InitializeComponent();

            // Removing each handler before adding it keeps at most one subscription; on a new
            // instance the removals do nothing.
            this.Resize -= new EventHandler(RoundedComboBox_Resize);
            this.Resize += new EventHandler(RoundedComboBox_Resize);

            this.comboBox1 = new ComboBox();
            this.comboBox1.SelectedIndexChanged -= new EventHandler(comboBox1_SelectedIndexChanged);
            this.comboBox1.SelectedValueChanged -= new EventHandler(comboBox1_SelectedValueChanged);
            this.comboBox1.TextChanged -= new EventHandler(comboBox1_TextChanged);
            this.comboBox1.KeyPress -= new KeyPressEventHandler(comboBox1_KeyPress);

            this.comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            this.comboBox1.SelectedValueChanged += new EventHandler(comboBox1_SelectedValueChanged);
            this.comboBox1.TextChanged += new EventHandler(comboBox1_TextChanged);
            this.comboBox1.KeyPress += new KeyPressEventHandler(comboBox1_KeyPress);
            // With the default 100×23 size and a radius of 4, the combo box becomes 84×15 at (8,
            // 4).
            this.comboBox1.Size = new System.Drawing.Size(this.Size.Width - 16, this.Size.Height - this.m_Radius * 2);
            this.comboBox1.Location = new Point(8, m_Radius);

            this.comboBox1.TabIndex = 0;


            // Using Handle here creates the combo box's native window, so its extended edge styles
            // can be stripped before it is shown.
            ComboBoxChangeBorder(this.comboBox1.Handle, false);

            // Rounded
            this.roundedPanel1.BackColor = Color.White;
            // The combo box becomes a child of the panel, so the panel's rounded painting
            // surrounds it.
            this.roundedPanel1.Controls.Add(this.comboBox1);

            // Two Enter down/up pairs are sent directly to the combo box window only.
            this.comboBox1.Focus();
            SendMessage(this.comboBox1.Handle, WM_KEYDOWN, (int)Keys.Enter, 0);
            SendMessage(this.comboBox1.Handle, WM_KEYUP, (int)Keys.Enter, 0);
            SendMessage(this.comboBox1.Handle, WM_KEYDOWN, (int)Keys.Enter, 0);
            SendMessage(this.comboBox1.Handle, WM_KEYUP, (int)Keys.Enter, 0);
        }
        #endregion

        /// <summary>
        /// Arms completion only for visible ASCII characters 33–126. Space, control keys and
        /// characters above 126 leave the flag off, and non-DropDown styles never arm it.
        /// </summary>
        private void comboBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (this.comboBox1.DropDownStyle == ComboBoxStyle.DropDown)
            {
                if (e.KeyChar > Convert.ToChar(32) && e.KeyChar < Convert.ToChar(127))
                    autoComplete = true;
            }
        }

        /// <summary>
        /// The outer event at the end fires on every call, including the nested one caused by
        /// completion. Subscribers can therefore get two notifications for one completed keystroke.
        /// </summary>
        private void comboBox1_TextChanged(object sender, EventArgs e)
        {
            if (comboBox1.DropDownStyle == ComboBoxStyle.DropDown)
            {
                if (!textChangedInProcess)
                {
                    textChangedInProcess = true;
                    if (autoComplete)
                    {
                        // Caret position before completion, e.g. 2 after typing "ap".
                        int selectct = comboBox1.SelectionStart;

                        // Each item is compared by its displayed text. The first match in list
                        // order wins.
                        foreach (object itemObj in comboBox1.Items)
                        {
                            string item = comboBox1.GetItemText(itemObj);
                            if (item.StartsWith(this.comboBox1.Text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Replacing the text raises a nested TextChanged that the guard
                                // stops. With items "Apple" and "Apricot" and text "ap", "Apple"
                                // is chosen, and the selection then covers "ple" from index 2, so
                                // the next keystroke overwrites the suggestion.
                                this.comboBox1.Text = item;
                                comboBox1.Select(selectct, this.comboBox1.Text.Length - selectct);
                                break;
                            }
                        }
                        // Pending messages are processed while the guard is still set, so any
                        // TextChanged they cause also skips completion.
                        System.Windows.Forms.Application.DoEvents();
                        autoComplete = false;
                    }
                    textChangedInProcess = false;
                }
            }

            if (this.OnRoundedTextBoxTextChanged != null)
            {
                this.OnRoundedTextBoxTextChanged(this, new EventArgs());
            }
        }

        private void comboBox1_SelectedValueChanged(object sender, EventArgs e)
        {

            if (this.OnSelectedValueChanged != null)
            {
                this.OnSelectedValueChanged(this, new EventArgs());
            }
        }
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (this.OnSelectedIndexChanged != null)
            {
                this.OnSelectedIndexChanged(this, new EventArgs());
            }
        }


        /// <summary>RoundedComboBoxのResize</summary>
        private void RoundedComboBox_Resize(object sender, EventArgs e)
        {
            // Every size change reruns the layout so the panel and the inset combo box follow the
            // new size.
            this.modifyControl();
        }

        /// <summary>背景色設定（親と同じにする）</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The control takes its new parent's BackColor; with a null parent the colour is left
            // as it is.
            if (this.Parent != null && this.BackColor != this.Parent.BackColor)
                this.BackColor = this.Parent.BackColor;
        }

        /// <summary>編集</summary>
        private void modifyControl()
        {
            // The panel fills the whole control. The combo box keeps 8 px on the left, 8 px on the
            // right (width − 16), and m_Radius at the top and bottom.
            this.roundedPanel1.Size = new Size(this.Size.Width, this.Size.Height);

            this.comboBox1.Size = new System.Drawing.Size(this.Size.Width - 16, this.Size.Height - this.m_Radius * 2);
            this.comboBox1.Location = new Point(8, m_Radius);
            // The font is applied on every layout pass, so a font set through TextFont survives
            // resizing.
            this.comboBox1.Font = myFont;
        }

        /// <summary>全文章を選択状態にする</summary>
        public void UISelectAllText()
        {
            this.comboBox1.SelectAll();
        }

        /// <summary>リソース解放</summary>
        public void Dispose()
        {
            // Detaches only the handlers the constructor attached; it does not call Dispose(bool),
            // which is where the component container is released.
            this.comboBox1.SelectedIndexChanged -= new EventHandler(comboBox1_SelectedIndexChanged);
            this.comboBox1.SelectedValueChanged -= new EventHandler(comboBox1_SelectedValueChanged);
            this.comboBox1.TextChanged -= new EventHandler(comboBox1_TextChanged);
            this.comboBox1.KeyPress -= new KeyPressEventHandler(comboBox1_KeyPress);
            this.Resize -= new EventHandler(RoundedComboBox_Resize);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent

        /// <summary>
        /// Creates the panel at the control's initial 100×23 size with DPI-based autoscaling; the
        /// combo box is built afterwards in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.roundedPanel1 = new Agilent.Instrumentation.Framework.Bluejay.CustomComponents.RoundedPanel();
            this.SuspendLayout();
            // 
            // roundedPanel1
            // 
            this.roundedPanel1.Location = new System.Drawing.Point(0, 0);
            this.roundedPanel1.Name = "roundedPanel1";
            this.roundedPanel1.Size = new System.Drawing.Size(100, 23);
            // 
            // RoundedTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.roundedPanel1);
            this.Name = "RoundedTextBox";
            this.Size = new System.Drawing.Size(100, 23);
            this.ResumeLayout(false);
        }

        #endregion

        #region Composition

        private Font myFont;

        private RoundedPanel roundedPanel1;
        #endregion

        /// <summary>
        /// Created in the constructor rather than in InitializeComponent; every wrapper member
        /// forwards to it.
        /// </summary>
        private ComboBox comboBox1;
    }
}
