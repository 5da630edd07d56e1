// Stand-in for Secrets.VaultService (not served by NuGet): a client that asks the vault over HTTP.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Secrets.VaultService.Interfaces;
using Secrets.VaultService.Models;

namespace Secrets.VaultService
{
    /// <summary>
    /// POST {"key"} to the sign-in address gives {"token"}; GET of the credentials address with that
    /// bearer token gives {"domain","userName","password"}.
    /// </summary>
    public class SecretsValuesService(HttpClient httpClient) : ISecretsValuesService
    {
        private record TokenReply(string Token);

        public async Task<Credentials> GetCredentialsAsync(string authUri, string key, string credUri)
        {
            using var auth = await httpClient.PostAsJsonAsync(authUri, new { key });
            auth.EnsureSuccessStatusCode();
            var token = (await auth.Content.ReadFromJsonAsync<TokenReply>())!.Token;

            using var request = new HttpRequestMessage(HttpMethod.Get, credUri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var reply = await httpClient.SendAsync(request);
            reply.EnsureSuccessStatusCode();
            return (await reply.Content.ReadFromJsonAsync<Credentials>())!;
        }
    }
}
