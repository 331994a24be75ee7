// Stand-in for the online cover search, which cannot be had. It looks through the pictures of a
// covers folder: the setting "CoverFolder" under the program's registry key (HKCU), or else the
// folder "Covers" beside the program.
namespace MobileHD
{
    public class CCoverFind
    {
        /// <summary>
        /// Addresses (file URIs) of the pictures whose names match the query at least to
        /// dMinMatch, the share of the picture name's words found in the query; best match first,
        /// empty when none.
        /// </summary>
        public string[] findCoverPicture(string sQuery, double dMinMatch)
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, string>> found = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, string>>();
            string stdFolder = GetCoverFolder();
            if (!System.IO.Directory.Exists(stdFolder))
            {
                return new string[0];
            }
            System.Collections.Generic.List<string> queryWords = new System.Collections.Generic.List<string>(GetWords(sQuery));
            foreach (string stdFile in System.IO.Directory.GetFiles(stdFolder))
            {
                string stdExt = System.IO.Path.GetExtension(stdFile).ToLower();
                if (stdExt != ".jpg" && stdExt != ".jpeg" && stdExt != ".png" && stdExt != ".bmp")
                {
                    continue;
                }
                string[] nameWords = GetWords(System.IO.Path.GetFileNameWithoutExtension(stdFile));
                if (nameWords.Length == 0)
                {
                    continue;
                }
                int iFound = 0;
                foreach (string stdWord in nameWords)
                {
                    if (queryWords.Contains(stdWord))
                    {
                        iFound++;
                    }
                }
                double dMatch = (double)iFound / nameWords.Length;
                if (dMatch >= dMinMatch)
                {
                    found.Add(new System.Collections.Generic.KeyValuePair<double, string>(dMatch, new System.Uri(stdFile).AbsoluteUri));
                }
            }
            found.Sort((a, b) => b.Key.CompareTo(a.Key));
            return found.ConvertAll(pair => pair.Value).ToArray();
        }

        private static string[] GetWords(string sText)
        {
            System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();
            foreach (string stdWord in System.Text.RegularExpressions.Regex.Split(sText.ToLower(), "[^\\p{L}\\p{N}]+"))
            {
                if (stdWord.Length > 0)
                {
                    words.Add(stdWord);
                }
            }
            return words.ToArray();
        }

        private static string GetCoverFolder()
        {
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ralbevel Media\MobileHD");
                string stdFolder = key != null ? key.GetValue("CoverFolder") as string : null;
                if (stdFolder != null)
                {
                    return stdFolder;
                }
            }
            catch
            {
            }
            return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Covers");
        }
    }
}
