// Stand-in for Notification.Avalonia (not served by NuGet): the manager and the builder calls the app
// makes. A queued message shows in the NotificationMessageContainer bound to its manager and goes
// when a button is pressed or its delay has passed.
using Avalonia.Media;

namespace Avalonia.Notification
{
    public interface INotificationMessage
    {
        string? Badge { get; }
        string? Message { get; }
        IBrush? AccentBrush { get; }
        IBrush? Background { get; }
        IReadOnlyList<INotificationMessageButton> Buttons { get; }
        TimeSpan? DismissDelay { get; }
    }

    public interface INotificationMessageButton
    {
        string Content { get; }
        void Press();
    }

    public interface INotificationMessageManager
    {
        event EventHandler<INotificationMessage>? MessageQueued;
        event EventHandler<INotificationMessage>? MessageDismissed;

        void Queue(INotificationMessage message);
        void Dismiss(INotificationMessage message);
    }

    public class NotificationMessageManager : INotificationMessageManager
    {
        public event EventHandler<INotificationMessage>? MessageQueued;
        public event EventHandler<INotificationMessage>? MessageDismissed;

        public void Queue(INotificationMessage message) => MessageQueued?.Invoke(this, message);

        public void Dismiss(INotificationMessage message) => MessageDismissed?.Invoke(this, message);
    }

    public static class NotificationMessageManagerExtensions
    {
        public static NotificationMessageBuilder CreateMessage(this INotificationMessageManager manager) => new(manager);
    }

    public class NotificationMessageBuilder(INotificationMessageManager manager)
    {
        private readonly QueuedMessage _message = new(manager);

        public NotificationMessageBuilder Accent(string color) => Set(() => _message.AccentBrush = Brush.Parse(color));
        public NotificationMessageBuilder Background(string color) => Set(() => _message.Background = Brush.Parse(color));
        public NotificationMessageBuilder Animates(bool animates) => this;
        public NotificationMessageBuilder HasBadge(string badge) => Set(() => _message.Badge = badge);
        public NotificationMessageBuilder HasMessage(string message) => Set(() => _message.Message = message);
        public DismissNotificationMessage Dismiss() => new(this);

        public INotificationMessage Queue()
        {
            manager.Queue(_message);
            return _message;
        }

        private NotificationMessageBuilder Set(Action set)
        {
            set();
            return this;
        }

        public class DismissNotificationMessage(NotificationMessageBuilder builder)
        {
            /// <summary>
            /// A button that runs its action and dismisses the message.
            /// </summary>
            public NotificationMessageBuilder WithButton(string content, Action<INotificationMessageButton> action)
                => builder.Set(() => builder._message.ButtonList.Add(new Button(content, builder._message, action)));

            public NotificationMessageBuilder WithDelay(TimeSpan delay) => builder.Set(() => builder._message.DismissDelay = delay);
        }

        private class QueuedMessage(INotificationMessageManager manager) : INotificationMessage
        {
            public INotificationMessageManager Manager { get; } = manager;
            public string? Badge { get; set; }
            public string? Message { get; set; }
            public IBrush? AccentBrush { get; set; }
            public IBrush? Background { get; set; }
            public List<INotificationMessageButton> ButtonList { get; } = new();
            public IReadOnlyList<INotificationMessageButton> Buttons => ButtonList;
            public TimeSpan? DismissDelay { get; set; }
        }

        private class Button(string content, QueuedMessage message, Action<INotificationMessageButton> action) : INotificationMessageButton
        {
            public string Content { get; } = content;

            public void Press()
            {
                action(this);
                message.Manager.Dismiss(message);
            }
        }
    }
}
