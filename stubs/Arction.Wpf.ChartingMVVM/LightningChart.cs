// Stand-in for LightningChart's WPF chart control: holds the axis titles, the data and the view area the plot
// views bind; no renderer, so it draws nothing and reports no messages of its own.
using System.Windows;
using System.Windows.Controls;

namespace Arction.Wpf.ChartingMVVM
{
    public class LightningChart : Control
    {
        public static readonly DependencyProperty XAxisTitleProperty = DependencyProperty.Register(nameof(XAxisTitle), typeof(string), typeof(LightningChart));
        public static readonly DependencyProperty YAxisTitleProperty = DependencyProperty.Register(nameof(YAxisTitle), typeof(string), typeof(LightningChart));
        public static readonly DependencyProperty ValueAxisTitleProperty = DependencyProperty.Register(nameof(ValueAxisTitle), typeof(string), typeof(LightningChart));
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(object), typeof(LightningChart));
        public static readonly DependencyProperty ViewRectProperty = DependencyProperty.Register(nameof(ViewRect), typeof(Rect), typeof(LightningChart),
            new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string XAxisTitle { get => (string)GetValue(XAxisTitleProperty); set => SetValue(XAxisTitleProperty, value); }
        public string YAxisTitle { get => (string)GetValue(YAxisTitleProperty); set => SetValue(YAxisTitleProperty, value); }
        public string ValueAxisTitle { get => (string)GetValue(ValueAxisTitleProperty); set => SetValue(ValueAxisTitleProperty, value); }

        /// <summary>What the chart shows: a grid of values (surface) or a list of line segments (vectors).</summary>
        public object Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }

        /// <summary>The visible area of the XY view, in axis units.</summary>
        public Rect ViewRect { get => (Rect)GetValue(ViewRectProperty); set => SetValue(ViewRectProperty, value); }

        public event ChartMessageEventHandler ChartMessage;
    }
}
