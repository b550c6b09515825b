using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MultiPointEditor.Common;
using OBNELIN.Marker.Corrections;
using Xunit;

namespace ScanfieldSuite.Tests
{
    /// <summary>
    /// MainWindow's file handling that needs no WPF. The window itself cannot be built here, so it is made without its
    /// constructor and only the members the jobs use are set; its private methods are called as the commands call them.
    /// The window is held as object: xunit reads these members' signatures before the WPF resolver is installed.
    /// </summary>
    public class MainWindowFileTests
    {
        internal static object Call(object window, string method, params object[] args) =>
            typeof(MainWindow).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, args);

        internal static void Set(object window, string field, object value) =>
            typeof(MainWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, value);

        [Fact]
        public void FileFilterDecidesTheCorrectionTypeAndInternalFormatsNeedInternalMode()
        {
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            CorrectionType ToType(int filterIndex, string file) => (CorrectionType)Call(window, "ToCorrectionType", filterIndex, file);
            var types = new[] { CorrectionType.Xml2D, CorrectionType.Fc3, CorrectionType.Uhss16, CorrectionType.Uhss20, CorrectionType.Pc3, CorrectionType.Ctb, CorrectionType.Ct5, CorrectionType.Xml, CorrectionType.Ucf };
            // Save As preselects the filter of the current type (ToFilterIndex); saving with it keeps or converts the type.
            CorrectionType[] SavedAs() => types.Select(t => ToType((int)Call(window, "ToFilterIndex", t), "cal")).ToArray();

            // "All Files" goes by the extension; the internal formats open as the standard type.
            Assert.Equal(CorrectionType.Fc3, ToType(1, @"C:\cal\Head.FC3"));
            Assert.Equal(CorrectionType.Xml2D, ToType(1, "head.ctb"));
            Assert.Equal(types.Take(5).Concat(Enumerable.Repeat(CorrectionType.Xml2D, 4)).ToArray(), SavedAs());

            typeof(MainWindow).GetProperty("IsInternalMode").SetValue(window, true);
            Assert.Equal(CorrectionType.Ucf, ToType(1, "head.ucf"));
            Assert.Equal(types, SavedAs());
        }

        [Fact]
        public void SaveKeepsEachEarlierFileAsANumberedBackup()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mpe-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var backup = dir + "Backup" + Path.DirectorySeparatorChar;
            // The program saves straight only to a name with a backslash, and joins the backup name with one.
            var file = dir + @"\my_cal.gcd";
            Directory.CreateDirectory(dir);
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            Set(window, "_fieldCorrection", FieldCorrection.Create(CorrectionType.Xml2D, 3, 3));
            Set(window, "_settings", new MultiPointEditorSettings { CreateBackup = true, BackupPath = backup });
            Set(window, "_filename", file);

            for (var i = 0; i < 3; i++)
            {
                File.WriteAllText(file, "version " + i);
                // After the file is written, the window's title is updated, which needs WPF.
                WpfResolver.WhereWpfRuns(() => Call(window, "DoSaveCorrections", file));
                Assert.NotEqual("version " + i, File.ReadAllText(file));
            }

            // Where '\' is no directory separator (Mono on Linux), the backslashes stay in the names: they are trimmed.
            var backups = Directory.GetFiles(backup).ToDictionary(f => Path.GetFileName(f).TrimStart('\\'), File.ReadAllText);
            Assert.Equal(new[] { "my_cal.gcd", "my_cal_1.gcd", "my_cal_2.gcd" }, backups.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "version 0", "version 1", "version 2" }, new[] { "my_cal.gcd", "my_cal_1.gcd", "my_cal_2.gcd" }.Select(k => backups[k]));
            Directory.Delete(dir, true);
        }
    }
}
