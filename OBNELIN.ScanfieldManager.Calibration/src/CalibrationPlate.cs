using GlmSharp;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Data.SqlTypes;

namespace OBNELIN.ScanfieldManager.Calibration
{


    /// <summary>
    /// Geometry is in workspace units (um): plate corners come from Offset and Size, grid positions
    /// from Feature0 and Pitch. Only the grid and QR/fiducial values go through the keyed store, so
    /// only they are written by ConvertToJSON.
    /// </summary>
    public class CalibrationPlate
    {

        /// <summary>
        /// Center offset between normal mark field space an the calibaration plate. Zero / default is the middle of the markfield.
        /// </summary>
        public dvec2 Offset { get; set; }

        /// <summary>
        /// The overall size of the plate. If not specified, it is set to be Infinitely big.
        /// </summary>
        public dvec2 Size { get; set; }

        /// <summary>
        /// The position of the QR code if here is one. Required to avoid placing markings on the QR code.
        /// </summary>

        public dvec2 QrCodePosition
        {
            // A key that was never set reads as default, so a new plate has QrCodeSize 0 and
            // HasQrCode false.
            get => GetValue<dvec2>(nameof(QrCodePosition));
            set => SetValue<dvec2>(nameof(QrCodePosition), value);
        }
        /// <summary>
        /// The size of the QRCode, 0 if there is none.
        /// </summary>
        public double QrCodeSize
        {
            get => GetValue<double>(nameof(QrCodeSize));
            set => SetValue<double>(nameof(QrCodeSize), value);
        }


        /// <summary>
        /// Tells if we have a Qr Code or not.
        /// </summary>
        public bool HasQrCode { get => QrCodeSize > 0; }

        /// <summary>
        /// The size of the feducial dots when they are marked. This is needed to avoid placing markings to close 
        /// to the fiducials. default = 2mm.
        /// </summary>

        public double FiducialDiameter
        {
            get => GetValue<double>(nameof(FiducialDiameter));
            set => SetValue<double>(nameof(FiducialDiameter), value);
        }

        /// <summary>
        /// XY positions of the fiducials.
        /// </summary>
        public dvec2[] FiducialPositions
        {
            get => GetValue<dvec2[]>(nameof(FiducialPositions));
            set => SetValue<dvec2[]>(nameof(FiducialPositions), value);
        }


        /// <summary>
        /// The number of rows and columns of the grid. Beginning at (0,0) to (Rows-1, Columns-1).
        /// </summary>
        public int Columns
        {
            // Columns and Rows read as 0 until set, so AllGridPositions is empty and FromGridIndex
            // divides by zero.
            get => GetValue<int>(nameof(Columns));
            set => SetValue<int>(nameof(Columns), value);
        }
        public int Rows
        {
            get => GetValue<int>(nameof(Rows));
            set => SetValue<int>(nameof(Rows), value);
        }


        /// <summary>
        /// The spacing in um between the features.
        /// </summary>
        public dvec2 Pitch
        {
            get => GetValue<dvec2>(nameof(Pitch));
            set => SetValue<dvec2>(nameof(Pitch), value);
        }


        /// <summary>
        /// The X and Y position of the start of the grid. This is needed because the grid may be offset
        /// from the centrum of the plate.
        /// </summary>
        public dvec2 Feature0
        {
            get => GetValue<dvec2>(nameof(Feature0));
            set => SetValue<dvec2>(nameof(Feature0), value);
        }



        /// <summary>
        /// The lower left plate corner in um.
        /// </summary>
        public dvec2 LeftBottom => Offset - 0.5 * Size;
        /// <summary>
        /// The top right plate corner in um.
        /// </summary>
        public dvec2 RightTop => Offset + 0.5 * Size;

        /// <summary>
        /// The lower left grid position.
        /// </summary>
        public dvec2 GridLeftBottom => ToPosition(0, 0);
        /// <summary>
        /// The top right grid position.
        /// </summary>
        public dvec2 GridRightTop => ToPosition(Columns - 1, Rows - 1);


        /// <summary>
        /// Returns the full grid position for every x/y combination.
        /// </summary>
        public IEnumerable<ivec2> AllGridPositions
        {
            get
            {
                for (int row = 0; row < Rows; ++row)
                    for (int column = 0; column < Columns; ++column)
                        yield return new ivec2(column, row);
            }
        }

        /// <summary>
        /// Generic data store. Each key defines a hierarchy using '/' as separator, 
        /// e.g. 'Group/Setting'. This makes grouping of settings easier. 
        /// Data is serialized to JSON and back.
        /// </summary>
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>
        /// Creates a default calibration plate.
        /// </summary>
        public CalibrationPlate()
        {
            // Fiducial values are stored under keys and therefore serialized; Offset and Size are
            // plain properties and are not.
            FiducialDiameter = 2000; // 2mm
            FiducialPositions = new dvec2[0];
            Offset = dvec2.Zero;
            // Infinite size makes Contains true for any finite rectangle and margin.
            Size = dvec2.PositiveInfinity;
        }

        /// <summary>
        /// Retrieves a value. Does not check if the type is what is expected!
        /// </summary>
        public T GetValue<T>(string path)
            => _data.TryGetValue(path, out var value) ? (T)value : default;

        /// <summary>
        /// Sets a value. Does not check if the values are the same type!
        /// </summary>
        public void SetValue<T>(string path, T value)
            => _data[path] = value;

        /// <summary>
        /// Converts workspace coordinates to grid position.
        /// </summary>
        public dvec2 ToGridPosition(dvec2 workspace)
            => (workspace - Feature0) / Pitch;

        /// <summary>
        /// Converts grid position to workspace coordinates.
        /// </summary>
        public dvec2 FromGridPosition(dvec2 gridPosition)
            => Feature0 + gridPosition * Pitch;


        /// <summary>
        /// Row-major index: with 5 columns, column 2 and row 3 give 2 + 3 * 5 = 17.
        /// </summary>
        public int ToGridIndex(int column, int row)
        {
            if (column < 0 || column >= Columns)
                throw new ArgumentOutOfRangeException(nameof(column), column, $"Must be within 0 and {Columns - 1}");
            if (row < 0 || row >= Rows)
                throw new ArgumentOutOfRangeException(nameof(row), row, $"Must be within 0 and {Rows - 1}");
            return column + row * Columns;
        }

        /// <summary>
        /// Inverse of ToGridIndex without range checks: index 17 with 5 columns gives row 3, column
        /// 2. A negative index yields a negative row and column.
        /// </summary>
        public void FromGridIndex(out int column, out int row, int index)
        {
            row = index / Columns;
            column = index - row * Columns;
        }

        /// <summary>
        /// Same result as FromGridPosition; a fractional grid position gives a point between
        /// features.
        /// </summary>
        public dvec2 ToPosition(dvec2 gridPosition)
            => Feature0 + gridPosition * Pitch;
        public dvec2 ToPosition(int column, int row)
            => new dvec2(Feature0.x + column * Pitch.x, Feature0.y + row * Pitch.y);

        public dvec2 ToPosition(int gridIndex)
        {
            FromGridIndex(out var column, out var row, gridIndex);
            return ToPosition(column: column, row: row);
        }

        /// <summary>
        /// Rounds to the nearest feature, so a point 0.6 pitch from Feature0 maps to index 1. The
        /// result may lie outside the grid and is not range checked.
        /// </summary>
        public void FromPosition(out int column, out int row, dvec2 position)
        {
            position -= Feature0;
            column = (int)Math.Round(position.x / Pitch.x);
            row = (int)Math.Round(position.y / Pitch.y);
        }

        /// <summary>
        /// Computes the vector between a position and the QRCode. 
        /// If the QR code is not intersection with the rectangle, 
        /// the distance to the vertex of the QRCode is provided, 
        /// otherwise the distance to the closest edge of the intersecting rectangle.
        /// </summary>
        public dvec2 ComputeVectorDistanceToQrCode(dvec2 position, dvec2 size)
        {
            // Per-axis gap between the rectangle and the square QR code. With QR size 10000 and
            // rectangle size 2000, a center distance of 7000 leaves 7000 - 6000 = 1000; overlap
            // clamps to 0.
            dvec2 distanceToQrCode = dvec2.Abs(position - QrCodePosition) - 0.5 * (QrCodeSize + size);
            return dvec2.Max(0, distanceToQrCode);
        }

        /// <summary>
        /// Computes the vector between a position and the closest fiducial dot. 
        /// If the dot is not intersecting with the rectangle, the distance to the vertex of the fiducial is provided, 
        /// otherwise the distance to the closest edge of the intersecting rectangle.
        /// </summary>
        public (int index, dvec2 vec) ComputeVectorDistanceToFiducials(dvec2 position, dvec2 size)
        {
            (int index, dvec2 vec) result = (-1, dvec2.MaxValue);
            // The nearest fiducial is chosen by center distance before the fiducial and rectangle
            // extents are subtracted.
            dvec2 actual;
            // Absolute distance from position to pad position. 
            // The distance between rectangle side and pad position is half the rectangle size so it has to be subtracted in the end.
            for (int i = 0; i < FiducialPositions.Length; ++i)
            {
                var fiduciallPosition = FiducialPositions[i];
                var distanceToPadPosition = dvec2.Abs(position - fiduciallPosition);
                if (distanceToPadPosition.LengthSqr < result.vec.LengthSqr)
                    result = (i, distanceToPadPosition);
            }
            // With no fiducials the index stays -1 and the vector stays at dvec2.MaxValue minus
            // the half extents, so callers must check the index.
            actual = dvec2.Max(0, result.vec - 0.5 * (FiducialDiameter + size));
            result = (result.index, actual);
            return result;
        }

        /// <summary>
        /// True if the given rectangle fits completely into the calibration area.
        /// </summary>
        public bool Contains(dvec2 position, dvec2 size, double margin)
            => Contains(position: position, size: size, margin: new dvec2(margin));

        public bool Contains(dvec2 position, dvec2 size, dvec2 margin)
        {
            dvec2 leftBottom = LeftBottom + margin;
            dvec2 rightTop = RightTop - margin;
            // Inclusive bounds: a rectangle touching the shrunk plate edge still counts as
            // contained.
            return dvec2.LesserThanEqual(leftBottom, position - 0.5 * size).All
                && dvec2.LesserThanEqual(position + 0.5 * size, rightTop).All;
        }

        private JsonSerializer CreateSerializer()
        {
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new GlmSharpJsonConverter());
            serializer.Converters.Add(new CalibrationPlateJsonConverter());
            return serializer;
        }

        private class SerializationItem
        {
            public string Path { get; set; }
            public string Value { get; set; }
            public Type Type { get; set; }
            public override string ToString() => $"{Path}: \"{Value}\", Type={Type}";
        }

        /// <summary>
        /// Serialized all config items.
        /// </summary>
        public void Serialize(JsonWriter writer, JsonSerializer serializer)
        {
            // Each value is serialized on its own with the same converters, so glm vectors inside
            // are written through GlmSharpJsonConverter.
            var converters = serializer.Converters.ToArray();

            // Serialize each item as a key-value-pair into JSON again with JSON.NET.
            var items = _data
                .Select(n => new SerializationItem
                {
                    Path = n.Key,
                    Type = n.Value.GetType(),
                    Value = JsonConvert.SerializeObject(n.Value, converters)
                })
                .ToList();

            serializer.Serialize(writer, items);
        }

        public string ConvertToJSON()
        {
            var stringBuilder = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new System.IO.StringWriter(stringBuilder)))
            {
                JsonSerializer serializer = CreateSerializer();
                serializer.Formatting = Formatting.Indented;
                Serialize(writer, serializer);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Deserializes all config items.
        /// </summary>
        public void Deserialize(JsonReader reader, JsonSerializer serializer)
        {
            var converters = serializer.Converters.ToArray();
            // Throws a NullReferenceException in the loop below if the JSON is the literal null.
            var items = serializer.Deserialize<SerializationItem[]>(reader);
            foreach (var item in items)
            {
                // Rejects types outside the plain-value rule before instantiating them, so JSON
                // cannot create arbitrary classes.
                if (item.Type == null || !IsStorableType(item.Type))
                    throw new JsonSerializationException($"Unsupported value type for '{item.Path}': {item.Type}");
                var value = JsonConvert.DeserializeObject(item.Value, item.Type, converters);
                // Later items with the same path overwrite earlier ones.
                _data[item.Path] = value;
            }
        }
        /// <summary>
        /// Plate settings are plain values: value types, strings, this program's own types (the designers
        /// store setups and position lists) and arrays, lists and dictionaries of these.
        /// </summary>
        private static bool IsStorableType(Type type)
        {
            // Nested and jagged arrays are unwrapped down to their element type.
            while (type.IsArray)
                type = type.GetElementType();
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                return type.GetGenericArguments().All(IsStorableType);
            return type.IsValueType || type == typeof(string) || type.Namespace?.StartsWith("OBNELIN.ScanfieldManager") == true;
        }

        public void LoadFromJSON(string json)
        {
            // Clearing first means keys missing from the JSON revert to default, rather than
            // keeping previous values. If deserialization throws, the plate is left partly loaded.
            _data.Clear();
            using (JsonReader reader = new JsonTextReader(new System.IO.StringReader(json)))
            {
                JsonSerializer serializer = CreateSerializer();
                Deserialize(reader, serializer);
            }
        }
    }

}
