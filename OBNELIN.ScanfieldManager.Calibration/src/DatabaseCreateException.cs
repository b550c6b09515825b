using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// An exception that is thrown when creating the database fails.
    /// </summary>
    public class DatabaseCreateException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="DatabaseCreateException" />. 
        /// </summary>
        /// <param name="databasePath">The path to the database to be created.</param>
        public DatabaseCreateException(string databasePath) : base($"Could not create database at path \"{databasePath}.\"")
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseCreateException" />.
        /// </summary>
        /// <param name="databasePath">The path to the database to be created.</param>
        /// <param name="message">An error message.</param>
        public DatabaseCreateException(string databasePath, string message) : base($"Could not create database at path \"{databasePath}\": {message}")
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseCreateException" />. 
        /// </summary>
        /// <param name="databasePath">The path to the database to be created.</param>
        /// <param name="innerException">The inner exception.</param>
        public DatabaseCreateException(string databasePath, Exception innerException) : base($"Could not create database at path \"{databasePath}.\"", innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseCreateException" />.
        /// </summary>
        /// <param name="databasePath">The path to the database to be created.</param>
        /// <param name="message">An error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public DatabaseCreateException(string databasePath, string message, Exception innerException) : base($"Could not create database at path \"{databasePath}\": {message}", innerException)
        {
        }
    }
}
