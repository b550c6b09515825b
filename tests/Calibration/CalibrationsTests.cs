/*
 * Finds the calibration types in the calibration assembly by reflection and checks there are
 * exactly four. For each one it changes every numeric and boolean setting, then checks that the
 * settings survive a SetConfig then GetConfig round trip on a fresh instance.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using OBNELIN.ScanfieldManager.Calibration;
using Xunit;

namespace ScanfieldSuite.Tests.Calibration
{
    public class CalibrationsTests
    {
        [Fact]
        public void FindsTheFourCalibrationsWhoseSettingsRoundTrip()
        {
            var types = Calibrations.GetAvailableCalibrations(typeof(ICalibration).Assembly).ToList();

            // Names are sorted so the discovery order does not matter.
            Assert.Equal(new[] { "LargeFieldXYCalibration", "MultiFieldXYCalibration", "SingleFieldXYCalibration", "ZCalibration" },
                types.Select(n => n.Name).OrderBy(n => n));
            foreach (var type in types)
            {
                // Every setting gets a value other than its default.
                var changed = JObject.Parse(((ICalibration)Activator.CreateInstance(type)).GetConfig());
                foreach (var property in changed.Properties())
                {
                    // Integers gain 1, floats gain 0.5 and booleans flip; other tokens are kept as
                    // they are.
                    property.Value = property.Value.Type switch
                    {
                        JTokenType.Integer => (long)property.Value + 1,
                        JTokenType.Float => (double)property.Value + 0.5,
                        JTokenType.Boolean => !(bool)property.Value,
                        _ => property.Value
                    };
                }

                // A fresh instance starts from defaults, so each changed value must come from
                // SetConfig.
                var calibration = (ICalibration)Activator.CreateInstance(type);
                calibration.SetConfig(changed.ToString());

                Assert.Equal(changed.ToString(), JObject.Parse(calibration.GetConfig()).ToString());
            }
        }
    }
}
