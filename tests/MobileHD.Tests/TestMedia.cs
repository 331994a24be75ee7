/*
 * Builds one shared set of test media in a new temp folder the first time any path is asked for,
 * by running ffmpeg, spumux and dvdauthor in turn, and then hands out paths into that folder.
 * Folder starts the build, while Clip and DvdIfo only join file names onto it. Run starts each
 * tool in a given folder and turns a nonzero exit into an exception.
 */
namespace MobileHD.Tests
{
    /// <summary>
    /// Media made once for all tests with ffmpeg and dvdauthor: a tagged clip and a DVD folder
    /// with three titles, the first with chapters at 0, 2.4 and 4.8 s. The third, in a second
    /// title set, is black with a silent first and a sounding second audio stream, and a white
    /// box as its subpicture (made with spumux).
    /// </summary>
    public static class TestMedia
    {
        /// <summary>
        /// Lazy runs Create only once, on the first read of Value, so all tests share one folder.
        /// If Create throws, the default Lazy mode keeps the exception and throws it again on later
        /// reads.
        /// </summary>
        private static readonly System.Lazy<string> m_Folder = new System.Lazy<string>(Create);

        public static string Folder { get { return m_Folder.Value; } }
        public static string Clip { get { return System.IO.Path.Combine(Folder, "clip.mp4"); } }
        /// <summary>
        /// The MYDISC part must match the dest folder named in the dvd.xml that Create writes.
        /// </summary>
        public static string DvdIfo { get { return System.IO.Path.Combine(Folder, "MYDISC", "VIDEO_TS", "VIDEO_TS.IFO"); } }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own
            // folder.
            string stdFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mobilehd-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(stdFolder);
            // The trailing separator lets a caller add a file name by plain string joining.
            return stdFolder + System.IO.Path.DirectorySeparatorChar;
        }

        private static string Create()
        {
            string stdFolder = NewFolder();
            // The order of these steps matters: spumux reads c.mpg, and dvdauthor reads the files
            // that the earlier steps wrote.
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine=frequency=440:sample_rate=44100 -t 4 -ac 2 -c:v mpeg4 -b:v 400k -c:a aac -b:a 128k"
                + " -metadata artist=\"The Artist\" -metadata title=\"A Title\" -metadata album=\"An Album\" -metadata comment=\"A comment\" clip.mp4", stdFolder);
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=720x576:rate=25 -f lavfi -i sine=frequency=440:sample_rate=48000 -t 6 -target pal-dvd a.mpg", stdFolder);
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc2=size=720x576:rate=25 -f lavfi -i sine=frequency=880:sample_rate=48000 -t 3 -target pal-dvd b.mpg", stdFolder);
            // Mapping video from input 0 and audio from inputs 1 and 2 gives a silent first audio
            // stream and a sounding second one.
            Run("ffmpeg", "-v error -y -f lavfi -i color=black:size=720x576:rate=25 -f lavfi -i anullsrc=r=48000 -f lavfi -i sine=frequency=660:sample_rate=48000 -t 3 -map 0:v -map 1:a -map 2:a -target pal-dvd c.mpg", stdFolder);
            // The pad places the 320x176 white box at offset 200,200 in a transparent 720x576
            // frame.
            Run("ffmpeg", "-v error -y -f lavfi -i color=white:size=320x176,format=rgba,pad=720:576:200:200:color=black@0 -frames:v 1 sub.png", stdFolder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(stdFolder, "sub.xml"),
                "<subpictures><stream><spu start=\"00:00:00.00\" end=\"00:00:03.00\" image=\"sub.png\"/></stream></subpictures>");
            // This runs through sh because spumux reads and writes through redirection, which
            // needs a shell.
            Run("sh", "-c \"spumux -s 0 sub.xml < c.mpg > c_sub.mpg\"", stdFolder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(stdFolder, "dvd.xml"),
                "<dvdauthor dest=\"MYDISC\"><vmgm/><titleset><titles><audio lang=\"en\"/>"
                + "<pgc><vob file=\"a.mpg\" chapters=\"0,0:02.4,0:04.8\"/></pgc><pgc><vob file=\"b.mpg\"/></pgc>"
                + "</titles></titleset><titleset><titles><audio lang=\"de\"/><audio lang=\"fr\"/><subpicture lang=\"de\"/>"
                + "<pgc><vob file=\"c_sub.mpg\"/></pgc></titles></titleset></dvdauthor>");
            Run("dvdauthor", "-x dvd.xml", stdFolder);
            return stdFolder;
        }

        /// <summary>
        /// Runs a tool in the folder and returns what it wrote to standard error.
        /// </summary>
        public static string Run(string sTool, string sArguments, string sFolder)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(sTool, sArguments);
            info.WorkingDirectory = sFolder;
            info.RedirectStandardError = true;
            // Every tool started here sees VIDEO_FORMAT=PAL, which matches the pal-dvd encodes.
            info.Environment["VIDEO_FORMAT"] = "PAL";
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
            {
                // Standard error is read to its end before WaitForExit, so a full error pipe can't
                // block the child.
                string stdError = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // When this is reached inside Create, the exception makes the Lazy build fail.
                    throw new System.InvalidOperationException(sTool + " failed: " + stdError);
                }
                return stdError;
            }
        }
    }
}
