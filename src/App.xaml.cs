namespace MobileHD
{
    public partial class App : System.Windows.Application
    {
    }
}
