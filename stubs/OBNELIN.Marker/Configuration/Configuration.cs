// Stand-in for the marking host's configuration (OBNELIN.Marker.Configuration): workspace configurations and the
// configuration manager, which reads each named configuration from the JSON file <name>.json in its configuration directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;

namespace OBNELIN.Marker.Configuration
{
    public enum MultiHeadMode
    {
        None,
        DualHeadCalibration,
    }

    public class WorkspaceConfiguration
    {
        /// <summary>A rectangular field: its size and the offset of its centre.</summary>
        public class Field
        {
            public dvec3 Size { get; set; }
            public dvec3 Offset { get; set; }
        }

        public class ScanControllerSettings
        {
            public string Name { get; set; }
            public bool IsEnabled { get; set; }
            public dvec3 FieldSize { get; set; }
            public dvec3 Offset { get; set; }
            public double CornerRadius { get; set; }
        }

        public string Name { get; set; }
        public MultiHeadMode MultiHeadMode { get; set; }
        public Field Workspace { get; set; } = new Field();
        public double CornerRadius { get; set; }
        public List<ScanControllerSettings> ScanControllers { get; set; } = new List<ScanControllerSettings>();

        /// <summary>The field all enabled scan controllers reach; set by <see cref="UpdateSize"/>.</summary>
        public Field IntersectedField { get; set; } = new Field();

        /// <summary>
        /// Recomputes <see cref="IntersectedField"/>: the intersection of the enabled scan controllers' fields, or the
        /// workspace while no controller is enabled.
        /// </summary>
        public void UpdateSize()
        {
            var enabled = ScanControllers.Where(n => n.IsEnabled).ToList();
            if (!enabled.Any())
            {
                IntersectedField = new Field { Size = Workspace.Size, Offset = Workspace.Offset };
                return;
            }
            var low = enabled.Select(n => n.Offset - 0.5 * n.FieldSize).Aggregate(dvec3.Max);
            var high = enabled.Select(n => n.Offset + 0.5 * n.FieldSize).Aggregate(dvec3.Min);
            var size = dvec3.Max(high - low, dvec3.Zero);
            IntersectedField = new Field { Size = size, Offset = 0.5 * (low + high) };
        }
    }

    public partial class ConfigurationManager
    {
        public ConfigurationManager(string configurationDirectory)
        {
            ConfigurationDirectory = configurationDirectory;
        }

        public string ConfigurationDirectory { get; set; }

        public T LoadConfiguration<T>(string name) =>
            JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(ConfigurationDirectory, name + ".json")));
    }
}
