// Stand-in for the maker's support library (RenvarelLib): null-safe event raising.
using System;

namespace RenvarelLib.Events
{
    public static class EventHelper
    {
        public static void FireEvent(object sender, EventHandler handler)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void FireEvent<T>(object sender, EventHandler<T> handler, T arg)
        {
            handler?.Invoke(sender, arg);
        }
    }

    /// <summary>The extension form, called as <c>this.FireEvent(handler, arg)</c>.</summary>
    public static class EventExtensions
    {
        public static void FireEvent<T>(this object sender, EventHandler<T> handler, T arg)
        {
            EventHelper.FireEvent(sender, handler, arg);
        }
    }
}
