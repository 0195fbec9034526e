namespace Silver.Core
{
    /// <summary>
    /// A message raised to whoever listens to a session.
    /// </summary>
    public interface INotification
    {
        enum NotificationType
        {
            Error
        }
    }

    public class Notification : INotification
    {
        public string Message { get; set; }

        public string Title { get; set; }

        public INotification.NotificationType TypeOfNotification { get; set; }
    }

    /// <summary>
    /// Raises notifications to its subscribers.
    /// </summary>
    public interface ISilverNotifications
    {
        event EventHandler<INotification> OnNotification;

        void SetNotification(INotification notification);
    }
}
