using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// Tells whether the package a detection method describes is installed on this computer.
/// </summary>
public interface IPackageDetectionService
{
    Task<PackageDetectionStatus> Detect(DetectionMethod detectionMethod);
}
