// Stands in for the MahApps.Metro window class, which the program's windows derive from; the
// package is not served here. It is a plain WPF window with no styling of its own.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain System.Windows.Window under the MahApps.Metro name.
    /// </summary>
    public class MetroWindow : System.Windows.Window
    {
    }
}
