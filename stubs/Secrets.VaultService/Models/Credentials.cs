// Stand-in for Secrets.VaultService (not served by NuGet).
namespace Secrets.VaultService.Models
{
    public class Credentials
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
