  /// <summary>
  /// Gives named meanings to fixed numeric codes, with every member pinned to an explicit value, so
  /// any conversion to or from raw integers depends on these exact numbers. Most enums are backed
  /// by uint. The int-backed ones allow -1 to mean "leave unchanged", or use the sign to select an
  /// option. StartStopInfo holds single-bit values that combine with bitwise operators, and
  /// SignalType computes some members arithmetically from earlier ones.
  /// </summary>
  public enum AnalogInputTriggerSlope : uint
  {
    FALLING_EDGE = 0,
    RISING_EDGE = 1
  }

  public enum AnalogInputChannel : uint
  {
    /// <summary>
    /// Channels here count from 0, whereas WaveformChannel counts from 1 and keeps 0 for no
    /// channel.
    /// </summary>
    CHANNEL_1 = 0,
    CHANNEL_2 = 1
  }

  /// <summary>
  /// The int backing is what permits negative members: negative values select DX or DY, positive
  /// values select DZ or DW, and 0 turns scaling off.
  /// </summary>
  public enum ScaleAnalogInAsDimension : int
  {
    IN_DX_SCALE = -2,
    IN_DY_SCALE = -1,
    NO_SCALE = 0,
    IN_DZ_SCALE = 1,
    IN_DW_SCALE = 2
  }

  public enum DirectionNumber : uint
  {
    XY_STAGE_0 = 0,
    XY_STAGE_1 = 1
  }

  /// <summary>
  /// Same names and values 0 to 3 as SyncStatusType, so casting one to the other by number keeps
  /// the member name.
  /// </summary>
  public enum FieldEncodingStatus : uint
  {
    I_AM_THE_MASTER = 0,
    SYNCHRONIZED = 1,
    NOT_SYNCHRONIZED = 2,
    UNKNOWN = 3
  }

  public enum StepperMotorPort : uint
  {
    OUTPUT_1 = 1,
    OUTPUT_2 = 2,
    /// <summary>
    /// 3 equals OUTPUT_1 | OUTPUT_2, so each output can be tested in a port value with a bitwise
    /// AND.
    /// </summary>
    OUTPUT_1_AND_2 = 3
  }

  public enum StepperMotorDirection : int
  {
    UNSEST_DIRECTION_SIGNAL = 0,
    SET_DIRECTION_SIGNAL = 1,
    /// <summary>
    /// -1 needs the signed int backing and, by its name, leaves the direction signal as it is;
    /// StepperMotorEnable uses the same 0, 1 and -1 scheme.
    /// </summary>
    DIRECTION_SIGNAL_UNCHANGED = -1
  }

  public enum StepperMotorEnable : int
  {
    UNSET_ENABLE_SIGNAL = 0,
    SET_ENABLE_SIGNAL = 1,
    ENABLE_SIGNAL_UNCHANGED = -1
  }

  public enum StepperMotorSwitchSignal : int
  {
    /// <summary>
    /// Here 0 is USE and 1 is UNUSE, the reverse of the unset/set order in the two enums above, so
    /// convert by member name rather than assuming 1 means on.
    /// </summary>
    UNCHANGE_SWITCH_SIGNAL = -1,
    USE_SWITCH_SIGNAL = 0,
    UNUSE_SWITCH_SIGNAL = 1
  }

  public enum WaveformChannel : uint
  {
    /// <summary>
    /// 0 stands for no channel, and channels 1 to 8 equal their own numbers.
    /// </summary>
    NOTHING_SET = 0,
    CHANNEL_1 = 1,
    CHANNEL_2 = 2,
    CHANNEL_3 = 3,
    CHANNEL_4 = 4,
    CHANNEL_5 = 5,
    CHANNEL_6 = 6,
    CHANNEL_7 = 7,
    CHANNEL_8 = 8
  }

  public enum SyncErrorInfo : uint
  {
    MASTER_HANDSHAKE_TIMEOUT = 0,
    MASTER_SYNC_TIMEOUT = 1,
    MASTER_FRAME_ERROR = 2,
    MASTER_FRAME_LENGHT_INVALID = 3,
    MASTER_SYMBOL_ERROR = 4,
    MASTER_CLOCK_ERROR = 5,
    MASTER_SYNC_SHIFT = 6,
    MASTER_EXT_START = 7,
    SLAVE_HANDSHAKE_TIMEOUT = 8,
    SLAVE_SYNC_TIMEOUT = 9,
    SLAVE_FRAME_ERROR = 10,
    SLAVE_FRAME_LENGHT_INVALID = 11,
    SLAVE_SYMBOL_ERROR = 12,
    MASTER_OR_SLAVE_SYNC_LOSS = 13,
    MASTER_OR_SALVE_ERRPR_STOP = 14,
    MASTER_OR_SLAVE_EXTERNAL_STOP = 15,
    /// <summary>
    /// The head values run from 16 to 21 and from 24 to 29, skipping 22 and 23. They equal the bit
    /// indices of the HEAD_A and HEAD_B flags in StartStopInfo; for example, 2^16 = 65536.
    /// </summary>
    SL2_100_STATUS_HEAD_A_0 = 16,
    SL2_100_STATUS_HEAD_A_1 = 17,
    SL2_100_STATUS_HEAD_A_2 = 18,
    SL2_100_STATUS_HEAD_A_3 = 19,
    SL2_100_STATUS_HEAD_A_4 = 20,
    SL2_100_STATUS_HEAD_A_5 = 21,
    SL2_100_STATUS_HEAD_B_0 = 24,
    SL2_100_STATUS_HEAD_B_1 = 25,
    SL2_100_STATUS_HEAD_B_2 = 26,
    SL2_100_STATUS_HEAD_B_3 = 27,
    SL2_100_STATUS_HEAD_B_4 = 28,
    SL2_100_STATUS_HEAD_B_5 = 29,
    MASTER_CLK_INVALID = 30,
    PLL_LOSS = 31
  }

  public enum TuningType : uint
  {
    VECTOR_TUNING = 0,
    JUMP_TUNING = 1,
    RESERVED_2 = 2,
    GALVO_CURRENT = 3,
    SCAN_AHEAD = 4,
    SIMULATED_INTELLISCAN = 5,
    RESERVED_6 = 6,
    RESERVED_7 = 7,
    RESERVED_8 = 8,
    RESERVED_9 = 9,
    RESERVED_10 = 10,
    RESERVED_11 = 11,
    RESERVED_12 = 12,
    RESERVED_13 = 13,
    RESERVED_14 = 14,
    /// <summary>
    /// 15 is the largest value and fits in four bits; 2 and 6 to 14 are named as reserved.
    /// </summary>
    NOT_AVAILABLE = 15,
  }

  public enum TimeoutMode : uint
  {
    CONTINUE_WITH_NEXT_LIST_CMD = 0,
    ABORT_LIST_BY_STOP_EXECUTION = 1,
    ABORT_LIST_BY_SIMULATE_EXT_STOP = 2,
    WAIT_A_FULL_CYCLE = 3
  }

  /// <summary>
  /// Every nonzero member is a distinct power of two, so a status word is the bitwise OR of several
  /// members; for example, 1 | 512 = 513 reads as internal start plus laser enabled. No member
  /// holds 64, 128, 256, 4194304 or 8388608. The enum has no Flags attribute, so ToString on a
  /// combined value prints the plain number.
  /// </summary>
  public enum StartStopInfo : uint
  {
    NOTHING_SET = 0,
    INTERNAL_LIST_EXECUTION_STARTED = 1,
    EXTERNAL_LIST_EXECUTION_STARTED = 2,
    INTERNAL_LIST_STOP_HAPPENED = 4,
    EXTERNAL_LIST_STOP_HAPPENED = 8,
    CURRENTLY_NO_EXTERNAL_STOP_SET = 16,
    TIMEOUT_WITH_TIME_STAMP_COUNTER = 32,
    LASER_ENABLED = 512,
    LASER_SIGNALS_LOW_ACTIVE = 1024,
    START_QUEUE_OVERFLOW = 2048,
    CURRENTLY_NO_EXTERNAL_START_SET = 4096,
    LASER_ON_LOW_ACTIVE = 8192,
    LASER_CONTROL_SIGNAL_ENABLED = 16384,
    ETH_LINK_LOSS_DETECTED = 32768,
    HEAD_A_FRAME_COUNT_FAILURE = 65536,
    HEAD_A_UNALLOWED_PULSE_LENGTH = 131072,
    HEAD_A_PREAMBLE_FAILURE = 262144,
    HEAD_A_SUB_FRAME_BIT_COUNT_FAILURE = 524288,
    HEAD_A_PARITY_FAILURE = 1048576,
    HEAD_A_OUT_DATED_DATA = 2097152,
    HEAD_B_SUB_FRAME_COUNT_FAILURE = 16777216,
    HEAD_B_UNALLOWED_PULSE_LENGTH = 33554432,
    HEAD_B_PREAMBLE_FAILURE = 67108864,
    HEAD_B_SUB_FRAME_BIT_COUNT_FAILURE = 134217728,
    HEAD_B_PARITY_FAILURE = 268435456,
    HEAD_B_OUT_DATED_DATA = 536870912
  }

  public enum SkyWritingModes : uint
  {
    OFF = 0,
    MODE_1 = 1,
    MODE_2 = 2,
    MODE_3 = 3
  }

  public enum StopEvent : uint
  {
    NO_STOP_EVENT = 0,
    CRITICAL_EDGE_POSITION = 1,
    AD_CONVERTER_ERROR = 2,
    CRITICAL_TEMPERATURE = 3,
    POWER_SUPPLY_VOLTAGE_DROP_DOWN = 4,
    INVALID_RUN_CONDITION_FLAGS = 5,
    CONTROL_STRUCTURE_IO_FLAG_MISMATCH = 6,
    ERASE_FLASH_MEMORY = 7,
    PROGRAM_FLASH_MEMORY_ERROR = 8,
    USER_STARTED_PROGRAM_FLASH_MEMORY = 9,
    USER_STOPPED_GALVO_CONTROL = 10,
    CONTROLLER_CHANGE_BY_USER_IN_NORMAL_MODE = 11,
    CONTROLLER_CHANGE_BY_USER_IN_DEV_MODE = 12,
    WATCHDOG_TEN_MICTO_SECOND_TIMEOUT = 13,
    POSITION_ACKNOWLEDGE_TIMEOUT_ERROR = 14,
    OBSERVER_STATE_EK_BULGED = 15,
    /// <summary>
    /// The number in each reserved name differs from its value: RESERVED_10 to RESERVED_13 hold 16
    /// to 19.
    /// </summary>
    RESERVED_10 = 16,
    RESERVED_11 = 17,
    RESERVED_12 = 18,
    RESERVED_13 = 19,
    ENCODER_COM_FAILURE = 20,
    ENCODER_FAILURE = 21,
    EK_CURRENT_BULGED = 22,
    ENCODER_MIN_MAX_DETECTION_FAIL = 23,
    ENCODER_PHASE_DETECTION_FAIL = 24,
    MAX_ACCELERATION_EXCEEDED = 25,
    STARTUP_CURRENT_NOT_REACHED = 26,
    OVER_CURRENT = 27,
    PARAMETER_ERROR = 28
  }

  public enum StoreProgramMode : uint
  {
    SAVE_STANDALONE_BASIC = 0,
    ERASE = 1,
    SAVE_STANDALONE_FULL = 2
  }

  public enum TrafoApplyMode : uint
  {
    ON_NEXT_LIST_CMD = 0,
    AT_ONCE_LASER_OFF = 1,
    ON_GO_TO_OR_JUMP = 2,
    AT_ONCE = 3
  }

  public enum SyncStatusStates : uint
  {
    /// <summary>
    /// 0 is INVALID, so a default-initialised field of this type reads as INVALID.
    /// </summary>
    INVALID = 0,
    QUADAXIS_DELAY_INVALID = 1,
    SLAVE_INCOMPATIBLE = 2,
    MASTER_INCOMPATIBLE = 3,
    CONNECTION_TO_MASTER_LOST = 4,
    CONNECTION_TO_SLAVE_LOST = 5
  }

  public enum SyncStatusType : uint
  {
    I_AM_THE_MASTER = 0,
    SYNCHRONIZED = 1,
    NOT_SYNCHRONIZED = 2,
    UNKNOWN = 3,
  }
  public enum SignalType : uint
  {
    LASER_ON = 0,
    STATUS_AX = 1,
    STATUS_AY = 2,
    STATUS_AZ = 3,
    STATUS_BX = 4,
    STATUS_BY = 5,
    STATUS_BZ = 6,
    SAMPLE_X = 7,
    SAMPLE_Y = 8,
    SAMPLE_Z = 9,
    SAMPLE_AX_CORR = 10,
    SAMPLE_AY_CORR = 11,
    SAMPLE_AZ_CORR = 12,
    SAMPLE_BX_CORR = 13,
    SAMPLE_BY_CORR = 14,
    SAMPLE_BZ_CORR = 15,
    STATUS_AX_LASER_ON = 16,
    STATUS_AY_LASER_ON = 17,
    STATUS_BX_LASER_ON = 18,
    STATUS_BY_LASER_ON = 19,
    SAMPLE_AX_OUT = 20,
    SAMPLE_AY_OUT = 21,
    SAMPLE_BX_OUT = 22,
    SAMPLE_BY_OUT = 23,
    LASER_AUTOMATIC_CTRL_PARAM = 24,
    SAMPLE_AX_TRANS = 25,
    SAMPLE_AY_TRANS = 26,
    SAMPLE_AZ_TRANS = 27,
    SAMPLE_BX_TRANS = 28,
    SAMPLE_BY_TRANS = 29,
    SAMPLE_BZ_TRANS = 30,
    LASER_VECTOR_CTRL_PARAM = 31,
    FOCUS_SHIFT = 32,
    ANALOG_OUT_1 = 33,
    ANALOG_OUT_2 = 34,
    DIGITAL_16BIT_OUT = 35,
    DIGITAL_8BIT_OUT = 36,
    PULSE_LENGTH = 37,
    LASER_HALF_PERIOD = 38,
    FREE_VARIABLE_0 = 39,
    FREE_VARIABLE_1 = 40,
    FREE_VARIABLE_2 = 41,
    FREE_VARIABLE_3 = 42,
    COUNTER_ENCODER_0 = 43,
    COUNTER_ENCODER_1 = 44,
    MARK_SPEED = 45,
    DIGITAL_16BIT_IN_EXTENSION_1 = 46,
    ZOOM_VALUE = 47,
    FREE_VARIABLE_4 = 48,
    FREE_VARIABLE_5 = 49,
    FREE_VARIABLE_6 = 50,
    FREE_VARIABLE_7 = 51,
    TIME_STAMP = 52,
    WOBBEL_AMPLITUDE = 53,
    READ_ANALOG_IN = 54,
    SCALED_ENCODER_X = 55,
    SCALED_ENCODER_Y = 56,
    SCALED_ENCODER_Z = 57,
    RS232 = 58,
    MCBSP_IN = 59,
    MCBSP_FLY_X = 60,
    MCBSP_FLY_Y = 61,
    MCBSP_FLY_Z = 62,
    /// <summary>
    /// Derived value: SAMPLE_X is 7, so this is 67, and no member holds 63 to 66.
    /// </summary>
    STREAM_PARSER_CHANNEL = SAMPLE_X + 60,
    /// <summary>
    /// 67 + 13 gives 80, and the seven members after it step by one. The SL2100 inputs therefore
    /// take 80 to 83 and the outputs 84 to 87, ending just below CYCLE_TIMEL_CMD at 88. Changing
    /// SAMPLE_X or STREAM_PARSER_CHANNEL shifts all of these and can collide with 88.
    /// </summary>
    SL2100_IN_HEAD_AX = STREAM_PARSER_CHANNEL + 13,
    SL2100_IN_HEAD_AY = SL2100_IN_HEAD_AX + 1,
    SL2100_IN_HEAD_BX = SL2100_IN_HEAD_AY + 1,
    SL2100_IN_HEAD_BY = SL2100_IN_HEAD_BX + 1,
    SL2100_OUT_HEAD_AX = SL2100_IN_HEAD_BY + 1,
    SL2100_OUT_HEAD_AY = SL2100_OUT_HEAD_AX + 1,
    SL2100_OUT_HEAD_BX = SL2100_OUT_HEAD_AY + 1,
    SL2100_OUT_HEAD_BY = SL2100_OUT_HEAD_BX + 1,
    CYCLE_TIMEL_CMD = 88,
    CYCLE_TIMED_CMD = 89,
    CYCLE_TIME_LOOP = 90,
    CYCLE_TIME_SUM = 91,
    MXM_CONFIG_REGISTER = 92,
    /// <summary>
    /// No member holds 93 to 101 or 104, so raw codes in those gaps have no name here.
    /// </summary>
    AOUT_1_AND_2 = 102,
    DIG_OUT_1_AND_2 = 103,
    MEASUREMENT_MODE_0 = 105,
    MEASUREMENT_MODE_1 = 106,
    MEASUREMENT_MODE_2 = 107,
    MEASUREMENT_MODE_3 = 108,
  }
