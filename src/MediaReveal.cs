namespace MobileHD
{
    /// <summary>
    /// Media analysis. Files are read through ffprobe (on PATH); DVD folders are read from their
    /// IFO files. Everything but AnalyzeVideoDVD is free of WPF types.
    /// </summary>
    public class MediaReveal
    {
        /// <summary>
        /// Details of the last file given to AnalyzeFile, as the lists show them. A file that
        /// cannot be read leaves them empty.
        /// </summary>
        public string sFileDuration;
        public string sFileBitrate;
        public string sScreenSize;
        public string sFramerate;
        public string sChannels;
        public string sSampleRate;
        public string sVideoBitrate;
        public string sAudioBitrate;
        public string sMetaArtist;
        public string sMetaTitle;
        public string sMetaAlbum;
        public string sMetaComment;
        /// <summary>
        /// The same file's playing time in seconds, 0 when unknown.
        /// </summary>
        public double dFileDuration;

        private const int DVD_SECTOR = 2048;

        /// <summary>
        /// One title of a DVD, read from VIDEO_TS.IFO and its title set's IFO. Times are in 100 ns
        /// units; cell sectors count from the start of the title set's first title VOB.
        /// </summary>
        public class DVDTitle
        {
            public int iTitle;
            public int iTitleSet;
            public long lDuration;
            public string sScreenSize;
            public double dFramerate;
            public System.Collections.Generic.List<long> ChapterStarts = new System.Collections.Generic.List<long>();
            public System.Collections.ArrayList Languages = new System.Collections.ArrayList();
            public System.Collections.ArrayList LanguageIDs = new System.Collections.ArrayList();
            public System.Collections.ArrayList SubpictureIDs = new System.Collections.ArrayList();
            public System.Collections.Generic.List<long[]> CellSectors = new System.Collections.Generic.List<long[]>();
        }

        public void AnalyzeFile(string sPath)
        {
            sFileDuration = sFileBitrate = sScreenSize = sFramerate = sChannels = sSampleRate = "";
            sVideoBitrate = sAudioBitrate = sMetaArtist = sMetaTitle = sMetaAlbum = sMetaComment = "";
            dFileDuration = 0;

            string stdOutput;
            try
            {
                stdOutput = RunTool("ffprobe", "-v error -show_format -show_streams -of flat \"" + sPath + "\"");
            }
            catch
            {
                // No ffprobe: the fields stay empty.
                return;
            }

            // "-of flat" prints one key=value a line, e.g. streams.stream.0.width=320 or
            // format.tags.title="Clip". The first video and the first audio stream are used.
            System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            string sVideo = null;
            string sAudio = null;
            foreach (string stdLine in stdOutput.Split('\n'))
            {
                int iPos = stdLine.IndexOf('=');
                if (iPos <= 0)
                {
                    continue;
                }
                string stdKey = stdLine.Substring(0, iPos);
                string stdValue = stdLine.Substring(iPos + 1).Trim();
                if (stdValue.StartsWith("\"") && stdValue.EndsWith("\"") && stdValue.Length >= 2)
                {
                    stdValue = stdValue.Substring(1, stdValue.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
                }
                values[stdKey] = stdValue;
                if (stdKey.EndsWith(".codec_type"))
                {
                    string stdStream = stdKey.Remove(stdKey.Length - "codec_type".Length);
                    if (stdValue == "video" && sVideo == null)
                    {
                        sVideo = stdStream;
                    }
                    if (stdValue == "audio" && sAudio == null)
                    {
                        sAudio = stdStream;
                    }
                }
            }

            dFileDuration = GetNumber(values, "format.duration");
            if (dFileDuration > 0)
            {
                sFileDuration = FormatTime(dFileDuration);
            }
            sFileBitrate = FormatBitrate(values, "format.bit_rate");
            if (sVideo != null)
            {
                if (GetNumber(values, sVideo + "width") > 0)
                {
                    sScreenSize = values[sVideo + "width"] + " x " + values[sVideo + "height"];
                }
                double dFps = GetRatio(values, sVideo + "avg_frame_rate");
                if (dFps <= 0)
                {
                    dFps = GetRatio(values, sVideo + "r_frame_rate");
                }
                if (dFps > 0)
                {
                    sFramerate = FormatFramerate(dFps);
                }
                sVideoBitrate = FormatBitrate(values, sVideo + "bit_rate");
            }
            if (sAudio != null)
            {
                if (GetNumber(values, sAudio + "channels") > 0)
                {
                    sChannels = values[sAudio + "channels"];
                }
                if (GetNumber(values, sAudio + "sample_rate") > 0)
                {
                    sSampleRate = values[sAudio + "sample_rate"] + " Hz";
                }
                sAudioBitrate = FormatBitrate(values, sAudio + "bit_rate");
            }

            sMetaArtist = GetTag(values, "artist");
            sMetaTitle = GetTag(values, "title");
            sMetaAlbum = GetTag(values, "album");
            sMetaComment = GetTag(values, "comment");
        }

        /// <summary>
        /// True when the disc's title VOBs are CSS-scrambled: a PES packet in the first packs of a
        /// title set's first VOB has its scrambling bits set.
        /// </summary>
        public bool IsCSS(string sIfoPath)
        {
            string stdFolder = System.IO.Path.GetDirectoryName(sIfoPath);
            foreach (string stdVob in System.IO.Directory.GetFiles(stdFolder, "VTS_*_1.VOB"))
            {
                byte[] pack = new byte[DVD_SECTOR];
                using (System.IO.FileStream fs = new System.IO.FileStream(stdVob, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    for (int iPack = 0; iPack < 256 && fs.Read(pack, 0, DVD_SECTOR) == DVD_SECTOR; iPack++)
                    {
                        if (IsPackScrambled(pack))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static bool IsPackScrambled(byte[] pack)
        {
            if (ReadUInt32(pack, 0) != 0x000001BA)
            {
                return false;
            }
            // An MPEG-2 pack header is 14 bytes plus its stuffing; an MPEG-1 one is 12 bytes.
            int iPos = (pack[4] & 0xC0) == 0x40 ? 14 + (pack[13] & 0x07) : 12;
            while (iPos + 7 < pack.Length && (ReadUInt32(pack, iPos) >> 8) == 1)
            {
                int iStreamID = pack[iPos + 3];
                int iLength = (pack[iPos + 4] << 8) | pack[iPos + 5];
                // Video, audio and private stream 1 carry the scrambling control in the MPEG-2
                // PES header ("10" marker, then two scrambling bits).
                bool bPES = iStreamID == 0xBD || (iStreamID >= 0xC0 && iStreamID <= 0xEF);
                if (bPES && (pack[iPos + 6] & 0xC0) == 0x80 && (pack[iPos + 6] & 0x30) != 0)
                {
                    return true;
                }
                iPos += 6 + iLength;
            }
            return false;
        }

        /// <summary>
        /// Reads the disc and fills the window's DVD list: a row per title, followed directly by
        /// its collapsed chapter rows.
        /// </summary>
        public void AnalyzeVideoDVD(Window1 wnd, string sIfoPath)
        {
            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = wnd.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            string stdDisc = GetDiscName(sIfoPath);
            foreach (DVDTitle title in ReadVideoDVD(sIfoPath))
            {
                string stdTitle = stdDisc + " Title " + title.iTitle;
                VideoDVDListData.VideoDVDListItem titleItem = NewDVDItem(title, sIfoPath, stdDisc, stdTitle, 0, title.lDuration);
                titleItem.TitleNode = "+";
                // A title with a single chapter is listed without chapter rows.
                titleItem.iNumberOfChapters = title.ChapterStarts.Count > 1 ? title.ChapterStarts.Count : 0;
                itemList.Add(titleItem);
                for (int i = 0; i < titleItem.iNumberOfChapters; i++)
                {
                    long lStop = i + 1 < title.ChapterStarts.Count ? title.ChapterStarts[i + 1] : title.lDuration;
                    VideoDVDListData.VideoDVDListItem chapterItem = NewDVDItem(title, sIfoPath, stdDisc, stdTitle + " Chapter " + (i + 1), title.ChapterStarts[i], lStop - title.ChapterStarts[i]);
                    chapterItem.Visibility = System.Windows.Visibility.Collapsed;
                    itemList.Add(chapterItem);
                }
            }
        }

        private static VideoDVDListData.VideoDVDListItem NewDVDItem(DVDTitle title, string sIfoPath, string sDisc, string sName, long lStart, long lDuration)
        {
            VideoDVDListData.VideoDVDListItem item = new VideoDVDListData.VideoDVDListItem();
            item.FileName = sName;
            item.FileLink = sIfoPath;
            item.FileDuration = FormatTime((double)lDuration / System.TimeSpan.TicksPerSecond);
            item.FileScreensize = title.sScreenSize;
            item.FileFramerate = FormatFramerate(title.dFramerate);
            item.MetaTitle = sDisc;
            item.MetaComment = string.Join(", ", (string[])title.Languages.ToArray(typeof(string)));
            item.iTitle = title.iTitle;
            item.lStartTime = lStart;
            item.lDuration = lDuration;
            item.ColLanguages = title.Languages;
            item.ColLanguageIDs = title.LanguageIDs;
            item.ColSubpictureIDs = title.SubpictureIDs;
            return item;
        }

        /// <summary>
        /// The disc's name: the folder that holds VIDEO_TS, or the IFO's own folder.
        /// </summary>
        public static string GetDiscName(string sIfoPath)
        {
            System.IO.DirectoryInfo dir = new System.IO.FileInfo(sIfoPath).Directory;
            if (dir.Name.ToUpper() == "VIDEO_TS" && dir.Parent != null)
            {
                dir = dir.Parent;
                if (dir.Parent == null)
                {
                    // VIDEO_TS at a drive's root: the disc's volume label names it.
                    try
                    {
                        return new System.IO.DriveInfo(dir.FullName).VolumeLabel;
                    }
                    catch
                    {
                    }
                }
            }
            return dir.Name;
        }

        /// <summary>
        /// Reads the title table of VIDEO_TS.IFO and, for each title, its title set's IFO.
        /// </summary>
        public System.Collections.Generic.List<DVDTitle> ReadVideoDVD(string sIfoPath)
        {
            System.Collections.Generic.List<DVDTitle> titles = new System.Collections.Generic.List<DVDTitle>();
            byte[] vmg = System.IO.File.ReadAllBytes(sIfoPath);
            if (System.Text.Encoding.ASCII.GetString(vmg, 0, 12) != "DVDVIDEO-VMG")
            {
                return titles;
            }
            string stdFolder = System.IO.Path.GetDirectoryName(sIfoPath);
            System.Collections.Generic.Dictionary<int, byte[]> titleSets = new System.Collections.Generic.Dictionary<int, byte[]>();

            // TT_SRPT: title count, then 12 bytes a title: chapter count at 2, title set at 6,
            // the title's number within its set at 7.
            int iTable = (int)ReadUInt32(vmg, 0xC4) * DVD_SECTOR;
            int iCount = ReadUInt16(vmg, iTable);
            for (int t = 0; t < iCount; t++)
            {
                int iEntry = iTable + 8 + t * 12;
                DVDTitle title = new DVDTitle();
                title.iTitle = t + 1;
                title.iTitleSet = vmg[iEntry + 6];
                int iChapters = ReadUInt16(vmg, iEntry + 2);
                int iSetTitle = vmg[iEntry + 7];

                byte[] vts;
                if (!titleSets.TryGetValue(title.iTitleSet, out vts))
                {
                    vts = System.IO.File.ReadAllBytes(System.IO.Path.Combine(stdFolder, string.Format("VTS_{0:D2}_0.IFO", title.iTitleSet)));
                    titleSets[title.iTitleSet] = vts;
                }
                ReadTitleSet(vts, title, iSetTitle, iChapters);
                titles.Add(title);
            }
            return titles;
        }

        private static void ReadTitleSet(byte[] vts, DVDTitle title, int iSetTitle, int iChapters)
        {
            // Video attributes: the standard (NTSC 0, PAL 1) gives height and frame rate, the
            // picture size code the width.
            bool bPAL = ((vts[0x200] >> 4) & 3) == 1;
            int iPictureSize = (vts[0x201] >> 2) & 3;
            int[] iWidths = { 720, 704, 352, 352 };
            int iHeight = bPAL ? 576 : 480;
            if (iPictureSize == 3)
            {
                iHeight /= 2;
            }
            title.sScreenSize = iWidths[iPictureSize] + " x " + iHeight;
            title.dFramerate = bPAL ? 25 : 29.97;

            // Chapters: PTT entries of this title, each a program chain and a program number.
            int iPttTable = (int)ReadUInt32(vts, 0xC8) * DVD_SECTOR;
            int iPtt = iPttTable + (int)ReadUInt32(vts, iPttTable + 8 + (iSetTitle - 1) * 4);
            int iPgcNumber = ReadUInt16(vts, iPtt);

            int iPgcTable = (int)ReadUInt32(vts, 0xCC) * DVD_SECTOR;
            int iPgc = iPgcTable + (int)ReadUInt32(vts, iPgcTable + 8 + (iPgcNumber - 1) * 8 + 4);
            int iCells = vts[iPgc + 3];
            int iProgramMap = iPgc + ReadUInt16(vts, iPgc + 0xE6);
            int iCellTable = iPgc + ReadUInt16(vts, iPgc + 0xE8);

            // Cell start times, summed from the cells' playback times.
            long[] lCellStarts = new long[iCells + 1];
            for (int c = 0; c < iCells; c++)
            {
                int iCell = iCellTable + c * 24;
                lCellStarts[c + 1] = lCellStarts[c] + ReadBCDTime(vts, iCell + 4);
                title.CellSectors.Add(new long[] { ReadUInt32(vts, iCell + 8), ReadUInt32(vts, iCell + 20) });
            }
            title.lDuration = lCellStarts[iCells];

            for (int i = 0; i < iChapters; i++)
            {
                int iEntry = iPtt + i * 4;
                if (ReadUInt16(vts, iEntry) != iPgcNumber)
                {
                    break;
                }
                int iEntryCell = vts[iProgramMap + ReadUInt16(vts, iEntry + 2) - 1];
                title.ChapterStarts.Add(lCellStarts[iEntryCell - 1]);
            }

            // Audio streams present in the program chain, with the stream ID that the MPEG
            // program stream gives them by their coding (AC3 0x80, DTS 0x88, LPCM 0xA0, MPEG
            // audio 0x1C0, plus the stream number).
            int iAudioCount = ReadUInt16(vts, 0x202);
            for (int a = 0; a < iAudioCount && a < 8; a++)
            {
                int iControl = ReadUInt16(vts, iPgc + 0x0C + a * 2);
                if ((iControl & 0x8000) == 0)
                {
                    continue;
                }
                int iStream = (iControl >> 8) & 7;
                int iAttr = 0x204 + a * 8;
                int iCoding = vts[iAttr] >> 5;
                int iBase = iCoding == 0 ? 0x80 : iCoding == 6 ? 0x88 : iCoding == 4 ? 0xA0 : 0x1C0;
                title.Languages.Add(GetLanguage(vts, iAttr, a));
                title.LanguageIDs.Add(iBase + iStream);
            }
            if (title.LanguageIDs.Count == 0)
            {
                title.Languages.Add("none");
                title.LanguageIDs.Add(-1);
            }

            int iSubpictureCount = ReadUInt16(vts, 0x254);
            for (int s = 0; s < iSubpictureCount && s < 32; s++)
            {
                int iControl = (int)ReadUInt32(vts, iPgc + 0x1C + s * 4);
                if ((iControl & 0x80000000) != 0)
                {
                    title.SubpictureIDs.Add(0x20 + ((iControl >> 24) & 0x1F));
                }
            }
            if (title.SubpictureIDs.Count == 0)
            {
                // -1 is the value the player and the encoder read as "no subpicture".
                title.SubpictureIDs.Add(-1);
            }
        }

        private static string GetLanguage(byte[] vts, int iAttr, int iStream)
        {
            // Language type 1: a two-letter code follows at bytes 2 and 3.
            if (((vts[iAttr] >> 2) & 3) == 1 && vts[iAttr + 2] > 0x20)
            {
                return System.Text.Encoding.ASCII.GetString(vts, iAttr + 2, 2);
            }
            return "Audio " + (iStream + 1);
        }

        /// <summary>
        /// Writes the title's cells, read from the title set's VOBs, to the stream.
        /// </summary>
        public static void WriteTitleData(string sIfoPath, DVDTitle title, System.IO.Stream dest)
        {
            string stdFolder = System.IO.Path.GetDirectoryName(sIfoPath);
            System.Collections.Generic.List<string> vobs = new System.Collections.Generic.List<string>();
            for (int i = 1; i <= 9; i++)
            {
                string stdVob = System.IO.Path.Combine(stdFolder, string.Format("VTS_{0:D2}_{1}.VOB", title.iTitleSet, i));
                if (!System.IO.File.Exists(stdVob))
                {
                    break;
                }
                vobs.Add(stdVob);
            }

            byte[] buffer = new byte[DVD_SECTOR * 64];
            foreach (long[] cell in title.CellSectors)
            {
                long lOffset = cell[0] * DVD_SECTOR;
                long lLeft = (cell[1] - cell[0] + 1) * DVD_SECTOR;
                // The title VOBs count as one file: skip whole files before the offset.
                for (int v = 0; v < vobs.Count && lLeft > 0; v++)
                {
                    long lLength = new System.IO.FileInfo(vobs[v]).Length;
                    if (lOffset >= lLength)
                    {
                        lOffset -= lLength;
                        continue;
                    }
                    using (System.IO.FileStream fs = new System.IO.FileStream(vobs[v], System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        fs.Seek(lOffset, System.IO.SeekOrigin.Begin);
                        int iRead;
                        while (lLeft > 0 && (iRead = fs.Read(buffer, 0, (int)System.Math.Min(buffer.Length, lLeft))) > 0)
                        {
                            dest.Write(buffer, 0, iRead);
                            lLeft -= iRead;
                        }
                    }
                    lOffset = 0;
                }
            }
        }

        /// <summary>
        /// Starts ffmpeg (on PATH) with its output redirected. With a DVD title, the title's cells
        /// are fed to its input ("-i pipe:0") from a second thread.
        /// </summary>
        public static System.Diagnostics.Process StartFFmpeg(string sArguments, string sIfoPath, DVDTitle title)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("ffmpeg", sArguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = title != null;
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(info);
            if (title != null)
            {
                System.Threading.Thread feeder = new System.Threading.Thread(() =>
                {
                    try
                    {
                        WriteTitleData(sIfoPath, title, process.StandardInput.BaseStream);
                        process.StandardInput.Close();
                    }
                    catch
                    {
                        // ffmpeg ended or was stopped before the whole title was read.
                    }
                });
                feeder.IsBackground = true;
                feeder.Start();
            }
            return process;
        }

        /// <summary>
        /// A file's playing time in seconds, or 0 when ffprobe cannot read it.
        /// </summary>
        public static double GetDuration(string sPath)
        {
            double dSeconds;
            string stdValue = RunTool("ffprobe", "-v error -show_entries format=duration -of default=nw=1:nk=1 \"" + sPath + "\"").Trim();
            return double.TryParse(stdValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dSeconds) ? dSeconds : 0;
        }

        /// <summary>
        /// Runs a tool from PATH and returns what it printed.
        /// </summary>
        private static string RunTool(string sTool, string sArguments)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(sTool, sArguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = System.Text.Encoding.UTF8;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
            {
                string stdOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return stdOutput;
            }
        }

        /// <summary>
        /// Seconds as the details panel shows times, e.g. "01 : 02 : 05".
        /// </summary>
        private static string FormatTime(double dSeconds)
        {
            int iTime = (int)dSeconds;
            return string.Format("{0:D2} : {1:D2} : {2:D2}", iTime / 3600, iTime / 60 % 60, iTime % 60);
        }

        private static string FormatFramerate(double dFps)
        {
            return dFps.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + " fps";
        }

        private static string FormatBitrate(System.Collections.Generic.Dictionary<string, string> values, string sKey)
        {
            double dBitrate = GetNumber(values, sKey);
            return dBitrate > 0 ? (int)(dBitrate / 1000) + " kbps" : "";
        }

        private static string GetTag(System.Collections.Generic.Dictionary<string, string> values, string sName)
        {
            string stdValue;
            return values.TryGetValue("format.tags." + sName, out stdValue) ? stdValue : "";
        }

        private static double GetNumber(System.Collections.Generic.Dictionary<string, string> values, string sKey)
        {
            string stdValue;
            double dValue;
            if (values.TryGetValue(sKey, out stdValue) && double.TryParse(stdValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue))
            {
                return dValue;
            }
            return 0;
        }

        private static double GetRatio(System.Collections.Generic.Dictionary<string, string> values, string sKey)
        {
            string stdValue;
            if (!values.TryGetValue(sKey, out stdValue) || !stdValue.Contains("/"))
            {
                return 0;
            }
            double dNumerator, dDenominator;
            string[] parts = stdValue.Split('/');
            if (double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dNumerator)
                && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dDenominator)
                && dDenominator > 0)
            {
                return dNumerator / dDenominator;
            }
            return 0;
        }

        /// <summary>
        /// A BCD playback time (hh mm ss ff, the frame byte's top bits giving 25 or 30 fps) in
        /// 100 ns units.
        /// </summary>
        private static long ReadBCDTime(byte[] data, int iPos)
        {
            int iHours = FromBCD(data[iPos]);
            int iMinutes = FromBCD(data[iPos + 1]);
            int iSeconds = FromBCD(data[iPos + 2]);
            int iFrames = FromBCD(data[iPos + 3] & 0x3F);
            double dFps = (data[iPos + 3] >> 6) == 1 ? 25 : 29.97;
            return (long)(((iHours * 3600 + iMinutes * 60 + iSeconds) + iFrames / dFps) * System.TimeSpan.TicksPerSecond);
        }

        private static int FromBCD(int iValue)
        {
            return (iValue >> 4) * 10 + (iValue & 0x0F);
        }

        private static int ReadUInt16(byte[] data, int iPos)
        {
            return (data[iPos] << 8) | data[iPos + 1];
        }

        private static long ReadUInt32(byte[] data, int iPos)
        {
            return ((long)data[iPos] << 24) | ((long)data[iPos + 1] << 16) | ((long)data[iPos + 2] << 8) | data[iPos + 3];
        }
    }
}
