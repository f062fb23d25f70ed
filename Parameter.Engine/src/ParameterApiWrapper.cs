/*
 * Wraps a natively loaded parameter library and turns each exported Cdecl function into a typed
 * managed call. Each public method finds its export on demand through GetUnmanagedDelegate, calls
 * it, and returns the native uint status code unchanged. Numeric results come back through a
 * pointer-sized out slot and are narrowed to int before they reach the caller. All calls share the
 * library handle given to the constructor, which stays valid only until Dispose frees it.
 * ParameterEngine calls InitializeDll first, right after loading the library.
 */
namespace Parameter.Engine
{
	using System.Runtime.InteropServices;
	using System.Text;

	using FenriRix.Base;

	using RenvarelLib.Logging;

	public class ParameterApiWrapper
	{
		/// <summary>
		/// Module handle from the library load. Every export lookup and the final FreeLibrary call
		/// use it, so it must not be freed while calls are still being made.
		/// </summary>
		private readonly System.IntPtr pDll;

        public ParameterApiWrapper(System.IntPtr dllPointer)
        {
            this.pDll = dllPointer;
        }

	    /// <summary>
        /// Unloads the DLL from memory.
        /// </summary>
        /// <returns>Boolean indicating if the library was successfully freed.</returns>
	    public bool Dispose()
	    {
	        // An exception while freeing the handle is logged and turned into a false result
	        // instead of being passed on.
	        try
	        {
	            return NativeMethods.FreeLibrary(this.pDll);
	        }
	        catch (System.Exception ex)
	        {
                EventLog.LogError("Failed to free parameter library. Exception: {0}", ex);
	        }

	        return false;
	    }

		/// <summary>
		/// Each delegate type's name is also the export name looked up in the library, so these
		/// names must match the native exports exactly; renaming a delegate breaks the lookup.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint InitDLL(int nTerminalID);

		public uint InitializeDll()
		{
			InitDLL InitDLL = GetUnmanagedDelegate<InitDLL>();

			// The native initializer is always called with a fixed argument of 1, and its status
			// is returned unchanged.
			return InitDLL(1);
		}

		#region SetValue API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_SetValue(
			int ParameterID,
			int Value);

		/// <summary>
		/// ParameterEngine calls ParameterSetEnter only after this returns zero.
		/// </summary>
		public uint ParameterSetValue(int parameterId, int value)
		{
			Param_SetValue SetValue = GetUnmanagedDelegate<Param_SetValue>();

			return SetValue(parameterId, value);
		}
		#endregion

		#region SetEnter API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_SetEnter();

		public uint ParameterSetEnter()
		{
			Param_SetEnter SetEnter = GetUnmanagedDelegate<Param_SetEnter>();

			return SetEnter();
		}
		#endregion

		#region GetValue API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetValue(
			int ParameterID,
			out System.IntPtr Value);

		public uint ParameterGetValue(int parameterId, out int value)
		{
			Param_GetValue GetValue = GetUnmanagedDelegate<Param_GetValue>();

			System.IntPtr vPtr;
			uint ret = GetValue(parameterId, out vPtr);
			// The out value is assigned whatever the status, so callers must check the return code
			// before trusting it. In a 64-bit process the explicit IntPtr-to-int conversion throws
			// OverflowException if the slot holds a value outside int range.
			value = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetDefVal API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetDefVal(
			int ParameterID,
			out System.IntPtr DefVal);

		public uint ParameterGetDefaultValue(int parameterId, out int defaultValue)
		{
			Param_GetDefVal GetDefVal = GetUnmanagedDelegate<Param_GetDefVal>();

			System.IntPtr vPtr;
			uint ret = GetDefVal(parameterId, out vPtr);
			// Same narrowing as in ParameterGetValue; the other numeric getters below follow this
			// pattern.
			defaultValue = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetUpperLim API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetUpperLim(
			int ParameterID,
			out System.IntPtr UpperLim);

		public uint ParameterGetUpperLimit(int parameterId, out int upperLimit)
		{
			Param_GetUpperLim GetUpperLim = GetUnmanagedDelegate<Param_GetUpperLim>();

			System.IntPtr vPtr;
			uint ret = GetUpperLim(parameterId, out vPtr);
			upperLimit = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetLowerLim API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetLowerLim(
			int ParameterID,
			out System.IntPtr LowerLim);

		public uint ParameterGetLowerLimit(int parameterId, out int lowerLimit)
		{
			Param_GetLowerLim GetLowerLim = GetUnmanagedDelegate<Param_GetLowerLim>();

			System.IntPtr vPtr;
			uint ret = GetLowerLim(parameterId, out vPtr);
			lowerLimit = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetDigits API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetDigit(
			int ParameterID,
			out System.IntPtr Digit);

		public uint ParameterGetDigits(int parameterId, out int digits)
		{
			Param_GetDigit GetDigits = GetUnmanagedDelegate<Param_GetDigit>();

			System.IntPtr vPtr;
			uint ret = GetDigits(parameterId, out vPtr);
			digits = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetDecimal API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetDecimal(
			int ParameterID,
			out System.IntPtr Decimal);


		public uint ParameterGetDecimalPlace(int parameterId, out int decimalPlace)
		{
			Param_GetDecimal GetDecimal = GetUnmanagedDelegate<Param_GetDecimal>();

			System.IntPtr vPtr;
			uint ret = GetDecimal(parameterId, out vPtr);
			decimalPlace = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetUnitName API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetUnitName(
			int ParameterID,
			uint bufferSize,
			[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder Units);


		public uint ParameterGetUnits(int parameterId, out string units)
		{
			Param_GetUnitName GetUnitName = GetUnmanagedDelegate<Param_GetUnitName>();

			StringBuilder sb = new StringBuilder();

			// The native function is told the buffer holds 12 characters. The marshaller copies
			// the wide string it writes back into sb, and that text becomes units.
			uint ret = GetUnitName(parameterId, 12, sb);
			units = sb.ToString();

			return ret;
		}
		#endregion

		#region GetRegNo API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetRegNo(
			int ParameterID,
			out System.IntPtr RegNo);

		public uint ParameterGetRegisterNumber(int parameterId, out int registerNumber)
		{
			Param_GetRegNo GetRegisterNumber = GetUnmanagedDelegate<Param_GetRegNo>();

			System.IntPtr vPtr;
			uint ret = GetRegisterNumber(parameterId, out vPtr);
			registerNumber	= (int)vPtr;

			return ret;
		}
		#endregion

		#region GetDispType API

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetDispType(
			int ParameterID,
			out System.IntPtr DispType);

		public uint ParameterGetParameterDisplayType(int parameterId, out ValueDisplayType valueDisplayType)
		{
			Param_GetDispType GetDisplayType = GetUnmanagedDelegate<Param_GetDispType>();

			System.IntPtr vPtr;
			uint ret = GetDisplayType(parameterId, out vPtr);
			// The raw integer is cast straight to ValueDisplayType with no range check, so an
			// unknown code gives an enum value that has no named member.
			valueDisplayType = (ValueDisplayType)vPtr.ToInt32();

			return ret;
		}
		#endregion

		#region GetInvmessageID API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Param_GetInvMessageID(
			int ParameterID,
			out System.IntPtr MessageID);

		public uint ParameterGetMessageId(int parameterId, out int messageId)
		{
			Param_GetInvMessageID GetMessageId = GetUnmanagedDelegate<Param_GetInvMessageID>();

			System.IntPtr vPtr;
			uint ret = GetMessageId(parameterId, out vPtr);
			messageId = (int)vPtr;

			return ret;
		}
		#endregion

		#region Mon_GetRegNo API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Mon_GetRegNo(
			int ParameterId,
			out System.IntPtr RegNo);

		public uint MonitorGetRegisterNumber(int parameterId, out int registerNumber)
		{
			Mon_GetRegNo GetRegisterNumber = GetUnmanagedDelegate<Mon_GetRegNo>();

			System.IntPtr vPtr;
			uint ret = GetRegisterNumber(parameterId, out vPtr);
			// ToInt32 narrows the slot the same way the int casts in the other getters do.
			registerNumber = vPtr.ToInt32();

			return ret;
		}
		#endregion

		#region SelVal_GetValueCount API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint SelVal_GetValueCount(
			int ParameterID,
			out System.IntPtr ValCount);

		public uint SelectValueGetValueCount(int parameterId, out int valueCount)
		{
			SelVal_GetValueCount SelVal_GetValueCount = GetUnmanagedDelegate<SelVal_GetValueCount>();

			System.IntPtr vPtr;
			uint ret = SelVal_GetValueCount(parameterId, out vPtr);
			// ParameterEngine uses this count as the loop bound for SelectValueGetValue.
			valueCount = (int)vPtr;
			
			return ret;
		}

		#endregion

		#region SelVal_GetValue API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint SelVal_GetValue(
			int ParameterID,
			int Index,
			out System.IntPtr Value);

		public uint SelectValueGetValue(int parameterId, int valueIndex, out int value)
		{
			SelVal_GetValue SelVal_GetValue = GetUnmanagedDelegate<SelVal_GetValue>();

			System.IntPtr vPtr;
			// ParameterEngine passes indexes from 0 up to the count minus one.
			uint ret = SelVal_GetValue(parameterId, valueIndex, out vPtr);
			
			value = (int)vPtr;

			return ret;
		}
		#endregion

		#region SelVal_GetInvMessageID

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint SelVal_GetInvMessageID(
			int ParameterID,
			int Selval, 
			out System.IntPtr MessageID);

		public uint SelectValueGetMessageId(int parameterId, int selVal, out int messageId)
		{
			SelVal_GetInvMessageID SelVal_GetInvMessageID = GetUnmanagedDelegate<SelVal_GetInvMessageID>();

			System.IntPtr vPtr;
			// The second argument is the select value itself, not its index; ParameterEngine
			// passes the value it got from SelectValueGetValue.
			uint ret = SelVal_GetInvMessageID(parameterId, selVal, out vPtr);
			messageId = (int)vPtr;

			return ret;
		}
		#endregion

		#region GetResourceString API
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint GetResourceString(
			int MessageID,
			int LangCode,
			uint BufferSize,
			[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder Value);

		public uint GetResourceStringValue(int messageId, int languageCode, uint bufferSize, out string value)
		{
			GetResourceString GetResourceString = GetUnmanagedDelegate<GetResourceString>();

			// The capacity equals bufferSize, so the marshalled wide-string buffer holds that many
			// characters. Convert.ToInt32 throws OverflowException if bufferSize exceeds
			// int.MaxValue.
			StringBuilder sb = new StringBuilder(System.Convert.ToInt32(bufferSize));

			uint ret = GetResourceString(messageId, languageCode, bufferSize, sb);
			value = sb.ToString();

			return ret;
		}
		#endregion

		#region BackupEEPROM
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Backup_EEPROMTable(
			byte[] eeprom_data,
			out System.IntPtr  MemorySize);
		
		public uint BackupEeprom(out byte[] eepromData)
		{
			Backup_EEPROMTable BackupEeprom = GetUnmanagedDelegate<Backup_EEPROMTable>();
			// Fixed 8192-byte buffer that the native backup writes into. On status zero the whole
			// buffer is returned, whatever size memorySize reports; otherwise eepromData is null.
			byte[] eepromBuffer = new byte[8192];
			System.IntPtr memorySize;
			uint returnCode = BackupEeprom(eepromBuffer, out memorySize);
			eepromData = returnCode == 0 ? eepromBuffer : null;

			return returnCode;
		}
		#endregion

		#region RestoreEEPROM
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint Restore_EEPROMTable(
			byte[] eeprom_data,
			uint MemorySize);

		public uint RestoreEeprom(byte[] eepromData)
		{
			// A null eepromData throws NullReferenceException when its Length is read below.
			Restore_EEPROMTable RestoreEeprom = GetUnmanagedDelegate<Restore_EEPROMTable>();
			// The whole buffer is declared, as long as the backup it came from (8192 bytes).
			return RestoreEeprom(eepromData, (uint)eepromData.Length);
		}

		#endregion

		private T GetUnmanagedDelegate<T>()
		{
			// The export is looked up by the delegate type's exact name, for example
			// Param_GetValue for ParameterGetValue. The lookup runs again on every call; no
			// delegate is cached.
			System.IntPtr unmanagedMethodPtr = NativeMethods.GetProcAddress(this.pDll, typeof(T).Name);
			// The cast goes through object because the unconstrained generic T cannot be converted
			// to directly from Delegate.
			return (T)(object)Marshal.GetDelegateForFunctionPointer(unmanagedMethodPtr, typeof(T));
		}
	}
}
