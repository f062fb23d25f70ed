/*
 * Wraps an operation's value with a success flag and the notification popup type to show; private
 * setters fix all three at construction.
 */
namespace FenriRix.Base.Data
{
    public class Result<T>
    {
        public Result(T result, bool success, NotificationPopupType messageType)
        {
            ResultValue = result;
            MessageType = messageType;
            Success = success;
        }

        public T ResultValue { get; private set; }

        public bool Success { get; private set; }

        public NotificationPopupType MessageType { get; private set; }
    }
}
