/*
 * Builds a three-column form in code: a label, then an X box and a Y box, plus check boxes and a
 * sub-field canvas. Each helper takes the next row index from RowDefinitions.Count before adding a
 * definition, so rows appear in the order of the calls. Every box and check box binds by property
 * path to the grid's DataContext. The FieldParameter setter points both that DataContext and the
 * canvas at the same object, so edits are written into the object the canvas draws. OK only sets
 * DialogResult, and no step copies the values out. The two field-size boxes are kept in fields so
 * CanEditFieldSize can enable or disable them.
 */
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker.Corrections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Edits the field parameters (sizes and offsets in µm): the field size, and the sub field the measurements and
    /// patterns are restricted to, drawn on a <see cref="SubFieldCanvas"/>.
    /// </summary>
    public class FieldParameterDialog : MetroDialog
    {
        private readonly Grid _grid = new Grid { Margin = new Thickness(10) };
        private readonly SubFieldCanvas _canvas = new SubFieldCanvas { Margin = new Thickness(0, 5, 0, 5) };
        /// <summary>
        /// Kept apart from the other rows so CanEditFieldSize can switch them.
        /// </summary>
        private readonly TextBox _tbFieldSizeX;
        private readonly TextBox _tbFieldSizeY;

        public FieldParameterDialog()
        {
            Title = "Field Parameters";
            SizeToContent = SizeToContent.WidthAndHeight;
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            Content = _grid;
            // AddRow returns the X box first and the Y box second.
            var fieldSize = AddRow("Field size X / Y [µm]", nameof(FieldParameter.FieldSizeX), nameof(FieldParameter.FieldSizeY));
            _tbFieldSizeX = fieldSize[0];
            _tbFieldSizeY = fieldSize[1];
            AddCheckBox("Use sub field", nameof(FieldParameter.UseSubField));
            AddCheckBox("Circular field", nameof(FieldParameter.IsCircularField));
            AddRow("Sub field size X / Y [µm]", nameof(FieldParameter.SubFieldSizeX), nameof(FieldParameter.SubFieldSizeY));
            AddRow("Offset X / Y [µm]", nameof(FieldParameter.OffsetX), nameof(FieldParameter.OffsetY));
            // The row index is taken before its definition is added, so the canvas lands on the
            // row added two lines below, across all three columns.
            Grid.SetRow(_canvas, _grid.RowDefinitions.Count);
            Grid.SetColumnSpan(_canvas, 3);
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _grid.Children.Add(_canvas);
            var ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            ok.Click += (s, e) => DialogResult = true;
            Grid.SetRow(ok, _grid.RowDefinitions.Count);
            Grid.SetColumn(ok, 2);
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _grid.Children.Add(ok);
        }

        public FieldParameter FieldParameter
        {
            get => _canvas.FieldParameter;
            set
            {
                _canvas.FieldParameter = value;
                // All the bindings resolve against this object; until it is set, the boxes and
                // check boxes show nothing.
                _grid.DataContext = value;
            }
        }

        public bool CanEditFieldSize
        {
            get => _tbFieldSizeX.IsEnabled;
            // The X box's state is read back as the state of both boxes.
            set => _tbFieldSizeX.IsEnabled = _tbFieldSizeY.IsEnabled = value;
        }

        private TextBox[] AddRow(string label, string pathX, string pathY)
        {
            // The next free row index; its definition is appended immediately after.
            var row = _grid.RowDefinitions.Count;
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(0, 2, 5, 2), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(text, row);
            _grid.Children.Add(text);
            var boxes = new[] { new TextBox { Margin = new Thickness(0, 2, 5, 2) }, new TextBox { Margin = new Thickness(0, 2, 0, 2) } };
            // Only a path is given, so the source is the DataContext inherited from the grid, that
            // is, the FieldParameter.
            boxes[0].SetBinding(TextBox.TextProperty, pathX);
            boxes[1].SetBinding(TextBox.TextProperty, pathY);
            for (var i = 0; i < 2; i++)
            {
                Grid.SetRow(boxes[i], row);
                // The boxes go into columns 1 and 2, while column 0 holds the label.
                Grid.SetColumn(boxes[i], i + 1);
                _grid.Children.Add(boxes[i]);
            }
            return boxes;
        }

        private void AddCheckBox(string label, string path)
        {
            var checkBox = new CheckBox { Content = label, Margin = new Thickness(0, 2, 0, 2) };
            checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, path);
            Grid.SetRow(checkBox, _grid.RowDefinitions.Count);
            // The check box sits under the two value columns and spans both, leaving the label
            // column empty.
            Grid.SetColumn(checkBox, 1);
            Grid.SetColumnSpan(checkBox, 2);
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _grid.Children.Add(checkBox);
        }
    }
}
