/*
 * Stores calibration data in a SQLite file through a single shared instance that builds table
 * names, column names and WHERE clauses and passes them to the base class's Select, Insert, Update
 * and Delete helpers. A database must be opened or created first: Open builds the tables only when
 * the file is empty, Create always builds them, and both then hand the file name to an optional
 * auto-save callback. A job row points to a workspace setup row, and scan controller setup rows
 * point to that workspace setup and to a scan controller. Plates and workflow rows share the job's
 * CalID, and calibration history rows point to a workflow row and a scan controller by ID. Device
 * and workspace configuration reads remember the last text seen, so callers can ask whether the
 * stored text has changed since.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Numerics;
using System;
using System.Reflection;
using Newtonsoft.Json;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Corrections;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class DatabaseAccess : DatabaseUpdate
    {
        private static DatabaseAccess _instance;
        /// <summary>
        /// The instance is created on first access; the constructor is private, so this property is
        /// the only way to get one.
        /// </summary>
        public static DatabaseAccess Instance => _instance ?? (_instance = new DatabaseAccess());

        /// <summary>
        /// Null until Open or Create has set up a connection in the base class.
        /// </summary>
        public string Filename => _dbConnection?.FileName;

        /// <summary>
        /// Configuration text last read or written by this instance. The Has...Changed methods
        /// compare the stored text against these fields.
        /// </summary>
        private string _lastDeviceConfiguration;
        private string _lastWorkspaceConfiguration;

        /// <summary>
        /// Called with the database file name after a successful Open or Create; null means nothing
        /// is called.
        /// </summary>
        private Action<string> _autoSave = null;
        private DatabaseAccess()
        {
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any quotes inside it, e.g. O'Neil becomes
        /// 'O''Neil'. A null value gives an empty quoted string, not SQL NULL.
        /// </summary>
        private static string Literal(string value) => $"'{value?.Replace("'", "''")}'";

        public void Open(string databasePath)
        {
            Calibrations.MarkerAPI.Logger.Info($"Opening database at {databasePath}");
            // Open never starts a new database from a missing path; that is left to Create.
            if (!File.Exists(databasePath))
                throw new DatabaseOpenException(databasePath, $"No file found at the specified path.");

            try
            {
                base.Open(databasePath);
                // A zero-length file has no tables yet, so the schema is built; a non-empty file
                // is used as it is.
                if (new FileInfo(databasePath).Length == 0)
                {
                    InitializeDatabase();
                }
                _autoSave?.Invoke(Filename);
            }
            catch (Exception e)
            {
                // Any failure in this block, including one from table creation or the auto-save
                // callback, reaches the caller as a DatabaseOpenException wrapping the original.
                throw new DatabaseOpenException(databasePath, e);
            }
        }

        public void Create(string databasePath, bool overwrite = true)
        {
            Calibrations.MarkerAPI.Logger.Info($"Creating database at {databasePath}");
            if (File.Exists(databasePath))
            {
                // The delete runs outside the try block, so an IO failure here reaches the caller
                // unwrapped. Removing the old file first means table creation starts on an empty
                // database.
                if (overwrite) File.Delete(databasePath);
                else throw new DatabaseCreateException(databasePath, "A file is already present at location and overwrite is set to false.");
            }

            try
            {
                base.Open(databasePath);
                InitializeDatabase();
                _autoSave?.Invoke(Filename);
            }
            catch (Exception e)
            {
                throw new DatabaseCreateException(databasePath, e);
            }
        }

        /// <summary>
        /// The Version table is created first. On a database that already has one, that first step
        /// throws and the remaining tables are skipped. The version number is passed on to that
        /// table's creation.
        /// </summary>
        public void InitializeDatabase(int version = 17)
        {
            try
            {
                CreateAndInitializeTableVersion(version);
                CreateTableJobs();
                CreateTablePlates();
                CreateTableWorkspaceSetups();
                CreateTableScanControllerSetups();
                CreateTableCalibrationHistory();
                CreateTableWorkflow();
                CreateTableScanControllers();
                CreateTableImageProviders();
                CreateTableDeviceCalibrations();
                CreateTableCorrectionFiles();
                CreateAndInitializeTableWorkspaceConfigurations();
                CreateAndInitializeTableDevices();
                CreateAndInitializeTablePassCriteria();
  
            }
            catch (SQLiteException e)
            {
                // Only this exact SQLite message, with its \r\n, is treated as "already
                // initialized"; any other SQLite error is rethrown.
                if (e.Message == "SQL logic error\r\ntable Version already exists")
                    Calibrations.MarkerAPI.Logger.Warn("The database is already initialized!");
                else
                    throw;
            }
        }

        public void UpdateCalibrationHistory(int workflowID, string scanControllerName, string correctionHash)
        {
            // Throws ArgumentException for an unknown label, before any row is inserted.
            var scanControllerID = LoadScanControllerID(scanControllerName);
            Insert(_calibrationHistory, workflowID, scanControllerID, correctionHash);
        }


        public IEnumerable<CorrectionFileChange> GetCalibrationHistory(string scanControllerName)
        {
            // Inner joins, so a history row without a matching workflow, scan controller or
            // correction file row does not appear in the result.
            string join =
                $"{_calibrationHistory} JOIN {_workflow} ON {_calibrationHistory}.{WorkflowID} = {_workflow}.{ID} JOIN {_scanControllers} ON {_calibrationHistory}.{ScanControllerID} = {_scanControllers}.{ID} JOIN {_correctionFiles} ON {_calibrationHistory}.{CorrectionFileHash} = {_correctionFiles}.{Hash}";
            // The Label column is aliased to the property name, so it fills
            // CorrectionFileChange.ScanControllerName.
            var history = Select<CorrectionFileChange>(join, $"WHERE {Label} = {Literal(scanControllerName)}", CalID, $"{Label} {nameof(CorrectionFileChange.ScanControllerName)}", CorrectionFileHash, Date, User, Source);
            return history;
        }

        public string GetCorrectionHashUsedForMarking(string calID, string scanControllerName)
        {
            string join =
                $"{_calibrationHistory} JOIN {_workflow} ON {_calibrationHistory}.{WorkflowID} = {_workflow}.{ID} JOIN {_scanControllers} ON {_calibrationHistory}.{ScanControllerID} = {_scanControllers}.{ID}";
            // Single throws when there is no Mark history row, or more than one, for this CalID
            // and scan controller.
            return Select<string>(join, $"WHERE {CalID} = {Literal(calID)} AND {Label} = {Literal(scanControllerName)} AND Workflow = '{Workflow.Mark}'", CorrectionFileHash).Single();
        }
        
        public Plate LoadPlate(string plateID)
        {
            // Load plate creation date
            var plate = Select<Plate>(_plates, "WHERE PlateID = " + Literal(plateID), PlateID, CalID).FirstOrDefault() ?? throw new ArgumentException($"Unknown plate: {plateID}");
            // With no Mark workflow row for the plate's CalID, CreationDate gets the default
            // DateTime value.
            plate.CreationDate = Select<DateTime>(_workflow, $"WHERE {CalID} = {Literal(plate.CalID)} AND Workflow = '{Workflow.Mark}'", Date).FirstOrDefault();

            // Load mark settings
            var markSettings = Select<string>(_plates, "WHERE PlateID = " + Literal(plateID), MarkSettings).Single();
            plate.MarkSettings = new MarkSettings();
            plate.MarkSettings.LoadFromJSON(markSettings);

            // Load design parameters if present
            var designParameters = Select<string>(_plates, "WHERE PlateID = " + Literal(plateID), DesignParameters).Single();
            // A NULL DesignParameters column leaves the plate's DesignParameters as the Plate
            // object holds it.
            if (designParameters != null)
            {
                plate.DesignParameters = new CalibrationPlate();
                plate.DesignParameters.LoadFromJSON(designParameters);
            }

            return plate;
        }

        public IEnumerable<string> GetAssociatedPlateIDs(string calID)
        {
            return Select<string>(_plates, "WHERE CalID = " + Literal(calID), PlateID);
        }

        public void InsertPlate(Plate plate)
        {
            // Values are positional: PlateID, CalID, design parameters, mark settings. This must
            // match the column order LoadPlate reads back.
            Insert(_plates, plate.PlateID, plate.CalID, plate.DesignParameters.ConvertToJSON(), plate.MarkSettings.ConvertToJSON());
            Calibrations.MarkerAPI.Logger.Info($"Inserted Table '{_plates}', {CalID} '{plate.CalID}', {PlateID} '{plate.PlateID}'");
        }


        public void InsertWorkflow(string calID, Workflow workflow, DateTime date, string details = "", bool workflowCompleted = true)
        {
            // The status is stored as the text "Success" or "Fail", and the user comes from
            // Environment.UserName.
            string status = workflowCompleted ? "Success" : "Fail";
            Insert(_workflow, calID, date, Environment.UserName, workflow.ToString(), details, status);
            Calibrations.MarkerAPI.Logger.Info($"Inserted into table '{_workflow}', {CalID} '{calID}', {Date} '{date}', {nameof(Workflow)} '{workflow}', {Details} '{details}', {Status} '{status}'");
        }

        public int GetWorkflowID(string calID, Workflow workflow)
        {
            // Takes the newest matching row by highest ID. The nullable type makes "no row" show
            // up as null instead of 0.
            var workflowID = Select<int?>(_workflow, $"WHERE {CalID} = {Literal(calID)} AND Workflow = '{workflow}' ORDER BY {ID} DESC LIMIT 1", ID).FirstOrDefault();
            if (workflowID == null) throw new InvalidOperationException($"The database table '{_workflow}' does not contain any records with CalID '{calID}' and {nameof(Workflow)} '{workflow}'.");
            return workflowID.GetValueOrDefault();
        }

        internal void InsertWorkspaceSetup(WorkspaceSetup workspaceSetup)
        {
            if (string.IsNullOrEmpty(workspaceSetup.Name))
            {
                throw new ArgumentException("Workspace setup has no name assigned to it.");
            }

            Insert(_workspaceSetups, workspaceSetup.Name, workspaceSetup.MultiHeadMode.ToString(), SerializeDvec3(workspaceSetup.Size), SerializeDvec3(workspaceSetup.Offset));

            // The new setup's ID is taken as the highest ID in the table. This holds only if no
            // other row is inserted between the insert above and this query.
            var workspaceID = Select<int>(_workspaceSetups, "ORDER BY ID DESC LIMIT 1", "ID").Single();
            foreach (var wsc in workspaceSetup.ScanControllers)
            {
                // Called for every controller, including labels already stored, so the ID lookup
                // below finds either the new row or the existing one.
                InsertScanController(wsc.Name);

                var scanControllerID = LoadScanControllerID(wsc.Name);
                var serializedSize = SerializeDvec3(wsc.FieldSize);
                var serializedOffset = SerializeDvec3(wsc.Offset);
                var serializedDistortionMap = JsonConvert.SerializeObject(wsc.FieldTransform);
                // Each scan controller setup row links the workspace ID to the scan controller ID
                // and stores that controller's field size, offset and serialized transform.
                Insert(_scanControllerSetups, workspaceID, scanControllerID, serializedSize, serializedOffset, serializedDistortionMap);
            }
        }

        public void InsertJob(Job job)
        {
            var workspaceID = GetWorkspaceID(job.WorkspaceSetup);
            // With no stored setup found, the setup is inserted and looked up again so the job row
            // gets a workspace ID.
            if (workspaceID == null)
            {
                InsertWorkspaceSetup(job.WorkspaceSetup);
                workspaceID = GetWorkspaceID(job.WorkspaceSetup);
            }

            // The status is stored as its enum name; DeleteAbortedJobs and LoadJob depend on that
            // text.
            Insert(_jobs, job.CalID, job.User, job.CreationDate, job.CalibrationType, workspaceID, job.Parameters, job.Status.ToString());
            Calibrations.MarkerAPI.Logger.Info($"Inserted Table '{_jobs}', {CalID} '{job.CalID}', {Type} '{job.CalibrationType}', {User} '{job.User}'");
        }

        public void SetJobStatus(string calID, JobStatus jobStatus)
        {
            // Applies to every job row with this CalID.
            Update(_jobs, Status, jobStatus.ToString(), $"WHERE {CalID} = {Literal(calID)}");
            Calibrations.MarkerAPI.Logger.Info($"Set status Table '{_jobs}', {CalID} '{calID}', {Status} '{jobStatus}'");
        }

        internal ScanControllerSetup LoadScanControllerSetup(int id)
        {
            // Reads the same row once per property. Each Single throws if the ID is missing, and
            // the label lookup throws if the scan controller row is gone.
            var setup = new ScanControllerSetup
            {
                Name = LoadScanControllerLabel(Select<int>(_scanControllerSetups, $"WHERE {ID} = '{id}'", ScanControllerID).Single()),
                FieldSize = DeserializeDvec3(Select<string>(_scanControllerSetups, $"WHERE {ID} = '{id}'", FieldSize).Single()),
                Offset = DeserializeDvec3(Select<string>(_scanControllerSetups, $"WHERE {ID} = '{id}'", Offset).Single()),
                FieldTransform = JsonConvert.DeserializeObject<Transform2D>(Select<string>(_scanControllerSetups, $"WHERE {ID} = '{id}'", FieldTransform).Single(),new GlmSharpJsonConverter())
            };
            return setup;
        }

        internal WorkspaceSetup LoadWorkspaceSetup(int workspaceID)
        {
            // Single throws if no workspace setup has this ID.
            var workspace = Select<WorkspaceSetup>(_workspaceSetups, $"WHERE {ID} = '{workspaceID}'", Name, MultiHeadMode).Single();
            workspace.Size = DeserializeDvec3(Select<string>(_workspaceSetups, $"WHERE {ID} = '{workspaceID}'", Size).Single());
            workspace.Offset = DeserializeDvec3(Select<string>(_workspaceSetups, $"WHERE {ID} = '{workspaceID}'", Offset).Single());

            // Every scan controller setup row that points to this workspace is loaded and added to
            // the workspace.
            var scanControllerIDs = Select<int>(_scanControllerSetups, $"WHERE {WorkspaceID} = '{workspaceID}'", ID);
            foreach (var scanControllerID in scanControllerIDs)
            {
                workspace.ScanControllers.Add(LoadScanControllerSetup(scanControllerID));
            }

            return workspace;
        }

        public Job LoadJob(string calID)
        {
            // Only these columns are mapped directly; creation date, workspace and status are read
            // separately below.
            var job = Select<Job>(_jobs, $"WHERE {CalID} = {Literal(calID)}", CalID, User, CalibrationType, Parameters).FirstOrDefault();

            if (job == null)
            {
                Calibrations.MarkerAPI.Logger.Warn($"Tried to load unknown job '{calID}' ");
                // Returns null for an unknown CalID; callers must check for it.
                return job;
            }
            job.CreationDate = Select<DateTime>(_jobs, $"WHERE {CalID} = {Literal(calID)}", CreationDate).Single();

            var workspaceID = Select<int>(_jobs, $"WHERE {CalID} = {Literal(calID)}", WorkspaceID).Single();
            job.WorkspaceSetup = LoadWorkspaceSetup(workspaceID);

            // When the stored text is not a JobStatus name, TryParse fails and the job gets
            // default(JobStatus).
            Enum.TryParse(Select<string>(_jobs, $"WHERE {CalID} = {Literal(calID)}", Status).FirstOrDefault(), out JobStatus jobStatus);
            job.Status = jobStatus;

            return job;
        }

        private void DeleteJob(string calID)
        {
            // Workflow rows are keyed by the CalID since version 17.
            Delete(_jobs, CalID, calID);
            Delete(_plates, CalID, calID);
            Delete(_workflow, CalID, calID);
        }

        public void DeleteAbortedJobs()
        {
            // Matches the enum name, the same text InsertJob and SetJobStatus store.
            var abortedJobs = Select<string>(_jobs, $"WHERE {Status} = '{JobStatus.Aborted}'", CalID);
            foreach (var calID in abortedJobs)
            {
                DeleteJob(calID);
            }
        }

        public void DeleteOldJobs(int minimumAgeInDays)
        {
            var calIds = Select<string>(_jobs, "", CalID);
            foreach (var calID in calIds)
            {
                Job job = LoadJob(calID);
                // Age is measured from midnight today. For example, with minimumAgeInDays 1, a job
                // created yesterday at 18:00 is 0.25 days old and is kept.
                if ((DateTime.Today - job.CreationDate).TotalDays >= minimumAgeInDays)
                {
                    DeleteJob(calID);
                }
            }
        }

        public void DeleteUnreferencedCorrectionFiles()
        {
            var jobs = Select<Job>(_jobs, "");
        }
        
        public void InsertCorrectionFile(Correction correction, string path, string source = "External")
        {
            // Files are stored once per hash; if the hash is already present, the method returns
            // without reading the file.
            if (Select<int>(_correctionFiles, $"WHERE {Hash} = {Literal(correction.GetHash())}", ID).Any())
                return;

            var file = File.ReadAllBytes(path);
            // NULL fills the ID column. The other values follow the table's column order: file
            // bytes, hash, correction type name, source.
            using (SQLiteCommand cmd = new SQLiteCommand($"INSERT INTO {_correctionFiles} VALUES (NULL, @file, @hash, @correctionType, @source)", _dbConnection))
            {
                cmd.Parameters.Add("@file", System.Data.DbType.Binary).Value = file;
                cmd.Parameters.AddWithValue("@hash", correction.GetHash());
                cmd.Parameters.AddWithValue("@correctionType", correction.CorrectionType.ToString());
                cmd.Parameters.AddWithValue("@source", source);
                cmd.ExecuteNonQuery();
            }

            Calibrations.MarkerAPI.Logger.Info($"Inserted Table '{_correctionFiles}', Path '{path}'");
        }

        public void InsertCorrectionFile(string path, string source = "External")
        {
            // The Correction built from the file supplies the hash and type used for storage.
            var correction = new Correction(path);
            InsertCorrectionFile(correction, path, source);
        }

        public void LoadCorrectionFile(string hash, string outputPath)
        {
            // An unknown hash throws before any output file is written.
            if (!Select<int>(_correctionFiles, $"WHERE {Hash} = {Literal(hash)}").Any())
            {
                ArgumentException e = new ArgumentException($"The correction file with hash '{hash}' could not be found in the database");
                throw e;
            }

            Byte[] file = null;
            using (SQLiteCommand cmd = new SQLiteCommand(_dbConnection))
            {
                cmd.CommandText = $"SELECT File FROM {_correctionFiles} WHERE {Hash} = @hash";
                cmd.Parameters.AddWithValue("@hash", hash);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // If several rows matched, the last non-NULL File value would be the one
                    // written.
                    while (reader.Read())
                    {
                        if (reader["File"] != null && !Convert.IsDBNull(reader["File"]))
                        {
                            file = (byte[])reader["File"];
                        }
                    }
                }
            
                File.WriteAllBytes(outputPath, file);
            }
        }

        public CorrectionType GetCorrectionType(string hash)
        {
            if (!Select<int>(_correctionFiles, $"WHERE {Hash} = {Literal(hash)}").Any())
            {
                ArgumentException e = new ArgumentException($"The correction file with hash '{hash}' could not be found in the database");
                throw e;
            }

            // The existence check above means this query finds the row; Single also throws if the
            // hash is stored twice, which InsertCorrectionFile avoids.
            string correctionType = Select<string>(_correctionFiles, $"WHERE {Hash} = {Literal(hash)}", CorrectionType).Single();

                if (Enum.TryParse<CorrectionType>(correctionType, out CorrectionType type))
            {
                return type;
            }

            // Stored text that is not a CorrectionType name returns default(CorrectionType)
            // instead of throwing.
            return default(CorrectionType);
        }

        public void InsertScanController(string label)
        {
            InsertOrIgnore(_scanControllers, label);
        }

        public int LoadScanControllerID(string label)
        {
            // SingleOrDefault throws if two rows share the label. No row gives null, which is
            // turned into an ArgumentException.
            var scanControllerID = Select<int?>(_scanControllers, $"WHERE {Label} = {Literal(label)}", ID).SingleOrDefault();
            if (scanControllerID == null) throw new ArgumentException($"Unknown scan controller '{label}'.");
            return scanControllerID.GetValueOrDefault();
        }

        public string LoadScanControllerLabel(int id)
        {
            return Select<string>(_scanControllers, $"WHERE {ID} = '{id}'", Label).Single();
        }

        public void RenameScanController(string oldLabel, string newLabel)
        {
            // The label changes in place, so setup and history rows that point to the controller's
            // ID follow the new name.
            Update(_scanControllers, Label, newLabel, $"WHERE {Label}={Literal(oldLabel)}");
        }

        public IEnumerable<IImageProvider> LoadImageProviders()
        {
            // Configurations and types come from two separate queries and are paired by position,
            // so both must return rows in the same order.
            var configs = Select<string>(_imageProviders, "", Configuration);
            var types = Select<string>(_imageProviders, "", Type);

            // As an iterator, nothing here runs until the caller enumerates the result.
            if (!types.Any())
            {
                yield break;
            }

            for (int i = 0; i < types.Count(); i++)
            {
                // The stored text has the form written by InsertImageProvider, e.g. "Ns.Camera,
                // Cam.Lib, Version=…". Splitting it gives the type name "Ns.Camera" and, from the
                // second part, " Cam.Lib".
                string typeName = types.ElementAt(i).Split(',')[0];
                string assemblyName = types.ElementAt(i).Split(',')[1];

                Assembly assembly = Assembly.Load(assemblyName);
                IImageProvider candidate = assembly.CreateInstance(typeName) as IImageProvider;

                candidate.SetConfig(configs.ElementAt(i));
                yield return candidate;
            }
        }

        public void InsertImageProvider(IImageProvider provider)
        {
            var type = provider.GetType();
            // The type column holds the type's full name followed by the assembly's display name,
            // which LoadImageProviders splits again.
            Insert(_imageProviders, provider.Label, $"{type}, {Assembly.GetAssembly(type)}", provider.GetConfig());
            Calibrations.MarkerAPI.Logger.Info($"Inserted Table '{_imageProviders}', Provider '{provider.Label}'");
        }

        internal void InsertImageProvider(params string[] values)
        {
            Insert(_imageProviders, values);
        }

        public void DeleteImageProvider(string label)
        {
            Delete(_imageProviders, Label, label);
        }

        public void UpdateImageProvider(IImageProvider provider)
        {
            // An update is a delete followed by an insert, so the provider comes back as a new
            // row.
            DeleteImageProvider(provider.Label);
            InsertImageProvider(provider);
        }

        public DeviceCalibration RetrieveDeviceCalibration(string providerLabel)
        {
            var deviceCalibration = Select<string>(_deviceCalibrations, $"WHERE {ImageProvider} = {Literal(providerLabel)}", DeviceCalibration).FirstOrDefault();

            // A missing row and an empty value are treated the same way: logged, then thrown as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(deviceCalibration))
            {
                string message = $"No device calibration stored in data base for image provider \"{providerLabel}\"!";
                Calibrations.MarkerAPI.Logger.Warn(message);
                throw new ArgumentNullException(nameof(DeviceCalibration), message);
            }

            return JsonConvert.DeserializeObject<DeviceCalibration>(deviceCalibration);
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration, string providerLabel)
        {
            var deviceCalibration = JsonConvert.SerializeObject(calibration);
            var where = $"WHERE {ImageProvider} = {Literal(providerLabel)}";

            // Updates the provider's row if one exists, otherwise inserts it, so each label keeps
            // at most one calibration row through this method.
            if (Select<string>(_deviceCalibrations, where, DeviceCalibration).Any())
            {
                Update(_deviceCalibrations, DeviceCalibration, deviceCalibration, where);
                Calibrations.MarkerAPI.Logger.Info($"Updated Table '{_deviceCalibrations}', Label '{providerLabel}'");
            }
            else
            {
                Insert(_deviceCalibrations, providerLabel, deviceCalibration);
                Calibrations.MarkerAPI.Logger.Info($"Inserted Table '{_deviceCalibrations}', Label '{providerLabel}'");
            }
        }

        public void RenameDeviceCalibration(string oldLabel, string newLabel)
        {
            // Calibrations are keyed by provider label, so renaming a provider needs this call to
            // keep its calibration linked.
            Update(_deviceCalibrations, ImageProvider, newLabel, $"WHERE {ImageProvider} = {Literal(oldLabel)}");
        }

        public void DeleteDeviceCalibration(string providerLabel)
        {
            Delete(_deviceCalibrations, ImageProvider, providerLabel);
        }

        private string SelectDeviceConfiguration()
        {
            // The newest row by highest ID counts as the current configuration.
            return Select<string>(_devices, "ORDER BY ID DESC LIMIT 1", Configuration).FirstOrDefault();
        }

        public bool HasDeviceConfigurationChanged()
        {
            // Before any load or update, the field is null, so any stored configuration reports a
            // change.
            return _lastDeviceConfiguration != SelectDeviceConfiguration();
        }

        public string LoadDeviceConfiguration()
        {
            _lastDeviceConfiguration = SelectDeviceConfiguration();
            return _lastDeviceConfiguration;
        }

        public void UpdateDeviceConfiguration(string configuration)
        {
            // The empty clause updates every row. Recording the written text means this instance
            // does not see its own write as a change.
            Update(_devices, Configuration, configuration, "");
            _lastDeviceConfiguration = configuration;
            Calibrations.MarkerAPI.Logger.Info($"Updated Table '{_devices}'");
        }

        private string SelectWorkspaceConfiguration()
        {
            // No ordering clause, so the first row returned is used.
            return Select<string>(_workspaceConfigurations, "", Configuration).FirstOrDefault();
        }

        public bool HasWorkspaceConfigurationChanged()
        {
            return _lastWorkspaceConfiguration != SelectWorkspaceConfiguration();
        }

        public IEnumerable<WorkspaceConfiguration> LoadWorkspaceConfigurations()
        {
            // Records what was read, so a later HasWorkspaceConfigurationChanged call compares
            // against this state.
            _lastWorkspaceConfiguration = SelectWorkspaceConfiguration();
            var configurations = JsonConvert.DeserializeObject<IEnumerable<WorkspaceConfiguration>>(_lastWorkspaceConfiguration);
            return configurations;
        }

        public void UpdateWorkspaceConfigurations(IEnumerable<WorkspaceConfiguration> configurations)
        {
            UpdateWorkspaceConfigurations(JsonConvert.SerializeObject(configurations));
        }

        public void UpdateWorkspaceConfigurations(string configuration)
        {
            Update(_workspaceConfigurations, Configuration, configuration, "");
            _lastWorkspaceConfiguration = configuration;
            Calibrations.MarkerAPI.Logger.Info($"Updated Table '{_workspaceConfigurations}'");
        }

        public PassCriteria LoadPassCriteria()
        {
            // The table and its column share the same name.
            var passCriteria = Select<string>(_passCriteria, "", _passCriteria).FirstOrDefault();
            return JsonConvert.DeserializeObject<PassCriteria>(passCriteria);
        }

        public void UpdatePassCriteria(PassCriteria passCriteria)
        {
            Update(_passCriteria, _passCriteria, JsonConvert.SerializeObject(passCriteria), "");
            Calibrations.MarkerAPI.Logger.Info($"Updated Table '{_passCriteria}'");
        }

        public bool RequestDatabasePath(string message = null)
        {
            message ??= "Please open a database file or create a new database.";
            // The dialog starts at the current file only if it still exists on disk.
            var databasePath = File.Exists(Filename) ? Filename : null;

            var dialog = new InitializeDatabaseView(databasePath, message);
            // A null dialog result counts as false.
            return dialog.ShowDialog().GetValueOrDefault();
        }

        public bool OpenOrRequestDatabasePath(string databasePath, Func<Exception, string> requestMessage = null)
        {
            try
            {
                Open(databasePath);
                return true;
            }
            catch (Exception e) when (e is DatabaseOpenException || e is SQLiteException)
            {
                // Only open failures of these two types lead to the dialog; the caller can build
                // its message from the exception, and a null message gets the default text.
                return RequestDatabasePath(requestMessage?.Invoke(e));
            }
        }

        /// <summary>
        /// Wraps the fixed text in a function that ignores the exception.
        /// </summary>
        public bool OpenOrRequestDatabasePath(string databasePath, string requestMessage = null) => OpenOrRequestDatabasePath(databasePath, _ => requestMessage);

        /// <summary>
        /// Replaces any earlier callback; passing null turns auto-save off.
        /// </summary>
        public void SetAutoSave(Action<string> saveAction) => _autoSave = saveAction;
    }
}
