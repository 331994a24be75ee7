// Stand-in for the maker's media player (HDX4MediaPlayer2), a renderer that cannot be had. It
// shows no picture; it keeps the state that the calls give it, tells the media's length when a
// file or DVD title opens, and its snapshot is the opened media's frame at the current position,
// taken with ffmpeg.
namespace HDX4MediaPlayer2
{
    public delegate void PlayerStopHandler();
    public delegate void PlayerOpenedHandler(double dLength);

    public class HDX4MediaPlayer2Impl
    {
        /// <summary>
        /// Raised when playback stops.
        /// </summary>
        public event PlayerStopHandler OnStop;
        /// <summary>
        /// Raised when media opens, with its length in seconds.
        /// </summary>
        public event PlayerOpenedHandler OnMediaOpened;

        private string m_sPath;
        private MobileHD.MediaReveal.DVDTitle m_Title;
        private double m_dPosition;
        private int m_iWidth;
        private int m_iHeight;
        private bool m_bPlaying;
        private int m_iFullScreen;
        private int m_iWindowHandle;
        private int m_iWindowWidth;
        private int m_iWindowHeight;
        private int m_iAudioStream = -1;
        private int m_iSubpictureStream = -1;

        public void Open(string sFileName)
        {
            MobileHD.MediaReveal reveal = new MobileHD.MediaReveal();
            reveal.AnalyzeFile(sFileName);
            SetOpened(sFileName, null, reveal.sScreenSize, reveal.dFileDuration);
        }

        public void OpenDVD(string sIfoPath, int iTitle)
        {
            MobileHD.MediaReveal.DVDTitle title = new MobileHD.MediaReveal().ReadVideoDVD(sIfoPath)[iTitle - 1];
            SetOpened(sIfoPath, title, title.sScreenSize, (double)title.lDuration / System.TimeSpan.TicksPerSecond);
        }

        private void SetOpened(string sPath, MobileHD.MediaReveal.DVDTitle title, string sScreenSize, double dLength)
        {
            m_sPath = sPath;
            m_Title = title;
            m_dPosition = 0;
            string[] size = sScreenSize.Split('x');
            m_iWidth = System.Convert.ToInt32(size[0].Trim(), 10);
            m_iHeight = System.Convert.ToInt32(size[1].Trim(), 10);
            if (OnMediaOpened != null)
            {
                OnMediaOpened(dLength);
            }
        }

        public void Close()
        {
            Stop();
            m_sPath = null;
            m_Title = null;
        }

        public void Play()
        {
            m_bPlaying = true;
        }

        public void Pause()
        {
            m_bPlaying = false;
        }

        public void Stop()
        {
            m_bPlaying = false;
            m_dPosition = 0;
            if (OnStop != null)
            {
                OnStop();
            }
        }

        public void SetPlayPosition(double dSeconds)
        {
            m_dPosition = dSeconds;
        }

        public void SelectAudioStream(int iStreamID)
        {
            m_iAudioStream = iStreamID;
        }

        public void SelectSubpictureStream(int iStreamID)
        {
            m_iSubpictureStream = iStreamID;
        }

        public void SwitchIntoFullScreen(int iFullScreen, int iWindowHandle)
        {
            m_iFullScreen = iFullScreen;
        }

        public void SetWindowHandle(int iWindowHandle, int x, int y, int iWidth, int iHeight)
        {
            m_iWindowHandle = iWindowHandle;
            SetWindowSize(iWidth, iHeight);
        }

        public void SetWindowSize(int iWidth, int iHeight)
        {
            m_iWindowWidth = iWidth;
            m_iWindowHeight = iHeight;
        }

        /// <summary>
        /// Size of a snapshot: 32-bit pixels of the media's frame size. As the control reads it,
        /// the last value is the bit depth.
        /// </summary>
        public void GetSnapshotInfo(out int pSize, out int pWidth, out int pHeight, out int pStride, out int pScreenWidth, out int pScreenHeight)
        {
            pWidth = m_iWidth;
            pHeight = m_iHeight;
            pStride = m_iWidth * 4;
            pSize = pStride * m_iHeight;
            pScreenWidth = m_iWidth;
            pScreenHeight = 32;
        }

        /// <summary>
        /// Writes the frame at the current position into the buffer, as 32-bit BGR pixels.
        /// </summary>
        public void GetSnapshot(int pBuf, int iWidth, int iHeight, int iStride)
        {
            string stdPosition = m_dPosition.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string stdInput = m_Title != null ? "-f mpeg -i pipe:0 -ss " + stdPosition : "-ss " + stdPosition + " -i \"" + m_sPath + "\"";
            string stdArguments = "-v error " + stdInput + " -frames:v 1 -vf scale=" + iWidth + ":" + iHeight + " -f rawvideo -pix_fmt bgra pipe:1";
            byte[] frame = new byte[iWidth * 4 * iHeight];
            using (System.Diagnostics.Process process = MobileHD.MediaReveal.StartFFmpeg(stdArguments, m_sPath, m_Title))
            {
                int iRead = 0;
                int iCount;
                while (iRead < frame.Length && (iCount = process.StandardOutput.BaseStream.Read(frame, iRead, frame.Length - iRead)) > 0)
                {
                    iRead += iCount;
                }
                process.StandardOutput.BaseStream.CopyTo(System.IO.Stream.Null);
                process.WaitForExit();
            }
            for (int y = 0; y < iHeight; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(frame, y * iWidth * 4, new System.IntPtr(pBuf + y * iStride), iWidth * 4);
            }
        }
    }
}
