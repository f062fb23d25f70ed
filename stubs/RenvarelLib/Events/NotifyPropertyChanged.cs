// Stand-in for the maker's support library (RenvarelLib): INotifyPropertyChanged base.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenvarelLib.Events
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static void FireNotifyPropertyChanged(object sender, PropertyChangedEventHandler handler, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        protected void FirePropertyChanged([CallerMemberName] string propertyName = null)
        {
            FireNotifyPropertyChanged(this, PropertyChanged, propertyName);
        }

        /// <summary>
        /// True when the value changed (and PropertyChanged was raised).
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            FirePropertyChanged(name);
            return true;
        }

        protected void FireEvent(EventHandler handler)
        {
            EventHelper.FireEvent(this, handler);
        }

        protected void FireEvent<T>(EventHandler<T> handler, T arg)
        {
            EventHelper.FireEvent(this, handler, arg);
        }
    }
}
