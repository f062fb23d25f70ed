/*
 * Carries data for rename and notification popups. A rename event holds the value, custom data and
 * a SaveAction callback, and a notification event can carry custom header, body and button text.
 */
using System;

namespace FenriRix.UIHelperClasses
{
    public class CustomNotificationPopupData
    {
        public string HeaderText;
        public string BodyText;
        public string Button1Text;
    }

    public class RenamePopupEventArgs
    {
        public FenriRix.Base.RenamePopupType PopupType { get; set; }
        public string Value { get; set; }
        public object CustomData { get; set; }
        public Action<object, string> SaveAction { get; set; }
    }

    public class NotificationPopupEventArgs
    {
        public FenriRix.Base.NotificationPopupType NotificationPopupType { get; set; }
        public CustomNotificationPopupData Data { get; set; }
    }
}
