using System;
using System.Collections.Generic;

namespace Selratia.SignalR.Contracts.Agent
{
    /// <summary>
    /// Targets either the listed computers or a collection; an empty list and a null collection
    /// identifier mean neither is chosen.
    /// </summary>
    public record RefreshRemediations
    {
        /// <summary>
        /// Идентификаторы <see cref="Data.Area.Agent.Computer"/>
        /// </summary>
        public IReadOnlyList<long> ComputerIds { get; init; } = Array.Empty<long>();

        /// <summary>
        /// Идентификатор коллекции
        /// </summary>
        public int? CollectionId { get; init; }
    }
}
