// Stand-in for the maker's update service (EMUpdateClass), which cannot be had. It reads a
// version list from the address in the setting "UpdateListURL" under the program's registry key
// (HKCU, then HKLM; a local file or a server on this machine), in this form:
//   <Versions><Version Value="1.2.0.0" Url="http://localhost/MobileHD-1.2.0.exe"/></Versions>
// and compares the installed version with it.
namespace EMUpdateClass
{
    public class CEMUpdate
    {
        public bool bNewVersionFound;
        public bool bCurVersionFound;
        public bool bOldVersionFound;
        public string sUpdateUrl;

        private string m_sRegKey;
        private string m_sInstalledVersion;

        public void Init(string sCompany, string sTitle, string sReserved1, string sReserved2, string sInstalledVersion)
        {
            m_sRegKey = @"Software\" + sCompany + @"\" + sTitle;
            m_sInstalledVersion = sInstalledVersion;
        }

        /// <summary>
        /// False when no list can be read; otherwise sets the flags and the newest version's
        /// address.
        /// </summary>
        public bool UpdateCheck()
        {
            bNewVersionFound = bCurVersionFound = bOldVersionFound = false;
            sUpdateUrl = null;
            try
            {
                string stdList = GetListUrl(Microsoft.Win32.Registry.CurrentUser) ?? GetListUrl(Microsoft.Win32.Registry.LocalMachine);
                System.Xml.XmlDocument xmlList = new System.Xml.XmlDocument();
                xmlList.Load(stdList);

                System.Version installed = new System.Version(m_sInstalledVersion);
                System.Version newest = installed;
                foreach (System.Xml.XmlNode node in xmlList.SelectNodes("/Versions/Version"))
                {
                    System.Version version = new System.Version(node.Attributes["Value"].Value);
                    int iCompare = version.CompareTo(installed);
                    bOldVersionFound |= iCompare < 0;
                    bCurVersionFound |= iCompare == 0;
                    if (iCompare > 0)
                    {
                        bNewVersionFound = true;
                        if (version >= newest)
                        {
                            newest = version;
                            sUpdateUrl = node.Attributes["Url"].Value;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GetListUrl(Microsoft.Win32.RegistryKey root)
        {
            Microsoft.Win32.RegistryKey key = root.OpenSubKey(m_sRegKey);
            return key != null ? key.GetValue("UpdateListURL") as string : null;
        }
    }
}
