/*
 * Exercises the shared DatabaseAccess.Instance against a database file at a fresh temporary path.
 * Create or Open points the instance at that file, and Dispose deletes it. The tests cover version
 * 17 on creation, storing and loading jobs, plates, workflows, correction files, calibration
 * history and image providers, and deleting aborted jobs. They also cover the upgrade of version
 * 15 and 16 databases, whose older tables are built by hand through DatabaseSql.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GlmSharp;
using Newtonsoft.Json;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using Xunit;

namespace ScanfieldSuite.Tests.Calibration
{
    public class DatabaseAccessTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"calibration-{Guid.NewGuid()}.db");
        private static DatabaseAccess Database => DatabaseAccess.Instance;

        /// <summary>
        /// Only the main file is deleted here; the tests remove their .correction and .loaded files
        /// themselves.
        /// </summary>
        public void Dispose() => File.Delete(_path);

        private static WorkspaceSetup Workspace()
        {
            var workspace = new WorkspaceSetup { Name = "Workspace 1", Size = new dvec3(300e3, 300e3, 0), Offset = new dvec3(10e3, 0, 0) };
            var fieldTransform = new Transform2D();
            // A rotated field transform and nonzero offsets give the stored workspace setup
            // non-default values to round-trip.
            fieldTransform.Rotate(0.01);
            workspace.ScanControllers.Add(new ScanControllerSetup { Name = "SC1", FieldSize = new dvec3(320e3, 320e3, 0), Offset = new dvec3(10e3, 0, 0), FieldTransform = fieldTransform });
            return workspace;
        }

        [Fact]
        public void CreateAndOpenGiveAVersion17Database()
        {
            Database.Create(_path);
            Assert.Equal(17, Database.GetVersion());

            // A file of zero bytes is opened as a new database.
            File.Delete(_path);
            File.WriteAllBytes(_path, new byte[0]);
            Database.Open(_path);
            Assert.Equal(17, Database.GetVersion());
            // Opening the empty file also leaves pass criteria loadable, not just the version row.
            Assert.NotNull(Database.LoadPassCriteria());
        }

        [Fact]
        public void RecordsComeBackAsStored()
        {
            Database.Create(_path);
            var workspace = Workspace();
            // The quote in User checks that text containing an apostrophe is stored intact. The
            // status starts at Marking and is changed to Marked before loading.
            var job = new Job { CalID = "cal-1", User = "O'Neil", CreationDate = new DateTime(2026, 12, 13, 10, 20, 30), CalibrationType = "Large Field XY", WorkspaceSetup = workspace, Parameters = new LargeFieldXYSettings().ConvertToJSON(), Status = JobStatus.Marking };
            Database.InsertJob(job);
            Database.SetJobStatus(job.CalID, JobStatus.Marked);
            var designer = new LargeFieldXYDesigner(workspace, new LargeFieldXYSettings(), new MarkSettings());
            designer.Design();
            var plate = new Plate { PlateID = "plate-1", CalID = job.CalID, DesignParameters = designer.CalibrationPlates.First(), MarkSettings = new MarkSettings { MarkWidth = 42 } };
            Database.InsertPlate(plate);
            var markedOn = new DateTime(2026, 12, 13, 11, 0, 0);
            // The plate's CreationDate is not set on the plate. It is checked below to equal this
            // Mark workflow's date.
            Database.InsertWorkflow(job.CalID, Workflow.Mark, markedOn);
            var correctionPath = _path + ".correction";
            new OBNELIN.Marker.Corrections.FieldCorrection(new dvec3(320e3, 320e3, 0), 5, 5, 1, 1, 1, 1e6).Save(correctionPath);
            var hash = new OBNELIN.Marker.Corrections.Correction(correctionPath).GetHash();
            Database.InsertCorrectionFile(correctionPath, "Marking");
            // The history row links the Mark workflow, SC1 and the correction's hash. It comes
            // back with the source given to InsertCorrectionFile.
            Database.UpdateCalibrationHistory(Database.GetWorkflowID(job.CalID, Workflow.Mark), "SC1", hash);
            Database.InsertImageProvider(new TestImageProvider { Label = "Scanner 1", Hostname = "127.0.0.1" });

            var loadedJob = Database.LoadJob(job.CalID);
            Assert.Equal((job.User, job.CreationDate, job.CalibrationType, job.Parameters, JobStatus.Marked),
                (loadedJob.User, loadedJob.CreationDate, loadedJob.CalibrationType, loadedJob.Parameters, loadedJob.Status));
            // The workspace setups are compared through their JSON, with the GlmSharp converter
            // for the vectors, so every field counts.
            Assert.Equal(JsonConvert.SerializeObject(workspace, new GlmSharpJsonConverter()), JsonConvert.SerializeObject(loadedJob.WorkspaceSetup, new GlmSharpJsonConverter()));

            var loadedPlate = Database.LoadPlate(plate.PlateID);
            Assert.Equal(plate.DesignParameters.ConvertToJSON(), loadedPlate.DesignParameters.ConvertToJSON());
            Assert.Equal(LargeFieldXYPlateDesigner.GetIncludedPositions(plate.DesignParameters), LargeFieldXYPlateDesigner.GetIncludedPositions(loadedPlate.DesignParameters));
            Assert.Equal(42, loadedPlate.MarkSettings.MarkWidth);
            Assert.Equal(markedOn, loadedPlate.CreationDate);

            Database.LoadCorrectionFile(hash, _path + ".loaded");
            Assert.Equal(File.ReadAllBytes(correctionPath), File.ReadAllBytes(_path + ".loaded"));
            Assert.Equal(hash, Database.GetCorrectionHashUsedForMarking(job.CalID, "SC1"));
            var change = Database.GetCalibrationHistory("SC1").Single();
            Assert.Equal((job.CalID, "SC1", hash, "Marking"), (change.CalID, change.ScanControllerName, change.CorrectionFileHash, change.Source));

            // The provider comes back as the same type, with Label and Hostname restored through
            // SetConfig.
            var provider = Assert.IsType<TestImageProvider>(Database.LoadImageProviders().Single());
            Assert.Equal(("Scanner 1", "127.0.0.1"), (provider.Label, provider.Hostname));
            File.Delete(correctionPath);
            File.Delete(_path + ".loaded");
        }

        [Fact]
        public void DeletingAnAbortedJobDeletesItsPlatesAndWorkflow()
        {
            Database.Create(_path);
            Database.InsertJob(new Job { CalID = "cal-1", User = "user", CalibrationType = "Z Calibration", WorkspaceSetup = Workspace(), Parameters = "{}", Status = JobStatus.Aborted });
            Database.InsertPlate(new Plate { PlateID = "plate-1", CalID = "cal-1", DesignParameters = new CalibrationPlate(), MarkSettings = new MarkSettings() });
            Database.InsertWorkflow("cal-1", Workflow.Mark, DateTime.Now);

            Database.DeleteAbortedJobs();

            // A deleted job loads as null.
            Assert.Null(Database.LoadJob("cal-1"));
            Assert.Empty(Database.GetAssociatedPlateIDs("cal-1"));
            // With its workflow rows gone, GetWorkflowID throws.
            Assert.Throws<InvalidOperationException>(() => Database.GetWorkflowID("cal-1", Workflow.Mark));
        }

        /// <summary>Version 15 keeps the mark settings in Markings, one row per scan controller that marked a plate.</summary>
        [Theory]
        [InlineData(16)]
        [InlineData(15)]
        public void UpdateBringsAVersion15Or16DatabaseTo17AndKeepsItsRows(int version)
        {
            // The tables and rows of the version that the steps to 17 read.
            File.WriteAllBytes(_path, new byte[0]);
            // DatabaseSql builds the old schema directly, bypassing DatabaseAccess.Create, which
            // would make a version 17 layout.
            var older = new DatabaseSql();
            older.Open(_path);
            List<ColumnDefinition> Text(params string[] names) => names.Select(n => new ColumnDefinition(n, n == "File" ? ColumnType.Blob : ColumnType.Text, false)).ToList();
            older.CreateTable("Version", new List<ColumnDefinition> { new ColumnDefinition("Version", ColumnType.Integer, false) });
            older.Insert("Version", version);
            // Version 15 has plates holding only PlateID and CalID, plus a separate Jobs table.
            // Version 16 keeps DesignParameters and MarkSettings on Plates.
            if (version == 15)
            {
                older.CreateTable("Plates", Text("PlateID", "CalID"));
                older.Insert("Plates", "plate-1", "cal-1");
                older.CreateTable("Jobs", Text("CalID", "User", "CreationDate", "CalibrationType", "Parameters", "Status"));
            }
            else
            {
                older.CreateTable("Plates", Text("PlateID", "CalID", "DesignParameters", "MarkSettings"));
                older.Insert("Plates", "plate-1", "cal-1", null, "{}");
            }
            older.CreateTable("ScanControllers", Text("Label"));
            older.Insert("ScanControllers", "SC1");
            older.Insert("ScanControllers", "SC2");
            // IDs 1 and 2 match the ScanControllers rows in insertion order. The hash checks at
            // the end expect both SC1 and SC2 to map to hash-old.
            older.CreateTable("Markings", Text("PlateID", "ScanControllerID", "CorrectionFileHash", "FieldTransformation", "MarkSettings"));
            older.Insert("Markings", "plate-1", 1, "hash-old", "", "{}");
            older.Insert("Markings", "plate-1", 2, "hash-old", "", "{}");
            older.CreateTable("Workflow", Text("ScanControllerID", "PlateID", "Date", "User", "Workflow", "Details", "Status"));
            // The Mark row's date becomes the plate's CreationDate. The Apply row names hash-new,
            // which then shows up in SC1's history.
            older.Insert("Workflow", 1, "plate-1", "2026-01-02 03:04:05", "user", "Mark", "", "Success");
            older.Insert("Workflow", 1, "plate-1", "2026-01-03 03:04:05", "user", "Measure", "", "Success");
            older.Insert("Workflow", 1, "plate-1", "2026-01-04 03:04:05", "user", "Apply", "New correction: hash-new", "Success");
            older.CreateTable("CorrectionFiles", Text("File", "Hash", "CorrectionType", "CreationDate", "Source", "CreatedBy"));
            older.Insert("CorrectionFiles", new byte[] { 1, 2 }, "hash-old", "Field", "2026-01-01", "External", "user");
            older.Insert("CorrectionFiles", new byte[] { 3, 4 }, "hash-new", "Field", "2026-01-04", "Apply", "user");
            // The database is reopened through DatabaseAccess only after the old tables are
            // complete.
            Database.Open(_path);

            Database.UpdateDatabase(CancellationToken.None);

            Assert.Equal(17, Database.GetVersion());
            Assert.Equal(new[] { "plate-1" }, Database.GetAssociatedPlateIDs("cal-1"));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), Database.LoadPlate("plate-1").CreationDate);
            // No assertion is needed: this passes only if the Measure workflow row survives, since
            // GetWorkflowID throws otherwise.
            Database.GetWorkflowID("cal-1", Workflow.Measure);
            Assert.Equal("hash-old", Database.GetCorrectionHashUsedForMarking("cal-1", "SC1"));
            Assert.Equal("hash-old", Database.GetCorrectionHashUsedForMarking("cal-1", "SC2"));
            // Ordering by hash descending puts "hash-old" first, since 'o' sorts after 'n'.
            Assert.Equal(new[] { ("hash-old", "External"), ("hash-new", "Apply") },
                Database.GetCalibrationHistory("SC1").Select(n => (n.CorrectionFileHash, n.Source)).OrderByDescending(n => n.Item1));
            Database.LoadCorrectionFile("hash-new", _path + ".loaded");
            Assert.Equal(new byte[] { 3, 4 }, File.ReadAllBytes(_path + ".loaded"));
            File.Delete(_path + ".loaded");
        }

        /// <summary>
        /// An image provider as the database stores it: its configuration holds its label.
        /// </summary>
        public class TestImageProvider : IImageProvider
        {
            public string Label { get; set; }
            public string Hostname { get; set; }
            public void Init() { }
            public string GetConfig() => JsonConvert.SerializeObject(new { Label, Hostname });
            /// <summary>
            /// PopulateObject fills Label and Hostname from the stored JSON, which is how the
            /// database rebuilds the provider.
            /// </summary>
            public void SetConfig(string configuration) => JsonConvert.PopulateObject(configuration, this);
            public ImageContainer Acquire(AcquisitionConfig config) => throw new NotSupportedException();
        }
    }
}
