// Small working replacement for the maker's Win32 hosting control (WPF_Hosting_Win32_Control):
// an HwndHost that creates a child window of the given size for a player to draw into.
namespace WPF_Hosting_Win32_Control
{
    public class ControlHost : System.Windows.Interop.HwndHost
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;

        /// <summary>
        /// The child window, once WPF has built it.
        /// </summary>
        public System.IntPtr hwndPlayer;
        private readonly int m_iHeight;
        private readonly int m_iWidth;

        public ControlHost(double dHeight, double dWidth)
        {
            m_iHeight = (int)dHeight;
            m_iWidth = (int)dWidth;
        }

        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            hwndPlayer = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN, 0, 0, m_iWidth, m_iHeight, hwndParent.Handle, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero);
            return new System.Runtime.InteropServices.HandleRef(this, hwndPlayer);
        }

        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "CreateWindowEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern System.IntPtr CreateWindowEx(int dwExStyle, string lpszClassName, string lpszWindowName, int style, int x, int y, int width, int height, System.IntPtr hwndParent, System.IntPtr hMenu, System.IntPtr hInst, System.IntPtr pvParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "DestroyWindow", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern bool DestroyWindow(System.IntPtr hwnd);
    }
}
