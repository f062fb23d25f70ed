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

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            FirePropertyChanged(name);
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
