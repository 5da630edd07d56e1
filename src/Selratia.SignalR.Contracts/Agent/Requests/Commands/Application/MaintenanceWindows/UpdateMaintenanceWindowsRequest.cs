/*
 * MediatR request that names one computer by its long identifier; its handler returns a bool.
 */
using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application.MaintenanceWindows;

/// <summary>
/// Positional record, so two requests are equal when their ComputerId values match.
/// </summary>
public record UpdateMaintenanceWindowsRequest(
    long ComputerId) : IRequest<bool>;
