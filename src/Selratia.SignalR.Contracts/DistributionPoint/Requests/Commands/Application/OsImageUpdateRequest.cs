/*
 * MediatR request pairing a connection id with new AddOsImage and old DeleteOsImage data; its
 * handler must return a Result.
 */
using Selratia.SignalR.Common.Models;
using Selratia.SignalR.Contracts.DistributionPoint.Models.OsImage;
using MediatR;

namespace Selratia.SignalR.Contracts.DistributionPoint.Requests.Commands.Application;

public record OsImageUpdateRequest(string ConnectionId, AddOsImage NewPackageInfo, DeleteOsImage OldPackageInfo)
    : IRequest<Result>;
