/*
 * Notification that deployments changed, carrying the trigger time that its handler passes to the
 * scheduler.
 */
using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Entities;
using System;

namespace Selratia.Agent.Application.Events
{
    public class DeploymentsChangedEvent : BaseEvent
    {
        public DeploymentsChangedEvent(DateTime triggered)
        {
            Triggered = triggered;
        }

        public DateTime Triggered { get; }
    }
}
