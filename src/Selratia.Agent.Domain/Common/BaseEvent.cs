/*
 * Base for domain events, marked as MediatR notifications so they can be published.
 */
using MediatR;

namespace Selratia.Agent.Domain.Common
{
    public abstract class BaseEvent : INotification
    {
    }
}
