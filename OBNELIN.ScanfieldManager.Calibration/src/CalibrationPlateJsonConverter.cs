/*
 * Lets Json.NET read and write a CalibrationPlate by handing the reader or writer to the plate's
 * own Deserialize and Serialize, which store its settings as an array of path, type and value
 * items.
 */
using Newtonsoft.Json;
using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Json converter for serializing <see cref="CalibrationPlate"/>
    /// </summary>
    public class CalibrationPlateJsonConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
            => typeof(CalibrationPlate).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
           // Derived types pass CanConvert, but only the exact CalibrationPlate type is built
           // here; any other type gets null.
           if(objectType == typeof(CalibrationPlate))
            {
                var plate = new CalibrationPlate();
                // The constructor's defaults stay unless an item with the same path replaces them.
                plate.Deserialize(reader,serializer);
                return plate;
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Values that are not plates write nothing.
            if (value is CalibrationPlate plate)
                plate.Serialize(writer, serializer);
        }
    }
}
