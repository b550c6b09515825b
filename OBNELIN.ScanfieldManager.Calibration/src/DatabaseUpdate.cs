/*
 * Builds and upgrades the SQLite schema of the calibration store, using the table, row and column
 * helpers of the base class. The Create methods lay down each table in its newest shape, and four
 * of them also insert a single starting row. UpdateDatabase reads the stored number from the
 * Version table and raises it one step at a time until it reaches DatabaseVersion. Each switch
 * case turns version N into N+1, mostly by renaming a table to a temporary _Old name, creating the
 * new shape, copying or converting the rows and then dropping the old copy. All steps share one
 * transaction, which is committed only after the Version row is rewritten. GetWorkspaceID finds a
 * stored workspace setup by comparing its rows field by field, and BackupDatabase copies the open
 * database into a second file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SQLite;
using System.Threading;
using System.Data;
using GlmSharp;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Newtonsoft.Json;
using OBNELIN.Shared.Json;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Holds the table names, the newest schema and the migration steps for versions 1 to 16; the
    /// schema helpers and the open connection _dbConnection come from DatabaseSql.
    /// </summary>
    public class DatabaseUpdate : DatabaseSql
    {
        
        /// <summary>
        /// Target schema version. UpdateDatabase stops once the stored version reaches this value,
        /// so the switch below needs one case for every number from the oldest supported version up
        /// to one below it, which here is 1 to 16.
        /// </summary>
        protected const int _databaseVersion = 17;

        /// <summary>
        /// Serves as both the table name and the name of its only column, so the version query
        /// reads SELECT Version FROM Version.
        /// </summary>
        protected const string _version = "Version";
        protected const string _jobs = "Jobs";
        protected const string _plates = "Plates";
        protected const string _workspaceSetups = "WorkspaceSetups";
        protected const string _scanControllerSetups = "ScanControllerSetups";
        protected const string _calibrationHistory = "CalibrationHistory";
        protected const string _markings = "Markings";
        /// <summary>
        /// Also names a text column of the Workflow table, which the create lists and the migration
        /// queries reach through this constant.
        /// </summary>
        protected const string _workflow = "Workflow";
        protected const string _scanControllers = "ScanControllers";
        protected const string _imageProviders = "ImageProviders";
        protected const string _deviceCalibrations = "DeviceCalibrations";
        protected const string _correctionFiles = "CorrectionFiles";
        protected const string _workspaceConfigurations = "WorkspaceConfigurations";
        protected const string _devices = "Devices";
        protected const string _passCriteria = "PassCriteria";

        /// <summary>
        /// Public read of the target version, which UpdateDatabase compares against the stored one
        /// on every loop pass.
        /// </summary>
        public static int DatabaseVersion => _databaseVersion;
        /// <summary>
        /// Creates the Version table with one integer column and inserts a single row holding the
        /// given version; GetVersion reads the first row of this table.
        /// </summary>
        protected void CreateAndInitializeTableVersion(int version)
        {
            // Create Version table
            CreateTable(_version, new List<ColumnDefinition>
                {
                    new ColumnDefinition(_version, ColumnType.Integer, false)
                }
            );
            // Insert new version
            Insert(_version, version);
        }
        /// <summary>
        /// Creates Jobs in the shape that case 15 of UpdateDatabase builds: CreationDate is text,
        /// and WorkspaceID points at a WorkspaceSetups row.
        /// </summary>
        protected void CreateTableJobs()
        {
            // Create Jobs table
            CreateTable(_jobs, new List<ColumnDefinition>
            {
                /// A job is uniquely defined by its calibration ID. 
                /// In principle a new job is defined by a new calibration ID, it is used by the analyzer to group the plates that concern the same
                /// calibration job.
                new ColumnDefinition("CalID",ColumnType.Text, true),

                new ColumnDefinition("User", ColumnType.Text, false),

                new ColumnDefinition("CreationDate", ColumnType.Text, false),

                /// Calibration type defines an overall job.
                new ColumnDefinition("CalibrationType", ColumnType.Text, false),

                /// The ID of the workspace setup used for the calibration. Set to null if unknown.
                new ColumnDefinition("WorkspaceID", ColumnType.Integer, false),

                /// The json of a CalibrationJob that contains only the calibration parameters (labels added, points, etc...), and only to the extent that they are known
                /// at this point. In principle optional and other fields can be kept empty (and are to be defined when analyzing the measurement).
                new ColumnDefinition("Parameters", ColumnType.Text, false),

                /// The status of a job.
                new ColumnDefinition("Status", ColumnType.Text, false)
            }
            );
        }
        /// <summary>
        /// Creates Plates in the shape that case 15 builds, with the mark settings stored per
        /// plate; case 1 removes those settings from the job Parameters.
        /// </summary>
        protected void CreateTablePlates()
        {
            // Create Plates table
            CreateTable(_plates, new List<ColumnDefinition>
            {
                    /// A plate is uniquely defined by its serial number which is used as a key to retreive the information about the plate.
                    /// It might be an empty string, if a user haven't provided the information about the plate.
                    new ColumnDefinition("PlateID",ColumnType.Text, true),

                    /// Label used to uniquely identify a collection of calibration plates.
                    new ColumnDefinition("CalID",ColumnType.Text, false),

                    /// All parameters about the plate's design.
                    /// Merged to this table based on the fact that every plate have a single design.
                    new ColumnDefinition("DesignParameters",ColumnType.Text, false),

                    /// Mark settings used for marking the plate.
                    new ColumnDefinition("MarkSettings", ColumnType.Text, false)
            }
            );
        }
        /// <summary>
        /// Size and Offset hold dvec3 values as JSON text from SerializeDvec3, and GetWorkspaceID
        /// matches them by exact string, so rows need to be written with the same converter to be
        /// found.
        /// </summary>
        protected void CreateTableWorkspaceSetups()
        {
            // Create WorkspaceSetups table
            CreateTable(_workspaceSetups, new List<ColumnDefinition>
            {
                new ColumnDefinition("Name", ColumnType.Text, false),

                new ColumnDefinition("MultiHeadMode", ColumnType.Text, false),

                new ColumnDefinition("Size", ColumnType.Text, false),

                new ColumnDefinition("Offset", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Holds one row per scan controller of a workspace setup: WorkspaceID points at a
        /// WorkspaceSetups row and ScanControllerID at a ScanControllers row, which is the path
        /// GetWorkspaceID follows from a workspace to its controllers.
        /// </summary>
        protected void CreateTableScanControllerSetups()
        {
            // Create ScanControllerSetups table
            CreateTable(_scanControllerSetups, new List<ColumnDefinition>
            {
                new ColumnDefinition("WorkspaceID", ColumnType.Integer, false),

                new ColumnDefinition("ScanControllerID", ColumnType.Integer, false),

                new ColumnDefinition("FieldSize", ColumnType.Text, false),

                new ColumnDefinition("Offset", ColumnType.Text, false),

                new ColumnDefinition("FieldTransform", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Links a Workflow row to a scan controller and a correction file hash; case 16 fills it
        /// from the successful Mark and Apply steps.
        /// </summary>
        protected void CreateTableCalibrationHistory()
        {
            // Create CalibrationHistory table
            CreateTable(_calibrationHistory, new List<ColumnDefinition>
            {
                new ColumnDefinition("WorkflowID", ColumnType.Integer, false),

                new ColumnDefinition("ScanControllerID", ColumnType.Integer, false),

                new ColumnDefinition("CorrectionFileHash", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Creates Workflow keyed by CalID with a text Date, the shape that case 16 rebuilds, where
        /// one row stands for one step of a job rather than one row per plate and controller.
        /// </summary>
        protected void CreateTableWorkflow()
        {
            // Create Workflow table
            CreateTable(_workflow, new List<ColumnDefinition>
            {
                /// The calibration ID is used as a link to the job - which has some common calibration parameters 
                /// and also defines what plate the analysis relates to.
                new ColumnDefinition("CalID",ColumnType.Text, false),

                new ColumnDefinition("Date", ColumnType.Text, false),

                new ColumnDefinition("User", ColumnType.Text, false),

                new ColumnDefinition(_workflow, ColumnType.Text, false),

                new ColumnDefinition("Details", ColumnType.Text, false),

                new ColumnDefinition("Status", ColumnType.Text, false)
            }
            );
        }
        /// <summary>
        /// Label is the only data column; the row ID is the value that ScanControllerSetups and
        /// CalibrationHistory store as ScanControllerID.
        /// </summary>
        protected void CreateTableScanControllers()
        {
            // Create ScanControllers table
            CreateTable(_scanControllers, new List<ColumnDefinition>
            {
                new ColumnDefinition("Label", ColumnType.Text, true)
            });
        }
        /// <summary>
        /// Type holds a stored type name, which cases 10 and 13 rewrite; Label and Configuration
        /// are carried over as they are.
        /// </summary>
        protected void CreateTableImageProviders()
        {
            // Create ImageProviders table
            CreateTable(_imageProviders, new List<ColumnDefinition>
            {
                new ColumnDefinition("Label", ColumnType.Text, true),

                new ColumnDefinition("Type", ColumnType.Text, false),

                new ColumnDefinition("Configuration", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Holds one device calibration text per image provider label, with the same columns that
        /// cases 3, 4 and 5 create when the table is absent.
        /// </summary>
        protected void CreateTableDeviceCalibrations()
        {
            CreateTable(_deviceCalibrations, new List<ColumnDefinition>
            {
                new ColumnDefinition("ImageProvider", ColumnType.Text, true),

                new ColumnDefinition("DeviceCalibration", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Stores each correction file as a blob next to its hash; CalibrationHistory refers to a
        /// file through that Hash text, not through the row ID.
        /// </summary>
        protected void CreateTableCorrectionFiles()
        {
            // Create TableCorrectionFiles table
            CreateTable(_correctionFiles, new List<ColumnDefinition>
            {
                new ColumnDefinition("File", ColumnType.Blob, false),

                new ColumnDefinition("Hash", ColumnType.Text, true),

                new ColumnDefinition("CorrectionType", ColumnType.Text, false),

                new ColumnDefinition("Source", ColumnType.Text, false)
            });
        }
        /// <summary>
        /// Creates WorkspaceConfigurations and seeds it with one row holding an empty JSON array,
        /// the same seed that case 3 writes before it restores the saved value.
        /// </summary>
        protected void CreateAndInitializeTableWorkspaceConfigurations()
        {
            // Create WorkspaceConfigurations table
            CreateTable(_workspaceConfigurations, new List<ColumnDefinition>{new ColumnDefinition("Configuration", ColumnType.Text, false)});

            // Insert new version
            Insert(_workspaceConfigurations, "[]");
        }
        /// <summary>
        /// Creates Devices with one Configuration column and seeds it with a single empty JSON
        /// array row.
        /// </summary>
        protected void CreateAndInitializeTableDevices()
        {
            // Create Devices table
            CreateTable(_devices, new List<ColumnDefinition> {new ColumnDefinition("Configuration", ColumnType.Text, false)});

            // Insert new version
            Insert(_devices, "[]");
        }
        /// <summary>
        /// Seeds PassCriteria with one row holding a default PassCriteria instance serialized by
        /// Newtonsoft.Json, the same seed that case 6 writes.
        /// </summary>
        protected void CreateAndInitializeTablePassCriteria()
        {
            // Create DevicePassCriteria table
            CreateTable(_passCriteria, new List<ColumnDefinition> { new ColumnDefinition(_passCriteria, ColumnType.Text, false) });

            // Insert new values
            Insert(_passCriteria, Newtonsoft.Json.JsonConvert.SerializeObject(new PassCriteria()));
        }

        /// <summary>
        /// Dapper's QueryFirst returns the first row and throws when there is none, so a database
        /// without a Version row fails here rather than reading as version zero.
        /// </summary>
        public int GetVersion()
        {
            return _dbConnection.QueryFirst<int>($"SELECT {_version} FROM {_version}");
        }

        /// <summary>
        /// Returns the ID of the stored workspace setup that equals the given one, or null. Name,
        /// mode, size and offset narrow the candidates in SQL. Each candidate must then hold as
        /// many ScanControllerSetups rows as the setup has controllers, and the i-th row returned
        /// must match the i-th controller on name, field size, offset and serialized field
        /// transform. The first candidate that passes every check wins.
        /// </summary>
        internal int? GetWorkspaceID(WorkspaceSetup workspaceSetup)
        {
            // Quotes in Name are doubled so the value fits inside a SQL literal. Size and Offset
            // are compared as the JSON strings that SerializeDvec3 makes, so a stored size only
            // matches text written by the same converter.
            var ids = Select<int>( _workspaceSetups,
                $"WHERE Name = '{workspaceSetup.Name?.Replace("'", "''")}' AND MultiHeadMode = '{workspaceSetup.MultiHeadMode}' " +
                $"AND Size = '{SerializeDvec3(workspaceSetup.Size)}' AND Offset ='{ SerializeDvec3(workspaceSetup.Offset)}'",
                "ID").ToArray();
            
            // No row with these four values means no stored setup matches, so the controller
            // checks are skipped.
            if (ids.Length == 0)
                return null;

            // Stays null unless some candidate passes all controller checks.
            int? id = null;

            foreach (var workspaceID in ids)
            {
                // These are the IDs of this workspace's controller rows, paired by position with
                // workspaceSetup.ScanControllers below. The query has no ORDER BY, so the pairing
                // depends on the order in which the rows come back.
                var scanControllerIDs = Select<int>(_scanControllerSetups, $"WHERE WorkspaceID = '{workspaceID}'", "ID" ).ToArray();

                // A count mismatch, for example two stored rows against three controllers, rules
                // the candidate out before any per-controller query runs.
                if (scanControllerIDs.Length != workspaceSetup.ScanControllers.Count)
                    continue;

                var matchesSetup = true
                ;
                for (int i = 0; i < scanControllerIDs.Length; i++)
                {
                    var scanControllerID = scanControllerIDs[i];

                    // Despite the name scanControllerLabel, this is the ScanControllerID of the
                    // row, used next as the ScanControllers row ID to fetch the actual label.
                    var scanControllerLabel = Select<int>(_scanControllerSetups, $"WHERE WorkspaceID = '{workspaceID}' AND ID = '{scanControllerID}'", "ScanControllerID").SingleOrDefault();

                    var scanControllerName = Select<string>(_scanControllers, $"WHERE ID = '{scanControllerLabel}'", "Label").SingleOrDefault();

                    // Each lookup reads one column of the same ScanControllerSetups row with its
                    // own query.
                    var fieldSize = DeserializeDvec3(Select<string>(_scanControllerSetups, $"WHERE ID = '{scanControllerID}'", "FieldSize").SingleOrDefault());

                    var offset = DeserializeDvec3(Select<string>(_scanControllerSetups, $"WHERE ID = '{scanControllerID}'", "Offset").SingleOrDefault());

                    var fieldTransform = Select<string>(_scanControllerSetups, $"WHERE ID = '{scanControllerID}'", "FieldTransform").SingleOrDefault();

                    var scanScontroller = workspaceSetup.ScanControllers[i];

                    // Any differing field ends the inner loop. FieldTransform is compared as
                    // Newtonsoft.Json text against the stored text, so both sides must serialize
                    // identically.
                    if (scanScontroller.Name != scanControllerName || scanScontroller.FieldSize != fieldSize 
                        || scanScontroller.Offset != offset || JsonConvert.SerializeObject(scanScontroller.FieldTransform) != fieldTransform)
                    { 
                        matchesSetup = false;
                        break;
                    }
                }

                // Only a candidate whose every controller matched is returned; otherwise the
                // search moves on to the next ID with the same name, mode, size and offset.
                if (matchesSetup)
                {
                    id = workspaceID;
                    break;
                }
            }

            return id;
        }
        /// <summary>
        /// Copies the open database into the file at backupPath through SQLite's online backup; the
        /// interpolated Version={3} produces Version=3 in the connection string.
        /// </summary>
        public void BackupDatabase(string backupPath)
        {
            var backupConnectionString = $"Data Source={backupPath};Version={3}";
            using (var backupConnection = new SQLiteConnection(backupConnectionString))
            { 
                backupConnection.Open();
                // Copies from the main schema of the open connection into the main schema of the
                // backup file; a page count of -1 copies all pages in a single step.
                _dbConnection.BackupDatabase(backupConnection, "main", "main", -1, null, -1);
            }
        }
        /// <summary>
        /// Turns a dvec3 into JSON text with GlmSharpJsonConverter; the exact text matters because
        /// GetWorkspaceID compares the stored Size and Offset by string.
        /// </summary>
        protected static string SerializeDvec3(dvec3 value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value, new GlmSharpJsonConverter());
        }

        /// <summary>
        /// Inverse of SerializeDvec3, used to read FieldSize and Offset back from
        /// ScanControllerSetups.
        /// </summary>
        protected static dvec3 DeserializeDvec3(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<dvec3>(value, new GlmSharpJsonConverter());
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, so a'b
        /// becomes a''b. Null stays null and then interpolates as an empty string, so the condition
        /// compares against '' rather than NULL.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Raises the stored schema to DatabaseVersion inside one transaction. Each loop pass runs
        /// the case for the current number, which turns version N into N+1, so a database at
        /// version 12 runs cases 12, 13, 14, 15 and 16 in order. The Version row is written and the
        /// transaction committed only after the last step. A stored version below 1 or above
        /// DatabaseVersion, a failing step or a cancellation throws before Commit is reached.
        /// </summary>
        public void UpdateDatabase(CancellationToken cancellationToken)
        {
            // Every step below shares this transaction, and Commit is reached only when all of
            // them have run.
            using var transaction = BeginTransaction();
            
            // The stop test is != rather than <, so a stored version above DatabaseVersion is not
            // skipped; it goes straight to the default case and throws. A database that is already
            // at DatabaseVersion runs no step at all.
            for (int version = GetVersion(); version != DatabaseVersion; version += 1)
            {
                switch (version)
                {
                    // Case 1 moves the mark settings out of each job's Parameters JSON into a new
                    // MarkSettings column on every plate of that job, then strips them from the
                    // job. The copy has to run first, because the strip step overwrites
                    // Parameters.
                    case 1:
                        // Store all calibration parameters in the table of plates
                        AddColumn(_plates, new ColumnDefinition ("MarkSettings", ColumnType.Text, false));
                        // Distinct is used because several plates share one CalID, so each job's
                        // Parameters are parsed once and then written to all of its plates.
                        var calIDs = Select<string>(_plates, "", "CalID").Distinct();
                        foreach (var calID in calIDs)
                        {
                            // Single throws when a plate's CalID has no Jobs row or has several,
                            // which aborts the whole update.
                            string jobParameters = Select<string>(_jobs, $"WHERE CalID = '{EscapeSqlText(calID)}'", "Parameters").Single();
                            var markSettings = new MarkSettings();
                            // MarkSettings reads its values from the full job Parameters text, and
                            // ConvertToJSON below writes them back as the settings' own JSON.
                            markSettings.LoadFromJSON(jobParameters);
                            var plateIDs = Select<string>(_plates, $"WHERE CalID = '{EscapeSqlText(calID)}'", "PlateID");
                            foreach (var plateID in plateIDs)
                                Update(_plates, "MarkSettings", markSettings.ConvertToJSON(), $"WHERE PlateID = '{EscapeSqlText(plateID)}'");
                        }

                        // Remove mark parameters to the table of jobs
                        calIDs = Select<string>(_jobs, "", "CalID");
                        // This second pass covers every job, including jobs that have no plates.
                        foreach (var calID in calIDs)
                        {
                            var jobParameters = Select<string>(_jobs, $"WHERE CalID = '{EscapeSqlText(calID)}'", "Parameters").Single();
                            var jobParamsToken = JObject.Parse(jobParameters);
                            // Every public property name of MarkSettings is removed as a top-level
                            // key of the job JSON; matching is by exact name, so a key spelled
                            // differently from the property stays in place.
                            var propertyNames = typeof(MarkSettings).GetProperties().Select(p => p.Name);
                            foreach (var propertyName in propertyNames)
                                jobParamsToken.Remove(propertyName);
                            // The job keeps all keys except the removed ones, written back as
                            // indented JSON by JObject.ToString.
                            Update(_jobs, "Parameters", jobParamsToken.ToString(), $"WHERE CalID = '{EscapeSqlText(calID)}'");
                        }
                        break;

                    // Case 2 adds Status to Jobs, sets every job to Marking and then sets to
                    // Marked each job whose CalID appears in Plates.
                    case 2:
                        // Add a flag indicating whether a job is marked
                        AddColumn(_jobs, new ColumnDefinition("Status", ColumnType.Text, false));
                        // The update is passed an empty condition so the default reaches all jobs
                        // before the marked ones are overwritten; running the two updates in the
                        // other order would leave every job at Marking.
                        Update(_jobs, "Status", JobStatus.Marking.ToString(), "");

                        // Update this flag for the jobs that have been already marked
                        var markedCalIDs = Select<string>(_plates, "", "CalID").Distinct();
                        foreach (var calID in markedCalIDs)
                            Update(_jobs, "Status", JobStatus.Marked.ToString(), $"WHERE CalID = '{EscapeSqlText(calID)}'");
                        break;

                    // Case 3 adds DeviceCalibrations and rebuilds Devices and
                    // WorkspaceConfigurations so that each keeps a single row. The newest Devices
                    // configuration and the first WorkspaceConfigurations value are saved, both
                    // tables are dropped and recreated with a "[]" row, and the saved texts are
                    // written over that row.
                    case 3:
                        CreateTable(_deviceCalibrations, new List<ColumnDefinition> {
                            new ColumnDefinition("ImageProvider", ColumnType.Text, true),
                            new ColumnDefinition("DeviceCalibration", ColumnType.Text, false)
                        });

                        // ORDER BY ID DESC LIMIT 1 picks the row with the highest ID, so of rows
                        // 1, 2 and 3 only row 3's configuration survives; FirstOrDefault gives
                        // null for an empty table.
                        var storedDeviceConfig   = Select<string>(_devices, "ORDER BY ID DESC LIMIT 1", "Configuration").FirstOrDefault();
                        var storedWorkspaceConfig = Select<string>(_workspaceConfigurations, "", "Configuration").FirstOrDefault();
                        // Both values were read into memory above, so dropping the tables here
                        // loses only the rows that were not saved.
                        DropTable(_devices);
                        DropTable(_workspaceConfigurations);
                        CreateTable(_workspaceConfigurations, new List<ColumnDefinition> {new ColumnDefinition("Configuration", ColumnType.Text, false)});
                        CreateTable(_devices, new List<ColumnDefinition> {new ColumnDefinition("Configuration", ColumnType.Text, false)});
                        // The seed rows have to exist before the Update calls below, which change
                        // existing rows rather than add new ones.
                        Insert(_workspaceConfigurations, "[]");
                        Insert(_devices, "[]");
                        Update(_devices, "Configuration", storedDeviceConfig, "");
                        Update(_workspaceConfigurations, "Configuration", storedWorkspaceConfig, "");

                        if (!ExistsTable(_deviceCalibrations))
                        {
                            CreateTable(_deviceCalibrations, new List<ColumnDefinition> {
                                    new ColumnDefinition("ImageProvider", ColumnType.Text, true),
                                    new ColumnDefinition("DeviceCalibration", ColumnType.Text, false)
                            });
                        }
                        break;


                    // Case 4 rebuilds Workflow with an integer Date, converting each text date
                    // into the 64-bit value of DateTime.ToBinary; case 14 reverses this with
                    // DateTime.FromBinary.
                    case 4:
                        var oldWorkflowTable = $"{_workflow}_Old";
                        // Renaming keeps the old rows readable under Workflow_Old while the new
                        // table takes the original name.
                        RenameTable(_workflow, oldWorkflowTable);
                        CreateTable(_workflow, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("CalID",ColumnType.Text, false),

                            new ColumnDefinition("Date", ColumnType.Integer, false),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition(_workflow, ColumnType.Text, false),

                            new ColumnDefinition("Details", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        }
                        );

                        // WorkflowRecordV5 has no Date member, so the text date of each record is
                        // read with a separate query by ID.
                        var workflowRecordsV4to5 = _dbConnection.Query<WorkflowRecordV5>($"SELECT * FROM {oldWorkflowTable}").ToArray();
                        foreach (var workflowRecord in workflowRecordsV4to5)
                        {
                            var dateString = _dbConnection.Query<string>($"SELECT {"Date"} FROM {oldWorkflowTable} WHERE ID={workflowRecord.ID}").Single();
                            // The parsed time is marked Local before ToBinary, so the stored
                            // number carries the kind that FromBinary restores in case 14.
                            // DateTime.Parse follows the current culture and throws on text it
                            // cannot read, which aborts the update.
                            var date = DateTime.SpecifyKind(DateTime.Parse(dateString), DateTimeKind.Local);
                            // The first value written is the old ID, so each record keeps its ID
                            // across the rebuild. Text values go through quote doubling, and the
                            // binary date is written as a quoted number.
                            _dbConnection.Execute($"INSERT INTO {_workflow} VALUES (" +
                                $"'{workflowRecord.ID}', " +
                                $"'{EscapeSqlText(workflowRecord.CalID)}', " +
                                $"'{date.ToBinary()}', " +
                                $"'{workflowRecord.User?.Replace("'", "''")}', " +
                                $"'{EscapeSqlText(workflowRecord.Workflow)}', " +
                                $"'{EscapeSqlText(workflowRecord.Details)}', '{EscapeSqlText(workflowRecord.Status)}'" +
                                $")");
                        }
                        // Dropped only after every record has been copied, since the loop reads
                        // dates from this table by ID.
                        DropTable(oldWorkflowTable);

                        // Add device calibrations table, which did not exist in version 4
                        if (!ExistsTable(_deviceCalibrations))
                        {
                            CreateTable(_deviceCalibrations, new List<ColumnDefinition> {
                                    new ColumnDefinition("ImageProvider", ColumnType.Text, true),
                                    new ColumnDefinition("DeviceCalibration", ColumnType.Text, false)
                            });
                        }
                        break;

                    // Case 5 switches Workflow from CalID to PlateID. Each record takes the first
                    // plate found for its CalID, and a record whose job has no plate is not
                    // copied, so it is gone once the old table is dropped.
                    case 5:
                        var oldWorkflowTableV5 = $"{_workflow}_Old";
                        RenameTable(_workflow, oldWorkflowTableV5);
                        CreateTable(_workflow, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("PlateID",ColumnType.Text, false),

                            new ColumnDefinition("Date", ColumnType.Integer, false),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition(_workflow, ColumnType.Text, false),

                            new ColumnDefinition("Details", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        }
                        );

                        var workflowRecords = _dbConnection.Query<WorkflowRecordV5>($"SELECT * FROM {oldWorkflowTableV5}").ToArray();
                        foreach (var workflowRecord in workflowRecords)
                        {
                            // If a job has plates P1 and P2, its records attach to whichever plate
                            // comes back first; null means the job has no plate.
                            var plateID = Select<string>(_plates, $"WHERE CalID = '{EscapeSqlText(workflowRecord.CalID)}'", "PlateID").FirstOrDefault();
                            if (plateID != null)
                            {
                                // Date is already the integer written by case 4, so it is read
                                // back as a long and inserted unchanged.
                                var date = _dbConnection.Query<long>($"SELECT {"Date"} FROM {oldWorkflowTableV5} WHERE ID={workflowRecord.ID}").Single();
                                _dbConnection.Execute($"INSERT INTO {_workflow} VALUES (" +
                                    $"'{workflowRecord.ID}', " +
                                    $"'{EscapeSqlText(plateID)}', " +
                                    $"'{date}', " +
                                    $"'{workflowRecord.User?.Replace("'", "''")}', " +
                                    $"'{EscapeSqlText(workflowRecord.Workflow)}', " +
                                    $"'{EscapeSqlText(workflowRecord.Details)}', '{EscapeSqlText(workflowRecord.Status)}'" +
                                    $")");
                            }
                        }
                        DropTable(oldWorkflowTableV5);

                        // Add device calibrations table, which did not exist in version 4
                        if (!ExistsTable(_deviceCalibrations))
                        {
                            CreateTable(_deviceCalibrations, new List<ColumnDefinition> {
                                    new ColumnDefinition("ImageProvider", ColumnType.Text, true),
                                    new ColumnDefinition("DeviceCalibration", ColumnType.Text, false)
                            });
                        }

                        break;


                    // Case 6 adds PassCriteria with one default row, matching
                    // CreateAndInitializeTablePassCriteria.
                    case 6:
                        CreateTable(_passCriteria, new List<ColumnDefinition> { new ColumnDefinition(_passCriteria, ColumnType.Text, false) });
                        Insert(_passCriteria, Newtonsoft.Json.JsonConvert.SerializeObject(new PassCriteria()));               
                        break;

                    // Case 7 splits the per-marking data out of Plates: every plate row becomes a
                    // Markings row carrying its controller name, correction hash, field
                    // transformation and mark settings. Plates is then rebuilt with only PlateID
                    // and CalID. The copy into Markings must run before the rename, because it
                    // reads those columns from Plates.
                    case 7:
                        CreateTable(_markings, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("PlateID",ColumnType.Text, false),

                            new ColumnDefinition("ScanControllerName", ColumnType.Text, false),

                            new ColumnDefinition("CorrectionFileHash", ColumnType.Text, false),

                            new ColumnDefinition("FieldTransformation", ColumnType.Text, false),

                            new ColumnDefinition("MarkSettings", ColumnType.Text, false)
                        });

                        _dbConnection.Execute( $"INSERT INTO {_markings}(PlateID, ScanControllerName, CorrectionFileHash, FieldTransformation, MarkSettings)" 
                            + $"SELECT PlateID, ScanControllerName, CorrectionFileHash, FieldTransformation, MarkSettings FROM {_plates}" );
                      
                        var oldPlatesTable = $"{_plates}_Old";
                        // Only PlateID and CalID survive in the rebuilt Plates; the other columns
                        // now live only in Markings.
                        RenameTable(_plates, oldPlatesTable);

                        CreateTable(_plates, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("PlateID",ColumnType.Text, true),
                            new ColumnDefinition("CalID", ColumnType.Text, false)
                        });
                        _dbConnection.Execute( $"INSERT INTO {_plates}(PlateID, CalID) SELECT PlateID, CalID FROM {oldPlatesTable}" );
                        DropTable(oldPlatesTable);

                        break;
                    
                    // Case 8 gives Workflow a ScanControllerName column filled per plate from
                    // Markings. It also gives CorrectionFiles a CreationDate column and a Source
                    // column set to Unknown.
                    case 8:
                        var oldWorkflowTable8 = $"{_workflow}_Old";
                        RenameTable(_workflow, oldWorkflowTable8);
                        CreateTable(_workflow, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("ScanControllerName",ColumnType.Text, false),

                            new ColumnDefinition("PlateID",ColumnType.Text, false),

                            new ColumnDefinition("Date", ColumnType.Integer, false),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition(_workflow, ColumnType.Text, false),

                            new ColumnDefinition("Details", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        }
                        );

                        // The column list names only the columns the two tables share, so
                        // ScanControllerName starts empty until the loop below fills it.
                        _dbConnection.Execute($"INSERT INTO {_workflow}(PlateID, Date, User, Workflow, Details, Status)" +
                            $"SELECT PlateID, Date, User, Workflow, Details, Status FROM {oldWorkflowTable8}");
                        
                        DropTable(oldWorkflowTable8);

                        // The loop walks plates, so Workflow rows whose PlateID is not in Plates
                        // keep an empty ScanControllerName.
                        var plateIDs8 = Select<string>(_plates, "", "PlateID");
                        foreach (var plateID in plateIDs8)
                        {
                            var controllerNames = Select<string>(_markings, $"WHERE PlateID = '{EscapeSqlText(plateID)}'", "ScanControllerName");

                            // A plate marked with exactly one controller gives that name to all of
                            // its workflow rows. No marking or several markings give N/A, so a
                            // plate marked by controllers A and B gets N/A.
                            Update(_workflow, "ScanControllerName", controllerNames.Count() == 1 ? controllerNames.Single(): "N/A", $"WHERE PlateID = '{EscapeSqlText(plateID)}'" );
                        }

                        // CreationDate is added without values, while Source is set to Unknown for
                        // every existing file.
                        AddColumn(_correctionFiles, new ColumnDefinition("CreationDate", ColumnType.Integer, false));
                        AddColumn(_correctionFiles, new ColumnDefinition("Source", ColumnType.Text, false));
                        Update(_correctionFiles, "Source", "Unknown", "");
                        break;
                    
                    // Case 9 adds the CreatedBy text column to CorrectionFiles and leaves it
                    // without values.
                    case 9:
                        AddColumn(_correctionFiles, new ColumnDefinition("CreatedBy", ColumnType.Text, false));
                        break;

                    // Case 10 rebuilds ImageProviders and rewrites the stored type names so that
                    // two older provider types both become the single ImageProvider type; other
                    // names pass through unchanged.
                    case 10:
                        Console.WriteLine("case 10");
                        var OldImageProviderTable10 = "ImageProvider_Old";
                        RenameTable(_imageProviders, OldImageProviderTable10);

                        CreateTable(_imageProviders, new List<ColumnDefinition>
                            {
                                new ColumnDefinition("Label", ColumnType.Text, true),

                                new ColumnDefinition("Type", ColumnType.Text, false),

                                new ColumnDefinition("Configuration", ColumnType.Text, false)
                            });
                        // Each old row is read into the ImageProvider struct below. A row with a
                        // null Type throws at Replace and aborts the update.
                        var imageProviders10 = _dbConnection.Query<ImageProvider>( $"SELECT * FROM {OldImageProviderTable10}" );
                        foreach(var imageProvider in imageProviders10)
                        {                        
                            var newType = imageProvider.Type.Replace("OBNELIN.ScanfieldCalibrator.SfcImageProvider", "OBNELIN.ScanfieldCalibrator.ImageProvider");
                            newType = newType.Replace("OBNELIN.ScanfieldCalibrator.WidetekImageProvider", "OBNELIN.ScanfieldCalibrator.ImageProvider");
                            Insert(_imageProviders, imageProvider.Label, newType, imageProvider.Configuration);
                        }

                        // The old table is dropped after every provider has been reinserted under
                        // its rewritten type.
                        DropTable(OldImageProviderTable10);
                        break;
                    
                    // Case 11 replaces controller names with IDs. Every distinct non-empty name in
                    // Workflow becomes a ScanControllers row, including the N/A that case 8
                    // writes. Workflow and Markings are then rebuilt with a ScanControllerID found
                    // by joining on Label.
                    case 11:
                        CreateTable(_scanControllers, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("Label",ColumnType.Text, true)
                        });

                        // Except removes null and the empty string, and because it works as a set
                        // difference it also drops duplicates.
                        var controllerNames11 = Select<string>( _workflow, "", "ScanControllerName").Distinct().Except(new[] { null, string.Empty });
                        foreach (var controllerName in controllerNames11)
                            Insert(_scanControllers, controllerName);
                        
                        var OldWorkflowTable11 = $"{_workflow}_Old";
                        // The rename has to follow the name collection above, since that query
                        // reads the Workflow table under its current name.
                        RenameTable(_workflow, OldWorkflowTable11);

                        CreateTable(_workflow, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("ScanControllerID",ColumnType.Integer, false),

                            new ColumnDefinition("PlateID",ColumnType.Text, false),

                            new ColumnDefinition("Date", ColumnType.Integer, false),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition(_workflow, ColumnType.Text, false),

                            new ColumnDefinition("Details", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        } 
                        );

                        // The select list is positional: the old ID comes first, then the columns
                        // in the order given to CreateTable above. Because this is an inner join,
                        // only rows whose name is a ScanControllers label are kept.
                        _dbConnection.Execute($"INSERT INTO {_workflow} "+
                            $"SELECT {OldWorkflowTable11}.ID, ScanControllers.ID AS 'ScanControllerID', PlateID, Date, User, Workflow, Details, Status " +
                            $"FROM {OldWorkflowTable11} JOIN ScanControllers ON {OldWorkflowTable11}.ScanControllerName = ScanControllers.Label ");

                        DropTable(OldWorkflowTable11);

                        var OldMarkingsTable11 = $"{_markings}_Old";
                        RenameTable(_markings, OldMarkingsTable11);

                        CreateTable(_markings, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("PlateID",ColumnType.Text, false),

                            new ColumnDefinition("ScanControllerID", ColumnType.Integer, false),

                            new ColumnDefinition("CorrectionFileHash", ColumnType.Text, false),

                            new ColumnDefinition("FieldTransformation", ColumnType.Text, false),

                            new ColumnDefinition("MarkSettings", ColumnType.Text, false)
                        });

                     
                        // The same join is used for Markings, so a marking whose controller name
                        // never appeared in Workflow has no label and is not copied.
                        _dbConnection.Execute( $"INSERT INTO {_markings} "
                        + $"SELECT {OldMarkingsTable11}.ID, PlateID, ScanControllers.ID AS 'ScanControllerID', CorrectionFileHash, FieldTransformation, MarkSettings " +
                        $"FROM {OldMarkingsTable11} JOIN ScanControllers ON {OldMarkingsTable11}.ScanControllerName = ScanControllers.Label " );
                        
                        DropTable(OldMarkingsTable11);
                        break;


                    // Case 12 rebuilds CorrectionFiles with a CorrectionType column after File and
                    // Hash. Existing files get Unknown as their CorrectionType, and the other
                    // columns are copied by name.
                    case 12:
                        var OldCorrectionTable12 = "Corrections_Old";
                        RenameTable(_correctionFiles, OldCorrectionTable12);
                        CreateTable(_correctionFiles, new List<ColumnDefinition>
                            {
                                new ColumnDefinition("File",ColumnType.Blob, false),

                                new ColumnDefinition("Hash",ColumnType.Text, true),

                                new ColumnDefinition("CorrectionType", ColumnType.Text, false),

                                new ColumnDefinition("CreationDate", ColumnType.Integer, false),

                                new ColumnDefinition("Source", ColumnType.Text, false),

                                new ColumnDefinition("CreatedBy", ColumnType.Text, false),
                            }
                        );


                        // CorrectionType is missing from the old table, so it is left out of the
                        // copy and set in the next step.
                        _dbConnection.Execute( $"INSERT INTO {_correctionFiles}(File, Hash, CreationDate, Source, CreatedBy) SELECT File, Hash, CreationDate, Source, CreatedBy FROM {OldCorrectionTable12}" );
                      
                        Update(_correctionFiles, "CorrectionType", "Unknown", "");
                        
                        DropTable(OldCorrectionTable12);
                        break;

                    // Case 13 rebuilds ImageProviders again, replacing every occurrence of the old
                    // namespace segment in each stored Type with the new one; Label and
                    // Configuration are copied as they are.
                    case 13:
                        var OldImageProviderTable13 = "ImageProvider_Old";
                        RenameTable(_imageProviders, OldImageProviderTable13);

                        CreateTable(_imageProviders, new List<ColumnDefinition>
                            {
                                new ColumnDefinition("Label", ColumnType.Text, true),

                                new ColumnDefinition("Type", ColumnType.Text, false),

                                new ColumnDefinition("Configuration", ColumnType.Text, false)
                            });
                        var imageProviders13 = _dbConnection.Query<ImageProvider>($"SELECT * FROM {OldImageProviderTable13}");
                        foreach (var imageProvider in imageProviders13)
                        {
                            var newType = imageProvider.Type.Replace("ScanfieldCalibrator", "ScanfieldManager");
                            Insert(_imageProviders, imageProvider.Label, newType, imageProvider.Configuration);
                        }
                        DropTable(OldImageProviderTable13);
                        break;

                    // Case 14 turns the integer dates of Jobs, Workflow and CorrectionFiles back
                    // into DateTime values held in a text column. Each table is renamed to
                    // <name>_old, its date column is renamed to <date>_old, and a new text date
                    // column is added and filled. The table is then recreated and its data copied
                    // by column name.
                    case 14:
                        Dictionary < string, string> oldTableNames = new Dictionary < string, string> ();
                        
                        foreach( var tableName in new string[] {_jobs, _workflow, _correctionFiles})
                        {
                            // The old names are kept in the dictionary so that the create and copy
                            // steps after the loop can find each renamed table.
                            oldTableNames[tableName] = $"{tableName}_old";
                           
                            var oldTableName = oldTableNames[tableName];
                            // Workflow keeps its date in Date, while Jobs and CorrectionFiles use
                            // CreationDate.
                            var dateColumn = tableName == _workflow ? "Date" : "CreationDate";
                            var oldDateField = $"{dateColumn}_old";

                            RenameTable(tableName, oldTableName);

                            // The rename frees the date column's name, so a text column with the
                            // original name can be added beside the binary one.
                            RenameColumn(oldTableName, dateColumn, oldDateField);

                            AddColumn(oldTableName, new ColumnDefinition(dateColumn, ColumnType.Text, false));

                            // The values are read as long? so that rows without a date come back
                            // as null and are skipped below, leaving their new date column empty.
                            var dates = Select<long?>(oldTableName, "", oldDateField);

                            foreach (var binaryDate in dates.Where(n => n.HasValue))
                            {
                                // FromBinary decodes the value that case 4 made with ToBinary,
                                // including its Local kind.
                                var date = DateTime.FromBinary(binaryDate.Value);

                                // Rows are matched by their old binary value, so all rows sharing
                                // a value are written on its first pass, and later passes with the
                                // same value write it again.
                                Update(oldTableName, dateColumn, date, $"WHERE {oldDateField} = '{binaryDate}'");
                            }
                        }

                        CreateTable(_jobs, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("CalID",ColumnType.Text, true),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition("CreationDate", ColumnType.Text, false),

                            new ColumnDefinition("CalibrationType", ColumnType.Text, false),

                            new ColumnDefinition("WorkspaceConfiguration", ColumnType.Text, false),

                            new ColumnDefinition("Parameters", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        }
                        );
                        // Jobs still carries WorkspaceConfiguration at this version; case 15
                        // replaces that column with WorkspaceID.
                        CopyData(oldTableNames[_jobs], _jobs, new[] { "CalID", "User", "CreationDate", "CalibrationType", "WorkspaceConfiguration", "Parameters", "Status" });
                        DropTable(oldTableNames[_jobs]);

                        CreateTable(_workflow, new List<ColumnDefinition>
                            {
                                new ColumnDefinition("ScanControllerID",ColumnType.Integer, false),

                                new ColumnDefinition("PlateID",ColumnType.Text, false),

                                new ColumnDefinition("Date", ColumnType.Text, false),

                                new ColumnDefinition("User", ColumnType.Text, false),

                                new ColumnDefinition(_workflow, ColumnType.Text, false),

                                new ColumnDefinition("Details", ColumnType.Text, false),

                                new ColumnDefinition("Status", ColumnType.Text, false)
                            }
                        );
                        // Only the listed columns are copied, so the text Date filled above
                        // replaces the binary one, and Date_old stays behind in the dropped table.
                        CopyData(oldTableNames[_workflow], _workflow, new[] { "ScanControllerID", "PlateID", "Date", "User", _workflow, "Details", "Status" });
                        DropTable(oldTableNames[_workflow]);


                        CreateTable(_correctionFiles, new List<ColumnDefinition>
                            {
                                new ColumnDefinition("File",ColumnType.Blob, false),

                                new ColumnDefinition("Hash",ColumnType.Text, true),

                                new ColumnDefinition("CorrectionType", ColumnType.Text, false),

                                new ColumnDefinition("CreationDate", ColumnType.Text, false),

                                new ColumnDefinition("Source", ColumnType.Text, false),

                                new ColumnDefinition("CreatedBy", ColumnType.Text, false),
                            }
                        );
                        CopyData(oldTableNames[_correctionFiles], _correctionFiles, new[] { "File", "Hash", "CorrectionType", "CreationDate", "Source", "CreatedBy" });
                        DropTable(oldTableNames[_correctionFiles]);

                        break;


                    // Case 15 adds DesignParameters and MarkSettings to Plates, swaps
                    // WorkspaceConfiguration in Jobs for a WorkspaceID, and creates the
                    // WorkspaceSetups and ScanControllerSetups tables that GetWorkspaceID
                    // searches, both starting empty.
                    case 15:
                        var oldPlatesTable15 = $"{_plates}_Old";
                        
                        RenameTable(_plates, oldPlatesTable15);
                        CreateTable(_plates, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("PlateID", ColumnType.Text, true),

                            new ColumnDefinition("CalID", ColumnType.Text, false),

                            new ColumnDefinition("DesignParameters",ColumnType.Text, false),

                            new ColumnDefinition("MarkSettings", ColumnType.Text, false)

                        }
                        );

                        // Every plate is kept once; it takes the mark settings of its first
                        // marking, or none when it has no marking.
                        _dbConnection.Execute( $"INSERT INTO {_plates}(PlateID, CalID, MarkSettings) " +
                            $"SELECT {oldPlatesTable15}.PlateID, CalID, (SELECT MarkSettings FROM {_markings} WHERE {_markings}.PlateID = {oldPlatesTable15}.PlateID ORDER BY {_markings}.ID LIMIT 1) FROM {oldPlatesTable15} " );
                        // Markings is only read here and stays in place until case 16 drops it.
                        DropTable(oldPlatesTable15);

                        var oldJobsTable15 = $"{_jobs}_Old";
                        RenameTable(_jobs, oldJobsTable15);

                        CreateTable(_jobs, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("CalID",ColumnType.Text, true),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition("CreationDate", ColumnType.Text, false),

                            new ColumnDefinition("CalibrationType", ColumnType.Text, false),
                            
                            new ColumnDefinition("WorkspaceID", ColumnType.Integer, false),

                            new ColumnDefinition("Parameters", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        }
                        );

                        // These two tables start without rows, so GetWorkspaceID returns null for
                        // any setup until new setups are stored.
                        CreateTable(_workspaceSetups, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("Name", ColumnType.Text, false),

                            new ColumnDefinition("MultiHeadMode", ColumnType.Text, false),

                            new ColumnDefinition("Size",ColumnType.Text, false),

                            new ColumnDefinition("Offset", ColumnType.Text, false)

                        }
                        );

                        CreateTable(_scanControllerSetups, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("WorkspaceID", ColumnType.Integer, false),

                            new ColumnDefinition("ScanControllerID",ColumnType.Integer, false),

                            new ColumnDefinition("FieldSize", ColumnType.Text, false),

                            new ColumnDefinition("Offset", ColumnType.Text, false),

                            new ColumnDefinition("FieldTransform", ColumnType.Text, false)

                        }
                        );

                        // WorkspaceConfiguration is not in the list and WorkspaceID is not filled,
                        // so existing jobs are left without a workspace link.
                        CopyData(oldJobsTable15, _jobs, new[] { "CalID", "User", "CreationDate", "CalibrationType", "Parameters", "Status" });
                        DropTable(oldJobsTable15);
                        break;


                    // Case 16 drops CreationDate and CreatedBy from CorrectionFiles, collapses
                    // Workflow back to one row per job step keyed by CalID, moves the marking data
                    // into CalibrationHistory and drops Markings. The old Workflow table and
                    // Markings are still read further down, so they are dropped only at the end of
                    // this case.
                    case 16:
                        var oldCorrectionTable16 = $"{_correctionFiles}_Old";

                        RenameTable(_correctionFiles, oldCorrectionTable16);
                        CreateTable(_correctionFiles, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("File", ColumnType.Blob, false),

                            new ColumnDefinition("Hash", ColumnType.Text, true),

                            new ColumnDefinition("CorrectionType", ColumnType.Text, false),

                            new ColumnDefinition("Source", ColumnType.Text, false)
                        }
                            );

                        var sqlColumnsNames = "File, Hash, CorrectionType, Source";

                        // Only these four columns move over, so CreationDate and CreatedBy
                        // disappear together with the old table.
                        _dbConnection.Execute( $"INSERT INTO {_correctionFiles}({sqlColumnsNames}) SELECT {sqlColumnsNames} FROM {oldCorrectionTable16}");

                        var oldWorkflowTable16 = $"{_workflow}_Old";

                        RenameTable(_workflow, oldWorkflowTable16);

                        CreateTable(_workflow, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("CalID",ColumnType.Text, false),

                            new ColumnDefinition("Date", ColumnType.Text, false),

                            new ColumnDefinition("User", ColumnType.Text, false),

                            new ColumnDefinition(_workflow, ColumnType.Text, false),

                            new ColumnDefinition("Details", ColumnType.Text, false),

                            new ColumnDefinition("Status", ColumnType.Text, false)
                        });

                        sqlColumnsNames = $"CalID, User, Workflow, Status";
                        var oldWorkflowTableWithJoin16 = $"{oldWorkflowTable16} JOIN Plates on {oldWorkflowTable16}.PlateID = Plates.PlateID";
                        // Joining Plates turns each PlateID into its CalID. DISTINCT over CalID,
                        // User, Workflow and Status then merges rows of one job that differed only
                        // by plate or controller, so a Mark step that succeeded on two plates of
                        // one job becomes a single row. Only Mark, Measure and Apply steps are
                        // kept.
                        _dbConnection.Execute($"INSERT INTO {_workflow}({sqlColumnsNames}) SELECT DISTINCT {sqlColumnsNames} FROM {oldWorkflowTableWithJoin16} " +
                            $"WHERE Workflow = '{Workflow.Mark}' OR Workflow = '{Workflow.Measure}' OR Workflow = '{Workflow.Apply}'");

                        
                        // Date and Details are left out of the DISTINCT insert, because differing
                        // values there would have kept duplicate rows; they are filled row by row
                        // here.
                        var workflowColumns16 = Select<(string CalID, string  Workflow, string Status)>(_workflow, "", "CalID", _workflow, "Status").ToArray();

                        foreach(var workflowColumn in workflowColumns16)
                        {
                            // The condition leaves out User, so two new rows that differ only by
                            // User both take their values from the same first old row.
                            var queryCondition = $"WHERE CalID = '{EscapeSqlText(workflowColumn.CalID)}' AND Workflow = '{EscapeSqlText(workflowColumn.Workflow)}' AND Status = '{EscapeSqlText(workflowColumn.Status)}'";
                            // First picks one matching old row, and which one depends on the row
                            // order that the join returns.
                            var date = Select<string>(oldWorkflowTableWithJoin16, queryCondition, "Date").First();
                            var details = Select<string>(oldWorkflowTableWithJoin16, queryCondition, "Details").First();
                            // Removes the text New correction: wherever it appears in Details, so
                            // New correction: abc becomes abc, which lets an Apply row's Details
                            // be matched against a CorrectionFiles hash below.
                            details = details.Replace("New correction: ", "");
                            Update(_workflow, "Date", date, queryCondition);
                            Update(_workflow, "Details", details, queryCondition);
                        }

                        // CalibrationHistory is built from Markings before Markings is dropped at
                        // the end of this case.
                        CreateTable(_calibrationHistory, new List<ColumnDefinition>
                        {
                            new ColumnDefinition("WorkflowID", ColumnType.Integer, false),

                            new ColumnDefinition("ScanControllerID",ColumnType.Integer, false),

                            new ColumnDefinition("CorrectionFileHash", ColumnType.Text, false)

                        }
                        );
                        // For each successful Mark or Apply row, one history row is added per
                        // marking of any plate in the same job, carrying that marking's controller
                        // and correction hash.
                        _dbConnection.Execute( $"INSERT INTO {_calibrationHistory}(WorkflowID, ScanControllerID, CorrectionFileHash) " +
                            $"SELECT Workflow.ID, Markings.ScanControllerID, Markings.CorrectionFileHash " +
                            $"FROM Workflow RIGHT JOIN (Markings JOIN Plates on Markings.PlateID = Plates.PlateID) ON Workflow.CalID = Plates.CalID " +
                            $"WHERE (Workflow = '{Workflow.Mark}' OR Workflow = '{Workflow.Apply}') AND Status = 'Success'" );


                        // The tuple elements are filled by position from WorkflowID and
                        // ScanControllerID, so the ID member holds the workflow ID.
                        var keys = Select<(int ID, int ScanControllerID)>(_calibrationHistory, "", "WorkflowID", "ScanControllerID").ToArray();

                        foreach (var key in keys)
                        {
                            //update correction hash if needed
                            var workflowID = key.ID;
                            var scanControllerID = key.ScanControllerID;
                            var workflowType = Select<string>(_workflow, $"WHERE ID = {workflowID}", _workflow).Single();
                            // Only Apply rows are rewritten; for them the hash becomes the one
                            // named in Details, replacing the marking's hash.
                            if (workflowType == $"{Workflow.Apply}")
                            {
                                // The join keeps Details only when it equals a stored
                                // CorrectionFiles Hash. Otherwise SingleOrDefault gives null, and
                                // that null is written as the history hash.
                                var hash = Select<string>($"{_workflow} JOIN {_correctionFiles} ON {_workflow}.{"Details"} = {_correctionFiles}.Hash", $"WHERE {_workflow}.ID = {workflowID}", "Details").SingleOrDefault();
                                // Both key columns are used, so only the history row of this
                                // workflow and controller pair changes.
                                Update(_calibrationHistory, "CorrectionFileHash", hash, $"WHERE WorkflowID = {workflowID} AND ScanControllerID = {scanControllerID}");
                            }
                        }


                        // The old tables are dropped last, because the insert and the loop above
                        // still read them.
                        DropTable(oldWorkflowTable16);
                        DropTable(oldCorrectionTable16);
                        DropTable(_markings);
                        break;

                    // Reached for a stored version below 1 or above DatabaseVersion; the throw
                    // leaves the transaction uncommitted.
                    default:
                        throw new ArgumentException($"Unexpected database version. Cannot update a database with version {version}");
                }


                // Cancellation is checked only after a step has finished, never in the middle of
                // one. Throwing here skips Commit, so none of the steps already run in this call
                // are committed.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Update database version
            Update(_version, _version, DatabaseVersion.ToString(), "");

            // Commit happens only after the Version row holds DatabaseVersion, so the schema and
            // its version number change together.
            transaction.Commit();

            // Logged after the commit, including when the database was already current and no step
            // ran.
            Calibrations.MarkerAPI.Logger.Info($"Version {DatabaseVersion}");
        }

        /// <summary>
        /// Shape of a Workflow row before case 5, read in cases 4 and 5. It has no Date member
        /// because the date's type differs between those versions, so the date is read with its own
        /// query.
        /// </summary>
        private readonly struct WorkflowRecordV5
        {
            public int ID { get; }
            public string CalID { get; }
            public string User { get; }
            public string Workflow { get; }
            public string Details { get; }
            public string Status { get; }
        }

        /// <summary>
        /// Row of the ImageProviders table as read in cases 10 and 13, before its Type is
        /// rewritten.
        /// </summary>
        private readonly struct ImageProvider
        {
            public string Label { get; }
            public string Type { get; }
            public string Configuration { get; }
        }
    }
}
