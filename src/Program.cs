namespace FenmeZo
{
    public partial class App : System.Windows.Application
    {
    }
}
