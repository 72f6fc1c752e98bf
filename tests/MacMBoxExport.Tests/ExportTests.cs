/*
 * End-to-end tests for each mail output format, plus splitting, date ranges, trial limits, name
 * clashes, stopping and failure. Most tests make a fresh App, export the sample archive with its
 * five messages, then open the result with a library suited to the format (MimeKit, MsgKit,
 * PdfPig) and check its headers, body and attachments. Some build their own archive with Olm.Write
 * to get particular subjects or volumes. ASplitPstGoesOnInANewFile bypasses the user interface and
 * uses reflection to set private ViewController fields and call a private method directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	public class ExportTests
	{
		// The sample archive's message folders as the export wrote them.
		static string Messages(App app) => Path.Combine(Directory.GetDirectories(app.Desktop, "TalsaTix_*").Single(), "archive", Olm.Messages);

		[Fact]
		public void EmlHoldsEachMessageWithItsHeadersBodyAndAttachment()
		{
			using (var app = new App())
			{
				string show = app.Export("EML");
				Assert.Contains("ALERT Informational: Conversion Complete", app.Output);
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", show);
				// Files are named from the subject and the message date in day-month-year order.
				MimeMessage hello = MimeMessage.Load(Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024.eml"));
				Assert.Equal("alice@example.com", hello.From.Mailboxes.Single().Address);
				Assert.Equal("me@example.com", hello.To.Mailboxes.Single().Address);
				Assert.Equal("carol@example.com", hello.Cc.Mailboxes.Single().Address);
				// Comparing in UTC keeps the check independent of the local time zone.
				Assert.Equal(new DateTime(2024, 1, 15, 10, 0, 0, DateTimeKind.Utc), hello.Date.UtcDateTime);
				Assert.Equal("Inbox body", hello.TextBody.Trim());
				// The first MimePart is the text attachment; the forwarded message is a
				// MessagePart, so it is skipped here and checked just below.
				MimePart attachment = hello.Attachments.OfType<MimePart>().First();
				Assert.Equal("notes.txt", attachment.FileName);
				Assert.Equal("attachment text", ((TextPart)attachment).Text);
				Assert.Equal("Forwarded", hello.Attachments.OfType<MessagePart>().Single().Message.Subject);
				Assert.Contains("Old html body", MimeMessage.Load(Path.Combine(Messages(app), "Inbox", "Old news_01-06-2020.eml")).HtmlBody);
				// The two Projects messages go into their own subfolder, not into Inbox.
				Assert.Equal(2, Directory.GetFiles(Path.Combine(Messages(app), "Inbox", "Projects")).Length);
			}
		}

		[Fact]
		public void MsgIsAnOutlookMessage()
		{
			using (var app = new App())
			{
				app.Export("MSG");
				string msg = Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024.msg");
				// The file must begin with the expected 4-byte signature.
				Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(msg).Take(4));
				using (var eml = new MemoryStream())
				{
					// The MSG is turned back into EML so that its headers can be read with
					// MimeKit.
					using (var input = File.OpenRead(msg)) MsgKit.Converter.ConvertMsgToEml(input, eml);
					// The stream is rewound after writing, otherwise Load would start reading at
					// its end.
					eml.Position = 0;
					MimeMessage message = MimeMessage.Load(eml);
					Assert.Equal("Hello Inbox", message.Subject);
					Assert.Equal("alice@example.com", message.From.Mailboxes.Single().Address);
				}
			}
		}

		[Fact]
		public void EmlxStartsWithTheMessageLength()
		{
			using (var app = new App())
			{
				app.Export("EMLX");
				byte[] emlx = File.ReadAllBytes(Path.Combine(Messages(app), "Sent Items", "Sent one_01-03-2024.emlx"));
				// An EMLX begins with the message length in ASCII digits on its own line.
				int newline = Array.IndexOf(emlx, (byte)'\n');
				int length = int.Parse(System.Text.Encoding.ASCII.GetString(emlx, 0, newline));
				// Exactly that many bytes after the newline form the message; if the first line
				// reads 1234, the message spans the next 1234 bytes.
				MimeMessage message = MimeMessage.Load(new MemoryStream(emlx, newline + 1, length));
				Assert.Equal("Sent one", message.Subject);
				// Whatever follows the message must be XML.
				Assert.StartsWith("<?xml", System.Text.Encoding.UTF8.GetString(emlx, newline + 1 + length, emlx.Length - newline - 1 - length));
			}
		}

		[Fact]
		public void MboxIsOneFilePerFolder()
		{
			using (var app = new App())
			{
				app.Export("MBOX");
				string[] inbox = File.ReadAllLines(Path.Combine(Messages(app), "Inbox.mbox"));
				// Each message in an mbox starts with a "From " line, so 2 of them means two
				// messages.
				Assert.Equal(2, inbox.Count(line => line.StartsWith("From ")));
				Assert.Contains("Subject: Hello Inbox", inbox);
				Assert.Contains("Subject: Old news", inbox);
				// A subfolder's mbox sits inside a directory named after its parent folder.
				Assert.Equal(2, File.ReadAllLines(Path.Combine(Messages(app), "Inbox", "Projects.mbox")).Count(line => line.StartsWith("From ")));
			}
		}

		[Fact]
		public void HtmlShowsTheHeadersAndBody()
		{
			using (var app = new App())
			{
				app.Export("HTML");
				string html = File.ReadAllText(Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024.html"));
				// The angle brackets around the address are escaped as HTML entities.
				Assert.Contains("Sender &lt;alice@example.com&gt;", html);
				Assert.Contains("Hello Inbox", html);
				Assert.Contains("Inbox body", html);
			}
		}

		[Fact]
		public void MhtAndDocHoldThePageAndTheAttachment()
		{
			// The same check runs for both formats, each in a new App.
			foreach (var export in new[] { ("MHT", ".mht"), ("DOC", ".doc") })
			{
				using (var app = new App())
				{
					app.Export(export.Item1);
					MimeMessage page = MimeMessage.Load(Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024" + export.Item2));
					var related = Assert.IsType<MultipartRelated>(page.Body);
					Assert.Contains("Inbox body", ((TextPart)related[0]).Text);
					// After the page come the attachments, in that order, each with a file name.
					Assert.Equal(new[] { "notes.txt", "Re: notes.txt", "forwarded.eml" }, related.Skip(1).Select(part => ((MimePart)part).FileName));
				}
			}
		}

		[Fact]
		public void CsvIsOneFilePerFolderWithItsAttachmentsBeside()
		{
			using (var app = new App())
			{
				app.Export("CSV");
				string[] rows = File.ReadAllLines(Path.Combine(Messages(app), "Inbox.csv"));
				// A header row plus the two Inbox messages.
				Assert.Equal(3, rows.Length);
				Assert.StartsWith("\"Date\",\"Subject\"", rows[0]);
				string hello = rows.Single(row => row.Contains("\"Hello Inbox\""));
				Assert.Contains("\"alice@example.com\"", hello);
				// Attachment names are joined with "; " and the last one is followed by the
				// separator too.
				Assert.Contains("\"notes.txt; Re: notes.txt; forwarded.eml; \"", hello);
				// Attachments are saved as files beside the CSV, in a folder named after it.
				Assert.Equal("attachment text", File.ReadAllText(Path.Combine(Messages(app), "Inbox", "notes.txt")));
			}
			using (var app = new App())
			{
				// A second App exports a one-message archive whose subject contains double quotes.
				string olm = Olm.Write(Path.Combine(app.Home, "archive.olm"), new[] { new KeyValuePair<string, string>(Olm.Messages + "Inbox/message_00001.xml", Olm.Message("Say \"hi\", ok", "alice@example.com", "2024-01-15T10:00:00", "body")) });
				app.Scan(olm);
				app.Type("send NextButtonClick:", "set PopupExportType CSV", "send PopupExportTypeClick:", "send NextButtonClick:");
				// The quotes are dropped rather than doubled, so the subject becomes Say hi, ok;
				// row 1 is the first data row.
				Assert.Contains(",\"Say hi, ok\",\"body", File.ReadAllLines(Path.Combine(Messages(app), "Inbox.csv"))[1]);
			}
		}

		[Fact]
		public void PdfLaysTheMessageOutWithTheTrialWatermark()
		{
			using (var app = new App())
			{
				app.Export("PDF");
				string pdf = Path.Combine(Messages(app), "Inbox", "Old news_01-06-2020.pdf");
				using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
				{
					UglyToad.PdfPig.Content.Page page = document.GetPages().Single();
					// Spaces are stripped, so differences in word spacing in the layout do not
					// affect the checks.
					string text = string.Concat(page.Letters.Select(letter => letter.Value)).Replace(" ", "");
					Assert.Contains("From:Sender<bob@example.com>", text);
					Assert.Contains("Subject:Oldnews", text);
					// The long word must be present in full even though it is wider than a line.
					Assert.Contains("Oldhtmlbody" + Olm.LongWord, text);
					Assert.Contains("www.talsatix.com", text);
					// Every glyph stays within the page width, so the long word is broken rather
					// than running off the page.
					Assert.All(page.Letters, letter => Assert.True(letter.GlyphRectangle.Right <= page.Width));
				}
				// The message produced one PDF and no numbered second copy.
				Assert.False(File.Exists(pdf.Replace(".pdf", "1.pdf")));
			}
		}

		[Fact]
		public void TxtHoldsTheHeadersAndText()
		{
			using (var app = new App())
			{
				app.Export("TXT");
				string text = File.ReadAllText(Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024.txt"));
				Assert.Contains("From: Sender <alice@example.com>", text);
				Assert.Contains("Subject: Hello Inbox", text);
				Assert.Contains("Attachments: notes.txt", text);
				// The body comes last, after the headers.
				Assert.EndsWith("Inbox body", text);
			}
		}

		[Fact]
		public void ThunderbirdGetsAnMboxPerFolderInTheProfile()
		{
			using (var app = new App())
			{
				// Builds a minimal Thunderbird setup: a profile folder with Local Folders, and a
				// profiles.ini whose Default entry points at that profile.
				string profile = Path.Combine(app.Home, "Library", "Thunderbird", "Profiles", "x1.default");
				Directory.CreateDirectory(Path.Combine(profile, "Mail", "Local Folders"));
				File.WriteAllText(Path.Combine(app.Home, "Library", "Thunderbird", "profiles.ini"), "[General]\nDefault=Profiles/x1.default\n");
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", app.Export("Thunderbird"));
				string root = Directory.GetDirectories(Path.Combine(profile, "Mail", "Local Folders"), "TalsaTix_*.sbd").Single();
				// Each .sbd directory needs a mailbox file of the same name; removing the last 4
				// characters strips ".sbd".
				Assert.True(File.Exists(root.Remove(root.Length - 4)));
				// Every level of the folder path becomes an .sbd directory, and the mbox files
				// have no extension.
				string messages = Path.Combine(root, "archive.sbd", "Accounts.sbd", "me@example.com.sbd", "com.microsoft.__Messages.sbd");
				Assert.Equal(2, File.ReadAllLines(Path.Combine(messages, "Inbox")).Count(line => line.StartsWith("From ")));
				Assert.Contains("Subject: Project 1", File.ReadAllLines(Path.Combine(messages, "Inbox.sbd", "Projects")));
			}
		}

		[Fact]
		public void PstKeepsTheFolderTree()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 5 | 2 | 2 | 0 | Complete", app.Export("PST"));
				// The written file is read as text lines made of STORE, FOLDER and ITEM records.
				string pst = File.ReadAllText(Path.Combine(Directory.GetDirectories(app.Desktop, "TalsaTix_*").Single(), "archive.pst"));
				Assert.Contains("STORE archive\n", pst);
				Assert.Contains("FOLDER /" + Olm.Messages + "Inbox/Projects\n", pst);
				Assert.Contains("Subject: Hello Inbox", pst);
				// The 5 messages, 2 contacts and 2 events each give one ITEM line; the space after
				// Contacts and Calendar keeps the prefixes from also matching longer folder names.
				Assert.Equal(5, pst.Split('\n').Count(line => line.StartsWith("ITEM /" + Olm.Messages)));
				Assert.Equal(2, pst.Split('\n').Count(line => line.StartsWith("ITEM /" + Olm.Account + "Contacts ")));
				Assert.Equal(2, pst.Split('\n').Count(line => line.StartsWith("ITEM /" + Olm.Account + "Calendar ")));
				Assert.Contains("FN:Ann Able", pst);
				Assert.Contains("SUMMARY:Team meeting", pst);
			}
		}

		[Fact]
		public void OnePstForAllOlmFilesHasAFolderPerFile()
		{
			using (var app = new App())
			{
				// A second archive with no folder ticked is skipped, and the PST that holds the first stays.
				string olms = Path.Combine(app.Home, "olms");
				app.Scan(Olm.Sample(olms), Olm.Sample(olms, "second.olm"));
				app.Type("set Tab2OutlineView " + Path.Combine(olms, "second.olm"), "send NextButtonClick:", "set PopupExportType PST", "send PopupExportTypeClick:", "set CheckPST1 off", "send NextButtonClick:");
				// With one PST for all archives, the file takes the product name rather than an
				// archive's name.
				string pst = File.ReadAllText(Path.Combine(Directory.GetDirectories(app.Desktop, "TalsaTix_*").Single(), "TalsaTix.pst"));
				// Each archive gets a top folder named after its .olm file.
				Assert.Contains("FOLDER /archive.olm/" + Olm.Messages + "Inbox\n", pst);
				Assert.Contains("Subject: Hello Inbox", pst);
			}
		}

		[Fact]
		public void ASplitPstGoesOnInANewFile()
		{
			using (var app = new App())
			{
				string olm = Olm.Sample(Path.Combine(app.Home, "olms"));
				string pst = Path.Combine(app.Home, "archive.pst");
				// A fresh Unicode PST is created for the private method to write into.
				var storage = Aspose.Email.Storage.Pst.PersonalStorage.Create(pst, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
				Set(app.Controller, "strDestFile", pst);
				Set(app.Controller, "strDestFileG", pst);
				Set(app.Controller, "bOnePSTPerOLM", true);
				Set(app.Controller, "bSplitPST", true);
				// A 600-byte limit is small enough that the first message fills the file and the
				// next one begins a new one.
				Set(app.Controller, "lPSTFileSplitSize", 600L);
				// The arguments are positional and must match the private method's signature,
				// otherwise Invoke throws.
				object[] args = { 0, storage.RootFolder, storage, app.Home, olm, "", new List<string> { Olm.Messages + "Inbox" }, null };
				typeof(ViewController).GetMethod("ReadFolderStructure", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Controller, args);
				// Queued work must finish before the files are read.
				AppKit.NSApplication.WaitIdle();
				Assert.Contains("Subject: Hello Inbox", File.ReadAllText(pst));
				// The continuation file takes the base name plus "_1".
				Assert.Contains("Subject: Old news", File.ReadAllText(Path.Combine(app.Home, "archive_1.pst")));
				// The new file rebuilds the Inbox folder path before holding messages.
				Assert.Contains("FOLDER /" + Olm.Messages + "Inbox\n", File.ReadAllText(Path.Combine(app.Home, "archive_1.pst")));
			}
		}

		/// <summary>
		/// GetField returns null for an unknown name, so a misspelt field ends in a
		/// NullReferenceException.
		/// </summary>
		static void Set(object target, string field, object value) => typeof(ViewController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

		[Fact]
		public void ADateRangeLeavesOutTheMessagesOutsideIt()
		{
			using (var app = new App())
			{
				string show = app.Export("EML", "set DateRange on", "send DateRangeClick:", "set SYear 2024", "set EYear 2025");
				// Four of the five messages fall within the years set.
				Assert.Contains("archive.olm | 4 | 0 | 0 | 0 | Complete", show);
				Assert.False(File.Exists(Path.Combine(Messages(app), "Inbox", "Old news_01-06-2020.eml")));
				Assert.True(File.Exists(Path.Combine(Messages(app), "Inbox", "Hello Inbox_15-01-2024.eml")));
			}
		}

		[Fact]
		public void TheTrialConvertsTheFirst25ItemsOfAFolder()
		{
			// The config the first start writes, then that config cut down to its first line (no product type).
			foreach (bool bNoProductType in new[] { false, true })
			{
				using (var app = new App())
				{
					if (bNoProductType)
					{
						string config = Path.Combine(app.Home, Constants.PRODUCTROOTDIR, Constants.PRODUCTNAMEDIR, Constants.CONFIGFILE);
						// Keeps only the first line of the config, then reloads the application so
						// it reads the shortened file.
						File.WriteAllLines(config, File.ReadAllLines(config).Take(1));
						AppKit.NSApplication.Load();
					}
					// The sample gets 30 Projects messages, more than the trial allows.
					app.Scan(Olm.Sample(Path.Combine(app.Home, "olms"), projects: 30));
					app.Type("send NextButtonClick:", "set PopupExportType EML", "send PopupExportTypeClick:", "send NextButtonClick:");
					Assert.Contains("Window: " + Constants.PRODUCTNAMEDEMO, app.Show());
					// The trial alert is only required when the config still has its product type.
					Assert.True(bNoProductType || app.Output.Contains("ALERT Informational: Trial version"));
					// Only 25 of the 30 are converted; Inbox holds two files because it has only
					// two messages.
					Assert.Equal(25, Directory.GetFiles(Path.Combine(Messages(app), "Inbox", "Projects")).Length);
					Assert.Equal(2, Directory.GetFiles(Path.Combine(Messages(app), "Inbox")).Length);
				}
			}
		}

		[Fact]
		public void ANameThatIsTakenGetsANumber()
		{
			using (var app = new App())
			{
				string message = Olm.Message("Same", "alice@example.com", "2024-01-15T10:00:00", "body");
				string olm = Olm.Write(Path.Combine(app.Home, "archive.olm"), new[] { new KeyValuePair<string, string>(Olm.Messages + "Inbox/message_00001.xml", message), new KeyValuePair<string, string>(Olm.Messages + "Inbox/message_00002.xml", message) });
				app.Scan(olm);
				// The naming pattern puts the date, the sender and the subject in the file name.
				app.Type("send NextButtonClick:", "set PopupExportType EML", "send PopupExportTypeClick:", "set PopupNameCon Date(yyyy-mm-dd) + From + Subject", "send NextButtonClick:");
				// Both messages give the same name, so the second gets "_1"; sorting by length
				// puts the plain name first.
				Assert.Equal(new[] { "2024-01-15_Sender _alice@example.com__Same.eml", "2024-01-15_Sender _alice@example.com__Same_1.eml" }, Directory.GetFiles(Path.Combine(Messages(app), "Inbox")).Select(Path.GetFileName).OrderBy(n => n.Length));
			}
		}

		[Fact]
		public void StopAbortsTheExportAndBackReturnsToTab3()
		{
			using (var app = new App())
			{
				// 3000 messages spread over 150 folders, since i % 150 runs from 0 to 149, so 20
				// per folder.
				var files = Enumerable.Range(1, 3000).Select(i => new KeyValuePair<string, string>(Olm.Messages + "F" + (i % 150) + "/message_" + i + ".xml", Olm.Message("M" + i, "a@example.com", "2024-01-15T10:00:00", "body")));
				app.Scan(Olm.Write(Path.Combine(app.Home, "archive.olm"), files));
				app.Type("send NextButtonClick:", "set PopupExportType EML", "send PopupExportTypeClick:");
				// The predicate holds Stop back until at least one .eml is on the desktop.
				app.Type(() => Directory.GetFiles(app.Desktop, "*.eml", SearchOption.AllDirectories).Length > 0, "send NextButtonClick:", "now send StopButtonClick:");
				Assert.Contains("ALERT Informational: Conversion Aborted", app.Output);
				Assert.Contains("| aborted", app.Show());
				// Fewer than 3000 files shows the export ended early.
				Assert.True(Directory.GetFiles(app.Desktop, "*.eml", SearchOption.AllDirectories).Length < 3000);
				app.Type("send BackButtonClick:");
				Assert.Contains("Tab: Tab3", app.Show());
			}
		}

		[Fact]
		public void AnOutputFolderThatCannotBeMadeEndsTheExport()
		{
			using (var app = new App())
			{
				string dest = Path.Combine(app.Home, "dest");
				Directory.CreateDirectory(dest);
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				// The browse command sets the output folder, which is then replaced by a plain
				// file so the archive folder inside it cannot be made.
				app.Type("send NextButtonClick:", "set PopupExportType EML", "send PopupExportTypeClick:", "send BrowseButtonClick: " + dest);
				Directory.Delete(dest);
				File.WriteAllText(dest, "a file where the folder was");
				app.Type("send NextButtonClick:");
				Assert.Contains("ALERT Warning: Error | Unable to create folder - " + dest + "/archive", app.Output);
				Assert.Contains("ALERT Informational: Aborted", app.Output);
				string show = app.Show();
				// After the abort, Back is enabled again and the Stop button turns into Show
				// Report.
				Assert.Contains("BackButton: (Back)\n", show);
				Assert.Contains("StopButton: (Show Report)", show);
			}
		}

		[Fact]
		public void AnOlmThatCannotBeOpenedIsMarkedFailed()
		{
			using (var app = new App())
			{
				string olms = Path.Combine(app.Home, "olms");
				string good = Olm.Sample(olms);
				string bad = Olm.Sample(olms, "bad.olm");
				app.Scan(good, bad);
				// The archive is overwritten after the scan, so the scan accepts it but the export
				// cannot open it.
				File.WriteAllText(bad, "not a zip archive");
				app.Type("send NextButtonClick:", "set PopupExportType EML", "send PopupExportTypeClick:", "send NextButtonClick:");
				string show = app.Show();
				// The readable archive still completes despite the failure of the other one.
				Assert.Contains("archive.olm | 5 | 0 | 0 | 0 | Complete", show);
				Assert.Contains("bad.olm | 0 | 0 | 0 | 0 | Failed", show);
			}
		}
	}
}
