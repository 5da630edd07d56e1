using MediatR;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Отключает все расписания и применяет их последние версии
/// </summary>
public record RefreshRemediations() : IRequest;
