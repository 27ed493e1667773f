namespace JTAG
{
    /// <summary>
    /// The sixteen states of the TAP controller, in the order of the SVF state names RESET to
    /// IRUPDATE. SVFFile passes state lists as indexes into this order.
    /// </summary>
    public enum TAPControllerState : int
    {
        Test_Logic_Reset, Run_Test_Idle,
        Select_DR_Scan, Capture_DR, Shift_DR, Exit1_DR, Pause_DR, Exit2_DR, Update_DR,
        Select_IR_Scan, Capture_IR, Shift_IR, Exit1_IR, Pause_IR, Exit2_IR, Update_IR
    }

    /// <summary>
    /// How a data register scan is made: Normal applies the headers and trailers set by
    /// SetHDR/SetTDR, DefaultOperation lets the interface scan the data as it is.
    /// </summary>
    public enum ScanDRMode
    {
        Normal,
        DefaultOperation
    }

    /// <summary>
    /// A JTAG interface that SVF commands are executed on. Data arrays hold bit 0 in the low bit
    /// of element 0. A null TDO means no compare; a header or trailer of length 0 is removed.
    /// </summary>
    public interface IJTAG
    {
        TAPControllerState DREndState { get; set; }
        TAPControllerState IREndState { get; set; }

        /// <summary>
        /// The TCK frequency in Hz.
        /// </summary>
        double TCKFrequency { get; set; }

        void SetDefaultTCKFrequency();
        void ResetTAPController();

        /// <summary>
        /// Moves the TAP controller to the state with the given index in one clock.
        /// </summary>
        void SetTAPControllerState(int state);

        /// <summary>
        /// Walks the TAP controller through the given state indexes, one clock each.
        /// </summary>
        void SetTAPControllerState(int[] states);

        void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length);
        void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length);
        void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length);
        void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length);

        void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset,
            byte[] smask, int smaskOffset, int length, ScanDRMode mode);
        void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset,
            byte[] smask, int smaskOffset, int length);

        /// <summary>
        /// Holds runState for the given number of TCK clocks, then moves to endState.
        /// </summary>
        void RunTest(TAPControllerState runState, long tckCount, TAPControllerState endState);
    }
}
