using System;
using System.IO;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Where the program writes its files. The log directory is created when it is asked for.
    /// </summary>
    public class SystemIO
    {
        public static SystemIO Instance { get; } = new SystemIO();

        private string _logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBNELIN", "ScanfieldManager", "Log");

        public string LogDirectory
        {
            get { Directory.CreateDirectory(_logDirectory); return _logDirectory; }
            set { _logDirectory = value; }
        }
    }
}
