/*
 * A WPF user control that plays a video file or DVD title by hosting an HDX4MediaPlayer2Impl
 * inside borderPlayerVideoDisplay. Each open call goes through CreatePlayerWindow, which first
 * closes any earlier player, then creates a new one and binds it to a PictureBox window. The open
 * call then loads the media and sets bMediaLoaded. Full screen, capture and cut all require
 * bMediaLoaded. The transport buttons and the slider forward to oPlayer and discard its
 * exceptions, and hiding the control closes the player. Full screen can be toggled by the device
 * volume monitor that InitMiniPlayer wires up, which needs the main window's handle to exist
 * first.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO.IsolatedStorage;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Interop;
using HDX4MediaPlayer2;
using EMRegSysLib;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using WindowMonitor;
using WPF_Hosting_Win32_Control;

namespace MobileHD
{
    public partial class controlMiniPlayer : System.Windows.Controls.UserControl
    {
        #region Private Members (Player)
        /// <summary>
        /// ControlHost created by ResizePlayerWindow. After a resize the player renders into its
        /// hwndPlayer instead of the PictureBox.
        /// </summary>
        ControlHost hostplayer;
        
        /// <summary>
        /// Windows Forms host and PictureBox built by CreatePlayerWindow. picBoxHwnd is the
        /// PictureBox's window handle, the player's first render target.
        /// </summary>
        WindowsFormsHost host;
        PictureBox picBox;
        IntPtr picBoxHwnd;
        /// <summary>
        /// Null until CreatePlayerWindow runs and again after ClosePlayerWindow. Handlers either
        /// test for null or let the resulting exception fall into their catch.
        /// </summary>
        HDX4MediaPlayer2Impl oPlayer = null;
        Window1 mainWindow;
        /// <summary>
        /// True from the slider's left-button press until its release.
        /// </summary>
        bool bPositionChanged;
        private bool IsFullScreen;

        /// <summary>
        /// Set only when an open call reaches its last step, so a failed Open or OpenDVD leaves it
        /// false. Full screen, capture and cut return early while it is false.
        /// </summary>
        bool bMediaLoaded;

        string sCurrentFileName;
        /// <summary>
        /// Records the kind of source most recently requested. SOURCE_TYPE_NONE (-1) until the
        /// first open call.
        /// </summary>
        eSOURCE_TYPE eSourceType = eSOURCE_TYPE.SOURCE_TYPE_NONE;
        /// <summary>
        /// Created in InitMiniPlayer on the main window's handle. Its OnVolumeInserted event drives
        /// the full-screen toggle.
        /// </summary>
        DeviceVolumeMonitor fFullscreen;
        #endregion

        /// <summary>
        /// COM call that fetches a class object for a CLSID in the given server contexts. With
        /// PreserveSig false, a failing HRESULT is thrown as an exception and the requested
        /// interface comes back as the return value.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);
        
        #region public Methods
        public controlMiniPlayer()
        {
            InitializeComponent();
            // The as cast leaves mainWindow null when the application's main window is not a
            // Window1.
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        /// <summary>
        /// Needs the main window to have a native window already, because
        /// WindowInteropHelper.Handle is IntPtr.Zero before that. Each call builds a new monitor
        /// and subscribes to it again.
        /// </summary>
        public void InitMiniPlayer()
        {
            IntPtr wndHandle = new WindowInteropHelper(mainWindow).Handle;
            this.fFullscreen = new DeviceVolumeMonitor(wndHandle);
            this.fFullscreen.Enabled = true;
            this.fFullscreen.AsynchronousEvents = false;
            // Every OnVolumeInserted notification from the monitor runs the full-screen toggle
            // below.
            this.fFullscreen.OnVolumeInserted += new DeviceVolumeAction(wndMouseDoubleClick);
        }

        /// <summary>
        /// Toggles between full screen (1) and windowed (0) relative to the main window. It ignores
        /// aMask, and it does nothing until a player exists and media has loaded. The flag is
        /// flipped only after SwitchIntoFullScreen returns, so a throwing call leaves it unchanged.
        /// </summary>
        private void wndMouseDoubleClick(int aMask)
        {
            if (oPlayer == null)
                return;
            if (bMediaLoaded == false)
                return;
            try
            {
                
                IntPtr wndHandle = new WindowInteropHelper(mainWindow).Handle;
                // IsFullScreen records the last mode requested here or by the full-screen button,
                // and player_OnStop and ClosePlayerWindow reset it to false.
                if(IsFullScreen)
                {
                    oPlayer.SwitchIntoFullScreen(0, wndHandle.ToInt32());
                    IsFullScreen = false;
                }
                else
                {
                    oPlayer.SwitchIntoFullScreen(1, wndHandle.ToInt32());
                    IsFullScreen = true;
                }
            }
            catch
            {
            }            
        }
        #endregion
        

        /// <summary>
        /// Runs on every visibility change but acts only when the control has become invisible. The
        /// player is then closed, and any exception from closing is dropped.
        /// </summary>
        private void UserControlMiniPlayer_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                try
                {
                    ClosePlayerWindow();

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when no player exists, so repeated calls are harmless. Otherwise it
        /// releases the player and puts the background rectangle back in place of the video host.
        /// </summary>
        public void ClosePlayerWindow()
        {
            if (oPlayer != null)
            {
                oPlayer.Close();
                oPlayer = null;
                // Removing the hosted window here means the next CreatePlayerWindow or
                // ResizePlayerWindow must install a new host.
                borderPlayerVideoDisplay.Child = rectPlayerVideoDisplayBG;
                slider.Value = 0;
                bMediaLoaded = false;
                IsFullScreen = false;
            }

        }

        /// <summary>
        /// Handler for the player's OnStop event. Clearing the flag means the next toggle switches
        /// into full screen rather than out of it.
        /// </summary>
        private void player_OnStop()
        {
            IsFullScreen = false;
        }

        /// <summary>
        /// Creates the player, hosts its video window in borderPlayerVideoDisplay and binds the
        /// player to it with the same 12-pixel inset as ResizePlayerWindow. The slider spans the
        /// media's length once it opens.
        /// </summary>
        private void CreatePlayerWindow()
        {
            // Closes any current player first, so only one instance ever renders into the border.
            ClosePlayerWindow();
            oPlayer = new HDX4MediaPlayer2Impl();
            oPlayer.OnStop += new PlayerStopHandler(player_OnStop);
            oPlayer.OnMediaOpened += new PlayerOpenedHandler(dLength => { slider.Minimum = 0; slider.Maximum = dLength; });

            picBox = new PictureBox();
            picBox.BackColor = System.Drawing.Color.Black;
            host = new WindowsFormsHost();
            host.Child = picBox;
            borderPlayerVideoDisplay.Child = host;
            // Reading Control.Handle forces the PictureBox's native window to exist, so a valid
            // handle can be passed to the player.
            picBoxHwnd = picBox.Handle;

            // Before layout the border's ActualWidth or ActualHeight is 0, and no render target is
            // bound here. ResizePlayerWindow can bind one later.
            if (borderPlayerVideoDisplay.ActualWidth > 0 && borderPlayerVideoDisplay.ActualHeight > 0)
            {
                // A 652x400 border gives SetWindowHandle(h, 0, 0, 640, 400). The double-to-int
                // cast truncates, so 652.7 - 12 becomes 640.
                oPlayer.SetWindowHandle(picBoxHwnd.ToInt32(), 0, 0, (int)(borderPlayerVideoDisplay.ActualWidth - 12), (int)borderPlayerVideoDisplay.ActualHeight);
                oPlayer.SetWindowSize((int)(borderPlayerVideoDisplay.ActualWidth - 12), (int)borderPlayerVideoDisplay.ActualHeight);
            }
        }

        #region PLAYER

        public void miniPlayer_OpenFile(string title, string filename)
        {
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
            sCurrentFileName = filename;
            try
            {
                CreatePlayerWindow();
                // Any throw from CreatePlayerWindow or Open skips the remaining steps, leaving
                // bMediaLoaded false and the title unchanged.
                oPlayer.Open(filename);
                borderPlayerVideoDisplay.Visibility = Visibility.Visible;
            
                IntPtr wndHandle = new WindowInteropHelper(mainWindow).Handle;
                // Mode 0 is the value the toggle passes when leaving full screen, so a file starts
                // windowed, matching IsFullScreen being false.
                oPlayer.SwitchIntoFullScreen(0, wndHandle.ToInt32());
                contTitel.Content = title;
                bMediaLoaded = true;
            }
            catch(Exception ex)
            {
            }
        }

        public void miniPlayer_OpenDVD(string dvdpath, int titel, int langIndex, int subpicIndex, double start)
        {
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;
            try
            {
                CreatePlayerWindow();
                // Stream selection and seeking follow OpenDVD because they act on the opened
                // title. A negative index keeps the default stream, and a start of 0 or less plays
                // from the beginning.
                oPlayer.OpenDVD(dvdpath, titel);
                borderPlayerVideoDisplay.Visibility = Visibility.Visible;
                contTitel.Content = "DVD Titel " + titel;
                if (langIndex >= 0)
                    oPlayer.SelectAudioStream(langIndex);
                if (subpicIndex >= 0)
                    oPlayer.SelectSubpictureStream(subpicIndex);
                if (start > 0)
                    oPlayer.SetPlayPosition(start);
                bMediaLoaded = true;
            }
            catch (Exception ex)
            {
            }
        }

        public void miniPlayer_OpenCD(string cdpath, string title)
        {
        }

        private void btnPlayerPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Play();
            }
            catch (Exception ex)
            {
            }

        }

        private void btnPlayerStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Stop();
            }
            catch (Exception ex)
            {
            }
        }

        private void btnPlayerPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Pause();
            }
            catch (Exception ex)
            {
            }
        }

        private void btnPlayerBackward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Play();
            }
            catch (Exception ex)
            {
            }
        }

        private void btnPlayerForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Play();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unlike the toggle, this always switches into full screen (mode 1) and marks
        /// IsFullScreen.
        /// </summary>
        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            if (oPlayer == null)
                return;
            if (bMediaLoaded == false)
                return;
            try
            {
                IntPtr wndHandle = new WindowInteropHelper(mainWindow).Handle;
                oPlayer.SwitchIntoFullScreen(1, wndHandle.ToInt32());
                IsFullScreen = true;
            }
            catch
            {
            }
        }

        private void btnPlayerCapture_Click(object sender, RoutedEventArgs e)
        {
            if (bMediaLoaded == false)
                return;
            System.Windows.Forms.SaveFileDialog sDiag = new System.Windows.Forms.SaveFileDialog();
            // The suggested file name is the current title text, which is "DVD Titel n" for DVDs.
            sDiag.FileName = contTitel.Content.ToString();
            sDiag.DefaultExt = "jpg";
            sDiag.Filter = "(*.jpg)|*.jpg";
            if (sDiag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int pSize, pWidth, pHeight, pStride, pScreenWidth, pScreenHeight;
                pSize = -1;
                pWidth = -1;
                pHeight = -1;
                pStride = -1;
                pScreenWidth = -1;
                pScreenHeight = -1;

                try
                {
                    // pScreenHeight is read as a bit depth in the switch below. Only 32, 24, 16
                    // and 15 map to a GDI+ pixel format, and any other value frees the buffer and
                    // returns without saving.
                    oPlayer.GetSnapshotInfo(out pSize, out pWidth, out pHeight, out pStride, out pScreenWidth,out pScreenHeight);
                    IntPtr pBuf = Marshal.AllocHGlobal(pSize);
                    Bitmap bitmap;
                    System.Drawing.Imaging.PixelFormat pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;

                    switch (pScreenHeight)
                    {
                        case 32:
                            pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                            break;
                        case 24:
                            pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                            break;
                        case 16:
                            pf = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
                            break;
                        case 15:
                            pf = System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
                            break;
                        default:
                            Marshal.FreeHGlobal(pBuf);
                            return;
                    }
                    bitmap = new Bitmap(pWidth, pHeight, pf);
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, pWidth, pHeight);
                    System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
                    // The unmanaged buffer is released and pBuf is pointed at the bitmap's locked
                    // pixels, so GetSnapshot writes straight into the bitmap.
                    Marshal.FreeHGlobal(pBuf);
                    pBuf = bitmapData.Scan0;
                    // The player receives the bitmap's own stride, which GDI+ rounds up to a
                    // multiple of 4. A 24bpp row 641 pixels wide therefore takes 1924 bytes, not
                    // 1923.
                    oPlayer.GetSnapshot(pBuf.ToInt32(), bitmapData.Width, bitmapData.Height, bitmapData.Stride);
                    bitmap.UnlockBits(bitmapData);
                    string fileName = sDiag.FileName;
                    bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bitmap.Dispose();
                }
                catch (Exception ex)
                {
                    // Unlike the other handlers, a capture failure is reported to the user.
                    System.Windows.MessageBox.Show("The snapshot could not be saved: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Hands playback over to the main window's cut player, and returns early while the cut
        /// grid is already showing. Errors from CleanUpPlayer are ignored so that SwitchToCutPlayer
        /// always runs.
        /// </summary>
        private void btnVideoCut_Click(object sender, RoutedEventArgs e)
        {
            if (bMediaLoaded == false)
                return;
            if (mainWindow.CutGrid.Visibility == Visibility.Visible)
                return;

            try
            {
                mainWindow.CleanUpPlayer();
            }
            catch { }

            mainWindow.SwitchToCutPlayer();

        }

        private void slider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bPositionChanged = true;

        }

        /// <summary>
        /// Seeking happens once, on release, to the slider's value at that moment. With no player,
        /// the exception is caught and the flag is still cleared.
        /// </summary>
        private void slider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                oPlayer.SetPlayPosition(slider.Value);
            }
            catch (Exception ex)
            {
            }
            bPositionChanged = false;
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the border keeps its layout size and the
        /// ActualWidth and ActualHeight that the resize methods read.
        /// </summary>
        public void HidePlayerWindow(bool bHide)
        {
            
            if (bHide)
            {
                borderPlayerVideoDisplay.Visibility = Visibility.Hidden;
                
            }
            else
            {
                borderPlayerVideoDisplay.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Returns the slider's value rather than asking the player. ClosePlayerWindow resets it to
        /// 0.
        /// </summary>
        public double GetCurrentPosistion()
        {
            return slider.Value;
        }

        /// <summary>
        /// Hidden keeps the two buttons' layout space, so the rest of the toolbar does not shift.
        /// </summary>
        public void ShowCutPlayer(bool bShowCutPlayer)
        {
            if (bShowCutPlayer)
            {
                btnPlayerCapture.Visibility = Visibility.Hidden;
                btnPlayerCut.Visibility = Visibility.Hidden;
            }
            else
            {
                btnPlayerCapture.Visibility = Visibility.Visible;
                btnPlayerCut.Visibility = Visibility.Visible;
            }
        }

        

        /// <summary>
        /// Rebinds the player to a new ControlHost window sized to the border, replacing whichever
        /// host was there. The ControlHost constructor takes height before width.
        /// </summary>
        public void ResizePlayerWindow()
        {
            if (oPlayer != null)
            {
                hostplayer = null;
                hostplayer = new ControlHost(borderPlayerVideoDisplay.ActualHeight, borderPlayerVideoDisplay.ActualWidth);
                borderPlayerVideoDisplay.Child = hostplayer;
                // The border stays hidden while the render window is swapped. It is shown again
                // after the sizing step, even when the size is 0 or binding throws.
                borderPlayerVideoDisplay.Visibility = Visibility.Hidden;

                

                int aHWND = hostplayer.hwndPlayer.ToInt32();
                int x, y;
                x = (int)borderPlayerVideoDisplay.ActualWidth;
                y = (int)borderPlayerVideoDisplay.ActualHeight;
                if (x > 0 && y > 0)
                {
                    try
                        {
                            oPlayer.SetWindowHandle(aHWND, 0, 0, (int)(borderPlayerVideoDisplay.ActualWidth - 12), (int)borderPlayerVideoDisplay.ActualHeight);
                            oPlayer.SetWindowSize((int)(borderPlayerVideoDisplay.ActualWidth - 12), (int)borderPlayerVideoDisplay.ActualHeight);

                        }
                    catch
                    {
                    }
                }
                borderPlayerVideoDisplay.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only resizes the existing render target with the same 12-pixel inset, without creating a
        /// new window. It does nothing if no player exists or the border has no size.
        /// </summary>
        public void RefreshPlayerWindow()
        {
            if (oPlayer != null)
            {
                int x, y;
                x = (int)borderPlayerVideoDisplay.ActualWidth;
                y = (int)borderPlayerVideoDisplay.ActualHeight;
                if (x > 0 && y > 0)
                {
                    try
                    {
                        oPlayer.SetWindowSize((int)(borderPlayerVideoDisplay.ActualWidth - 12), (int)borderPlayerVideoDisplay.ActualHeight);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Flag values for a COM server context. The combined members are CLSCTX_INPROC = 1|2 = 3,
        /// CLSCTX_SERVER = 1|4|16 = 21 and CLSCTX_ALL = 21|2 = 23.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 1,
            CLSCTX_INPROC_HANDLER = 2,
            CLSCTX_LOCAL_SERVER = 4,
            CLSCTX_INPROC_SERVER16 = 8,
            CLSCTX_REMOTE_SERVER = 16,
            CLSCTX_INPROC_HANDLER16 = 32,
            CLSCTX_RESERVED1 = 64,
            CLSCTX_RESERVED2 = 128,
            CLSCTX_RESERVED3 = 256,
            CLSCTX_RESERVED4 = 512,
            CLSCTX_NO_CODE_DOWNLOAD = 1024,
            CLSCTX_RESERVED5 = 2048,
            CLSCTX_NO_CUSTOM_MARSHAL = 4096,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 8192,
            CLSCTX_NO_FAILURE_LOG = 16384,
            CLSCTX_DISABLE_AAA = 32768,
            CLSCTX_ENABLE_AAA = 65536,
            CLSCTX_FROM_DEFAULT_CONTEXT = 131072,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// A ComImport interface must list its methods in vtable order. CreateInstance and
        /// LockServer come first, then the licensing methods GetLicInfo, RequestLicKey and
        /// CreateInstanceLic.
        /// </summary>
        [ComImport(), Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                [In, MarshalAs(UnmanagedType.Interface)] 
                object unused, // pass null for default behavior
                [In, MarshalAs(UnmanagedType.LPStruct)]
                Guid iid);
            void LockServer(int fLock);
            
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)]
                int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// Set by the open methods. The numeric values are fixed explicitly, with NONE as -1.
        /// </summary>
        private enum eSOURCE_TYPE
        {
            SOURCE_TYPE_NONE = -1,
            SOURCE_TYPE_FILE = 0,
            SOURCE_TYPE_DVD = 1,
            SOURCE_TYPE_CD = 2
        }
    }

}
