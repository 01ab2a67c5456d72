using System.Windows;

namespace AppConfigGUI;

public partial class App : Application
{
}
