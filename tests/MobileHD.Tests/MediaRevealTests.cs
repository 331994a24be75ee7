/*
 * Checks MediaReveal against the shared clip and the test DVD folder. It covers the text fields
 * that AnalyzeFile fills, the titles, chapters and stream IDs that ReadVideoDVD returns, and the
 * disc name. It also runs IsCSS on the clear disc and on a copy with one flag bit set in a VOB.
 */
using Xunit;

namespace MobileHD.Tests
{
    public class MediaRevealTests
    {
        [Fact]
        public void AnalyzeFile_GivesDetailsAndTagsOfTheClip()
        {
            MediaReveal reveal = new MediaReveal();
            reveal.AnalyzeFile(TestMedia.Clip);

            // The duration is formatted as hours, minutes and seconds with spaced colons; the clip
            // lasts 4 s.
            Assert.Equal("00 : 00 : 04", reveal.sFileDuration);
            Assert.Equal("320 x 240", reveal.sScreenSize);
            Assert.Equal("25.000 fps", reveal.sFramerate);
            Assert.Equal("2", reveal.sChannels);
            Assert.Equal("44100 Hz", reveal.sSampleRate);
            Assert.Matches("^[0-9]+ kbps$", reveal.sFileBitrate);
            Assert.Matches("^[0-9]+ kbps$", reveal.sVideoBitrate);
            // The audio bitrate must fall between 100 and 199 kbps.
            Assert.Matches("^1[0-9][0-9] kbps$", reveal.sAudioBitrate);
            Assert.Equal("The Artist", reveal.sMetaArtist);
            Assert.Equal("A Title", reveal.sMetaTitle);
            Assert.Equal("An Album", reveal.sMetaAlbum);
            Assert.Equal("A comment", reveal.sMetaComment);
        }

        [Fact]
        public void AnalyzeFile_UnreadableFileLeavesEmptyFieldsAfterAGoodOne()
        {
            string stdFile = TestMedia.NewFolder() + "broken.avi";
            System.IO.File.WriteAllText(stdFile, "not a video");
            MediaReveal reveal = new MediaReveal();
            reveal.AnalyzeFile(TestMedia.Clip);

            // A good clip was analysed first, so the empty fields show that a failed analysis
            // clears the earlier values rather than keeping them.
            reveal.AnalyzeFile(stdFile);

            Assert.Equal("", reveal.sFileDuration);
            Assert.Equal("", reveal.sScreenSize);
            Assert.Equal("", reveal.sChannels);
            Assert.Equal("", reveal.sMetaTitle);
        }

        [Fact]
        public void ReadVideoDVD_GivesTitlesChaptersAndStreams()
        {
            // Durations and chapter starts are in ticks of 10,000,000 per second, so a 6 s title
            // is about 60,000,000.
            System.Collections.Generic.List<MediaReveal.DVDTitle> titles = new MediaReveal().ReadVideoDVD(TestMedia.DvdIfo);

            Assert.Equal(3, titles.Count);
            MediaReveal.DVDTitle first = titles[0];
            Assert.Equal(1, first.iTitle);
            Assert.Equal("720 x 576", first.sScreenSize);
            Assert.Equal(25, first.dFramerate);
            Assert.InRange(first.lDuration / 10000000.0, 5.8, 6.2);
            Assert.Equal(3, first.ChapterStarts.Count);
            // The first chapter starts at 0, and the others at about 2.4 s and 4.8 s.
            Assert.Equal(0, first.ChapterStarts[0]);
            Assert.InRange(first.ChapterStarts[1] / 10000000.0, 2.3, 2.5);
            Assert.InRange(first.ChapterStarts[2] / 10000000.0, 4.7, 4.9);
            Assert.Equal(new object[] { "en" }, first.Languages.ToArray());
            Assert.Equal(new object[] { 0x80 }, first.LanguageIDs.ToArray());
            // -1 stands for a title that has no subpicture stream.
            Assert.Equal(new object[] { -1 }, first.SubpictureIDs.ToArray());

            MediaReveal.DVDTitle second = titles[1];
            Assert.Equal(2, second.iTitle);
            Assert.Single(second.ChapterStarts);
            Assert.InRange(second.lDuration / 10000000.0, 2.8, 3.2);

            MediaReveal.DVDTitle third = titles[2];
            Assert.Equal(2, third.iTitleSet);
            Assert.Equal(new object[] { "de", "fr" }, third.Languages.ToArray());
            Assert.Equal(new object[] { 0x80, 0x81 }, third.LanguageIDs.ToArray());
            Assert.Equal(new object[] { 0x20 }, third.SubpictureIDs.ToArray());
            Assert.Equal("MYDISC", MediaReveal.GetDiscName(TestMedia.DvdIfo));
        }

        [Fact]
        public void IsCSS_TellsAClearDiscFromAScrambledOne()
        {
            MediaReveal reveal = new MediaReveal();
            Assert.False(reveal.IsCSS(TestMedia.DvdIfo));

            // A copy whose first video PES packet has its scrambling bits set.
            string stdFolder = TestMedia.NewFolder();
            string stdSource = System.IO.Path.GetDirectoryName(TestMedia.DvdIfo);
            foreach (string stdFile in System.IO.Directory.GetFiles(stdSource))
            {
                // The folder is copied so the shared media stays unchanged and VIDEO_TS.IFO sits
                // beside the altered VOB.
                System.IO.File.Copy(stdFile, stdFolder + System.IO.Path.GetFileName(stdFile));
            }
            byte[] vob = System.IO.File.ReadAllBytes(stdFolder + "VTS_01_1.VOB");
            int iPos = 0;
            // Finds 00 00 01 E0, the start code of an MPEG video PES packet. The loop has no bound
            // and relies on the file containing one.
            while (!(vob[iPos] == 0 && vob[iPos + 1] == 0 && vob[iPos + 2] == 1 && vob[iPos + 3] == 0xE0))
            {
                iPos++;
            }
            // Byte 6 follows the 4-byte start code and the 2-byte length. 0x10 sets the low bit of
            // its two-bit scrambling control field (bits 5 and 4), so the field becomes nonzero.
            vob[iPos + 6] |= 0x10;
            System.IO.File.WriteAllBytes(stdFolder + "VTS_01_1.VOB", vob);

            Assert.True(reveal.IsCSS(stdFolder + "VIDEO_TS.IFO"));
        }
    }
}
