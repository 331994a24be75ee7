// Stand-in for the maker's service library (Ralbevel.Common), which cannot be had. It keeps the
// day limits it is given and finds no earlier registration to carry over; it grants nothing.
namespace Ralbevel.Common
{
    public class ServiceManager
    {
        private static readonly ServiceManager m_Instance = new ServiceManager();
        private int m_iMaxDemoDays;
        private int m_iMaxTrialDays;

        public static ServiceManager Instance
        {
            get { return m_Instance; }
        }

        public void Init(int maxDemoDays, int maxTrialDays)
        {
            m_iMaxDemoDays = maxDemoDays;
            m_iMaxTrialDays = maxTrialDays;
        }

        /// <summary>
        /// Looks for a registration of an earlier version to carry over; there is none.
        /// </summary>
        public bool CheckForUpgrade()
        {
            return false;
        }
    }
}
