using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.UI.Common
{
    /// <summary>
    /// Shows a <see cref="SurfacePlotViewModel"/> (the DataContext) in a chart. The chart's messages bubble up as the
    /// <see cref="ChartMessage"/> routed event.
    /// </summary>
    public partial class SurfacePlot : UserControl
    {
        public static readonly RoutedEvent ChartMessageEvent = EventManager.RegisterRoutedEvent(
            nameof(ChartMessage), RoutingStrategy.Bubble, typeof(OBNELIN.UI.Common.ChartMessage.EventHandler), typeof(SurfacePlot));

        public event OBNELIN.UI.Common.ChartMessage.EventHandler ChartMessage
        {
            add => AddHandler(ChartMessageEvent, value);
            remove => RemoveHandler(ChartMessageEvent, value);
        }

        public SurfacePlot()
        {
            InitializeComponent();
            Chart.ChartMessage += info => RaiseEvent(new OBNELIN.UI.Common.ChartMessage.EventArgs(ChartMessageEvent, info));
        }
    }
}
