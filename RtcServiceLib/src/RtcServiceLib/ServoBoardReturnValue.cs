
/// <summary>
/// Gives explicit uint codes to the values that can be read back from a servo board: positions,
/// currents, temperatures, voltages, identity and version words, diagnostic flags and elapsed time.
/// Each member sets its own value, so declaration order carries no meaning. The codes fall in
/// separate ranges with gaps between them, and a cast from any unlisted uint still compiles to an
/// unnamed value.
/// </summary>
public enum ServoBoardReturnValue : uint
{
    GET_STATUS = 1280u,
    GET_REAL_POSITION = 1281u,
    GET_SET_POSITION = 1282u,
    GET_POSITION_ERROR = 1283u,
    GET_CURRENT = 1284u,
    GET_PWM = 1285u,
    GET_SPEED = 1286u,
    GET_UNFILTERED_POS_ERROR = 1287u,
    GET_UNFILTERED_POSITION = 1288u,
    GET_AXIS_ID = 1299u,
    GET_GALVO_TEMPERATURE = 1300u,
    GET_HEAD_TEMPERATURE = 1301u,
    GET_AGC_VOLTAGE = 1302u,
    GET_DSP_CORE_VOLTAGE = 1303u,
    GET_DSP_IO_VOLTAGE = 1304u,
    GET_MEASUREMENT_3 = 1305u,
    GET_AD_CONVERTER_VOLTAGE = 1306u,
    GET_AGC_CURRENT = 1307u,
    GET_HARDWARE_VERSION = 1308u,
    GET_HEATER_PWM = 1309u,
    GET_SN_LOW = 1310u,
    GET_SN_HIGH = 1311u,
    GET_AN_LOW = 1312u,
    GET_AN_HIGH = 1313u,
    GET_FIRMWARE_VERSION = 1314u,
    GET_CALIBRATION = 1315u,
    GET_APERTURE = 1316u,
    GET_WAVELENGTH = 1317u,
    GET_CONTROL_DEF_INDEX = 1318u,
    GET_STORED_MODE_NUMBER = 1319u,
    GET_DIAGNOSTIC_FLAGS_L = 1320u,
    GET_DIAGNOSTIC_FLAGS_H = 1321u,
    GET_STOP_EVENT = 1322u,
    GET_DIAGNOSTIC_STOP_FLAGS_L = 1323u,
    GET_DIAGNOSTIC_STOP_FLAGS_H = 1324u,
    /// <summary>
    /// The elapsed time has one code each for seconds, minutes, hours and days, 1327 to 1330.
    /// </summary>
    GET_ELAPSED_SECONDS = 1327u,
    GET_ELAPSED_MINUTES = 1328u,
    GET_ELAPSED_HOURS = 1329u,
    GET_ELAPSED_DAYS = 1330u,
    GET_ENCODER_STATUS_VOLATILE = 1341u,
    GET_OPTIONS = 1343u,
    GET_FAIL_SAFE_EVENT_COUNT = 1374u,
    GET_INTELLI_DRILL_TO_RTC_LATENCY = 1375u,
    GET_DELAYED_SET_POS_ADJUST_DELTA = 1380u,
    GET_DELAYED_SET_POS_ADJUST_TOTAL = 1380u,
    /// <summary>
    /// At 8618 this member is far outside its neighbours, so Enum.GetValues, which sorts by value,
    /// lists it between the 3584 block and 10752.
    /// </summary>
    GET_RESPONSIVE_VAL = 8618u,
    /// <summary>
    /// The values drop back here and fill gaps left above, such as 1289 to 1298, 1326 and 1345.
    /// </summary>
    GET_ERROR_VARIABLE_E_K = 1289u,
    GET_CURRENT_ERROR_INT = 1290u,
    GET_MISC_SIGNALS = 1291u,
    GET_ADDRESS_DATA = 1292u,
    GET_SET_CURRENT = 1293u,
    GET_OPEN_LOOP_X = 1294u,
    GET_OPEN_LOOP_Y = 1295u,
    GET_ADDRESS_SHIFT_DATA = 1296u,
    GET_Z_POSITION = 1298u,
    GET_DIAGNOSTIC_POSITION_ADC_INIT = 1326u,
    GET_DSCB_FPGA_RETURN_CHANNEL = 1345u,
    /// <summary>
    /// The run from 18433 to 18448 is consecutive except 18437 to 18439, which have no name.
    /// </summary>
    GET_DSP_BUILD_NUMBER = 18433u,
    GET_DSP_FIRMWARE_REVISION = 18434u,
    GET_DSP_FIRMWARE_SUB_VERSION = 18435u,
    GET_DSP_FIRMWARE_VERSION = 18436u,
    GET_FPGA_FIRMWARE_BUILD = 18440u,
    GET_FPGA_FIRMWARE_REVISION = 18441u,
    GET_FPGA_FIRMWARE_SUB_VERSION = 18442u,
    GET_FPGA_FIRMWARE_VERSION = 18443u,
    GET_ENC_FIRMWARE_BUILD = 18444u,
    GET_ENC_FIRMWARE_REVISION = 18445u,
    GET_ENC_FIRMWARE_SUB_VERSION = 18446u,
    GET_ENC_FIRMWARE_VERSION = 18447u,
    GET_COMMIT_SHA_0 = 18448u,
    /// <summary>
    /// Modes 1 to 4 map to the consecutive codes 3584 to 3587.
    /// </summary>
    GET_CONTROL_DEFINITION_MODE_1 = 3584u,
    GET_CONTROL_DEFINITION_MODE_2 = 3585u,
    GET_CONTROL_DEFINITION_MODE_3 = 3586u,
    GET_CONTROL_DEFINITION_MODE_4 = 3587u,
    DSCB_SEND_DATA_TO_ENCODER = 10752u
}
