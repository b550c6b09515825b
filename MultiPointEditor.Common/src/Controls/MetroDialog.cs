using MahApps.Metro.Controls;
using System.Globalization;
using System.Windows;

namespace MultiPointEditor.Common.Controls
{
    /// <summary>
    /// Base of the editor's dialogs: a metro window centred on its owner and kept out of the task bar.
    /// </summary>
    public class MetroDialog : MetroWindow
    {
        public MetroDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// False for typed text with a dot where the culture's decimal separator is another one: there the dot would be
        /// read as a group separator, so 1.5 would become 15.
        /// </summary>
        protected static bool DotAllowed(string text) =>
            text.IndexOf('.') < 0 || CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".";
    }
}
