/*
 * Thin SQL layer over a single SQLiteConnection using Dapper. Open must run first to create the
 * connection; every other method then builds a statement text and executes it on that connection,
 * and calling one before Open fails on the null connection. Table schemas come from
 * ColumnDefinition lists. Rows are inserted by position after the implicit ID column, and queries
 * map their rows to T through Dapper. The protected constants are column names available to
 * derived classes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Dapper;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public enum ColumnType
    {
        Integer,
        Text,
        Blob
    }

    /// <summary>
    /// One column of a CREATE TABLE or ADD COLUMN statement; ToString supplies its SQL text.
    /// </summary>
    public class ColumnDefinition
    {
        public string Name { get; }
        public ColumnType Type { get; }
        public bool Unique { get; }

        public ColumnDefinition(string name, ColumnType type, bool unique)
        {
            Name = name;
            Type = type;
            Unique = unique;
        }

        /// <summary>
        /// For example, ("Label", Text, true) renders as "Label TEXT UNIQUE" and ("Size", Integer,
        /// false) renders as "Size INTEGER".
        /// </summary>
        public override string ToString() => $"{Name} {Type.ToString().ToUpperInvariant()}{(Unique ? " UNIQUE" : "")}";
    }

    /// <summary>
    /// SQLite helpers over one connection. Every table gets an implicit first column ID INTEGER PRIMARY KEY;
    /// values are always passed as parameters, table, column and WHERE texts are taken as given.
    /// </summary>
    public class DatabaseSql
    {
        protected const string ID = "ID";
        protected const string CalID = "CalID";
        protected const string PlateID = "PlateID";
        protected const string User = "User";
        protected const string Date = "Date";
        protected const string Details = "Details";
        protected const string Status = "Status";
        protected const string Type = "Type";
        protected const string Label = "Label";
        protected const string Hash = "Hash";
        protected const string Source = "Source";
        protected const string Name = "Name";
        protected const string Size = "Size";
        protected const string Offset = "Offset";
        protected const string FieldSize = "FieldSize";
        protected const string FieldTransform = "FieldTransform";
        protected const string MultiHeadMode = "MultiHeadMode";
        protected const string WorkspaceID = "WorkspaceID";
        protected const string ScanControllerID = "ScanControllerID";
        protected const string WorkflowID = "WorkflowID";
        protected const string CorrectionFileHash = "CorrectionFileHash";
        protected const string CreationDate = "CreationDate";
        protected const string CalibrationType = "CalibrationType";
        protected const string Parameters = "Parameters";
        protected const string Configuration = "Configuration";
        protected const string ImageProvider = "ImageProvider";
        protected const string DeviceCalibration = "DeviceCalibration";
        protected const string MarkSettings = "MarkSettings";
        protected const string DesignParameters = "DesignParameters";
        protected const string CorrectionType = "CorrectionType";

        protected SQLiteConnection _dbConnection;

        public void Open(string path)
        {
            // Any previous connection is disposed first, so calling Open again switches files;
            // System.Data.SQLite creates the file when it does not exist yet.
            _dbConnection?.Dispose();
            _dbConnection = null;
            _dbConnection = new SQLiteConnection($"Data Source={path};Version=3");
            _dbConnection.Open();
        }

        /// <summary>
        /// The caller commits or rolls back the returned transaction and disposes it.
        /// </summary>
        public SQLiteTransaction BeginTransaction() => _dbConnection.BeginTransaction();

        public void CreateTable(string table, List<ColumnDefinition> columns)
        {
            // CreateTable("Plates", [Label TEXT UNIQUE, Size INTEGER]) runs "CREATE TABLE Plates
            // (ID INTEGER PRIMARY KEY, Label TEXT UNIQUE, Size INTEGER)". An empty list creates a
            // table with only ID.
            _dbConnection.Execute($"CREATE TABLE {table} ({ID} INTEGER PRIMARY KEY{string.Concat(columns.Select(c => ", " + c))})");
        }

        public void AddColumn(string table, ColumnDefinition column)
        {
            _dbConnection.Execute($"ALTER TABLE {table} ADD COLUMN {column}");
        }

        public void DropTable(string table) => _dbConnection.Execute($"DROP TABLE {table}");

        public void RenameTable(string oldName, string newName) => _dbConnection.Execute($"ALTER TABLE {oldName} RENAME TO {newName}");

        public void RenameColumn(string table, string oldName, string newName) => _dbConnection.Execute($"ALTER TABLE {table} RENAME COLUMN {oldName} TO {newName}");

        /// <summary>
        /// Only entries of type 'table' count, so a view or index with that name gives false.
        /// </summary>
        public bool ExistsTable(string table) =>
            _dbConnection.QueryFirst<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @table", new { table }) > 0;

        public void CopyData(string fromTable, string toTable, string[] columns)
        {
            // The same names are used on both sides, so both tables need these columns. Target
            // columns left out take NULL or their default, and a left-out ID gets a new rowid.
            var names = string.Join(", ", columns);
            _dbConnection.Execute($"INSERT INTO {toTable}({names}) SELECT {names} FROM {fromTable}");
        }

        public void Insert(string table, params object[] values) => InsertValues("INSERT", table, values);

        public void InsertOrIgnore(string table, params object[] values) => InsertValues("INSERT OR IGNORE", table, values);

        private void InsertValues(string insert, string table, object[] values)
        {
            var parameters = new DynamicParameters();
            for (int i = 0; i < values.Length; i++)
                parameters.Add($"p{i}", values[i]);
            _dbConnection.Execute($"{insert} INTO {table} VALUES (NULL{string.Concat(values.Select((_, i) => $", @p{i}"))})", parameters);
        }

        /// <summary>
        /// SELECT columns (all of them when none are given) FROM tableOrJoin followed by the given WHERE/ORDER tail.
        /// </summary>
        public IEnumerable<T> Select<T>(string tableOrJoin, string whereTail, params string[] columns)
        {
            // The tail follows after a space and may be empty. Select<int>("Plates", "WHERE Size >
            // 3", "ID") runs "SELECT ID FROM Plates WHERE Size > 3".
            var names = columns.Length == 0 ? "*" : string.Join(", ", columns);
            return _dbConnection.Query<T>($"SELECT {names} FROM {tableOrJoin} {whereTail}");
        }

        public void Update(string table, string column, object value, string whereTail)
        {
            // With an empty whereTail, every row of the table is updated.
            _dbConnection.Execute($"UPDATE {table} SET {column} = @value {whereTail}", new { value });
        }

        public void Delete(string table, string column, object value)
        {
            // Deletes every row whose column equals the value, not only the first.
            _dbConnection.Execute($"DELETE FROM {table} WHERE {column} = @value", new { value });
        }
    }
}
