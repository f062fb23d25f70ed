/*
 * Holds one choice for an analog output selection: a stored text, a text for the dropdown and a
 * sort position, each set through the base SetProperty.
 */
using RenvarelLib.Events;

namespace FenriRix.UIHelperClasses
{
	public class AnalogOutputSelectValue : NotifyPropertyChanged
	{
		private string _Value;

		public string Value
		{
			get { return _Value; }
			set { SetProperty(ref _Value, value); }
		}

		private string _DropdownValue;

		public string DropdownValue
		{
			get { return _DropdownValue; }
			set { SetProperty(ref _DropdownValue, value); }
		}

		private int _Order;

		public int Order
		{
			get { return _Order; }
			set { SetProperty(ref _Order, value); }
		}

		public AnalogOutputSelectValue(string str, int order)
		{
			Value = str;
			DropdownValue = str;
			Order = order;
		}
	}
}
