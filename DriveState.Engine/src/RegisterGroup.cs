namespace DriveState.Engine
{
    /// <summary>
    /// This class defines what register group is to be read from the device.
    /// </summary>
	public class RegisterGroup
	{
        /// <summary>
        /// The initial register address by which the status registers are read.
        /// </summary>
		public int StartAddress { get; set; }

        /// <summary>
        /// The final register address by which the status registers are read.
        /// </summary>
		public int EndAddress { get; set; }
	}
}
