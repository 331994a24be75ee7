// Small working replacement for the maker's device monitor (WindowMonitor): it watches a window's
// messages and raises OnVolumeInserted with the drive unit mask when a volume arrives.
namespace WindowMonitor
{
    public delegate void DeviceVolumeAction(int aMask);

    public class DeviceVolumeMonitor : System.Windows.Forms.NativeWindow
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVTYP_VOLUME = 2;

        public event DeviceVolumeAction OnVolumeInserted;

        /// <summary>
        /// Messages are looked at only while Enabled.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// True raises the event on a pool thread, false on the window's thread.
        /// </summary>
        public bool AsynchronousEvents { get; set; }

        public DeviceVolumeMonitor(System.IntPtr hwnd)
        {
            AssignHandle(hwnd);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (!Enabled || m.Msg != WM_DEVICECHANGE || m.WParam.ToInt64() != DBT_DEVICEARRIVAL || m.LParam == System.IntPtr.Zero)
            {
                return;
            }
            // DEV_BROADCAST_VOLUME: size, device type, reserved, then the unit mask.
            if (System.Runtime.InteropServices.Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_VOLUME)
            {
                return;
            }
            int iMask = System.Runtime.InteropServices.Marshal.ReadInt32(m.LParam, 12);
            DeviceVolumeAction handler = OnVolumeInserted;
            if (handler == null)
            {
                return;
            }
            if (AsynchronousEvents)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(state => handler(iMask));
            }
            else
            {
                handler(iMask);
            }
        }
    }
}
