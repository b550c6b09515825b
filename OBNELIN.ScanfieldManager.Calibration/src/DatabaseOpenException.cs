using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// An exception that is thrown when opening the database fails.
    /// </summary>
    public class DatabaseOpenException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="DatabaseOpenException" />. 
        /// </summary>
        /// <param name="databasePath">The path to the database to be opened.</param>
        public DatabaseOpenException(string databasePath) : base($"Could not open database at path \"{databasePath}.\"")
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseOpenException" />.
        /// </summary>
        /// <param name="databasePath">The path to the database to be opened.</param>
        /// <param name="message">An error message.</param>
        public DatabaseOpenException(string databasePath, string message) : base($"Could not open database at path \"{databasePath}\": {message}")
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseOpenException" />. 
        /// </summary>
        /// <param name="databasePath">The path to the database to be opened.</param>
        /// <param name="innerException">The inner exception.</param>
        public DatabaseOpenException(string databasePath, Exception innerException) : base($"Could not open database at path \"{databasePath}.\"", innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseOpenException" />.
        /// </summary>
        /// <param name="databasePath">The path to the database to be opened.</param>
        /// <param name="message">An error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public DatabaseOpenException(string databasePath, string message, Exception innerException) : base($"Could not open database at path \"{databasePath}\": {message}", innerException)
        {
        }
    }
}
