
/// <summary>
/// Gives explicit uint codes to commands sent to a servo board. SET_CONTROL_DEF_INDEX, at 4352, is
/// declared last but has the smallest value, so sort by value rather than relying on declaration
/// order.
/// </summary>
public enum ServoBoardSetCommand : uint
{
    WRITE_OPTIONS = 4608u,
    SET_HIGH_B_ADDRESS = 6656u,
    SET_READBACK_SYNC_VALUE = 8448u,
    SET_READ_BACK_RIGHT_SHIFT = 8704u,
    ERASE_DSP_FLASH_SECTORS = 9120u,
    DSCB_WRITE_PROGRAMM_CODE = 9379u,
    READ_PROGRAM_BUFFER = 9472u,
    DSCB_RETURN_ADDRESS = 9984u,
    DSCB_SEND_TO_ENCODER_SILENT = 11008u,
    ERASE_FPGA_FLASH_SECTORS = 11936u,
    SEND_DATA_TO_FPGA = 32256u,
    SEND_ADDRESS_TO_FPGA = 32512u,
    TRANSFER_DATA_TO_MEM = 32768u,
    TRANSFER_BLOCK_TO_MEM = 65280u,
    SET_CONTROL_DEF_INDEX = 4352u
}
