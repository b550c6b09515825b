using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.UI.Common
{
    /// <summary>
    /// Shows a <see cref="VectorPlotViewModel"/> (the DataContext) in a chart. The chart's messages bubble up as the
    /// <see cref="ChartMessage"/> routed event, the same event as <see cref="SurfacePlot.ChartMessageEvent"/>.
    /// </summary>
    public partial class VectorPlot : UserControl
    {
        public static readonly RoutedEvent ChartMessageEvent = SurfacePlot.ChartMessageEvent.AddOwner(typeof(VectorPlot));

        public event OBNELIN.UI.Common.ChartMessage.EventHandler ChartMessage
        {
            add => AddHandler(ChartMessageEvent, value);
            remove => RemoveHandler(ChartMessageEvent, value);
        }

        public VectorPlot()
        {
            InitializeComponent();
            Chart.ChartMessage += info => RaiseEvent(new OBNELIN.UI.Common.ChartMessage.EventArgs(ChartMessageEvent, info));
        }
    }
}
