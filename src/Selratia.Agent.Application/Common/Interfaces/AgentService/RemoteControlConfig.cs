/*
 * Pairs a remote control URL with a device group id.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record RemoteControlConfig(string Url, string DeviceGroupId);
