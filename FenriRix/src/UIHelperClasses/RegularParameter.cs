/*
 * Models one numeric register parameter for editing. The raw integer in CurrentValue is the single
 * stored value, and DisplayValue and SelectedValue are computed from it. Text written to
 * DisplayValue is parsed according to ValueDisplayType, stored back into CurrentValue and flagged
 * through IsInputValid. The CurrentValue setter announces changes to both computed views. Two
 * static Convert overloads copy the fields to and from ParameterInfo.
 */
using System;
using System.Linq;
using RenvarelLib.Events;
using FenriRix.Base;

namespace FenriRix.UIHelperClasses
{
	public class RegularParameter : Parameter, IParameter
	{
		private int _CurrentValue;

		/// <summary>
		/// A parameter's id is its name, as listed in a block's ParameterIds.
		/// </summary>
		public string Id => Name;

		public int CurrentValue
		{
			get { return _CurrentValue; }
			set
			{
				// DisplayValue and SelectedValue have no fields of their own, so they are
				// announced here whenever the raw value changes.
				SetProperty(ref _CurrentValue, value);
				FirePropertyChanged("DisplayValue");
				FirePropertyChanged("SelectedValue");
			}
		}

		public string DisplayValue
		{
			get { return GetFormattedValue(CurrentValue); }
			set { SetFormattedValue(value); }
		}

		public SelectValue SelectedValue
		{
			get
			{
				// Returns the first choice whose Value equals CurrentValue, or null when no choice
				// matches.
				return SelectValues.FirstOrDefault(s => s.Value == CurrentValue);
			}
			// A choice holds the stored value itself, so it is taken as it is, not parsed as
			// display text.
			set { CurrentValue = value.Value; }
		}

		public override bool HasSelectValues
		{
			get
			{
				// A null list gives a null comparison, which counts as false.
				return SelectValues?.Count > 0;
			}
		}

		public bool CanEnterDecimal
		{
			// With no choices, exactly one of CanEnterDecimal and CanEnterHex is true, depending
			// on whether the display type is HexLiteral; with choices, both are false.
			get { return !HasSelectValues && !IsHexValueType(ValueDisplayType); }
		}
		public bool CanEnterHex
		{
			get { return !HasSelectValues && IsHexValueType(ValueDisplayType); }
		}

		private bool IsHexValueType(ValueDisplayType valueDisplayType)
		{
			return valueDisplayType == ValueDisplayType.HexLiteral;
		}

		private int _DefaultValue;

		public int DefaultValue
		{
			get { return _DefaultValue; }
			set { SetProperty(ref _DefaultValue, value); }
		}

		private int _LowerLimit;

		public int LowerLimit
		{
			get { return _LowerLimit; }
			set { SetProperty(ref _LowerLimit, value); }
		}

		private int _UpperLimit;

		public int UpperLimit
		{
			get { return _UpperLimit; }
			set { SetProperty(ref _UpperLimit, value); }
		}

		private int _Digits;

		public int Digits
		{
			get { return _Digits; }
			set { SetProperty(ref _Digits, value); }
		}

		private int _DecimalPlace;

		public int DecimalPlace
		{
			get { return _DecimalPlace; }
			set { SetProperty(ref _DecimalPlace, value); }
		}

		private string _Units;

		public string Units
		{
			// A lone "-" is treated as no unit and read back as an empty string.
			get { return _Units.CompareTo("-") != 0 ? _Units : ""; }
			set { SetProperty(ref _Units, value); }
		}

		private int _RegisterNumber;

		public int RegisterNumber
		{
			get { return _RegisterNumber; }
			set { SetProperty(ref _RegisterNumber, value); }
		}

		private ValueDisplayType _ValueDisplayType;

		public ValueDisplayType ValueDisplayType
		{
			get { return _ValueDisplayType; }
			set { SetProperty(ref _ValueDisplayType, value); }
		}

		private bool _IsHidden;

		public bool IsHidden
		{
			get { return _IsHidden; }
			set
			{
				// IsVisible is derived from this flag and HasBitParameters, so both setters
				// announce it.
				SetProperty(ref _IsHidden, value);
				FirePropertyChanged("IsVisible");
			}
		}

		private int _HiddenSetValue;

		public int HiddenSetValue
		{
			get { return _HiddenSetValue; }
			set { SetProperty(ref _HiddenSetValue, value); }
		}

		private bool _HasBitParameters;

		public bool HasBitParameters
		{
			get { return _HasBitParameters; }
			set
			{
				SetProperty(ref _HasBitParameters, value);
				FirePropertyChanged("IsVisible");
			}
		}

		private bool _IsAnalogOutputParameter;

		public bool IsAnalogOutputParameter
		{
			get { return _IsAnalogOutputParameter; }
			set { SetProperty(ref _IsAnalogOutputParameter, value); }
		}

		public bool IsVisible
		{
			get { return !IsHidden && !HasBitParameters; }
		}

		private bool _IsInputValid = true;

		public bool IsInputValid
		{
			get { return _IsInputValid; }
			set { SetProperty(ref _IsInputValid, value); }
		}

		/// <summary>
		/// The object initializer runs the setters, so CurrentValue announces its computed views
		/// here too.
		/// </summary>
		public static RegularParameter Convert(ParameterInfo parameterInfo)
		{
			return new RegularParameter()
			{
				CurrentValue = parameterInfo.CurrentValue,
				DefaultValue = parameterInfo.DefaultValue,
				LowerLimit = parameterInfo.LowerLimit,
				UpperLimit = parameterInfo.UpperLimit,
				DecimalPlace = parameterInfo.DecimalPlace,
				Units = parameterInfo.Units,
				Digits = parameterInfo.Digits,
				RegisterNumber = parameterInfo.RegisterNumber,
				Name = parameterInfo.Name,
				Description = parameterInfo.Description,
				ValueDisplayType = parameterInfo.ValueDisplayType,
				SelectValues = parameterInfo.SelectValues,
				IsHidden = parameterInfo.IsHidden,
				IsAnalogOutputParameter = parameterInfo.IsAnalogOutputParameter,
				HiddenSetValue = parameterInfo.HiddenSetValue,
				HasBitParameters = parameterInfo.HasBitParameters
			};
		}

		/// <summary>
		/// Units is read through its getter, so a stored "-" comes back as an empty string.
		/// </summary>
		public static ParameterInfo Convert(RegularParameter regularParameter)
		{
			return new ParameterInfo()
			{
				CurrentValue = regularParameter.CurrentValue,
				DefaultValue = regularParameter.DefaultValue,
				LowerLimit = regularParameter.LowerLimit,
				UpperLimit = regularParameter.UpperLimit,
				DecimalPlace = regularParameter.DecimalPlace,
				Units = regularParameter.Units,
				Digits = regularParameter.Digits,
				RegisterNumber = regularParameter.RegisterNumber,
				ValueDisplayType = regularParameter.ValueDisplayType,
				SelectValues = regularParameter.SelectValues,
				Name = regularParameter.Name,
				Description = regularParameter.Description,
				IsHidden = regularParameter.IsHidden,
				HiddenSetValue = regularParameter.HiddenSetValue,
				HasBitParameters = regularParameter.HasBitParameters
			};
		}

		public bool IsValid()
		{
			// && binds tighter than ||. A value therefore passes when UpperLimit is 0 or less and
			// the value is below 65536, or when it lies within LowerLimit..UpperLimit inclusive.
			// With both limits at 0, 500 passes and 70000 fails.
			return UpperLimit <= 0 && CurrentValue < Math.Pow(2, 16) || CurrentValue >= LowerLimit && CurrentValue <= UpperLimit;
		}

		private string GetFormattedValue(int value)
		{
			switch (ValueDisplayType)
			{
				case ValueDisplayType.RegularDecimal:
					return value.ToString();
				case ValueDisplayType.SignedInteger:
					// The value is read as a 16-bit signed integer, so the register value 65535
					// shows as "-1".
					return ((short)value).ToString();
				case ValueDisplayType.DecimalPoint:
				{
					// DecimalPlace shifts the decimal point: 1234 with DecimalPlace 2 gives 12.34,
					// printed with exactly two fractional digits as "12.34".
					var result = value / Math.Pow(10.0, DecimalPlace);
					return result.ToString("F" + DecimalPlace);
				}
				// Formats the same way as DecimalPoint; the two differ only in how input is
				// parsed.
				case ValueDisplayType.DecimalPointSignedValue:
				{
					var result = value / Math.Pow(10.0, DecimalPlace);
					return result.ToString("F" + DecimalPlace);
				}
				case ValueDisplayType.HexLiteral:
					// Pads to at least four uppercase hex digits, so 255 shows as "00FF".
					return value.ToString("X4");
				default:
					return value.ToString();
			}
		}

		private void SetFormattedValue(string value)
		{
			switch (ValueDisplayType)
			{
				case ValueDisplayType.RegularDecimal:
				{
					// Parsed as unsigned, so a minus sign fails the parse; a result above
					// int.MaxValue turns negative when cast and is stored as 0.
					if (uint.TryParse(value, out var result))
					{
						CurrentValue = (((int)result >= 0) ? ((int)result) : 0);
						IsInputValid = true;
					}
					else
					{
						// A failed parse still overwrites the stored value with 0; IsInputValid
						// records the rejection.
						CurrentValue = 0;
						IsInputValid = false;
					}
					break;
				}
				case ValueDisplayType.SignedInteger:
				{
					// Accepts a minus sign, so "-1" stores -1, which GetFormattedValue shows again
					// as "-1".
					if (int.TryParse(value, out var result))
					{
						CurrentValue = result;
						IsInputValid = true;
					}
					else
					{
						CurrentValue = 0;
						IsInputValid = false;
					}
					break;
				}
				case ValueDisplayType.DecimalPoint:
				{
					// Negative, unparsable or, once scaled, out of int range input stores 0 and marks
					// the input invalid.
					if (decimal.TryParse(value, out var result) && result >= 0.0m
						&& result <= int.MaxValue / (decimal)Math.Pow(10.0, DecimalPlace))
					{
						// Scaling turns the text into raw units: "12.345" with DecimalPlace 2
						// becomes 1234.5, and Floor below stores 1234. The upper bound was divided
						// by the same scale first, so this product fits in an int.
						result *= (decimal)Math.Pow(10.0, DecimalPlace);
						IsInputValid = true;
					}
					else
					{
						result = default(decimal);
						IsInputValid = false;
					}
					if (result >= 0m)
					{
						CurrentValue = (int)Math.Floor(result);
					}
					else
					{
						CurrentValue = (int)Math.Ceiling(result);
					}
					break;
				}
				case ValueDisplayType.DecimalPointSignedValue:
				{
					// Input that, once scaled, is out of int range stores 0 and marks the input invalid.
					if (decimal.TryParse(value, out var result)
						&& Math.Abs(result) <= int.MaxValue / (decimal)Math.Pow(10.0, DecimalPlace))
					{
						result *= (decimal)Math.Pow(10.0, DecimalPlace);
						IsInputValid = true;
					}
					else
					{
						result = default(decimal);
						IsInputValid = false;
					}
					// With DecimalPlace 2, "-1.235" becomes -123.5 and Ceiling stores -123, so
					// both signs round toward zero.
					if (result >= 0m)
					{
						CurrentValue = (int)Math.Floor(result);
					}
					else
					{
						CurrentValue = (int)Math.Ceiling(result);
					}
					break;
				}
				case ValueDisplayType.HexLiteral:
				{
					// HexNumber takes bare hex digits with no 0x prefix, so "00FF" stores 255 and
					// "0xFF" is rejected.
					if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out var result))
					{
						CurrentValue = result;
						IsInputValid = true;
					}
					else
					{
						CurrentValue = 0;
						IsInputValid = false;
					}
					break;
				}
				default:
				{
					// Display types not listed above parse as plain unsigned decimals, without the
					// negative clamp used for RegularDecimal.
					if (uint.TryParse(value, out var result))
					{
						CurrentValue = (int)result;
						IsInputValid = true;
					}
					else
					{
						CurrentValue = 0;
						IsInputValid = false;
					}
					break;
				}
			}
		}
	}
}
