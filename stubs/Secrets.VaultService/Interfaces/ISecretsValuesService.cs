// Stand-in for Secrets.VaultService (not served by NuGet).
using Secrets.VaultService.Models;

namespace Secrets.VaultService.Interfaces
{
    public interface ISecretsValuesService
    {
        /// <summary>
        /// Signs in at authUri with the key, then reads the credentials at credUri.
        /// </summary>
        Task<Credentials> GetCredentialsAsync(string authUri, string key, string credUri);
    }
}
