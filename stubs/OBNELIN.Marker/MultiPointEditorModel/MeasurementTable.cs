// Stand-in for the marking host's measurement tables (OBNELIN.Marker.Corrections.MeasurementTable): values measured on
// a grid [axis, magnification, layer, row, column] spread over the field parameters' sub field. Position tables hold
// the measured positions (µm, relative to the sub field's centre), so an error is the value less the node's nominal
// position; the other kinds hold their values as they are. NaN marks a cell without a measurement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OBNELIN.Marker.Corrections
{
    public class MeasurementTable
    {
        public enum MeasurementType
        {
            FieldCorrection,
            ZCorrection,
            MeasureFocus,
            PowerCorrection,
            /// <summary>The focus lines of the 3D pattern.</summary>
            Distortion = MeasureFocus,
            /// <summary>The mark positions of the 2D patterns.</summary>
            MeasurementPoints = FieldCorrection,
        }

        private MeasurementType _type;

        public event Action TypeChanged;

        public FieldParameter FieldParameter { get; set; }

        public double[,,,,] Data { get; private set; } = new double[3, 1, 1, 0, 0];

        public MeasurementType Type
        {
            get => _type;
            set
            {
                _type = value;
                TypeChanged?.Invoke();
            }
        }

        public int Magnifications => Data.GetLength(1);
        public int Layers => Data.GetLength(2);
        public int Rows => Data.GetLength(3);
        public int Columns => Data.GetLength(4);
        public int ActiveLayer { get; set; }
        public int ActiveMagnification { get; set; }
        /// <summary>The correction layers (magnifications) the table's layers (magnifications) were measured at.</summary>
        public double[] LayersSelected { get; set; }
        public double[] MagnificationsSelected { get; set; }
        /// <summary>Cells (column, row) left out of the measurement.</summary>
        public HashSet<(int column, int row)> MaskedCells { get; } = new HashSet<(int column, int row)>();

        public void SetData(double[,,,,] data) => Data = data;

        /// <summary>A new table of the given size holding the nominal values: positions, or 1 for power, 0 else.</summary>
        public void Create(int rows, int columns, int layers, int magnifications, double[] layersSelected, double[] magnificationsSelected, MeasurementType type)
        {
            Data = new double[3, magnifications, layers, rows, columns];
            LayersSelected = layersSelected;
            MagnificationsSelected = magnificationsSelected;
            MaskedCells.Clear();
            Type = type;
            Reset();
        }

        /// <summary>Sets every cell back to its nominal value.</summary>
        public void Reset()
        {
            for (int a = 0; a < Data.GetLength(0); a++)
                for (int m = 0; m < Magnifications; m++)
                    for (int l = 0; l < Layers; l++)
                        for (int r = 0; r < Rows; r++)
                            for (int c = 0; c < Columns; c++)
                                Data[a, m, l, r, c] = Nominal(a, r, c);
        }

        /// <summary>Takes the grid values [axis][row, column] of one magnification and layer.</summary>
        public void SetData(int magnification, int layer, double[][,] data)
        {
            for (int a = 0; a < Math.Min(data.Length, Data.GetLength(0)); a++)
                for (int r = 0; r < Rows; r++)
                    for (int c = 0; c < Columns; c++)
                        Data[a, magnification, layer, r, c] = data[a][r, c];
        }

        /// <summary>The values [axis][row, column] of the active magnification and layer.</summary>
        public double[][,] GetValues() => Enumerable.Range(0, Data.GetLength(0)).Select(a =>
        {
            var values = new double[Rows, Columns];
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    values[r, c] = Data[a, ActiveMagnification, ActiveLayer, r, c];
            return values;
        }).ToArray();

        /// <summary>All values; null where there is no measurement or the cell is masked.</summary>
        public double?[,,,,] GetValues3D() => Map((a, m, l, r, c, value) => value);

        public double?[,,,,] GetNullableErrors() => Map((a, m, l, r, c, value) => value - Nominal(a, r, c, true));

        /// <summary>The measured power relative to the wanted one.</summary>
        public double?[,,,,] GetNullablePowerErrors() => GetValues3D();

        /// <summary>The errors, 0 where there is no measurement.</summary>
        public double[,,,,] GetErrors()
        {
            var nullable = GetNullableErrors();
            var errors = new double[Data.GetLength(0), Magnifications, Layers, Rows, Columns];
            for (int a = 0; a < Data.GetLength(0); a++)
                for (int m = 0; m < Magnifications; m++)
                    for (int l = 0; l < Layers; l++)
                        for (int r = 0; r < Rows; r++)
                            for (int c = 0; c < Columns; c++)
                                errors[a, m, l, r, c] = nullable[a, m, l, r, c] ?? 0;
            return errors;
        }

        /// <summary>Error of a cell of the active magnification and layer, 0 where there is no measurement.</summary>
        public double GetErrorAt(int axis, int row, int column)
        {
            var value = Data[axis, ActiveMagnification, ActiveLayer, row, column];
            return double.IsNaN(value) || MaskedCells.Contains((column, row)) ? 0 : value - Nominal(axis, row, column, true);
        }

        /// <summary>Average and largest length (µm) of the X/Y errors measured.</summary>
        public void GetStatistics(out double average, out double maximum)
        {
            var errors = GetNullableErrors();
            var lengths = new List<double>();
            for (int m = 0; m < Magnifications; m++)
                for (int l = 0; l < Layers; l++)
                    for (int r = 0; r < Rows; r++)
                        for (int c = 0; c < Columns; c++)
                            if (errors[0, m, l, r, c].HasValue && errors[1, m, l, r, c].HasValue)
                                lengths.Add(Math.Sqrt(Math.Pow(errors[0, m, l, r, c].Value, 2) + Math.Pow(errors[1, m, l, r, c].Value, 2)));
            average = lengths.Any() ? lengths.Average() : 0;
            maximum = lengths.Any() ? lengths.Max() : 0;
        }

        /// <summary>
        /// Reads a list of measured values, one node per line in row order from the bottom left ("x y [z]", µm,
        /// separated by blanks, tabs or ';'), into the active magnification and layer of a rows × columns table.
        /// </summary>
        public void ImportList(string path, int rows, int columns)
        {
            if (rows != Rows || columns != Columns)
                Create(rows, columns, 1, 1, LayersSelected, MagnificationsSelected, Type);
            var lines = File.ReadAllLines(path).Where(n => n.Trim() != "" && !n.StartsWith("#")).ToList();
            for (int i = 0; i < Math.Min(lines.Count, rows * columns); i++)
            {
                var values = lines[i].Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int a = 0; a < Math.Min(values.Length, Data.GetLength(0)); a++)
                    Data[a, ActiveMagnification, ActiveLayer, i / columns, i % columns] = double.Parse(values[a], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Writes the table as text: its kind and size, the masked cells and one line of values per row.</summary>
        public void Save(string path)
        {
            var lines = new List<string>
            {
                "# Measurement table (marking host stand-in format)",
                "Type=" + Type,
                $"Size={Data.GetLength(0)} {Magnifications} {Layers} {Rows} {Columns}",
                "Masked=" + string.Join(" ", MaskedCells.Select(n => $"{n.column},{n.row}")),
            };
            for (int a = 0; a < Data.GetLength(0); a++)
                for (int m = 0; m < Magnifications; m++)
                    for (int l = 0; l < Layers; l++)
                        for (int r = 0; r < Rows; r++)
                            lines.Add(string.Join(" ", Enumerable.Range(0, Columns).Select(c => Data[a, m, l, r, c].ToString("R", CultureInfo.InvariantCulture))));
            File.WriteAllLines(path, lines);
        }

        /// <summary>Reads a table written by <see cref="Save"/>; keepTable keeps this table's kind.</summary>
        public void Load(string path, bool keepTable)
        {
            var lines = File.ReadAllLines(path);
            string Value(string key) => lines.First(n => n.StartsWith(key + "=")).Substring(key.Length + 1);
            var size = Value("Size").Split(' ').Select(int.Parse).ToArray();
            Data = new double[size[0], size[1], size[2], size[3], size[4]];
            var rows = lines.SkipWhile(n => !n.StartsWith("Masked=")).Skip(1).GetEnumerator();
            for (int a = 0; a < size[0]; a++)
                for (int m = 0; m < size[1]; m++)
                    for (int l = 0; l < size[2]; l++)
                        for (int r = 0; r < size[3]; r++)
                        {
                            rows.MoveNext();
                            var values = rows.Current.Split(' ');
                            for (int c = 0; c < size[4]; c++)
                                Data[a, m, l, r, c] = double.Parse(values[c], CultureInfo.InvariantCulture);
                        }
            MaskedCells.Clear();
            foreach (var cell in Value("Masked").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Split(',').Select(int.Parse).ToArray()))
                MaskedCells.Add((cell[0], cell[1]));
            ActiveLayer = ActiveMagnification = 0;
            if (!keepTable)
                Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), Value("Type"));
        }

        /// <summary>The nominal value of a cell: its position (X, Y of a position table), 1 for power, 0 else.</summary>
        private double Nominal(int axis, int row, int column, bool forError = false)
        {
            if (Type == MeasurementType.PowerCorrection)
                return forError ? 0 : 1;
            if (Type != MeasurementType.FieldCorrection || axis > 1)
                return 0;
            var (size, index, count) = axis == 0 ? (FieldParameter?.SubFieldSizeX ?? 0, column, Columns) : (FieldParameter?.SubFieldSizeY ?? 0, row, Rows);
            return count < 2 ? 0 : size * (index / (count - 1.0) - 0.5);
        }

        private double?[,,,,] Map(Func<int, int, int, int, int, double, double> value)
        {
            var result = new double?[Data.GetLength(0), Magnifications, Layers, Rows, Columns];
            for (int a = 0; a < Data.GetLength(0); a++)
                for (int m = 0; m < Magnifications; m++)
                    for (int l = 0; l < Layers; l++)
                        for (int r = 0; r < Rows; r++)
                            for (int c = 0; c < Columns; c++)
                                if (!double.IsNaN(Data[a, m, l, r, c]) && !MaskedCells.Contains((c, r)))
                                    result[a, m, l, r, c] = value(a, m, l, r, c, Data[a, m, l, r, c]);
            return result;
        }
    }
}
