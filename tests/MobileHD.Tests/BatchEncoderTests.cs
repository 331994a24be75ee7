/*
 * Runs BatchEncoder end to end on the shared test clip and DVD folder, then checks the written
 * files with MediaReveal and ffmpeg. Each test queues one item with AddVideoFile or AddVideoDVD
 * and passes OnProgress and OnStop as its callbacks. It then calls Run and blocks in WaitForStop
 * until OnStop sets the event, and only after that reads m_Reports and the output files. Profiles
 * are the shipped XML files with single attributes overwritten by XPath. xUnit builds a new
 * instance for each test, so the list and the event start empty every time.
 */
using Xunit;

namespace MobileHD.Tests
{
    public class BatchEncoderTests
    {
        /// <summary>
        /// Both callbacks lock this list while adding to it. Each entry is either the percent and
        /// the output path joined by a space, or the word stop.
        /// </summary>
        private readonly System.Collections.Generic.List<string> m_Reports = new System.Collections.Generic.List<string>();
        private readonly System.Threading.ManualResetEventSlim m_Stopped = new System.Threading.ManualResetEventSlim();

        private void OnProgress(int iPercent, string sOutput)
        {
            lock (m_Reports)
            {
                // The first entry of a run is checked as "0 " plus the full output path.
                m_Reports.Add(iPercent + " " + sOutput);
            }
        }

        private void OnStop()
        {
            lock (m_Reports)
            {
                m_Reports.Add("stop");
            }
            // The event is set after the entry is added, so a test woken by it already sees the
            // stop entry.
            m_Stopped.Set();
        }

        /// <summary>
        /// A shipped profile, with values set where SetXMLVideoProfile writes them.
        /// </summary>
        private static string Profile(string sFile, params string[] settings)
        {
            System.Xml.XmlDocument xmlProfile = new System.Xml.XmlDocument();
            xmlProfile.Load(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Profiles", "Video", sFile));
            // settings holds pairs: an XPath taken from the root element, then the value written
            // to the node it selects.
            for (int i = 0; i < settings.Length; i += 2)
            {
                // A path that matches nothing makes SelectSingleNode give null, and this line then
                // throws.
                xmlProfile.DocumentElement.SelectSingleNode(settings[i]).Value = settings[i + 1];
            }
            // The whole document as a string, which is the form in which AddVideoFile and
            // AddVideoDVD take a profile.
            return xmlProfile.InnerXml;
        }

        private void WaitForStop()
        {
            // Fails with a message if OnStop has not run within 120 seconds.
            Assert.True(m_Stopped.Wait(System.TimeSpan.FromSeconds(120)), "no stop report");
        }

        [Fact]
        public void ConvertsAFileWithTheProfileSettingsAndTheCut()
        {
            string stdOut = TestMedia.NewFolder();
            // The asserts below expect these settings to give 15 fps, a sample rate of 22050 Hz
            // and one channel.
            string stdProfile = Profile("MobilePhone.xml",
                "m_CmFile/dFrameRate/@value", "15",
                "m_CmFile/m_CmAudio/vEncoders/*[1]/vSampletrate/@lUserChoice", "0",
                "m_CmFile/m_CmAudio/vEncoders/*[1]/eStereoMode/@dwUserChoice", "3");
            BatchEncoder encoder = new BatchEncoder();

            // The last two arguments cut the clip from 1 s to 3 s, which is why the duration is
            // checked against 2 s.
            encoder.AddVideoFile(OnProgress, OnStop, TestMedia.Clip, "clip", stdOut, "mp4", stdProfile, 1, 3);
            encoder.Run();
            WaitForStop();

            // The path is plain concatenation, so stdOut must end with a separator.
            Assert.Equal("0 " + stdOut + "clip.mp4", m_Reports[0]);
            Assert.Equal("stop", m_Reports[m_Reports.Count - 1]);
            MediaReveal reveal = new MediaReveal();
            reveal.AnalyzeFile(stdOut + "clip.mp4");
            Assert.Equal("320 x 240", reveal.sScreenSize);
            Assert.Equal("15.000 fps", reveal.sFramerate);
            Assert.Equal("22050 Hz", reveal.sSampleRate);
            Assert.Equal("1", reveal.sChannels);
            Assert.InRange(MediaReveal.GetDuration(stdOut + "clip.mp4"), 1.9, 2.1);
        }

        [Fact]
        public void SplitsTheOutputIntoPartsOfTheSplittingSize()
        {
            string stdOut = TestMedia.NewFolder();
            // The clip's output is expected to exceed this splitting size, so at least two parts
            // are written.
            string stdProfile = Profile("MobilePhone.xml",
                "m_CmFile/llSplittingSize/@value", "0.1",
                "m_CmFile/llSplittingSize/@hrChangeable", "1");
            BatchEncoder encoder = new BatchEncoder();

            encoder.AddVideoFile(OnProgress, OnStop, TestMedia.Clip, "clip", stdOut, "mp4", stdProfile, 0, 0);
            encoder.Run();
            WaitForStop();

            // Parts get _1, _2 and so on before the extension, and the first report names the
            // first part.
            Assert.Equal("0 " + stdOut + "clip_1.mp4", m_Reports[0]);
            Assert.True(System.IO.File.Exists(stdOut + "clip_1.mp4"));
            Assert.True(System.IO.File.Exists(stdOut + "clip_2.mp4"));
        }

        [Fact]
        public void AbortEndsTheItemWithAStopReport()
        {
            BatchEncoder encoder = new BatchEncoder();
            // Aborting with nothing queued must raise no report at all.
            encoder.Abort();
            Assert.Empty(m_Reports);

            encoder.AddVideoFile(OnProgress, OnStop, TestMedia.Clip, "clip", TestMedia.NewFolder(), "mp4", Profile("MobilePhone.xml"), 0, 0);
            encoder.Run();
            // Abort right after Run must still end the item with a stop entry and no 100 percent
            // report.
            encoder.Abort();
            WaitForStop();

            Assert.Equal("stop", m_Reports[m_Reports.Count - 1]);
            // Joining with | lets one check cover every entry, and the trailing space keeps it to
            // a report of exactly 100.
            Assert.DoesNotContain("100 ", string.Join("|", m_Reports));
        }

        [Fact]
        public void ConvertsAChapterOfADVDTitle()
        {
            string stdOut = TestMedia.NewFolder();
            BatchEncoder encoder = new BatchEncoder();

            // Title 1 from 2.4 s to 4.8 s, which are the starts of chapters 2 and 3 in
            // MediaRevealTests. 0x80 is the title's only audio stream and -1 picks no subpicture,
            // so the expected length is 4.8 - 2.4 = 2.4 s.
            encoder.AddVideoDVD(OnProgress, OnStop, TestMedia.DvdIfo, 1, stdOut, 2.4, 4.8, 0x80, -1, "MYDISC Title 1 Chapter 2", "avi", Profile("MediaPlayer.xml"), 0, 0);
            encoder.Run();
            WaitForStop();

            string stdFile = stdOut + "MYDISC Title 1 Chapter 2.avi";
            MediaReveal reveal = new MediaReveal();
            reveal.AnalyzeFile(stdFile);
            Assert.Equal("640 x 480", reveal.sScreenSize);
            Assert.Equal("44100 Hz", reveal.sSampleRate);
            Assert.Equal("2", reveal.sChannels);
            Assert.InRange(MediaReveal.GetDuration(stdFile), 2.2, 2.6);
        }

        [Fact]
        public void BurnsTheSubpictureIntoAResizedDVDTitleWithTheChosenAudio()
        {
            string stdOut = TestMedia.NewFolder();
            string stdProfile = Profile("MobilePhone.xml",
                "m_CmFile/m_CmVideo/vEncoders/*[1]/iResize_width/@value", "176",
                "m_CmFile/m_CmVideo/vEncoders/*[1]/iResize_height/@value", "144");
            // Index 2 is title 3. lDuration is in 100 ns ticks, and the integer division below
            // truncates to whole seconds: a 3.04 s title gives 3.
            long lDuration = new MediaReveal().ReadVideoDVD(TestMedia.DvdIfo)[2].lDuration;
            BatchEncoder encoder = new BatchEncoder();

            // 0x81 is title 3's second audio stream and 0x20 its only subpicture.
            encoder.AddVideoDVD(OnProgress, OnStop, TestMedia.DvdIfo, 3, stdOut, 0, lDuration / 10000000, 0x81, 0x20, "MYDISC Title 3", "mp4", stdProfile, 0, 0);
            encoder.Run();
            WaitForStop();

            string stdFile = stdOut + "MYDISC Title 3.mp4";
            MediaReveal reveal = new MediaReveal();
            reveal.AnalyzeFile(stdFile);
            Assert.Equal("176 x 144", reveal.sScreenSize);
            Assert.InRange(MediaReveal.GetDuration(stdFile), 2.8, 3.2);
            // The title is black under a white subpicture box; its first audio stream is silent
            // (about -91 dB), the second a tone.
            string stdLevels = TestMedia.Run("ffmpeg", "-i \"" + stdFile + "\" -vf signalstats,metadata=print:key=lavfi.signalstats.YMAX -af volumedetect -f null -", stdOut);
            // A luma peak of 200 or more can only come from the white subpicture box burned into
            // the black picture.
            Assert.Matches("YMAX=2[0-9][0-9]", stdLevels);
            // The pattern accepts peaks from -0 to -59 dB, so it fails on the silent first stream
            // at about -91 dB.
            Assert.Matches("max_volume: -[0-5]?[0-9]\\.", stdLevels);
        }
    }
}
