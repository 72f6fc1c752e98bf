// Replacement for Aspose.Email's mail clients (a paid product that cannot be had here). ImapClient
// hands on to MailKit's IMAP client.
using System;
using System.Net;
using System.Net.Sockets;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients
{
	/// <summary>
	/// IMAP work goes to MailKit, logging in with the stored user name and password when
	/// SecurityOptions is set or a session is found unconnected or unauthenticated.
	/// </summary>
	public enum SecurityOptions { Auto, SSLImplicit }

	public class OAuthNetworkCredential : NetworkCredential
	{
		/// <summary>
		/// The access token is dropped, so this credential carries none, unlike Aspose's, which
		/// signs in with it over OAuth.
		/// </summary>
		public OAuthNetworkCredential(string accessToken) { }
	}
}

namespace Aspose.Email.Clients.Imap
{
	public class ImapClient : IDisposable
	{
		readonly string host, username, password;
		readonly int port;
		readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
		SecurityOptions securityOptions = SecurityOptions.Auto;

		public ImapClient(string host, int port, string username, string password)
		{
			this.host = host;
			this.port = port;
			this.username = username;
			this.password = password;
			client.CheckCertificateRevocation = false;
		}

		// The connection is made once the security options are known, or on first use.
		public SecurityOptions SecurityOptions
		{
			get { return securityOptions; }
			set { securityOptions = value; Connect(); }
		}

		MailKit.Net.Imap.ImapClient Session
		{
			get
			{
				if (!client.IsConnected || !client.IsAuthenticated) Connect();
				return client;
			}
		}

		void Connect()
		{
			try
			{
				if (client.IsConnected) client.Disconnect(true);
				client.Connect(host, port, securityOptions == SecurityOptions.SSLImplicit ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.Auto);
				client.Authenticate(username, password);
			}
			catch (AuthenticationException ex)
			{
				throw new Exception("Invalid Credentials: " + ex.Message, ex);
			}
			catch (Exception ex) when (ex is TimeoutException || ex is OperationCanceledException || (ex is SocketException se && se.SocketErrorCode == SocketError.TimedOut))
			{
				throw new Exception("TimeoutException: " + ex.Message, ex);
			}
		}

		public string Delimiter => Session.PersonalNamespaces.Count > 0 ? Session.PersonalNamespaces[0].DirectorySeparator.ToString() : "/";

		public string AccessToken => null;

		public object CurrentConnection => Session;

		public string CurrentFolder => Session.Inbox?.FullName;

		public bool ExistFolder(string folderName)
		{
			try
			{
				Session.GetFolder(folderName);
				return true;
			}
			catch (FolderNotFoundException)
			{
				return false;
			}
		}

		public void CreateFolder(string folderName)
		{
			int last = folderName.LastIndexOf(Delimiter, StringComparison.Ordinal);
			IMailFolder parent = last < 0 ? Session.GetFolder(Session.PersonalNamespaces[0]) : Session.GetFolder(folderName.Substring(0, last));
			parent.Create(folderName.Substring(last + 1), true);
		}

		public string AppendMessage(string folderName, MailMessage message)
		{
			MimeKit.MimeMessage mime = message.ToMime();
			return Session.GetFolder(folderName).Append(mime, MessageFlags.Seen, mime.Date)?.ToString();
		}

		public void Dispose()
		{
			try
			{
				if (client.IsConnected) client.Disconnect(true);
			}
			finally
			{
				client.Dispose();
			}
		}
	}
}
