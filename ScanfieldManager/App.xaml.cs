using System.Windows;

namespace OBNELIN.ScanfieldManager
{
    public partial class App : Application
    {
    }
}
