namespace MobileHD
{
    /// <summary>
    /// The DVD list behind listViewVideoDVD (XAML resource VideoDVDCollection): each title row
    /// is followed directly by its chapter rows.
    /// </summary>
    public class VideoDVDListData : System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>
    {
        /// <summary>
        /// A title or chapter row. Visibility and TitleNode are bound, so their changes are told
        /// to the list.
        /// </summary>
        public class VideoDVDListItem : VideoListItem
        {
            private System.Windows.Visibility m_eVisibility = System.Windows.Visibility.Visible;
            private string m_sTitleNode = "";

            /// <summary>
            /// Title number on the disc, starting at 1. Chapter rows carry their title's number.
            /// FileLink is the path of the disc's VIDEO_TS.IFO.
            /// </summary>
            public int iTitle { get; set; }
            /// <summary>
            /// Count of the chapter rows that follow a title row; 0 on chapter rows.
            /// </summary>
            public int iNumberOfChapters { get; set; }
            /// <summary>
            /// Start within the title and length, in 100 ns units.
            /// </summary>
            public long lStartTime { get; set; }
            public long lDuration { get; set; }

            /// <summary>
            /// Audio languages and their stream IDs, subpicture stream IDs (-1: none), and the
            /// index of the chosen entry in each.
            /// </summary>
            public System.Collections.ArrayList ColLanguages { get; set; }
            public System.Collections.ArrayList ColLanguageIDs { get; set; }
            public int iSelectedLanguage { get; set; }
            public System.Collections.ArrayList ColSubpictureIDs { get; set; }
            public int iSelectedSubpicture { get; set; }

            public System.Windows.Visibility Visibility
            {
                get { return m_eVisibility; }
                set
                {
                    m_eVisibility = value;
                    NotifyPropertyChanged("Visibility");
                }
            }

            /// <summary>
            /// "+" on a title row whose chapters are collapsed, "-" when they are open, empty on
            /// chapter rows.
            /// </summary>
            public string TitleNode
            {
                get { return m_sTitleNode; }
                set
                {
                    m_sTitleNode = value;
                    NotifyPropertyChanged("TitleNode");
                }
            }
        }
    }
}
