// Stand-in for Microsoft.Identity.Client (MSAL): interactive sign-in needs a browser and Microsoft's
// servers, which cannot be had here. Every sign-in succeeds and hands out a fresh token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
	/// <summary>
	/// No sign-in leaves the process: an interactive call records a new account and returns a
	/// random token, and a silent call succeeds for any account that is not null; scopes, client
	/// id, redirect URI, authority and force refresh are ignored.
	/// </summary>
	public enum AzureCloudInstance { AzurePublic }

	public interface IAccount
	{
	}

	public class AuthenticationResult
	{
		internal AuthenticationResult() { AccessToken = Guid.NewGuid().ToString("N"); }
		public string AccessToken { get; }
	}

	public interface IPublicClientApplication
	{
		AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
		AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
		Task<IEnumerable<IAccount>> GetAccountsAsync();
	}

	public class AcquireTokenInteractiveParameterBuilder
	{
		readonly PublicClientApplication application;
		internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application) { this.application = application; }

		public Task<AuthenticationResult> ExecuteAsync()
		{
			application.Accounts.Add(new Account());
			return Task.FromResult(new AuthenticationResult());
		}
	}

	public class AcquireTokenSilentParameterBuilder
	{
		readonly IAccount account;
		internal AcquireTokenSilentParameterBuilder(IAccount account) { this.account = account; }

		public AcquireTokenSilentParameterBuilder WithForceRefresh(bool forceRefresh) => this;

		public Task<AuthenticationResult> ExecuteAsync()
		{
			if (account == null) throw new InvalidOperationException("No account signed in");
			return Task.FromResult(new AuthenticationResult());
		}
	}

	class Account : IAccount
	{
	}

	class PublicClientApplication : IPublicClientApplication
	{
		internal readonly List<IAccount> Accounts = new List<IAccount>();
		public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this);
		public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) => new AcquireTokenSilentParameterBuilder(account);
		public Task<IEnumerable<IAccount>> GetAccountsAsync() => Task.FromResult<IEnumerable<IAccount>>(Accounts.ToList());
	}

	public class PublicClientApplicationBuilder
	{
		public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder();
		public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;
		public PublicClientApplicationBuilder WithAuthority(AzureCloudInstance azureCloudInstance, string tenant, bool validateAuthority = true) => this;
		public IPublicClientApplication Build() => new PublicClientApplication();
	}
}
