namespace MobileHD
{
    /// <summary>
    /// The splash window that Window1.ShowSplash shows at start.
    /// </summary>
    public partial class WindowSplash : System.Windows.Window
    {
        public WindowSplash()
        {
            InitializeComponent();
        }
    }
}
