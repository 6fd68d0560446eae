/*
 * Holds one bindable value, dGridHeight, and raises PropertyChanged each time it is set so WPF
 * bindings pick up the new height.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using System.ComponentModel;


namespace ContactAndSupportPL.ViewModel
{
    class VAIOManualViewModel : INotifyPropertyChanged
    {

		private double _dGridHeight;

		public double dGridHeight
		{
			get
			{
				return _dGridHeight;
			}
			set
			{
				_dGridHeight = value;

				// The event is raised on every assignment, even when the value has not changed.
				OnPropertyChanged("dGridHeight");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(String Name)
		{

			// Without subscribers the event is null and nothing is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(Name));

		}


    }
}
