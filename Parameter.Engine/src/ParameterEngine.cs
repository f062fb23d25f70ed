/*
 * Loads a native parameter library, initialises it, and exposes its parameters to the rest of the
 * program by name. Names such as L01-23 are turned into the numeric IDs the library expects.
 * GetParameterInfo then collects the value, limits, formatting, localized text and select values
 * through ParameterApiWrapper into one ParameterInfo. Setting values, reading monitor registers,
 * and EEPROM backup and restore go through the same wrapper instance, which exists only between a
 * successful Initialize and Deinitialize. Localized strings use a language code chosen from the
 * current thread's culture.
 */
namespace Parameter.Engine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using FenriRix.Base;
	using System.Globalization;
	using System.Threading;

	using RenvarelLib.Logging;

	/// <summary>
	/// Language codes for the option parameters. 
	/// </summary>
	public enum LanguageCode : int
	{
		/// <summary>
		/// Chinese language code.
		/// </summary>
		Chinese = 4,

		/// <summary>
		/// German language code.
		/// </summary>
		German = 7,

		/// <summary>
		/// English language code.
		/// </summary>
		English = 9,

		/// <summary>
		/// Spanish language code.
		/// </summary>
		Spanish = 10,

		/// <summary>
		/// Italian language code.
		/// </summary>
		Italian = 16,

		/// <summary>
		/// Japanese language code.
		/// </summary>
		Japanese = 17
	}

	public class ParameterEngine : IParameterEngine
	{
		/// <summary>
		/// Character count passed both as the StringBuilder capacity and as the native buffer size
		/// when fetching descriptions and select-value texts.
		/// </summary>
		private const int DEFAULT_BUFFER_LENGTH = 80;
		/// <summary>
		/// Null until Initialize succeeds and again after Deinitialize. Calling the other methods
		/// while it is null throws NullReferenceException, except where a catch turns it into a
		/// name-only ParameterInfo or a null backup.
		/// </summary>
		private ParameterApiWrapper parameterApiWrapper;

		public bool Initialize(string folderPath, string libraryName)
		{
			string libraryPath = System.IO.Path.Combine(folderPath, libraryName);
			try
			{
				System.IntPtr slibPointer = NativeMethods.LoadLibrary(libraryPath);

				// A zero handle means the load failed; false is then returned without logging
				// anything.
				if (slibPointer != System.IntPtr.Zero)
				{
					this.parameterApiWrapper = new ParameterApiWrapper(slibPointer);
					// The initializer's status is not checked, so success depends only on the load
					// working and no exception being thrown.
					this.parameterApiWrapper.InitializeDll();

					// Dummy call to quickly see if backup eeprom passes - takes a long time the first time when it comes to the server.
					byte[] buffer;
					this.parameterApiWrapper.BackupEeprom(out buffer);

					return true;
				}
			}
			catch (Exception ex)
			{
				// If the exception came after the wrapper was assigned, the field stays set even
				// though false is returned, so Deinitialize still frees the library.
				EventLog.LogError(
					"Failed to load parameter library {0}. Exception: {1}", 
					libraryPath, 
					ex);
			}

		    return false;
		}

		public bool Deinitialize()
		{
		    bool result = false;

		    if (this.parameterApiWrapper != null)
		    {
		        // The field is cleared even when freeing fails. When nothing is loaded, the result
		        // is true.
		        result = this.parameterApiWrapper.Dispose();
		        this.parameterApiWrapper = null;
		    }
		    else
		    {
		        result = true;
		    }

		    return result;
		}

		public ParameterInfo GetParameterInfo(string parameterName)
		{
			int numericName = GetNumericName(parameterName);

			// A name that cannot be mapped gives null, while a failure talking to the library
			// gives a ParameterInfo that carries only the name.
			if (numericName >= 0)
			{
				try
				{
					int value;
					// The statuses of these reads are not checked; each out value is used exactly
					// as the library returned it.
					this.parameterApiWrapper.ParameterGetValue(numericName, out value);

					int defaultValue;
					this.parameterApiWrapper.ParameterGetDefaultValue(numericName, out defaultValue);

					int upperLimit;
					this.parameterApiWrapper.ParameterGetUpperLimit(numericName, out upperLimit);

					int lowerLimit;
					this.parameterApiWrapper.ParameterGetLowerLimit(numericName, out lowerLimit);

					int digits;
					this.parameterApiWrapper.ParameterGetDigits(numericName, out digits);

					int decimals;
					this.parameterApiWrapper.ParameterGetDecimalPlace(numericName, out decimals);

					string units;
					this.parameterApiWrapper.ParameterGetUnits(numericName, out units);

				    string description = string.Empty;
					int messageId;
					// The description stays empty when no message id is available.
					if (this.parameterApiWrapper.ParameterGetMessageId(numericName, out messageId) == 0)
					{
						this.parameterApiWrapper.GetResourceStringValue(
							messageId, 
							(int)this.GetLanguageCode(),
							DEFAULT_BUFFER_LENGTH,
							out description);
					}

					int registerNumber;
					this.parameterApiWrapper.ParameterGetRegisterNumber(numericName, out registerNumber);

					ValueDisplayType valueDisplayType;
					this.parameterApiWrapper.ParameterGetParameterDisplayType(numericName, out valueDisplayType);

					// Select values are limited to the parameter's own range, and each one takes
					// the parameter's display type.
					List<SelectValue> selectValues = this.ParameterGetSelectValues(numericName, lowerLimit, upperLimit);
					selectValues.ForEach(s => s.ValueDisplayType = valueDisplayType);

					return new ParameterInfo
					           {
						               Name = parameterName,
						               Description = description,
						               CurrentValue = value,
						               DefaultValue = defaultValue,
						               UpperLimit = upperLimit,
						               LowerLimit = lowerLimit,
						               Digits = digits,
						               DecimalPlace = decimals,
						               Units = units,
						               RegisterNumber = registerNumber,
						               ValueDisplayType = valueDisplayType,
						               SelectValues = selectValues
					           };
				}
				catch (Exception ex)
				{
					EventLog.LogError(
						"Exception occurred communicating with the Parameter DLL. Exception: {0}", 
						ex);

					return new ParameterInfo { Name = parameterName };
				}
			}

			return null;
		}

		public int GetMonitorParameterRegister(string parameterName)
		{
			int numericName = GetNumericName(parameterName);
			if (numericName >= 0)
			{
				int registerNumber;
				// -1 is returned both for a name that cannot be mapped and for a non-zero status
				// from the library.
				if (this.parameterApiWrapper.MonitorGetRegisterNumber(numericName, out registerNumber) == 0)
				{
					return registerNumber;
				}
			}

			return -1;
		}

		public byte[] BackupEeprom()
		{
			try
			{
				byte[] eepromData;
				// A non-zero status and an exception both give null, so callers cannot tell the
				// two apart.
				if (this.parameterApiWrapper.BackupEeprom(out eepromData) == 0)
				{
					return eepromData;
				}
			}
			catch (Exception exc)
			{
				EventLog.LogError("Exception occurred while backing up EEPROM: {0}", exc);
				return null;
			}
			return null;
		}

		public bool RestoreEeprom(byte[] eepromData)
		{
			// True only on status zero. Unlike BackupEeprom, exceptions reach the caller.
			return this.parameterApiWrapper.RestoreEeprom(eepromData) == 0;
		}

		private List<SelectValue> ParameterGetSelectValues(int numericName, int lowerLimit, int upperLimit)
		{
			List<SelectValue> selectValues = new List<SelectValue>();
			int valueCount;
			// A failed count query and a zero count both give an empty list.
			if (this.parameterApiWrapper.SelectValueGetValueCount(numericName, out valueCount) != 0)
			{
				return selectValues;
			}

			if (valueCount == 0)
			{
				return selectValues;
			}

			LanguageCode code = this.GetLanguageCode();
			for (int i = 0; i < valueCount; i++)
			{
				int selectValue;
				// Example: with a count of 3, values 0, 1 and 5, and limits 0 to 3, entries are
				// kept for 0 and 1, while 5 is dropped as out of range.
				if (
					this.parameterApiWrapper.SelectValueGetValue(numericName, i, out selectValue) == 0
					&& selectValue >= lowerLimit
					&& selectValue <= upperLimit)
				{
					SelectValue val = new SelectValue { Value = selectValue };
					int messageId;
					string text;
					if (
						this.parameterApiWrapper.SelectValueGetMessageId(numericName, selectValue, out messageId) == 0
						&& this.parameterApiWrapper.GetResourceStringValue(messageId, (int)code, DEFAULT_BUFFER_LENGTH, out text) == 0)
					{
						val.Text = text;
					}
					selectValues.Add(val);
				}
			}

			return selectValues;
		}

		public bool SetParameterValue(string parameterName, int value)
		{
			int numericName = GetNumericName(parameterName);

			if (numericName >= 0)
			{ 
				uint ret = parameterApiWrapper.ParameterSetValue(numericName, value);

				// Enter is sent only after a successful set, so the result reflects whichever call
				// ran last.
				if (ret == 0)
				{
					ret = parameterApiWrapper.ParameterSetEnter();
				}

				return ret == 0;
			}

			return false;
		}

		private int GetNumericName(string parameterName)
		{
			int result = -1;
			// A null name throws here. Names with fewer than four letters or digits after
			// filtering, or that start with a digit, give -1.
			char[] nameToChars = parameterName.ToCharArray();

			// filter out non-alpha numerics
			nameToChars = Array.FindAll(nameToChars, c => (char.IsLetterOrDigit(c)));
			// Possible names are LXXX, L01XX
			if (nameToChars.Length >= 4 && Char.IsLetter(nameToChars[0]))
			{
				// The leading letter is replaced by its alphabet position (A=1), and the remaining
				// characters are appended as digits. For example, "L01-23" filters to "L0123", and
				// L=12 gives "120123". If the text does not parse as an int, result is -1.
				if (!int.TryParse(
					(Char.ToUpper(nameToChars[0]) - 64) + new string(nameToChars.Skip(1).ToArray()), 
					out result))
				{
					// Example: "LAB12" passes the length check, but the built text "12AB12" does
					// not parse, so the result is -1.
					result = -1;
				}
			}

			return result;
		}

		private LanguageCode GetLanguageCode()
		{
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;

			// Only Japanese and simplified Chinese cultures are recognised, and every other
			// culture falls back to English. The German, Spanish and Italian members are never
			// returned here.
			if (ci.Equals(CultureInfo.GetCultureInfo("ja-JP")))
			{
				return LanguageCode.Japanese;
			}

			if (ci.Equals(CultureInfo.GetCultureInfo("zh-cn")))
			{
				return LanguageCode.Chinese;
			}

			return LanguageCode.English;
		}

		public IList<ParameterInfo> GetAllParameterInfo(List<string> parameterNames)
		{
			List<ParameterInfo> parameters = new List<ParameterInfo>();

			foreach (string pName in parameterNames)
			{
				// A name that cannot be mapped adds null, so the list keeps one entry per input
				// name, in order.
				parameters.Add(this.GetParameterInfo(pName));
			}

			return parameters;
		}
	}
}
