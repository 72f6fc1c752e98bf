/*
 * Tests exports to mail-server account types, where the messages land as .eml files under the
 * home's Exchange folder. Each test fills the email, password and sometimes host fields by script,
 * runs the export, then reads the written messages back with MimeKit. Subjects finds the one
 * export folder below a mailbox root and returns the sorted subjects of a single folder. The last
 * test submits incomplete forms and checks that nothing is written.
 */
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Against the Exchange stand-in: each mailbox a folder under $HOME/Exchange, each message an .eml file.
	public class ExchangeTests
	{
		// The subjects of the messages in the mailbox folder below the export folder.
		static string[] Subjects(App app, string mailboxRoot, string folder)
		{
			string root = Path.Combine(app.Home, "Exchange", mailboxRoot);
			// Single() fails unless the export made exactly one folder with the product prefix
			// under that root.
			string export = Directory.GetDirectories(root, Constants.PRODUCTROOTDIR + " *").Single();
			// Sorting makes the check independent of the order in which the file system lists the
			// files.
			return Directory.GetFiles(Path.Combine(export, "archive", folder), "*.eml").Select(f => MimeMessage.Load(f).Subject).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void OutlookComGetsTheFoldersAndMessages()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", app.Export("Outlook", "set Tab3Box4EditEmail user@outlook.com", "set Tab3Box4EditPassword secret"));
				Assert.Equal(new[] { "Hello Inbox", "Old news" }, Subjects(app, "user@outlook.com/root", Olm.Messages + "Inbox"));
				// The nested Projects folder keeps its place under Inbox.
				Assert.Equal(new[] { "Project 1", "Project 2" }, Subjects(app, "user@outlook.com/root", Olm.Messages + "Inbox/Projects"));
			}
		}

		[Fact]
		public void HotmailWithDefaultFoldersPutsThemAtTheMailboxRoot()
		{
			using (var app = new App())
			{
				app.Export("Hotmail", "set Tab3Box4EditEmail user@hotmail.com", "set Tab3Box4EditPassword secret", "set Tab3DefaultFolder on");
				// With default folders on there is no prefixed export folder, so the archive
				// folder sits directly under the mailbox root.
				string sent = Path.Combine(app.Home, "Exchange", "user@hotmail.com", "root", "archive", Olm.Messages, "Sent Items");
				Assert.Equal("Sent one", MimeMessage.Load(Directory.GetFiles(sent).Single()).Subject);
			}
		}

		[Fact]
		public void Office365GoesToThePrimaryOrTheArchiveMailbox()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", app.Export("Office365", "set Tab3Box4EditEmail user@contoso.com", "set Tab3Box4EditPassword secret"));
				Assert.Equal(new[] { "Sent one" }, Subjects(app, "user@contoso.com/root", Olm.Messages + "Sent Items"));
				// Back goes to the options and ticking the A check makes the second Next export
				// again within the same App, this time to the archive folder root.
				app.Type("send BackButtonClick:", "set Tab3Box4ACheck on", "send Tab3Box4ACheckClick:", "send NextButtonClick:");
				// The same folder appears under the second root, so both exports wrote it.
				Assert.Equal(new[] { "Sent one" }, Subjects(app, "user@contoso.com/archivemsgfolderroot", Olm.Messages + "Sent Items"));
			}
		}

		[Fact]
		public void ExchangeServerUsesTheUserOfDomainUser()
		{
			using (var app = new App())
			{
				// The backslash is escaped in C#, so the field receives a domain, a backslash and
				// a user.
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", app.Export("Exchange Server", "set Tab3Box4EditEmail CORP\\jdoe", "set Tab3Box4EditPassword secret", "set Tab3Box4EditHost mail.corp.example"));
				// Only the part after the backslash names the mailbox.
				Assert.Equal(new[] { "Hello Inbox", "Old news" }, Subjects(app, "jdoe/root", Olm.Messages + "Inbox"));
			}
		}

		[Fact]
		public void EmptyFieldsAreRefused()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				app.Type("send NextButtonClick:", "set PopupExportType Exchange Server", "send PopupExportTypeClick:");
				// Each Next reports only the first missing field, in the order user name,
				// password, server name; the double space is part of the expected text.
				Assert.Contains("ALERT Informational: Data Missing | You have not entered  Exchange Server Domain\\User Name", app.Type("send NextButtonClick:"));
				Assert.Contains("ALERT Informational: Data Missing | You have not entered Exchange Server password.", app.Type("set Tab3Box4EditEmail CORP\\jdoe", "send NextButtonClick:"));
				Assert.Contains("ALERT Informational: Data Missing | You have not entered Server Name", app.Type("set Tab3Box4EditPassword secret", "send NextButtonClick:"));
				// The trailing space in the command sets the email field to an empty value.
				app.Type("set PopupExportType Office365", "send PopupExportTypeClick:", "set Tab3Box4EditEmail ");
				// Office365 reports "Details Missing" where Exchange Server reports "Data
				// Missing".
				Assert.Contains("ALERT Informational: Details Missing | You have not entered Office 365 id", app.Type("send NextButtonClick:"));
				app.Type("set PopupExportType Hotmail", "send PopupExportTypeClick:", "set Tab3Box4EditEmail user@hotmail.com", "set Tab3Box4EditPassword ");
				Assert.Contains("ALERT Informational: Data Missing | You have not entered hotmail password.", app.Type("send NextButtonClick:"));
				// After every refusal the window is still on the options tab.
				Assert.Contains("Tab: Tab3", app.Show());
				// No export began, so the Exchange folder was never created.
				Assert.False(Directory.Exists(Path.Combine(app.Home, "Exchange")));
			}
		}
	}
}
