// Replacement for Aspose.Email's Exchange Web Services client (a paid product that cannot be had
// here). A plain stand-in: no Exchange server can be had here, so each mailbox is a folder under
// $HOME/Exchange/<mailbox> (primary root "root" with its Inbox, archive root "archivemsgfolderroot")
// and each appended message an .eml file in its folder. A folder's URI is its path below $HOME/Exchange.
// A disposed client does no more work.
using System;
using System.IO;
using System.Net;

namespace Aspose.Email.Clients.Exchange
{
	public class ExchangeFolderInfo
	{
		internal ExchangeFolderInfo(string uri) { Uri = uri; }
		public string Uri { get; }
	}

	public class ExchangeMailboxInfo
	{
		internal ExchangeMailboxInfo(string mailbox)
		{
			RootUri = mailbox + "/root";
			InboxUri = RootUri + "/Inbox";
		}
		public string RootUri { get; }
		public string InboxUri { get; }
	}
}

namespace Aspose.Email.Clients.Exchange.WebService
{
	public interface IEWSClient : IDisposable
	{
		bool UseSlashAsFolderSeparator { get; set; }
		ExchangeMailboxInfo GetMailboxInfo();
		ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);
		ExchangeFolderInfo GetFolderInfo(string folderUri);
		bool FolderExists(string parentFolderUri, string folderName);
		bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo);
		ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
		string AppendMessage(string folderUri, MailMessage message);
	}

	public static class EWSClient
	{
		/// <summary>
		/// Unlike Aspose.Email, whose factory connects to the EWS server at mailboxUri and
		/// authenticates, these overloads ignore the URI, password and domain and keep only the
		/// user name as the mailbox. Credentials that are not a NetworkCredential give a null
		/// mailbox, so the parameterless GetMailboxInfo then throws.
		/// </summary>
		public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials) => new MailboxFolders((credentials as NetworkCredential)?.UserName);
		public static IEWSClient GetEWSClient(string mailboxUri, string username, string password) => new MailboxFolders(username);
		public static IEWSClient GetEWSClient(string mailboxUri, string username, string password, string domain) => new MailboxFolders(username);

		class MailboxFolders : IEWSClient
		{
			string mailbox;
			bool disposed;

			public MailboxFolders(string mailbox) { this.mailbox = mailbox; }

			/// <summary>
			/// Only stored here: no folder path is split on it, unlike in Aspose.Email.
			/// </summary>
			public bool UseSlashAsFolderSeparator { get; set; }

			static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Exchange");

			string Directory(string uri)
			{
				if (disposed) throw new ObjectDisposedException(nameof(IEWSClient));
				if (uri == "archivemsgfolderroot") uri = mailbox + "/archivemsgfolderroot";
				return Path.Combine(Root, uri);
			}

			string Uri(string directory) => Path.GetRelativePath(Root, directory);

			public ExchangeMailboxInfo GetMailboxInfo() => GetMailboxInfo(mailbox);

			public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
			{
				if (string.IsNullOrEmpty(mailboxAddress)) throw new ArgumentException("no mailbox");
				mailbox = mailboxAddress;
				var info = new ExchangeMailboxInfo(mailbox);
				System.IO.Directory.CreateDirectory(Directory(info.InboxUri));
				System.IO.Directory.CreateDirectory(Directory("archivemsgfolderroot"));
				return info;
			}

			public ExchangeFolderInfo GetFolderInfo(string folderUri)
			{
				if (!System.IO.Directory.Exists(Directory(folderUri))) throw new DirectoryNotFoundException("ErrorFolderNotFound: " + folderUri);
				return new ExchangeFolderInfo(Uri(Directory(folderUri)));
			}

			public bool FolderExists(string parentFolderUri, string folderName) => FolderExists(parentFolderUri, folderName, out ExchangeFolderInfo info);

			public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo)
			{
				string directory = Path.Combine(Directory(parentFolderUri), folderName);
				folderInfo = System.IO.Directory.Exists(directory) ? new ExchangeFolderInfo(Uri(directory)) : null;
				return folderInfo != null;
			}

			public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
			{
				if (!System.IO.Directory.Exists(Directory(parentFolderUri))) throw new DirectoryNotFoundException("Create folder failed: " + parentFolderUri);
				string directory = Path.Combine(Directory(parentFolderUri), folderName);
				System.IO.Directory.CreateDirectory(directory);
				return new ExchangeFolderInfo(Uri(directory));
			}

			public string AppendMessage(string folderUri, MailMessage message)
			{
				string fileName = Path.Combine(Directory(folderUri), Guid.NewGuid().ToString("N") + ".eml");
				message.Save(fileName, SaveOptions.DefaultEml);
				return Uri(fileName);
			}

			public void Dispose() { disposed = true; }
		}
	}
}
