/*
 * MediatR request carrying a connection id and a DeleteOsImage; its handler must return a Result.
 */
using Selratia.SignalR.Common.Models;
using Selratia.SignalR.Contracts.DistributionPoint.Models.OsImage;
using MediatR;

namespace Selratia.SignalR.Contracts.DistributionPoint.Requests.Commands.Application;

public record DeleteOsImageRequest(string ConnectionId, DeleteOsImage OsImage) : IRequest<Result>;
