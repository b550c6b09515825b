using System.Linq;
using MultiPointEditor.Common;
using Newtonsoft.Json;
using OBNELIN.Marker.Corrections;
using Xunit;

namespace ScanfieldSuite.Tests
{
    /// <summary>
    /// The Multi Point Editor's own logic that runs without WPF (its windows do not load under Mono): the settings it
    /// stores and the measurement grid's model, joined to the correction tables as the main window joins them.
    /// </summary>
    public class MultiPointEditorTests
    {
        [Fact]
        public void SettingsKeepTheSubFieldOfEachFieldSize()
        {
            // As MainWindow.SaveConfiguration and LoadConfiguration write and read the settings file.
            var json = new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.None, ContractResolver = new FieldParameterJsonContractResolver() };
            var settings = new MultiPointEditorSettings { CreateBackup = true, DisplayUnits = DisplayUnits.Percent };
            settings.FieldParameters.Add(new FieldParameter { FieldSizeX = 100000, FieldSizeY = 80000, Rows = 65, UseSubField = true, IsCircularField = true, SubFieldSizeX = 50000, SubFieldSizeY = 40000, OffsetX = 1000 });

            var text = JsonConvert.SerializeObject(settings, Formatting.Indented, json);
            var loaded = JsonConvert.DeserializeObject<MultiPointEditorSettings>(text, json);

            // The grid and the derived values belong to the correction, not to the stored field.
            Assert.DoesNotContain("\"Rows\"", text);
            Assert.DoesNotContain("\"IsCustomField\"", text);
            Assert.True(loaded.CreateBackup);
            Assert.Equal(DisplayUnits.Percent, loaded.DisplayUnits);
            var field = loaded.FieldParameters.Single();
            Assert.Equal((100000.0, 80000.0, true, true, 50000.0, 40000.0, 1000.0),
                (field.FieldSizeX, field.FieldSizeY, field.UseSubField, field.IsCircularField, field.SubFieldSizeX, field.SubFieldSizeY, field.OffsetX));
        }

        [Fact]
        public void PositionTypedIntoTheMeasurementGridIsAppliedToItsNode()
        {
            // As MainWindow joins them: the grid shows the table's values in mm, row 0 at the top of the field; Apply
            // Errors writes the grid back into the table and applies the table's errors to the correction.
            var correction = FieldCorrection.Create(CorrectionType.Xml2D, 3, 3);
            var field = new FieldParameter();
            field.SetDefaultsFrom(correction);
            var table = new MeasurementTable { FieldParameter = field };
            table.Create(3, 3, 1, 1, null, null, MeasurementTable.MeasurementType.FieldCorrection);
            var grid = new FastMultiAxisDataGrid { DataScale = 0.001 };
            grid.SetData(field, table.GetValues());
            var before = Enumerable.Range(0, 9).Select(n => correction[0, n / 3, n % 3]).ToArray();

            Assert.Equal((field.FieldSizeX / 2 / 1000).ToString(), grid.GetCellText(0, 2));
            grid.SetCellText(0, 2, (field.FieldSizeX / 2 / 1000 + 0.01).ToString());
            table.SetData(0, 0, grid.GetData());
            correction.ApplyErrors(table.GetNullableErrors(), table.LayersSelected, table.MagnificationsSelected);

            // The top right node was measured 10 µm too far right: it is commanded 10 µm (in bits) less.
            Assert.Equal(before[8] - 10 * (1 << 20) / field.FieldSizeX, correction[0, 2, 2], 6);
            Assert.Equal(before.Take(8), Enumerable.Range(0, 8).Select(n => correction[0, n / 3, n % 3]));
        }
    }
}
