/*
 * Draws a workspace view model's workspace, fields and plates as semi-transparent rectangles on
 * WorkspaceCanvas. Draw rebuilds the whole canvas on each data context change and on any
 * PropertyChanged from the current view model.
 */
using GlmSharp;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OBNELIN.UI.Common
{
    /// <summary>
    /// Shows a <see cref="WorkspaceViewModel"/> (the DataContext): the workspace with its fields and plates, each a
    /// rectangle centred on its Offset. It redraws whenever the view model raises PropertyChanged.
    /// </summary>
    public partial class WorkspaceView : UserControl
    {
        public WorkspaceView()
        {
            InitializeComponent();
            // Unsubscribing the old view model keeps a replaced model's changes from redrawing
            // this view. Subscribing the new one lets later changes redraw it.
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is WorkspaceViewModel oldViewModel)
                    oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                if (e.NewValue is WorkspaceViewModel newViewModel)
                    newViewModel.PropertyChanged += OnViewModelPropertyChanged;
                Draw();
            };
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => Draw();

        /// <summary>
        /// Each call starts from an empty canvas, so nothing drawn earlier is left behind.
        /// </summary>
        private void Draw()
        {
            WorkspaceCanvas.Children.Clear();
            // With no WorkspaceViewModel as DataContext the canvas is left empty.
            if (!(DataContext is WorkspaceViewModel viewModel))
                return;

            WorkspaceCanvas.Width = viewModel.WorkspaceSize.x;
            WorkspaceCanvas.Height = viewModel.WorkspaceSize.y;
            // For example, offset (10,20) and size (100,50) give leftBottom (-40,-5).
            dvec2 leftBottom = viewModel.WorkspaceOffset - 0.5 * viewModel.WorkspaceSize;
            // The workspace is added first, so later fields and plates are painted over it.
            AddRectangle(leftBottom, null, viewModel.WorkspaceOffset, viewModel.WorkspaceSize, viewModel.WorkspaceCornerRadius, Brushes.Gainsboro);
            foreach (var field in viewModel.FieldDefinitions)
                AddRectangle(leftBottom, field.Name, field.Offset, field.Size, field.CornerRadius, Brushes.LightSteelBlue);
            foreach (var plate in viewModel.PlateDefinitions)
                AddRectangle(leftBottom, plate.Name, plate.Offset, plate.Size, 0, Brushes.SandyBrown);
        }

        /// <summary>Adds a rectangle centred on offset; positions on the canvas count from the workspace's left-bottom corner.</summary>
        private void AddRectangle(dvec2 workspaceLeftBottom, string name, dvec2 offset, dvec2 size, double cornerRadius, Brush fill)
        {
            // A null name, as for the workspace, shows no tooltip.
            var rectangle = new Rectangle { Width = size.x, Height = size.y, RadiusX = cornerRadius, RadiusY = cornerRadius, Fill = fill, Opacity = 0.7, ToolTip = name };
            // For example, offset (0,0), size (20,10) and leftBottom (-40,-5) give position
            // (30,0).
            dvec2 position = offset - 0.5 * size - workspaceLeftBottom;
            Canvas.SetLeft(rectangle, position.x);
            Canvas.SetTop(rectangle, position.y);
            WorkspaceCanvas.Children.Add(rectangle);
        }
    }
}
