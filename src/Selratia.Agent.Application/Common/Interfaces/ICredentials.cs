namespace Selratia.Agent.Application.Common.Interfaces
{
	/// <summary>
	/// Provides username and password for credentials authentication
	/// </summary>
	public interface ICredentials
	{

		/// <summary>
		/// Domain value. Could be null.
		/// </summary>
		string Domain { get; }

		/// <summary>
		/// User name value. Could be null.
		/// </summary>
		string UserName { get; }

		/// <summary>
		/// Password value. Could be null.
		/// </summary>
		string Password { get; }
	}
}
