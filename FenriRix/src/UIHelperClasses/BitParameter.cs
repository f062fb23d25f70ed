/*
 * Wraps an IBitParameter as a parameter whose value is picked from a fixed set of bit selections.
 * The constructor copies the info, sorts its selections by Order and preselects the first one. It
 * then mirrors every selection into the base SelectValues list, so code that works on the shared
 * Parameter shape sees them as ordinary choices.
 */
using FenriRix.Base;
using FenriRix.Base.Data;
using RenvarelLib.Logging;
using System;
using System.Linq;
using System.Collections.Generic;

namespace FenriRix.UIHelperClasses
{
	public class BitParameter : Parameter, IBitParameter
	{
		private int _Id;

		public int Id
		{
			get { return _Id; }
			set { SetProperty(ref _Id, value); }
		}

		private string _BaseParameterName;

		public string BaseParameterName
		{
			get { return _BaseParameterName; }
			set { SetProperty(ref _BaseParameterName, value); }
		}

		private string _BitMask;

		public string BitMask
		{
			get { return _BitMask; }
			set { SetProperty(ref _BitMask, value); }
		}

		
		/// <summary>
		/// Reads BitMask as a base-2 string, so "0101" gives 5; text that is not binary is logged
		/// and yields 0.
		/// </summary>
		public int BitMaskValue
		{
			get
			{
				try
				{
					return Convert.ToInt32(BitMask, 2);
				}
				catch (Exception)
				{
					EventLog.LogError("Failed to convert bit mask {0} to integer", BitMask);
				}
				return 0;
			}
		}

		/// <summary>
		/// The interface sees this same list, exposed as a plain sequence.
		/// </summary>
		IEnumerable<IBitParameterSelection> IBitParameter.Selections { get { return Selections; } }

		private List<IBitParameterSelection> _Selections = new List<IBitParameterSelection>();

		public List<IBitParameterSelection> Selections
		{
			get { return _Selections; }
			set { SetProperty(ref _Selections, value); }
		}

		private IBitParameterSelection _SelectedValue;

		public IBitParameterSelection SelectedValue
		{
			get { return _SelectedValue; }
			set { SetProperty(ref _SelectedValue, value); }
		}

		public bool IsAnalogOutputParameter { get { return false; } }

		/// <summary>
		/// Reports true even when the selection list is empty.
		/// </summary>
		public override bool HasSelectValues { get { return true; } }

		public BitParameter(IBitParameter info)
		{
			Id = info.Id;
			Name = info.Name;
			BaseParameterName = info.BaseParameterName;
			BitMask = info.BitMask;
			Description = info.Description;
			Selections = info.Selections.OrderBy(s => s.Order).ToList();
			// Null when there are no selections.
			SelectedValue = Selections?.FirstOrDefault();
			foreach (var item in Selections)
			{
				// Each selection's Value is copied as it stands and tagged RegularDecimal; the new
				// entries are appended to the list the base class starts with.
				SelectValues.Add(new SelectValue()
				{
					Text = item.Description,
					Value = item.Value,
					ValueDisplayType = Base.ValueDisplayType.RegularDecimal
				});
			}
		}
	}
}
