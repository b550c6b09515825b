/*
 * Holds the editor's user settings: recent documents, an IP address, the backup choice and folder,
 * field parameters and display units, with defaults for everything except IP and CreateBackup.
 */
using OBNELIN.Marker.Corrections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MultiPointEditor.Common
{
    public class MultiPointEditorSettings
    {
        /// <summary>
        /// An ObservableCollection, so bound lists update as entries change.
        /// </summary>
        public ObservableCollection<string> RecentDocuments { get; set; } = new ObservableCollection<string>();

        public string IP { get; set; }

        public bool CreateBackup { get; set; }

        public string BackupPath { get; set; } = @"C:\Documents and Settings\All Users\Application Data\OBNELIN\Correction Files\Backup";

        public HashSet<FieldParameter> FieldParameters { get; set; } = new HashSet<FieldParameter>();

        public DisplayUnits DisplayUnits { get; set; } = DisplayUnits.Bit20;
    }
}
