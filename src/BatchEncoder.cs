/*
 * Items built by the AddVideo overloads wait in a queue under m_Lock, and each call to Run
 * dequeues one and encodes it on a background thread, so an instance runs at most one ffmpeg
 * process at a time. The queue moves on only when Run is called again after an item ends. Encode
 * parses the profile XML into EncodeSettings and works out the played length. It then starts
 * ffmpeg with the command line from BuildArguments and turns ffmpeg's progress lines into
 * percentages. Callbacks are posted to the SynchronizationContext captured in Run. Abort and
 * Encode share m_Process, m_bRunning and m_bAbort under one lock, so an abort that arrives before
 * ffmpeg has started still takes effect.
 */
namespace MobileHD
{
    /// <summary>
    /// Converts queued files and DVD titles, one at a time, with ffmpeg (on PATH), using the
    /// settings of the edited profile that Window1.SetXMLVideoProfile hands over. Progress and the
    /// end of each item are reported on the thread that called Run. Only the Window1 overloads
    /// touch WPF types.
    /// </summary>
    public class BatchEncoder
    {
        /// <summary>
        /// One queued conversion: its source, output naming, profile text, time range and the two
        /// callbacks that report on it.
        /// </summary>
        private class EncodeItem
        {
            /// <summary>
            /// For a DVD this holds the IFO path, which Encode reads for the title and StartFFmpeg
            /// uses to feed the title's cells.
            /// </summary>
            public string sInput;
            // DVD title number, or 0 for a file.
            public int iTitle;
            /// <summary>
            /// Joined straight to sName with no separator added, so it must end with a path
            /// separator.
            /// </summary>
            public string sOutDir;
            public string sName;
            public string sExt;
            /// <summary>
            /// The profile's XML text, parsed only when the item starts, so a malformed profile
            /// fails at its turn and the item ends without output.
            /// </summary>
            public string sProfile;
            // Range in seconds; a stop of 0 or less means the end.
            public double dStart;
            public double dStop;
            /// <summary>
            /// -1 means no choice: BuildArguments then maps the first audio stream, and burns in no
            /// subpicture.
            /// </summary>
            public int iAudioID = -1;
            public int iSubpictureID = -1;
            /// <summary>
            /// Gets a percentage from 0 to 100 and the path of the first output file.
            /// </summary>
            public System.Action<int, string> OnProgress;
            public System.Action OnStop;
        }

        private readonly System.Collections.Generic.Queue<EncodeItem> m_Queue = new System.Collections.Generic.Queue<EncodeItem>();
        /// <summary>
        /// Guards the queue and the three fields below, which both the caller's thread and the
        /// worker read and write.
        /// </summary>
        private readonly object m_Lock = new object();
        private System.Diagnostics.Process m_Process;
        /// <summary>
        /// True from the Dequeue in Run until Encode's finally block, which keeps Run from starting
        /// a second item.
        /// </summary>
        private bool m_bRunning;
        /// <summary>
        /// Cleared for each new item; Encode checks it once ffmpeg has started, to catch an Abort
        /// that came while m_Process was still null.
        /// </summary>
        private bool m_bAbort;

        public void AddVideoFile(Window1 wnd, string sInput, string sName, string sOutDir, string sExt, string sProfile, double dCutStart, double dCutStop)
        {
            AddVideoFile(wnd.OnConvertProgress, wnd.OnConvertStop, sInput, sName, sOutDir, sExt, sProfile, dCutStart, dCutStop);
        }

        public void AddVideoFile(System.Action<int, string> onProgress, System.Action onStop, string sInput, string sName, string sOutDir, string sExt, string sProfile, double dCutStart, double dCutStop)
        {
            EncodeItem item = NewItem(onProgress, onStop, sInput, sName, sOutDir, sExt, sProfile);
            // A cut applies only when its stop is positive; otherwise start and stop stay 0 and
            // the whole file is converted, e.g. a cut of 10..0 is ignored.
            if (dCutStop > 0)
            {
                item.dStart = dCutStart;
                item.dStop = dCutStop;
            }
            Enqueue(item);
        }

        public void AddVideoDVD(Window1 wnd, string sIfoPath, int iTitle, string sOutDir, double dStart, double dStop, int iAudioID, int iSubpicID, string sName, string sExt, string sProfile, double dCutStart, double dCutStop)
        {
            AddVideoDVD(wnd.OnConvertProgress, wnd.OnConvertStop, sIfoPath, iTitle, sOutDir, dStart, dStop, iAudioID, iSubpicID, sName, sExt, sProfile, dCutStart, dCutStop);
        }

        /// <summary>
        /// Queues a DVD title from dStart to dStop seconds within the title (-1: its end). A cut,
        /// given in seconds within the title as the player shows them, takes the place of that
        /// range.
        /// </summary>
        public void AddVideoDVD(System.Action<int, string> onProgress, System.Action onStop, string sIfoPath, int iTitle, string sOutDir, double dStart, double dStop, int iAudioID, int iSubpicID, string sName, string sExt, string sProfile, double dCutStart, double dCutStop)
        {
            EncodeItem item = NewItem(onProgress, onStop, sIfoPath, sName, sOutDir, sExt, sProfile);
            item.iTitle = iTitle;
            // Example: dStart 0, dStop -1 with a cut of 30..90 gives 30..90; a cut of 0..0 keeps
            // 0..-1, so the title plays to its end.
            item.dStart = dCutStop > 0 ? dCutStart : dStart;
            item.dStop = dCutStop > 0 ? dCutStop : dStop;
            item.iAudioID = iAudioID;
            item.iSubpictureID = iSubpicID;
            Enqueue(item);
        }

        private static EncodeItem NewItem(System.Action<int, string> onProgress, System.Action onStop, string sInput, string sName, string sOutDir, string sExt, string sProfile)
        {
            EncodeItem item = new EncodeItem();
            item.OnProgress = onProgress;
            item.OnStop = onStop;
            item.sInput = sInput;
            item.sName = sName;
            item.sOutDir = sOutDir;
            item.sExt = sExt;
            item.sProfile = sProfile;
            return item;
        }

        /// <summary>
        /// Only adds the item; nothing starts until Run is called.
        /// </summary>
        private void Enqueue(EncodeItem item)
        {
            lock (m_Lock)
            {
                m_Queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Starts the next queued item on a worker thread, unless one is running.
        /// </summary>
        public void Run()
        {
            EncodeItem item;
            lock (m_Lock)
            {
                // Repeated calls are harmless: they return while an item runs or when the queue is
                // empty.
                if (m_bRunning || m_Queue.Count == 0)
                {
                    return;
                }
                item = m_Queue.Dequeue();
                m_bRunning = true;
                m_bAbort = false;
            }
            // Captured on the calling thread; when it is null, Report runs the callbacks directly
            // on the worker.
            System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
            System.Threading.Thread worker = new System.Threading.Thread(() => Encode(item, context));
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Stops the running item; its end is still reported. With nothing running it does
        /// nothing.
        /// </summary>
        public void Abort()
        {
            lock (m_Lock)
            {
                if (!m_bRunning)
                {
                    return;
                }
                m_bAbort = true;
                // If ffmpeg has not started yet, m_Process is null and only the flag is set;
                // Encode then kills the process right after starting it.
                KillProcess();
            }
        }

        /// <summary>
        /// Exceptions from Kill are swallowed, e.g. when the process has already exited.
        /// </summary>
        private void KillProcess()
        {
            try
            {
                if (m_Process != null)
                {
                    m_Process.Kill();
                }
            }
            catch
            {
            }
        }

        private void Encode(EncodeItem item, System.Threading.SynchronizationContext context)
        {
            try
            {
                EncodeSettings settings = new EncodeSettings(item.sProfile);
                // Only the name passed to the progress callback; BuildArguments builds the real
                // output path again from the same parts.
                string stdOutput = item.sOutDir + item.sName + "." + item.sExt;
                if (settings.dSplitSeconds > 0)
                {
                    // Split output is written in parts name_1, name_2, ...
                    stdOutput = item.sOutDir + item.sName + "_1." + item.sExt;
                }
                // Reports 0% before any probing, so the caller learns the output name at once.
                Report(context, () => item.OnProgress(0, stdOutput));

                MediaReveal.DVDTitle title = null;
                double dLength;
                if (item.iTitle > 0)
                {
                    // Re-reads the disc to get the title's cells; iTitle counts from 1, so title 1
                    // is index 0.
                    title = new MediaReveal().ReadVideoDVD(item.sInput)[item.iTitle - 1];
                    // Example: a 3600 s title with start 600 and no stop gives 3000 s; with stop
                    // 900 it gives 300 s.
                    dLength = (item.dStop > 0 ? item.dStop : (double)title.lDuration / System.TimeSpan.TicksPerSecond) - item.dStart;
                }
                else
                {
                    // GetDuration returns 0 for an unreadable file, which leaves dLength at or
                    // below 0 and turns off percentage reports.
                    dLength = item.dStop > 0 ? item.dStop - item.dStart : MediaReveal.GetDuration(item.sInput) - item.dStart;
                }

                System.Diagnostics.Process process = MediaReveal.StartFFmpeg(BuildArguments(item, settings, dLength), item.sInput, title);
                lock (m_Lock)
                {
                    m_Process = process;
                    // Covers an Abort that ran between Run and this point, while m_Process was
                    // still null.
                    if (m_bAbort)
                    {
                        KillProcess();
                    }
                }

                // "-progress pipe:1" prints out_time_us (microseconds) a few times a second.
                int iLastPercent = 0;
                string stdLine;
                // Reads until ffmpeg closes its output, which happens when it exits or is killed.
                while ((stdLine = process.StandardOutput.ReadLine()) != null)
                {
                    long lMicroseconds;
                    // Substring(12) skips the 12-character key; values that are not numbers are
                    // skipped.
                    if (stdLine.StartsWith("out_time_us=") && long.TryParse(stdLine.Substring(12), out lMicroseconds) && dLength > 0)
                    {
                        // Microseconds / 10000 / seconds gives the percentage: 150,000,000 µs of a
                        // 300 s length is 15000 / 300 = 50, clamped to 0..100.
                        int iPercent = (int)System.Math.Min(100, System.Math.Max(0, lMicroseconds / 10000.0 / dLength));
                        // Posts only when the percentage changes, which keeps cross-thread posts
                        // few.
                        if (iPercent != iLastPercent)
                        {
                            iLastPercent = iPercent;
                            Report(context, () => item.OnProgress(iPercent, stdOutput));
                        }
                    }
                }
                process.WaitForExit();
                process.Dispose();
            }
            catch
            {
                // A failed item ends like a finished one, so the list goes on.
            }
            finally
            {
                // State is cleared before OnStop is posted, so a Run called from the stop callback
                // finds nothing running and can start the next item.
                lock (m_Lock)
                {
                    m_Process = null;
                    m_bRunning = false;
                }
            }
            // Runs after success, failure and abort alike.
            Report(context, item.OnStop);
        }

        private static void Report(System.Threading.SynchronizationContext context, System.Action action)
        {
            if (context != null)
            {
                context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        private static string BuildArguments(EncodeItem item, EncodeSettings settings, double dLength)
        {
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            // -progress pipe:1 writes the key=value lines that Encode parses from standard output;
            // -y overwrites existing outputs.
            System.Text.StringBuilder args = new System.Text.StringBuilder("-y -v error -nostats -progress pipe:1 ");
            string stdVideo = "0:v:0";
            string stdResize = null;
            // Fits the picture inside the box while keeping its aspect, then pads it centred:
            // 1280x720 into 320x240 scales to 320x180, with (240-180)/2 = 30-pixel bars.
            if (settings.iResizeMode == 1)
            {
                stdResize = string.Format("scale={0}:{1}:force_original_aspect_ratio=decrease,pad={0}:{1}:(ow-iw)/2:(oh-ih)/2,setsar=1", settings.iWidth, settings.iHeight);
            }
            else if (settings.iResizeMode == 2)
            {
                // Scales to exactly the box, ignoring the source aspect.
                stdResize = string.Format("scale={0}:{1},setsar=1", settings.iWidth, settings.iHeight);
            }
            if (item.iTitle > 0)
            {
                // The DVD title arrives as an MPEG program stream on standard input; seeking in it
                // is done on the output side.
                args.Append("-probesize 50M -analyzeduration 50M -f mpeg -i pipe:0 ");
                if (item.dStart > 0)
                {
                    // Placed after -i, so ffmpeg decodes and drops everything up to dStart.
                    args.AppendFormat(inv, "-ss {0} ", item.dStart);
                }
                // iAudioID is the stream ID that ReadTitleSet derived, e.g. 0x80 gives "-map
                // 0:i:0x80"; "?" lets the first-audio mapping match nothing without failing.
                args.Append(item.iAudioID >= 0 ? string.Format("-map 0:i:0x{0:X} ", item.iAudioID) : "-map 0:a:0? ");
                if (item.iSubpictureID >= 0)
                {
                    // ffmpeg takes no -vf beside -filter_complex, so the resize joins the overlay's chain.
                    args.AppendFormat("-filter_complex \"[0:v:0][0:i:0x{0:X}]overlay{1}[burned]\" ", item.iSubpictureID, stdResize != null ? "," + stdResize : "");
                    // The later -map takes the overlay's output, and stdResize is cleared so no
                    // separate -vf is added.
                    stdVideo = "[burned]";
                    stdResize = null;
                }
                args.Append("-map " + stdVideo + " ");
            }
            else
            {
                // Keeps ffmpeg off standard input; here -ss precedes -i, so the input is seeked
                // before decoding.
                args.Append("-nostdin ");
                if (item.dStart > 0)
                {
                    args.AppendFormat(inv, "-ss {0} ", item.dStart);
                }
                // Both maps are optional, so audio-only or video-only files still convert.
                args.Append("-i \"" + item.sInput + "\" -map 0:v:0? -map 0:a:0? ");
            }
            // -t takes the length Encode computed, not the stop time: a cut of 30..90 gives -t 60.
            if (item.dStop > 0)
            {
                args.AppendFormat(inv, "-t {0} ", dLength);
            }

            args.AppendFormat(inv, "-c:v {0} -b:v {1}k -pix_fmt yuv420p ", settings.sVideoEncoder, settings.iVideoBitrate);
            if (stdResize != null)
            {
                args.Append("-vf \"" + stdResize + "\" ");
            }
            if (settings.sFrameRate != null)
            {
                args.Append("-r " + settings.sFrameRate + " ");
            }

            args.AppendFormat("-c:a {0} -ac {1} ", settings.sAudioEncoder, settings.iChannels);
            if (settings.sAudioBitrate != null)
            {
                args.Append("-b:a " + settings.sAudioBitrate + "k ");
            }
            if (settings.sSampleRate != null)
            {
                args.Append("-ar " + settings.sSampleRate + " ");
            }

            // The segment muxer writes name_1, name_2 and so on, matching the name Encode reports,
            // and each part's timestamps restart at 0.
            if (settings.dSplitSeconds > 0)
            {
                // Parts can only begin at key frames, so one is forced at each part's start.
                args.AppendFormat(inv, "-force_key_frames \"expr:gte(t,n_forced*{0})\" -f segment -segment_time {0} -reset_timestamps 1 -segment_start_number 1 \"{1}\"", settings.dSplitSeconds, item.sOutDir + item.sName + "_%d." + item.sExt);
            }
            else
            {
                args.Append("\"" + item.sOutDir + item.sName + "." + item.sExt + "\"");
            }
            return args.ToString();
        }

        /// <summary>
        /// The output settings read from a profile's text, in the places SyncVideoProfile and
        /// SetXMLVideoProfile read and write them. The first encoder element of each list names
        /// the ffmpeg encoder.
        /// </summary>
        private class EncodeSettings
        {
            public string sVideoEncoder;
            public int iVideoBitrate;
            public int iWidth;
            public int iHeight;
            // 0 keeps the source size, 1 letterboxes, 2 stretches.
            public int iResizeMode;
            /// <summary>
            /// Null unless the profile turns frame-rate change on; when set, it is passed as-is to
            /// -r.
            /// </summary>
            public string sFrameRate;
            public string sAudioEncoder;
            /// <summary>
            /// Both are list entries as chosen in the profile, or null when the encoder has no such
            /// list.
            /// </summary>
            public string sAudioBitrate;
            public string sSampleRate;
            public int iChannels;
            /// <summary>
            /// 0 means the output is not split.
            /// </summary>
            public double dSplitSeconds;

            /// <summary>
            /// A missing encoder list or required attribute throws here; Encode catches it and the
            /// item ends without output.
            /// </summary>
            public EncodeSettings(string sProfile)
            {
                System.Xml.XmlDocument xmlProfile = new System.Xml.XmlDocument();
                xmlProfile.LoadXml(sProfile);
                System.Xml.XmlElement xmlElement = xmlProfile.DocumentElement;

                // The element's tag name goes unchanged into -c:v, and its child elements carry
                // the bitrate and resize size.
                System.Xml.XmlNode xmlVideo = xmlElement.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders").FirstChild;
                sVideoEncoder = xmlVideo.Name;
                iVideoBitrate = System.Convert.ToInt32(xmlVideo.SelectSingleNode("iBitrate/@value").Value, 10);
                iWidth = System.Convert.ToInt32(xmlVideo.SelectSingleNode("iResize_width/@value").Value, 10);
                iHeight = System.Convert.ToInt32(xmlVideo.SelectSingleNode("iResize_height/@value").Value, 10);
                // Without eResizeMode the profile stretches (mode 2).
                iResizeMode = System.Convert.ToInt32(GetValue(xmlElement, "m_CmFile/eResizeMode/@dwUserChoice") ?? "2", 10);
                if (GetValue(xmlElement, "m_CmFile/bChangeFrameRate/@value") == "1")
                {
                    sFrameRate = GetValue(xmlElement, "m_CmFile/dFrameRate/@value");
                }

                System.Xml.XmlNode xmlAudio = xmlElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders").FirstChild;
                sAudioEncoder = xmlAudio.Name;
                sAudioBitrate = GetChoice(xmlAudio, "vBitrate");
                sSampleRate = GetChoice(xmlAudio, "vSampletrate");
                // "3" is mono, as SetXMLVideoProfile writes the Mono choice.
                iChannels = GetValue(xmlAudio, "eStereoMode/@dwUserChoice") == "3" ? 1 : 2;

                // The split size is in MB; each part gets the playing time that fills it at the
                // chosen bitrates.
                if (GetValue(xmlElement, "m_CmFile/llSplittingSize/@hrChangeable") == "1")
                {
                    double dMegabytes = System.Convert.ToDouble(GetValue(xmlElement, "m_CmFile/llSplittingSize/@value"), System.Globalization.CultureInfo.InvariantCulture);
                    int iAudioBitrate = sAudioBitrate != null ? System.Convert.ToInt32(sAudioBitrate, 10) : 0;
                    // Example: 10 MB at 500 + 128 kbit/s gives 10 * 8 * 1024 / 628 ≈ 130.4 s per
                    // part.
                    dSplitSeconds = dMegabytes * 8 * 1024 / (iVideoBitrate + iAudioBitrate);
                }
            }

            /// <summary>
            /// Returns null when the path matches nothing; the paths used end in an attribute, so
            /// Value is its text.
            /// </summary>
            private static string GetValue(System.Xml.XmlNode xmlNode, string sPath)
            {
                System.Xml.XmlNode xmlValue = xmlNode.SelectSingleNode(sPath);
                return xmlValue != null ? xmlValue.Value : null;
            }

            /// <summary>
            /// The lUserChoice entry of a ';'-separated vlValues list, or null without a list.
            /// </summary>
            private static string GetChoice(System.Xml.XmlNode xmlEncoder, string sName)
            {
                // Example: vlValues "64; 96; 128" with lUserChoice 2 gives "128"; without
                // lUserChoice the first entry is taken.
                string stdValues = GetValue(xmlEncoder, sName + "/@vlValues");
                if (stdValues == null)
                {
                    return null;
                }
                string[] values = stdValues.Split(';');
                return values[System.Convert.ToInt32(GetValue(xmlEncoder, sName + "/@lUserChoice") ?? "0", 10)].Trim();
            }
        }
    }
}
