/*
 * Pairs a source list's body text with its path.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record SourceList(string Body, string Path);
