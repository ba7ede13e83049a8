using System.Windows;

namespace MagUIScreenTouch
{
    /// <summary>
    /// Opens MainWindow (StartupUri), which builds the view model when it is loaded.
    /// </summary>
    public partial class App : Application
    {
    }
}
