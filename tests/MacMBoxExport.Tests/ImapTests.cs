/*
 * Tests exports to IMAP-based accounts against a local server. Export deletes every folder except
 * INBOX, then runs the app's export with the account's email and password placed ahead of the
 * test's own options. The read-back helpers each open a fresh authenticated connection, look up
 * folders in the first personal namespace, and return sorted values so the checks do not depend on
 * server order. The validation test runs no export and only checks the refusals.
 */
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Against the IMAP server of this machine that .ci/imap-server starts (dovecot, user tester@example.com).
	public class ImapTests
	{
		const string Email = "tester@example.com";
		const string Password = "secret";

		// Empties the account, then exports the sample archive to it.
		static string Export(App app, string type, params string[] options)
		{
			using (ImapClient client = Connect())
			{
				// Longer names are deleted first, so each subfolder goes before its parent; INBOX
				// is kept because IMAP servers refuse to delete it.
				foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]).Where(f => f.FullName != "INBOX").OrderByDescending(f => f.FullName.Length))
				{
					folder.Delete();
				}
			}
			// Credentials come first so a later option, such as a wrong password, overrides them.
			return app.Export(type, new[] { "set Tab3Box4EditEmail " + Email, "set Tab3Box4EditPassword " + Password }.Concat(options).ToArray());
		}

		static ImapClient Connect()
		{
			var client = new ImapClient { CheckCertificateRevocation = false };
			// Port 993 with SslOnConnect starts TLS as soon as the socket opens.
			client.Connect("localhost", 993, SecureSocketOptions.SslOnConnect);
			client.Authenticate(Email, Password);
			return client;
		}

		static string[] Folders()
		{
			using (ImapClient client = Connect())
			{
				return client.GetFolders(client.PersonalNamespaces[0]).Select(f => f.FullName).ToArray();
			}
		}

		// The subjects in the account's folder whose name ends with the path.
		static string[] Subjects(string pathEnd) => Messages(pathEnd, m => m.Envelope.Subject);

		// A value of each message in that folder, in order.
		static T[] Messages<T>(string pathEnd, System.Func<IMessageSummary, T> value)
		{
			using (ImapClient client = Connect())
			{
				// Single() fails if no folder or several folders end with the given path.
				IMailFolder folder = client.GetFolders(client.PersonalNamespaces[0]).Single(f => f.FullName.EndsWith(pathEnd));
				folder.Open(FolderAccess.ReadOnly);
				// Fetch(0, -1) covers every message in the folder.
				return folder.Fetch(0, -1, MessageSummaryItems.Envelope | MessageSummaryItems.InternalDate).Select(value).OrderBy(v => v).ToArray();
			}
		}

		[Fact]
		public void ImapGetsTheFoldersAndMessages()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", Export(app, "IMAP", "set Tab3Box4EditHost localhost", "set Tab3Box4EditPort 993"));
				Assert.Equal(new[] { "Hello Inbox", "Old news" }, Subjects("/archive/" + Olm.Messages + "Inbox"));
				Assert.Equal(new[] { "Project 1", "Project 2" }, Subjects("/archive/" + Olm.Messages + "Inbox/Projects"));
				// The server's internal dates match each message's own date in UTC rather than the
				// time of upload.
				Assert.Equal(new[] { new System.DateTimeOffset(2020, 6, 1, 8, 30, 0, System.TimeSpan.Zero), new System.DateTimeOffset(2024, 1, 15, 10, 0, 0, System.TimeSpan.Zero) }, Messages("/archive/" + Olm.Messages + "Inbox", m => m.InternalDate.Value));
			}
		}

		[Fact]
		public void GmailGetsTheFoldersUnderTheExportFolder()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", Export(app, "Gmail"));
				Assert.Equal(new[] { "Sent one" }, Subjects("/archive/" + Olm.Messages + "Sent Items"));
				// Gmail puts a prefixed export folder at the top, with the archive folder beneath
				// it.
				Assert.Contains(Folders(), f => f.StartsWith(Constants.PRODUCTROOTDIR + " ") && f.EndsWith("/archive"));
			}
		}

		[Fact]
		public void YahooWithDefaultFoldersPutsThemAtTheTopOfTheAccount()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", Export(app, "Yahoo", "set Tab3DefaultFolder on"));
				// Without the leading slash this suffix also matches a top-level path; the next
				// line proves that archive really is at the top.
				Assert.Equal(new[] { "Sent one" }, Subjects("archive/" + Olm.Messages + "Sent Items"));
				// With default folders on, the archive folder is created at the top of the
				// account.
				Assert.Contains("archive", Folders());
			}
		}

		[Fact]
		public void AWrongPasswordShowsAuthenticationFailedAndEndsTheExport()
		{
			using (var app = new App())
			{
				// The wrong password overrides the one Export adds first, because later options
				// win.
				string show = Export(app, "IMAP", "set Tab3Box4EditHost localhost", "set Tab3Box4EditPassword wrong");
				Assert.Contains("ALERT Warning: Authentication failed | Email or password is wrong.", app.Output);
				Assert.DoesNotContain("Conversion Complete", app.Output);
				// The export stops and the window goes back to the options tab.
				Assert.Contains("Tab: Tab3", show);
			}
		}

		[Fact]
		public void AnEmptyEmailOrPasswordIsRefused()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				app.Type("send NextButtonClick:", "set PopupExportType IMAP", "send PopupExportTypeClick:");
				// Each Next reports only the first empty field, in the order email, password,
				// host.
				Assert.Contains("ALERT Informational: Details Missing | You have not entered IMAP email address.", app.Type("send NextButtonClick:"));
				Assert.Contains("ALERT Informational: Details Missing | You have not entered IMAP password.", app.Type("set Tab3Box4EditEmail " + Email, "send NextButtonClick:"));
				Assert.Contains("ALERT Informational: Details Missing | You have not entered IMAP host.", app.Type("set Tab3Box4EditPassword " + Password, "send NextButtonClick:"));
				// The trailing space in the command empties the password field for Yahoo.
				app.Type("set PopupExportType Yahoo", "send PopupExportTypeClick:", "set Tab3Box4EditPassword ");
				Assert.Contains("ALERT Informational: Details Missing | You have not entered Yahoo password.", app.Type("send NextButtonClick:"));
				Assert.Contains("Tab: Tab3", app.Show());
			}
		}
	}
}
