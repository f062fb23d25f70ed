namespace DriveState.Engine
{
    /// <summary>
    /// This class defines the registers keys.
    /// </summary>
	internal static class StatusRegisterKey
	{
		/// <summary>
		/// The key text matches the constant name, and lookups go by this exact string, so changing
		/// the value without changing the reading side breaks the match.
		/// </summary>
		public const string DWEZVCR1 = "DWEZVCR1";

		/// <summary>
		/// The numbered keys are separate strings, so each suffix names its own entry and none
		/// stands in for another.
		/// </summary>
		public const string DWEZVCR2 = "DWEZVCR2";

		public const string DWEZVCR3 = "DWEZVCR3";

		public const string DWEZVCR4 = "DWEZVCR4";

		/// <summary>
		/// As with the other keys, the string value is the lookup key, so it must stay unique
		/// within this class.
		/// </summary>
		public const string DWEZPID = "DWEZPID";

		/// <summary>
		/// A repeated value here would make two constants resolve to the same entry.
		/// </summary>
		public const string DWEZEN = "DWEZEN";

		/// <summary>
		/// For the Software product number stored in flash memory on the device.
		/// </summary>
		public const string SWVER = "SWVER";

		/// <summary>
		/// Indicates the general state of the device.
		/// </summary>
		public const string DRVSTAT = "DRVSTAT";

		/// <summary>
		/// Indicates the CPU load on the device.
		/// </summary>
		public const string DRVCPULOAD = "DRVCPULOAD";

		/// <summary>
		/// Indicates whether programming is enabled from the host to the device.
		/// </summary>
		public const string PROGEN = "PROGEN";

		/// <summary>
		/// Indicates to the host that the device has entered ROM mode.
		/// </summary>
		public const string ROMENTER = "ROMENTER";

		/// <summary>
		/// Indicates to the host that the device has entered RAM mode.
		/// </summary>
		public const string RAMENTER = "RAMENTER";

		/// <summary>
		/// Indicates to the host that the device has been completely initialized and all drives are ready to run motors.
		/// </summary>
		public const string DRVINIT = "DRVINIT";

		/// <summary>
		/// Production code - Device identification code.
		/// </summary>
		public const string PRODCODE = "PRODCODE";

		/// <summary>
		/// Flash checksum. Can be used by embedded host to determine if reprogramming of device is necessary.
		/// </summary>
		public const string CHKSUM = "CHKSUM";

		/// <summary>
		/// Allows the host to identify itself to the device.
        /// </summary>
		public const string USERID = "USERID";

		/// <summary>
		/// Allows the host to identify itself to the device.
		/// </summary>
		public const string DRVPASS = "DRVPASS";

		/// <summary>
		/// Indicates the current access level that the host has to the device.
		/// </summary>
		public const string ACCESSLVL = "ACCESSLVL";

		/// <summary>
		/// The time it takes for the device to process all new commands.
		/// </summary>
		public const string SCANTIME = "SCANTIME";

		/// <summary>
		/// The software identification number unique to each device.
        /// </summary>
		public const string SWID = "SWID";

		/// <summary>
		/// The customer number of the owner of an OEM device.
		/// </summary>
		public const string CUSTNO = "CUSTNO";

		/// <summary>
		/// The name of the device's OEM software.
		/// </summary>
		public const string DWEZPLTFRM = "DWEZPLTFRM";

		/// <summary>
		/// The control method.
		/// </summary>
		public const string CTRLMTD = "CTRLMTD";

		/// <summary>
		/// The product region code.
		/// </summary>
		public const string REGION = "REGION";

	}
}
