/*
 * Keeps the two known calibration grid layouts and picks one from the JSON text of a scanned code.
 * The static constructor builds both grids, adds their fiducials and registers them under the
 * model names "Cal270" and "Cal320". Lookups then read that registry, so every caller gets the
 * same shared GridDefinition instances.
 */
using GlmSharp;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    public static class CalGridDefinitions
    {
        /// <summary>
        /// Shape of the JSON read from the code. Only Model takes part in the lookup; Ver and SN
        /// appear only in ToString.
        /// </summary>
        private class QrContent
        {
            public string Ver { get; set; }

            public string Model { get; set; }

            public string SN { get; set; }

            public override string ToString()
            {
                return "'" + Model + "': Version=" + Ver + ", SN=" + SN;
            }
        }

        /// <summary>
        /// Maps the model name read from the code to its grid. It is filled once, in the static
        /// constructor.
        /// </summary>
        private static readonly Dictionary<string, GridDefinition> _calGridByBarcode = new Dictionary<string, GridDefinition>();

        public static GridDefinition CalGrid270;
        public static GridDefinition CalGrid320;

        static CalGridDefinitions()
        {
            // 55 columns at a 5000 pitch span 54 × 5000 = 270000, so with Feature0 at -135000 the
            // last feature sits at +135000.
            CalGrid270 = new GridDefinition()
            {
                Label = "CalGrid270",
                CrossLength = 2000.0,
                CrossWidth = 150.0,
                Pitch = new dvec2(5000.0, 5000.0),
                Columns = 55,
                Rows = 55,
                FiducialDiameter = 2000.0,
                Feature0 = new dvec2(-135000.0, -135000.0),
            };

            // 65 columns at a 5000 pitch span 64 × 5000 = 320000, from -160000 to +160000.
            CalGrid320 = new GridDefinition()
            {
                Label = "CalGrid320",
                CrossLength = 2000.0,
                CrossWidth = 150.0,
                Pitch = new dvec2(5000.0, 5000.0),
                Columns = 65,
                Rows = 65,
                FiducialDiameter = 2000.0,
                Feature0 = new dvec2(-160000.0, -160000.0),
            };

            // Three fiducials, each half a pitch (2500) inside a corner feature. The (-,-) corner
            // gets none.
            CalGrid270.FiducialPositions.Add(new dvec2(132500.0, -132500.0));
            CalGrid270.FiducialPositions.Add(new dvec2(132500.0, 132500.0));
            CalGrid270.FiducialPositions.Add(new dvec2(-132500.0, 132500.0));

            CalGrid320.FiducialPositions.Add(new dvec2(157500.0, -157500.0));
            CalGrid320.FiducialPositions.Add(new dvec2(157500.0, 157500.0));
            CalGrid320.FiducialPositions.Add(new dvec2(-157500.0, 157500.0));

            _calGridByBarcode.Add("Cal270", CalGrid270);
            _calGridByBarcode.Add("Cal320", CalGrid320);
        }

        /// <summary>
        /// Returns the registry's live value collection holding both grids, not a copy.
        /// </summary>
        public static IEnumerable<GridDefinition> GetAvailableCalGrids()
        {
            return _calGridByBarcode.Values;
        }

        /// <summary>
        /// Deserializes qrcode as JSON and returns the registered grid for its Model; for example
        /// {"Model":"Cal320"} yields CalGrid320. Matching is exact and case-sensitive under the
        /// dictionary's default comparer. An unknown Model throws ArgumentException quoting the
        /// whole text.
        /// </summary>
        public static GridDefinition GetCalGridDefinition(string qrcode)
        {
            JsonSerializer jsonSerializer = new JsonSerializer();
            using (StringReader reader = new StringReader(qrcode))
            {
                QrContent qrContent = jsonSerializer.Deserialize(reader, typeof(QrContent)) as QrContent;
                if (!_calGridByBarcode.TryGetValue(qrContent.Model, out GridDefinition foundCalibrationGrid))
                {
                    throw new ArgumentException($"Unable to retrieve calibration grid definition: Unknown QR code {qrcode}");
                }

                return foundCalibrationGrid;
            }
        }
    }
}
