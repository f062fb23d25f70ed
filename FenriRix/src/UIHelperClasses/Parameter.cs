/*
 * Base class holding what every editable parameter shares: names, descriptions, an analog-output
 * flag and a list of choices. The list starts empty so subclasses can append to it. Each subclass
 * decides through HasSelectValues whether those choices apply.
 */
using System.Collections.Generic;
using RenvarelLib.Events;
using FenriRix.Base;

namespace FenriRix.UIHelperClasses
{
	public abstract class Parameter : NotifyPropertyChanged
	{
		private string _Name;

		public string Name
		{
			get { return _Name; }
			set { SetProperty(ref _Name, value); }
		}

		private string _Description;

		public string Description
		{
			get { return _Description; }
			set { SetProperty(ref _Description, value); }
		}

		private string _DetailedDescription;

		public string DetailedDescription
		{
			get { return _DetailedDescription; }
			set { SetProperty(ref _DetailedDescription, value); }
		}

		private bool _IsAnalogOutputParameter;

		public bool IsAnalogOutputParameter
		{
			get { return _IsAnalogOutputParameter; }
			set { SetProperty(ref _IsAnalogOutputParameter, value); }
		}

		private List<SelectValue> _SelectValues = new List<SelectValue>();

		public List<SelectValue> SelectValues
		{
			get { return _SelectValues; }
			set { SetProperty(ref _SelectValues, value); }
		}

		/// <summary>
		/// BitParameter always answers true; RegularParameter answers true only when the list has
		/// entries.
		/// </summary>
		public abstract bool HasSelectValues { get; }
	}
}
