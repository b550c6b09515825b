/*
 * Base for settings objects that are stored as JSON with Json.NET, either in a file or in a
 * string. Loading fills the existing instance instead of creating a new one, so bindings to that
 * object stay attached.
 */
using Prism.Mvvm;
using System;
using System.IO;
using Newtonsoft.Json;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class SettingsBase : BindableBase
    {
        /// <summary>
        /// This is a public property, so it is written to and read from the JSON along with the
        /// derived class's settings.
        /// </summary>
        public int Version { get; set; }

        protected SettingsBase(int version)
        {
            Version = version;
        }

        public void Save(string filename)
        {
            // The StreamWriter replaces any existing file.
            using (StreamWriter sw = new StreamWriter(filename))
            using (Newtonsoft.Json.JsonWriter jw = new Newtonsoft.Json.JsonTextWriter(sw))
            {
                Newtonsoft.Json.JsonSerializer ser = new Newtonsoft.Json.JsonSerializer();
                ser.Serialize(jw, this);
            }
        }

        public void Load(string filename)
        {
            using (StreamReader sr = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Populate only overwrites the properties present in the JSON, and all other
                // properties keep their current values.
                serializer.Populate(reader, this);
            }
        }

        public string ConvertToJSON()
        {
            using (StringWriter sw = new StringWriter())
            using (JsonWriter jw = new JsonTextWriter(sw))
            {
                Newtonsoft.Json.JsonSerializer ser = new Newtonsoft.Json.JsonSerializer();
                ser.Serialize(jw, this);
                return sw.ToString();
            }
        }

        public void LoadFromJSON(string json)
        {
            using (StringReader sr = new StringReader(json))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                JsonSerializer serializer = new JsonSerializer();
                // As with Load, this fills the current instance, so a partial JSON string changes
                // only the properties it contains.
                serializer.Populate(reader, this);
            }
        }
    }
}
