/*
 * Converts a charting library message into a routed event payload. The constructor keeps the
 * message's text and folds the library's severity levels into the four-value Severity. EventArgs
 * and EventHandler are declared in this namespace, so inside it they take precedence over the
 * System types of the same names.
 */
using Arction.Wpf.ChartingMVVM;
using System.Windows;

namespace OBNELIN.UI.Common.ChartMessage
{
    public class EventArgs : RoutedEventArgs
    {
        public Severity MessageSeverity { get; }

        public string Info { get; }

        public EventArgs(RoutedEvent routedEvent, ChartMessageInfo info) : base(routedEvent)
        {
            Info = info.ToString();
            // A value matched by no case leaves MessageSeverity at its default, Severity.Debug,
            // the enum's first member.
            switch (info.MessageSeverity)
            {
                // Both debug levels collapse to one, so the level can't be recovered from
                // MessageSeverity afterwards.
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Debug_L1:
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Debug_L2:
                    MessageSeverity = Severity.Debug;
                    break;
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Info:
                    MessageSeverity = Severity.Info;
                    break;
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Warning:
                    MessageSeverity = Severity.Warning;
                    break;
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Error:
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Critial:
                case Arction.Wpf.ChartingMVVM.MessageSeverity.Fatal:
                    MessageSeverity = Severity.Error;
                    break;
            }
        }
    }

    public delegate void EventHandler(object sender, EventArgs args);

    public enum Severity
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
