namespace MobileHD
{
    /// <summary>
    /// The file list behind listViewVideoFiles (XAML resource VideoFileCollection).
    /// </summary>
    public class VideoFileListData : System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>
    {
        /// <summary>
        /// One video file of the list.
        /// </summary>
        public class VideoFileListItem : VideoListItem
        {
            public string FileFormat { get; set; }
            public string FileBitrate { get; set; }
            public string FileChannels { get; set; }
            public string FileSamplerate { get; set; }
            public string VideoRate { get; set; }
            public string AudioRate { get; set; }
            public string MetaArtist { get; set; }
            public string MetaAlbum { get; set; }
        }
    }

    /// <summary>
    /// What a file and a DVD row have in common. IsSelected is bound to the check box, so its
    /// changes are told to the list.
    /// </summary>
    public class VideoListItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool m_bIsSelected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }
        public string FileLink { get; set; }
        public string FileDuration { get; set; }
        public string FileScreensize { get; set; }
        public string FileFramerate { get; set; }
        public string MetaTitle { get; set; }
        public string MetaComment { get; set; }
        public string CoverLink { get; set; }

        /// <summary>
        /// Cut positions in seconds. A stop position of 0 means the item has no cut.
        /// </summary>
        public double dCutStartPosition { get; set; }
        public double dCutStopPosition { get; set; }

        public bool IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                m_bIsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        protected void NotifyPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sName));
            }
        }
    }
}
