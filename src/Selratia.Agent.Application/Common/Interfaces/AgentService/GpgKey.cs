/*
 * Holds a GPG public key with its name, fingerprint and email address.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record GpgKey(string PublicKey, string Name, string Fingerprint, string Email);
