/*
 * Creates error notifications: Error returns a styled builder that is not yet queued, which the
 * caller can extend, and ApiUnavailable queues one with fixed text.
 */
using Avalonia.Notification;
using System;

namespace Selratia.Agent.DesktopApp.Extensions
{
    public static class INotificationMessageManagerExtensions
    {
        public static NotificationMessageBuilder Error(this INotificationMessageManager manager, string message, bool withDelay = false)
        {
            // Nothing appears until Queue is called on the returned builder, and the close
            // button's handler is empty.
            var builder = manager.CreateMessage()
                  .Accent("#d53737")
                  .Background("#2d3037")
                  .Animates(true)
                  .HasBadge("Ошибка")
                  .HasMessage(message)
                  .Dismiss().WithButton("Закрыть", button => { });

            if (withDelay)
            {
                // Adds a second dismissal rule, so the message also closes itself after 10
                // seconds.
                builder = builder
                    .Dismiss().WithDelay(TimeSpan.FromSeconds(10));
            }
            return builder;
        }

        public static INotificationMessage ApiUnavailable(this INotificationMessageManager manager, bool withDelay = true)
        {
            return manager
                .Error("Сервис агента недоступен.", withDelay)
                .Queue();
        }
    }
}
