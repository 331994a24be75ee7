// Stand-in for the maker's registration library (EMRegSysLib), which cannot be had. It counts
// the demo days for real, from the first start kept per user in the registry under the
// program's key, and refuses every key: it never reports a registered state.
namespace EMRegSysLib
{
    public class RegSys
    {
        public enum RegStates
        {
            REGISTERED,
            REGISTEREDDEMO,
            FREEDEMO,
            FREEDEMO_EXPIRED,
            REGISTEREDDEMO_EXPIRED
        }

        public enum KeyType
        {
            DEMOKEY,
            ALREADY_DEMO,
            FULLKEY,
            INVALID
        }

        private readonly int m_iMaxDemoDays;
        private readonly int m_iMaxTrialDays;
        private readonly int m_iRemainingDemoDays;

        public RegSys(int maxDemoDays, int maxTrialDays)
        {
            m_iMaxDemoDays = maxDemoDays;
            m_iMaxTrialDays = maxTrialDays;

            System.Reflection.AssemblyTitleAttribute title = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetEntryAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ralbevel Media\" + title.Title);
            object firstStart = key.GetValue("FirstStart");
            long lTicks;
            if (firstStart == null || !long.TryParse(firstStart.ToString(), out lTicks))
            {
                lTicks = System.DateTime.Today.Ticks;
                key.SetValue("FirstStart", lTicks.ToString());
            }
            int iDays = (int)(System.DateTime.Today - new System.DateTime(lTicks)).TotalDays;
            // A first start that lies in the future counts as used up.
            if (iDays < 0)
            {
                iDays = maxDemoDays;
            }
            m_iRemainingDemoDays = System.Math.Max(0, maxDemoDays - iDays);
        }

        public RegStates RegState
        {
            get { return m_iRemainingDemoDays > 0 ? RegStates.FREEDEMO : RegStates.FREEDEMO_EXPIRED; }
        }

        public int OverallDemoDays
        {
            get { return m_iMaxDemoDays; }
        }

        public int RemainingDemoDays
        {
            get { return m_iRemainingDemoDays; }
        }

        public int MaxTrialDays
        {
            get { return m_iMaxTrialDays; }
        }

        /// <summary>
        /// No key can be checked without the maker's library: every key is refused.
        /// </summary>
        public KeyType registerKey(string sKey)
        {
            return KeyType.INVALID;
        }
    }
}
