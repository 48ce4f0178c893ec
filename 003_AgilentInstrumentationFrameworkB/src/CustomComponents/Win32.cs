#region Using directives

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

#endregion
namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Class to bring together any Win32 API methods that are used in a central resource, provided
    /// as static functions, that is or could be used elsewhere
    /// </summary>
    internal sealed class Win32
    {
		/// <summary>
		/// Rectangle structure passed to <see cref="DrawText"/>.
		/// <remarks>
		/// See Link for more info:
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wcemgmt/htm/_wcesdk_drawtext.asp
		/// </remarks>
		/// </summary>
		private struct Rect
		{
			/// <summary>
			/// The fields must stay in Left, Top, Right, Bottom order. This sequential layout is
			/// what DrawText reads as a native RECT; the constructor's assignment order does not
			/// matter.
			/// </summary>
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			/// <summary>
			/// Initializes a new instance of the Rect structure.
			/// </summary>
			/// <param name="r"></param>
			public Rect(Rectangle r)
			{
				// Rectangle.Right and Bottom are Left+Width and Top+Height. Right - Left therefore
				// gives the width back: Rectangle(10, 5, 100, 40) becomes 10,5,110,45.
				Left = r.Left;
				Top = r.Top;
				Bottom = r.Bottom;
				Right = r.Right;
			}
		}
		/// <summary>
		/// DT_CALCRECT makes DrawText only measure: it adjusts the rectangle to the text's extent
		/// and draws nothing.
		/// </summary>
		private const Int32 DT_CALCRECT = 0x00000400;
		/// <summary>
		/// DT_WORDBREAK wraps lines at the rectangle's width, so the width given to MeasureString
		/// bounds each line and the height grows instead.
		/// </summary>
		private const Int32 DT_WORDBREAK = 0x00000010;
		/// <summary>
		/// DT_EDITCONTROL measures the way a multiline edit control lays out text, including not
		/// showing a partially visible last line.
		/// </summary>
		private const Int32 DT_EDITCONTROL = 0x00002000;
		/// <summary>
		/// New HttpWebRequest clear cache Q&amp;A
		/// </summary>
        public const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

		#region External DLL imports
        /// <summary>
        /// Retrieves the predefined handle for the local machine key
        /// </summary>
        public const uint HKEY_LOCAL_MACHINE = 0x80000002; 

        /// <summary>
        /// Returns the error code for a succeeded operation
        /// </summary>
        public const uint ERROR_SUCCESS = 0x0;

		/// <summary>
		/// Hide a window, used by ShowWindow()
		/// </summary>
		public const int SW_HIDE = 0;

		/// <summary>
		/// Show a window, used by ShowWindow()
		/// </summary>
		public const int SW_SHOW = 1;

		/// <summary>
		/// Used to obtain the extended window styles, used by GetWindowLong()
		/// </summary>
		public const int GWL_EXSTYLE = -20;

		/// <summary>
		/// Window style to set the border to a raised-style combo box, used by GetWindowLong()
		/// </summary>
		public const int WS_EX_WINDOWEDGE = 0x00000100;

		/// <summary>
		/// Window style to set the border to a sunken-style combo box, used by GetWindowLong()
		/// </summary>
		public const int WS_EX_CLIENTEDGE = 0x00000200;

		/// <summary>
		/// Specifies that the SWP_NOZORDER default size and position values are to be ignored, used
		/// by SetWindowPos
		/// </summary>
		public const int SWP_NOZORDER = 0x0004;

		/// <summary>
		/// Specifies that the SWP_NOACTIVATE default size and position values are to be ignored,
		/// used by SetWindowPos
		/// </summary>
		public const int SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Window procedure, used by SetWindowLong to subclass a windows proc event loop
        /// </summary>
        public const int GWL_WNDPROC = -4;

        /// <summary>
        /// Styles to specify on windows, used in SetWindowLong to add/remove a border
        /// </summary>
        public const int GWL_STYLE = -16;

        /// <summary>
        /// Defines a window with a border, used as a membe of the WindowStyle enum to add a border
        /// </summary>
        public const int WS_BORDER = 0x00800000;

		/// <summary>
		/// Specifies that the SWP_NOSIZE default size and position values are to be ignored, used
		/// in SetWindowPos
		/// </summary>
		public const int SWP_NOSIZE = 0x0001;

		/// <summary>
		/// Specifies that the SWP_NOMOVE default size and position values are to be ignored, used
		/// in SetWindowPos
		/// </summary>
		public const int SWP_NOMOVE = 0x0002;

		/// <summary>
		/// Specifies that the SWP_FRAMECHANGED default size and position values are to be ignored,
		/// used in SetWindowPos
		/// </summary>
		public const int SWP_FRAMECHANGED = 0x0020;

        /// <summary>
        /// Sent by a common control to its parent window when an event has occurred or the control
        /// requires some information
        /// </summary>
        public const uint WM_NOTIFY = 0x004E;

        /// <summary>
        /// Sent when the window contents need to be refreshed
        /// </summary>
        public const uint WM_PAINT = 0x000F;

        /// <summary>
        /// WM_ERASEBKGND is sent when the window background must be erased (for example, when a
        /// window is resized). The message is sent to prepare an invalidated portion of a window
        /// for painting
        /// </summary>
        public const uint WM_ERASEBKGND = 0x00000014;

        /// <summary>
        /// Sent to a window when the VK_KEYDOWN key message is received
        /// </summary>
        public const uint WM_KEYDOWN = 0x00000100;

        /// <summary>
        /// Sent to a window when the VK_KEYUP key message is received
        /// </summary>
        public const uint WM_KEYUP = 0x00000101;

        /// <summary>
        /// Mouse activity over a window is translated into these messages, which then get posted
        /// into an applications message queue
        /// </summary>
        public const uint WM_MOUSEMOVE      = 0x0200, 
                          WM_LBUTTONDOWN    = 0x0201, 
                          WM_LBUTTONUP      = 0x0202;

        /// <summary>
        /// Constants used in detecting mouse clicks and double clicks on TreeView and ListView
        /// controls
        /// </summary>
        public const uint NM_CLICK          = uint.MaxValue-1, 
                          NM_DBLCLK         = uint.MaxValue-2,
                          NM_RCLICK         = uint.MaxValue-4, 
                          NM_RDBLCLK        = uint.MaxValue-5; 

        /// <summary>
        /// Beginning of the messages specific to the TreeView control
        /// </summary>
        public const uint TV_FIRST          = 0x1100;

        /// <summary>
        /// TVM_HitTest message is sent from a unit to a control to determine the tree-view item
        /// that is at a specific position
        /// </summary>
        public const uint TVM_HITTEST       = TV_FIRST + 17;

        /// <summary>
        /// The position is not over a tree-view item
        /// </summary>
        public const uint TVHT_NOWHERE      = 0x0001;

        /// <summary>
        /// The position is over the bitmap icon of an item
        /// </summary>
        public const uint TVHT_ONITEMICON   = 0x0002;

        /// <summary>
        /// The position is over the label (text) of an item
        /// </summary>
        public const uint TVHT_ONITEMLABEL  = 0x0004;

        /// <summary>
        /// The position is on the bitmap icon, the label, or the blank area to the right of an
        /// item's label
        /// </summary>
        public const uint TVHT_ONITEM       = TVHT_ONITEMICON | TVHT_ONITEMLABEL | TVHT_ONITEMSTATEICON;

        /// <summary>
        /// The position is to the right of an item's label
        /// </summary>
        public const uint TVHT_ONITEMINDENT = 0x0008;

        /// <summary>
        /// The position is on the button associated with an item
        /// </summary>
        public const uint TVHT_ONITEMBUTTON = 0x0010;

        /// <summary>
        /// The position is on the bitmap or icon associated with an item
        /// </summary>
        public const uint TVHT_ONITEMRIGHT  = 0x0020;

        /// <summary>
        /// The position is on the state image of an item
        /// </summary>
        public const uint TVHT_ONITEMSTATEICON = 0x0040;

        /// <summary>
        /// The position is above the clients area
        /// </summary>
        public const uint TVHT_ABOVE        = 0x0100;

        /// <summary>
        /// The position is below the clients area
        /// </summary>
        public const uint TVHT_BELOW        = 0x0200;

        /// <summary>
        /// The position is to the right of the clients area
        /// </summary>
        public const uint TVHT_TORIGHT      = 0x0400;

        /// <summary>
        /// The position is to the left of the clients area
        /// </summary>
        public const uint TVHT_TOLEFT       = 0x0800;

        /// <summary>
        /// First of the mouse event range 
        /// </summary>
        public const uint WM_MOUSEFIRST     = 0x0200;

        /// <summary>
        /// Last of the mouse event range
        /// </summary>
        public const uint WM_MOUSELAST      = 0x020D;

        /// <summary>
        /// Messages are not removed from the queue after processing by Peek Message
        /// </summary>
        public const uint PM_NOREMOVE       = 0x000;

        /// <summary>
        /// Messages are removed from the queue after processing by PeekMessage
        /// </summary>
        public const uint PM_REMOVE         = 0x001;

        /// <summary>
        /// Prevents the system from releasing any thread that is waiting for the caller to go
        /// idle (see WaitForInputIdle)
        /// </summary>
        public const uint PM_NOYIELD        = 0x002;

        /// <summary>
        /// Posted to a window when it has been destroyed
        /// </summary>
        public const uint WM_DESTROY = 0x0002;

        /// <summary>
        /// Calls the default window procedure to provide default processing for any window
        /// messages that an application does not process
        /// </summary>
        /// <param name="hwnd">Window handle of the windows procedure to receive the message</param>
        /// <param name="msg">Message identifer</param>
        /// <param name="wParam">Additional message-specific information</param>
        /// <param name="lParam">Additional message-specific information</param>
        /// <returns>The return value is the result of the message processing and depends on
        /// the message sent</returns>
        [DllImport("coredll.dll")]
        public static extern int DefWindowProc(IntPtr hwnd, uint msg, uint wParam, int lParam);

        /// <summary>
        /// Changes an attribure of the specified window, also sets a 32-bit (long) value at
        /// specified offset into the extra window memory
        /// For a WndProc that was subclassed you need to call the overload that returns a long
        /// value.
        /// </summary>
        /// <param name="hwnd">Handle of the window to replace procedure for</param>
        /// <param name="nIndex">Specifies the zero based offset to the value to be set, valid
        /// values must be the same as those from GetWindowLong</param>
        /// <param name="dwNewLong">Pointer to the replacement procedure that the callback we are
        /// supplying must be passed to</param>
        /// <returns>ReturnsIntPtr de-ference of the previous callback address</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hwnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// Changes an attribute of the specified window, also sets a 32-bit (long) value at
        /// specified offset into the extra window memory
        /// </summary>
        /// <param name="hwnd">The window to change the attribute for</param>
        /// <param name="nIndex">Determines which 32 bit value is to be set and can be one of the
        /// values specified under the GetWindowLong function</param>
        /// <param name="dwNewLong">The value to set the styles on a control to</param>
        [DllImport("coredll.dll")]
        private static extern void SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Processes the default windows procedure from the WndProc pointer
        /// </summary>
        /// <param name="lpPrevWndFunc">The pointer to the WndProc, which will be called from the
        /// hooked function</param>
        /// <param name="hwnd">The handle of the control to use for the callback</param>
        /// <param name="msg">The message that has been received</param>
        /// <param name="wParam">Additional message-specific information</param>
        /// <param name="lParam">Additional message-specific information</param>
        /// <returns>The return value is the result of the message processing and depends on
        /// the message sent</returns>
        [DllImport("coredll.dll")]
		public static extern int CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hwnd, uint msg,
			uint wParam, int lParam); 

        /// <summary>
        /// The GetMessagePos function returns a long value that gives the cursor position, in
        /// screen coordinates, when the last message retreived by the GetMessage function
        /// occurred
        /// </summary>
        /// <returns>Specifies x and y screen coordinates of the cursor position when the last
        /// message was retreived by GetMessage, return value is a DWORD value</returns>
        [DllImport("coredll.dll")]
        public static extern uint GetMessagePos();

		/// <summary>
		/// Changes the size, position, and Z order of a child, pop-up, or top-level window.
		/// Child, pop-up, and top-level windows are ordered according to their appearance on the
		/// screen. The topmost window receives the highest rank and is the first window in the Z
		/// order.
		/// </summary>
		/// <param name="hwnd">The window handle that identifies the window to operate on</param>
		/// <param name="hWndInsertAfter">Handle to the window to precede the positioned window in
		/// the Z order</param>
		/// <param name="x">The x-coordinate of the client area of the window</param>
		/// <param name="y">The y-coordinate of the client area of the window</param>
		/// <param name="cx">The width of the client area of the window</param>
		/// <param name="cy">The height of the client area of the window</param>
		/// <param name="uflags">Flags to use</param>
		/// <returns>bool</returns>
		[DllImport("coredll.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hWndInsertAfter, int x, int y,
			int cx, int cy, int uflags);

		/// <summary>
		/// Sends the specified message to a window or windows. The SendMessage function calls the
		///  window procedure for the specified window and does not return until the window
		/// procedure has processed the message.
		/// </summary>
		/// <param name="hwnd">Handle to the window whose window procedure will receive the
		/// message. If this parameter is HWND_BROADCAST ((HWND)0xffff), the message is sent to all
		/// top-level windows in the system, including disabled or invisible unowned windows,
		/// overlapped windows, and pop-up windows; but the message is not sent to child windows</param>
		/// <param name="msg">Specifies the message to be sent</param>
		/// <param name="wParam">Specifies additional message-specific information</param>
		/// <param name="lParam">Reference to the TVHITTESTINFO struct which holds the screen to client
        /// information and the hit test flags</param>
        /// <returns>In message processing, the status depens on the message to be sent</returns>
        [DllImport("coredll.dll")]
		public static extern int SendMessage(IntPtr hwnd, uint msg, uint wParam,
			ref TVHITTESTINFO lParam);

        /// <summary>
        /// Sends the message to the other window
        /// </summary>
        /// <param name="hWnd">Window to send Message</param>
        /// <param name="Msg">Message to send</param>
        /// <param name="wParam">Extra message info</param>
        /// <param name="lParam">Not used</param>
        /// <returns>Dependant on message</returns>
        [DllImport("coredll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        
		/// <summary>
		/// Retrieves information about the specified window. The function also retrieves the value
		/// at a specified offset into the extra window memory.
		/// </summary>
        /// <param name="hWnd">Window to retrieve information for</param>
		/// <param name="nIndex">Specifies the zero-based offset to the value to be retrieved, valid
		/// values are in the range zero through the number of bytes of extra window memory, minus
		/// eight; either GWL_HINSTANCE or GWL_HWNDPARENT; or one of the following values: GWL_EXSTYLE,
		/// GWL_ID, GWL_STYLE, GWL_USERDATA, GWL_WNDPROC</param>
		[DllImport("coredll.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// The FindWindow function retrieves the handle to the top-level window whose class name
        /// and window name match the specified strings. This function does not search child
        /// windows. 
        /// </summary>
        /// <param name="lpClassName">Pointer to a null-terminated string that specifies the class
        /// name or is an atom that identifies the class name</param>
        /// <param name="lpWindowName">Pointer to a null-terminated string that specifies the window
        /// name (the window's title). If this parameter is NULL, all window names match</param>
        /// <returns>If the function succeeds, the return value is the handle of the window that
        /// has the specifed class name and window name. If the function fails, the return value is
        /// NULL</returns>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// Shows or hides a window
        /// </summary>
        /// <param name="hwnd">Handle of the window to show or hide</param>
        /// <param name="nCmdShow">One of the show window constants which represent a value valid
        /// under the ShowWindow function</param>
        /// <returns>If the window was previously visible, the return value is nonzero. If the
        /// window was previously hidden, the return value is zero</returns>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindow(int hwnd, int nCmdShow);

        /// <summary>
        /// Enables or disables mouse and keyboard input to the specified window or control. When
        /// input is disabled, the window does not receive input such as mouse clicks and key
        /// presses. When input is enabled, the window receives all input
        /// </summary>
        /// <param name="hwnd">Window to affect, handle of window to enable or disable</param>
        /// <param name="enabled">Indicates whether to enable or disable the window, if true,
        /// enables the window. If false, disables the window.</param>
        /// <returns>If the window was previously disabled, the return value is true. If the window
        /// was not dis-abled, the return value is false</returns>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern bool EnableWindow(int hwnd, bool enabled);

        /// <summary>
        /// Retrieves the mouse cursor position
        /// </summary>
        /// <param name="lpPoint">Pointer to a POINT structure that receives the screen coordinates
        /// of the cursor</param>
        /// <returns>If the function succeeds, the return value is nonzero. If the function fails,
        /// the return value is zero</returns>
        [DllImport("CoreDll.dll")]
        public static extern bool GetCursorPos(ref Point lpPoint);

        /// <summary>
        /// Moves the mouse cursor to the specified screen coordinates
        /// </summary>
        /// <param name="X">Horizontal postion, in screen coordinates of the cursor</param>
        /// <param name="Y">Vertical position, in screen coordinates of the cursor</param>
        /// <returns>If the function succeeds then the return value is bool</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SetCursorPos(Int32 X, Int32 Y);

        /// <summary>
        /// Synthesizes mouse motion and button clicks
        /// </summary>
        /// <param name="dwFlags">Controls various aspects of mouse motion and butt;on clicking</param>
        /// <param name="dx">Specifies the mouses absolute position along the x-axis or its amount
        /// of mtion since the last mouse event, which is presented as a signed amount and is
        /// interpreted as absolute or relative, depending on the value of specified with dwFlags</param>
        /// <param name="dy">Same as for the dx parameter, but relative the dy-axis</param>
        /// <param name="dwData">Reserved, must be zero</param>
        /// <param name="dwExtraInfo">Not used</param>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern void mouse_event(Int32 dwFlags, Int32 dx, Int32 dy, Int32 dwData, Int32 dwExtraInfo);

        /// <summary>
        /// Calls touchcalibrate to display the calibration form
        /// </summary>
        /// <returns>Return if method was successful</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool TouchCalibrate();
       
		/// <summary>
		/// The RegFlushKey function guarantees that the registry data written for the specified key
		/// is physically recorded on the hard disk
		/// </summary>
		/// <param name="hKey">Handle that identifies the registry key to flush</param>
		/// <returns>If the function succeeds, the return value is ERROR_SUCCESS. If the function
		/// fails, the return value is nonzero</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint RegFlushKey(uint hKey);

        /// <summary>
        /// The InternetSetOption function sets an Internet option
        /// </summary>
        /// <param name="hInternet">Internet handle, may be NULL in which case it sets a global
        /// option that affectes intial defaults for all Internet handles. An application should
        /// set global option to establish default configuration for all Internet sessions</param>
        /// <param name="dwOption">Internet option to set</param>
        /// <param name="lpBuffer">Buffer containing the option to be set</param>
        /// <param name="lpdwBufferLength">Buffer length</param>
        /// <returns>TRUE if successful, FALSE if the function fails. To get extended error
        /// information call GetLastError</returns>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
        
		/// <summary>
        /// The GetWindow function retrieves a handle to a window that has the specified
		/// relationship (Z-Order or owner) to the specified window.
		/// </summary>
        /// <param name="hWnd">Handle to a window. The window handle retrieved is relative to this
        /// window, based on the value of the uCmd parameter</param>
        /// <param name="uCmd">Specifies the relationship between the specified window and the
        /// window whose handle is to be retrieved. Default for Pocket PC is set to zero.</param>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

		/// <summary>
        /// The GetClassName function retrieves the name of the class to which the specified window
		/// belongs.
		/// </summary>
        /// <param name="hWnd">Handle to the window and, indirectly, the class to which the window
        /// belongs</param>
        /// <param name="lpClassName">Pointer to the buffer that is to receive the class name string</param>
        /// <param name="nMaxCount">Specifies the length, in characters, of the buffer pointed to by
        /// the lpClassName parameter. The class name string is truncated if it is longer than the
        /// maximum length specified.</param>
        [DllImport("coredll.dll", SetLastError = true)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		/// <summary>
		/// Used to call the generic message reporter PeekAndReportMessage method
		/// </summary>
        /// <param name="lpMsg">Pointer to an MSG structure that receives the message from the
        /// thread's message queue, if any are available</param>
        /// <param name="hWnd">The handle of the window whose messages are to be retrieved. If this
        /// parameter is NULL then PeekMessage retrieves messages for any window that belongs to the
        /// current thread, and any messages on the current thread's mesage queue whose hwnd value
        /// is NULL (see the MSG structure). Therefore if hwnd is NULL the both window messages and
        /// thread messags are processed. If hwnd is -1 then PeekMessage retrieves only messages on
        /// the current thread's queue whose hwnd value is NULL, that is, thread messages as posted
        /// by PostMessage when the hWnd parameter is NULL, or PostThreadMessage</param>
        /// <param name="wMsgFilterMin">The integer value of the first message in the range of
        /// messages to be examinded</param>
        /// <param name="wMsgFilterMax">The integer value of the last message in the range
        /// </param>
        /// <param name="wRemoveMsg">Specifies how messages are to be handled. This parameter can be
        /// one of the following values: PM_NOREMOVE, PM_REMOVE, PM_NOYIELD</param>
        /// <returns>If a message is available, the return value is true. If no messages are
        /// available, the return value is false</returns>
        [DllImport("coredll.dll", EntryPoint = "PeekMessageW", SetLastError = true)]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, 
            uint wMsgFilterMax, uint wRemoveMsg);

        /// <summary>
        /// Binds the wide-character entry point, like PeekMessage. It waits for a message, whereas
        /// PeekMessage returns at once when the queue is empty.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetMessageW", SetLastError = true)]
        public static extern bool GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, 
            uint wMsgFilterMax);
        #endregion

		/// <summary>
		/// Window message data structure
		/// 
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/messagequeues/messagequeuesreference/messagequeuestructures/msg_str.asp
		/// </summary>
		public struct MSG
		{
			/// <summary>
			/// Field order and sizes must match the native MSG for PeekMessage and GetMessage to
			/// fill it.
			/// </summary>
			public IntPtr       hwnd;
			public uint         message;
			public IntPtr       wParam;
			public IntPtr       lParam;
			public uint         time;
			/// <summary>
			/// The cursor point is split into two ints. Laid out sequentially, they match the
			/// embedded POINT of the native structure.
			/// </summary>
			public int          pt_x;
			public int          pt_y;
		}

		/// <summary>
		/// The POINT structure defines the x- and y-coordinates of a point
		/// </summary>
		public struct POINT
		{
			/// <summary>
			/// Specifies the x-coordinate of the point
			/// </summary>
			public int  X;

			/// <summary>
			/// Specifies the y-coordinate of the point
			/// </summary>
			public int  Y;
		}

		/// <summary>
		/// If a notification code is a non-negative number, then the notification code is a generic
		/// notification code, which applies to all of the common controls. These notifications are
		/// sent with the TVN_ prefix.
		/// 
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/common/commoncontrols/treeview/treeviewnotifications.asp
		/// 
		/// Tree-Hit Test
		/// 
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/commctls/treeview/treevrf/tvm_hittest.asp
		/// </summary>
		public struct TVHITTESTINFO
		{
			/// <summary>
			/// Input: the point to test, in the tree view's client coordinates.
			/// </summary>
			public POINT pt;
			/// <summary>
			/// Output: TVHT_ flags saying where the point fell relative to the items.
			/// </summary>
			public uint flags;
			/// <summary>
			/// Output: handle of the item under the point, or zero when there is none.
			/// </summary>
			public System.IntPtr hItem;
		}

        /// <summary>
        /// Contains information about a notification message
        /// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class NMHDR
		{
			/// <summary>
			/// Field order must match the native NMHDR, which starts every WM_NOTIFY payload.
			/// </summary>
			public IntPtr hwndFrom;
			public uint idFrom;
			/// <summary>
			/// Compared against the NM_ values. These are small negative codes stored as uint:
			/// NM_CLICK = uint.MaxValue-1 = 0xFFFFFFFE, which is -2 when read as signed.
			/// </summary>
			public uint code;
		}
		/// <summary>
		/// Defines a WndProc type which is a delegate for program defined windows procedures that
		/// will be chained within those already in existence
		/// </summary>
		/// <param name="hwnd">Handle to the window</param>
		/// <param name="msg">The message identifier</param>
		/// <param name="wParam">Additional message-specific information</param>
		/// <param name="lParam">Additional message-specific information</param>
		/// <returns>The return value is the result of the message processing and depends on the
		/// message sent</returns>
		public delegate int WndProc(IntPtr hwnd, uint msg, uint wParam, int lParam);

		/// <summary>
		/// Controls various aspects of mouse motion and button clicking.
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/input/mouseinput/mouseinputreference/mouseinputfunctions/mouse_event.asp
		/// </summary>
		[Flags]
		public enum MouseEventFlags
		{
			/// <summary>
			/// The dx and dy members contain normalized absolute coordinates. If the flag is not set,
			/// dx and dy contain relative data (the change in position since the last reported
			/// position). This flag can be set, or not set, regardless of what kind of mouse or other
			/// pointing device, if any, is connected to the system. For further information about
			/// relative mouse motion, see the following Remarks section
			/// </summary>
			ABSOLUTE    = 0x8000,
			/// <summary>
			/// Movement occurred
			/// </summary>
			MOVE        = 0x0001,
			/// <summary>
			/// The left button was pressed
			/// </summary>
			LEFTDOWN    = 0x0002,
			/// <summary>
			/// The left button was released
			/// </summary>
			LEFTUP      = 0x0004,
			/// <summary>
			/// The right button was pressed
			/// </summary>
			RIGHTDOWN   = 0x0008,
			/// <summary>
			/// The right button was released
			/// </summary>
			RIGHTUP     = 0x0010,
			/// <summary>
			/// The middle button was pressed
			/// </summary>
			MIDDLEDOWN  = 0x0020,
			/// <summary>
			/// The middle button was released
			/// </summary>
			MIDDLEUP    = 0x0040,
		}
			
		/// <summary>
		/// Extracts X and Y positions from an lparam
		/// </summary>
		/// <param name="lParam">lParam from a Windows message that contains X and Y coords
		/// </param>
		/// <returns>Point of X and Y coords </returns>
		public static Point LParamToPoint(int lParam)
		{
			// Working on uint keeps the right shift logical, so the high word comes out as 0 to
			// 65535 without sign extension.
			uint coords = (uint)lParam;

			// Low word is X and high word is Y. For example, 0x00C80064 gives (100, 200). A
			// coordinate of -1 in either word comes out as 65535.
			return new Point((int)(coords & 0x0000FFFF), (int)((coords & 0xFFFF0000) >> 16)); 
		}

        /// <summary>
        /// Adjusts control to show or hide the border
        /// </summary>
        /// <param name="handle">Handle value is retrieved from the controls handle</param>
        /// <param name="showBorder">Indicates if border is shown or not</param>
        public static void ShowBorder(IntPtr handle, bool showBorder)
        {
            // Get control window style
            int windowStyle = Win32.GetWindowLong(handle, Win32.GWL_STYLE);

            // Set border as required
		    if (showBorder)
		    {
			    // Add border style to window style
			    windowStyle |= Win32.WS_BORDER;
		    }
		    else
		    {
			    // Remove border style from window style
			    windowStyle &= ~Win32.WS_BORDER;
		    }
            
            // Set window style
            Win32.SetWindowLong(handle, Win32.GWL_STYLE, windowStyle);

		    // Refresh the control
		    SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
			    Win32.SWP_FRAMECHANGED | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
        }
        
        /// <summary>
        /// Changes the border of a combo box.
        /// </summary>
        /// <param name="hWnd">Handle value of the control, retrieved from hWnd</param>
        /// <param name="borderEnabled">Indicates if the border should be visible</param>
		public static void ComboBoxChangeBorder(IntPtr hWnd, bool borderEnabled)
		{
			// The edge flags are extended styles, so this reads GWL_EXSTYLE rather than GWL_STYLE.
			// Read-modify-write keeps every other bit as it was.
			int style = Win32.GetWindowLong(hWnd, Win32.GWL_EXSTYLE);
			// Enabling sets both edges together, and disabling clears both. A flat combo box has
			// neither.
			if (borderEnabled)
			{
				// Change the ExtendedStyle property of the combo box to raised-style or
				// sunken-style
				style |= Win32.WS_EX_WINDOWEDGE;
				// With WINDOWEDGE and CLIENTEDGE both set, the control gets a raised outer edge
				// and a sunken inner edge.
				style |= Win32.WS_EX_CLIENTEDGE;
			}
			else
			{
				// Change the ExtendedStyle property of the combo box to flat
				style &= ~Win32.WS_EX_WINDOWEDGE;
				// The complement masks out just this bit. Clearing a bit that is not set leaves
				// the style unchanged.
				style &= ~Win32.WS_EX_CLIENTEDGE;
			}

			// Changing the style alone does not redraw the frame. The SetWindowPos call with
			// SWP_FRAMECHANGED makes the non-client area be recalculated. NOMOVE, NOSIZE and
			// NOZORDER make it ignore the zero position, size and insert-after handle, and
			// NOACTIVATE leaves focus where it is.
			Win32.SetWindowLong(hWnd, Win32.GWL_EXSTYLE, style);

			// Refresh the control
			Win32.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, Win32.SWP_FRAMECHANGED |
				Win32.SWP_NOZORDER | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE |
				Win32.SWP_NOACTIVATE);
		}

		/// <summary>
		/// Hide taskbar
		/// </summary>
		public static void hideTaskbar()
	    {
			// The taskbar is looked up by window class on every call. No handle is kept between
			// calls, so a recreated taskbar is still found.
			int hwnd = Win32.FindWindow("HHTaskBar", string.Empty);
			Win32.ShowWindow(hwnd,Win32.SW_HIDE);
			// The taskbar is disabled as well as hidden, so it also stops receiving input.
			Win32.EnableWindow(hwnd, false);
	    }

		/// <summary>
		/// Show taskbar
		/// </summary>
		public static void showTaskbar()
	    {
			int hwnd = Win32.FindWindow("HHTaskBar", string.Empty);
			// This reverses hideTaskbar: the taskbar is shown and then given input again.
			Win32.ShowWindow(hwnd, Win32.SW_SHOW);
			Win32.EnableWindow(hwnd, true);
	    }
		/// <summary>
		/// Clear mouse event from queue
		/// </summary>
		public static void ClearMouseEvent()
		{
			// PeekMessage only writes to msg, so its initial value is never read.
			MSG msg = new MSG();
			// The empty loop body is deliberate. Each call removes one mouse message from
			// WM_MOUSEFIRST to WM_MOUSELAST, for any window of this thread because hwnd is zero,
			// until none are left. Other message types stay queued, and mouse messages posted
			// while the loop runs are removed too.
			while (Win32.PeekMessage(out msg, System.IntPtr.Zero,
				WM_MOUSEFIRST, WM_MOUSELAST, PM_REMOVE | PM_NOYIELD));
		}
		/// <summary>
		/// Close the "press enter to continue" message box from web browsing
		/// </summary>
		public static void CloseWebMsgBox()
		{
			// FindWindow returns the handle as an int, which is wrapped here; zero means no
			// matching window.
			IntPtr hWnd = new System.IntPtr
				(Win32.FindWindow("Dialog", "Microsoft Internet Explorer"));

			// WM_DESTROY is only sent when the dialog was found.
			if (hWnd != System.IntPtr.Zero)
			{
				Win32.SendMessage(hWnd, WM_DESTROY, 0, 0);
			}
		}

		/// <summary>
		/// Measures strings.
		/// </summary>
		/// <param name="gr">The graphics.</param>
		/// <param name="text">The text.</param>
		/// <param name="rect">The rect.</param>
		/// <param name="textboxControl">if set to <c>true</c> [text box].</param>
		/// <returns>The size of the text string</returns>
        public static Size MeasureString(Graphics gr, string text, Rectangle rect, bool textboxControl)
        {
            // The result holds the measured width and height in device units.
            Size span;
			IntPtr hfont;
            // The rect's width sets the wrap width. DrawText with DT_CALCRECT overwrites rc with
            // the measured extent, keeping Left and Top.
            Win32.Rect rc = new Win32.Rect(rect);
            
            // DrawText needs a native device context. The Graphics must not be used between GetHdc
            // and ReleaseHdc.
            hfont = gr.GetHdc();

            // Measurement always wraps words; the flag set only changes for text boxes.
            int dtflags = DT_WORDBREAK | DT_CALCRECT;

            if (textboxControl)
                dtflags |= Win32.DT_EDITCONTROL;

            // The count is text.Length, so text must not be null. Embedded null characters are
            // measured like any others.
            Win32.DrawText(hfont, text, text.Length, ref rc, dtflags);

            // Releasing the HDC pairs with GetHdc, so gr can be used again by the caller.
            gr.ReleaseHdc(hfont);
            hfont = IntPtr.Zero;

            // Text boxes get 6 extra pixels of height. A measured rc of 0,0 to 120,30 gives
            // Size(120, 30), or Size(120, 36) when textboxControl is true.
            span = new Size(
                            rc.Right - rc.Left,
                            rc.Bottom - rc.Top + (textboxControl? 6:0));

            return span;
        }

        /// <summary>
        /// Measures strings.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="text">The text.</param>
        /// <param name="rect">The rect.</param>
        /// <returns>The size of the text string</returns>
        public static Size MeasureString(System.Windows.Forms.Control control, string text, Rectangle rect)
        {
            // Size.Empty is only a starting value; the nested MeasureString call always replaces
            // it.
            Size span = Size.Empty;
            IntPtr hFont, hDC, hFontPrev;

            // A GDI font is built from the control's Font, so DrawText measures with the control's
            // face and size rather than the DC's default font.
            hFont = control.Font.ToHfont();
            // The DC covers the control's client area, so measuring uses that window's device
            // context.
            hDC = Win32.GetDC(control.Handle);
            using (Graphics gr = Graphics.FromHdc(hDC))
            {
                // The previous font is kept so it can be put back once measuring is done.
                hFontPrev = Win32.SelectObject(hDC, hFont);
                // A TextBox is measured with edit-control rules and the extra 6 pixels; every
                // other control type is measured without them.
                span = Win32.MeasureString(gr, text, rect, control is TextBox);
                // The original font goes back into the DC, so the DC no longer refers to hFont
                // after this method.
                Win32.SelectObject(hDC, hFontPrev);
            }
            Win32.ReleaseDC(control.Handle, hDC);
            Win32.DeleteObject(hFont);

            return span;
        }

        /// <summary>
        /// The speicifed size of the new text window. The specified text is copied to the window
        /// that is to be resized.
        /// </summary>
        /// <param name="hwnd">Handle to the device context to draw in</param>
        /// <param name="lpStr">The text string that is to replace the text string specified by
        /// hWnd. If this parameter is NULL, the text string is made empty</param>
        /// <param name="nCount">Count of characters to draw. If nCount is -1 then lpStr is assumed
        /// to be null terminated and the function will compute the character count automatically</param>
        /// <param name="lpRect">Rectangle in which the text is formatted</param>
        /// <param name="wFormat">Specifies the method of formatting the text</param>
        /// <returns>If the function succeeds, the return value is the height of the text in
        /// logical units, if parameter hdc not NULL and DT_CALCRECT is specified, then the return
        /// value is the height of the formatted text, but the text is not printed. If the function
        /// fails, the return value is zero</returns>
        [DllImport("coredll.dll")]
        private static extern int DrawText(System.IntPtr hwnd, string lpStr, int nCount, ref Win32.Rect lpRect, int wFormat);

        /// <summary>
        /// The GetDC function retrieves a handle to a display device context (DC) for the client
        /// area of a specified window or for the entire screen
        /// </summary>
        /// <param name="hWnd">Handle to the window whose DC is to be retrieved. If NULL, the DC for
        /// the entire screen will be retrieved</param>
        /// <returns>If the function succeeds, the return value is the handle of the device context
        /// for the given window's client area. If the function fails, the return value is NULL</returns>
        [DllImport("coredll.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// The SelectObject function selects an object into the specified device context (DC).
        /// The new object replaces the previous object of the same type
        /// </summary>
        /// <param name="hDC">Handle to the DC</param>
        /// <param name="hObject">Handle to the object to be selected</param>
        /// <returns>If the selected object is not a region and the function succeeds, the return
        /// value is the handle of the object being replaced. If the selected object is a region
        /// and the function succeeds, the return value is either simple or complex. If an error
        /// occurs and the selected object is not a region, the return value is NULL. Otherwise,
        /// SIMPLEREGION = region consists of a single rectangle, COMPLEXREGION = region consists
        /// of more than one rectangle, NULLREGION = region is empty</returns>
        [DllImport("coredll.dll")]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        /// <summary>
        /// Releases a device context obtained with GetDC
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Deletes a GDI object such as a font, freeing its system resources
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
		/// <summary>
		/// pOutBufLen is in and out: it passes the buffer size and returns the size actually
		/// required, so callers can ask once with a small buffer and again with the returned
		/// length.
		/// </summary>
		[DllImport("IPHlpAPI.dll")]
		public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref uint pOutBufLen);

        /// <summary>
        /// As with GetAdaptersInfo, pOutBufLen returns the required buffer size when the supplied
        /// one is too small.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        public static extern uint GetAdaptersAddresses(uint Family, uint flags , IntPtr Reserved , IntPtr PAdaptersAddresses , ref uint pOutBufLen);
    }
}
