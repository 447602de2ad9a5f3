using System.Windows;

namespace WpfPanel3
{
    public partial class App : Application
    {
    }
}
