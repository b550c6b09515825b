namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// position respectively the data location in grid
    /// </summary>
    public struct LocationValue1D
    {
        /// <summary>
        /// Grid column and row of a single scalar value.
        /// </summary>
        public int Column { get; set; }
        public int Row { get; set; }
        public double Value { get; set; }

        public override string ToString()
        {
            return string.Format($@"Column={Column}, Row={Row}, Value={Value}");
        }
    }
}
