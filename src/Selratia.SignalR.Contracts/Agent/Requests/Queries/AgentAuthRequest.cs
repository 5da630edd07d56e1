using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Queries;

/// <summary>Запрос агента на аутентификацию.</summary>
/// <param name="Id">Идентификатор агента.</param>
/// <param name="Secret">Секретное слово.</param>
public record AgentAuthRequest(int Id, string Secret) : IRequest<bool>;
