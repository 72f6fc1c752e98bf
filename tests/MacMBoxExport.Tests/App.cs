using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AppKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MacMBoxExport.Tests
{
	// Drives the program as Main does: a HOME of its own, the storyboard's window, the typed commands
	// of the macOS stand-in, each once the program is idle.
	public sealed class App : IDisposable
	{
		/// <summary>
		/// Console.Out is shared by the whole process, so capturing it here only works because the
		/// assembly turns off parallel test runs.
		/// </summary>
		readonly StringWriter output = new StringWriter();
		readonly TextWriter console = Console.Out;

		/// <summary>
		/// Runs once, before the first App; a host already set in the environment is kept.
		/// </summary>
		static App()
		{
			// The mail hosts of Gmail and Yahoo point at this machine's IMAP server.
			Environment.SetEnvironmentVariable("GMAIL_HOST", Environment.GetEnvironmentVariable("GMAIL_HOST") ?? "localhost");
			Environment.SetEnvironmentVariable("YAHOO_HOST", Environment.GetEnvironmentVariable("YAHOO_HOST") ?? "localhost");
		}

		public App()
		{
			// Each App gets a new temporary home, so Desktop and the error log never mix between
			// tests.
			Home = Directory.CreateTempSubdirectory("olmhome").FullName;
			// HOME and TMPDIR are set before the program starts, so paths it builds from them,
			// such as the Desktop this class reads, fall inside this home.
			Environment.SetEnvironmentVariable("HOME", Home);
			Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(Home, "tmp")).FullName);
			// Output is captured before Init so that anything printed at start-up is in Output
			// too.
			Console.SetOut(output);
			NSApplication.Init();
			Controller = (ViewController)NSApplication.Load();
			// Waiting here means the first Type already finds the storyboard's window loaded.
			NSApplication.WaitIdle();
		}

		public string Home { get; }
		public ViewController Controller { get; }
		public string Desktop => Path.Combine(Home, "Desktop");
		public string Output => output.ToString();
		/// <summary>
		/// Throws if the program has not written the error log yet.
		/// </summary>
		public string ErrorLog => File.ReadAllText(Path.Combine(Desktop, Constants.PRODUCTROOTDIR, Constants.PRODUCTNAMEDIR, Constants.PRODUCTNAMEDIR + "ErrorLog.txt"));

		// Types the lines into the main loop, as on standard input, and answers what they printed.
		public string Type(params string[] lines) => Type(() => true, lines);

		// The same, by a user who waits to type a "now" line until the window shows what it waits for.
		public string Type(Func<bool> seen, params string[] lines)
		{
			// Type answers only the text printed since this mark, not the whole run.
			int start = output.GetStringBuilder().Length;
			NSApplication.Run(new UserInput(lines, seen));
			return output.ToString().Substring(start);
		}

		class UserInput : TextReader
		{
			readonly Queue<string> lines;
			readonly Func<bool> seen;

			public UserInput(string[] lines, Func<bool> seen)
			{
				this.lines = new Queue<string>(lines);
				this.seen = seen;
			}

			public override string ReadLine()
			{
				// Only a line starting with "now " waits, for at most 30 seconds; if the window
				// never shows what seen looks for, the line is typed anyway.
				if (lines.Count > 0 && lines.Peek().StartsWith("now ")) System.Threading.SpinWait.SpinUntil(seen, 30000);
				// A null answer is end of input, as a TextReader gives at the end of its stream.
				return lines.Count > 0 ? lines.Dequeue() : null;
			}
		}

		public string Show() => Type("show");

		// Adds the OLM files and scans them: the wizard is on its second page.
		public void Scan(params string[] olmFiles)
		{
			// The files are joined with ';', so no file name may contain one.
			Type("send Tab1AddFilesClick: " + string.Join(";", olmFiles), "send NextButtonClick:");
		}

		// Scans the sample archive, takes every folder to Tab3, picks the export, sets the options and runs it.
		public string Export(string type, params string[] options)
		{
			// Each call writes archive.olm afresh under Home/olms, and ZipFile.Open in Create mode
			// fails on a file that already exists, so Export can run only once per App.
			Scan(Olm.Sample(Path.Combine(Home, "olms")));
			Type("send NextButtonClick:", "set PopupExportType " + type, "send PopupExportTypeClick:");
			Type(options);
			// The text returned covers only this last Type: the export run and the show after it.
			return Type("send NextButtonClick:", "show");
		}

		public void Dispose()
		{
			// Only the console is restored; the temporary home stays on disk and HOME keeps
			// pointing at it until the next App.
			Console.SetOut(console);
		}
	}

	// Writes .olm archives: zip files whose folders are directory entries, one message an XML file.
	public static class Olm
	{
		public const string Account = "Accounts/me@example.com/";
		public const string Messages = Account + "com.microsoft.__Messages/";

		// To and CC each hold one address that cannot be parsed (an Exchange X500 address, a name alone) beside a good one.
		public static string Message(string subject, string from, string date, string body, bool html = false, params string[] attachments)
		{
			// Attachment names go unescaped into XML attributes, as do subject, sender and date
			// into elements, so they must not hold quotes, '&' or '<'; only the body is encoded.
			string list = attachments.Length == 0 ? "" : "<OPFMessageCopyAttachmentList>" + string.Concat(attachments.Select(a => "<messageAttachment OPFAttachmentContentID=\"" + a + "\" OPFAttachmentContentType=\"text/plain\" OPFAttachmentName=\"" + a + "\" OPFAttachmentURL=\"" + Account + "com.microsoft.__Attachments/" + a + "\"></messageAttachment>")) + "</OPFMessageCopyAttachmentList>";
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<emails><email><OPFMessageCopySubject>" + subject + "</OPFMessageCopySubject>"
				+ "<OPFMessageCopyFromAddresses><emailAddress OPFContactEmailAddressAddress=\"" + from + "\" OPFContactEmailAddressName=\"Sender\" OPFContactEmailAddressType=\"0\"/></OPFMessageCopyFromAddresses>"
				+ "<OPFMessageCopyToAddresses><emailAddress OPFContactEmailAddressAddress=\"/O=EXCHANGELABS/OU=EXCHANGE ADMINISTRATIVE GROUP (FYDIBOHF23SPDLT)/CN=RECIPIENTS/CN=x500\" OPFContactEmailAddressName=\"X\" OPFContactEmailAddressType=\"0\"/><emailAddress OPFContactEmailAddressAddress=\"me@example.com\" OPFContactEmailAddressName=\"Me\" OPFContactEmailAddressType=\"0\"/></OPFMessageCopyToAddresses>"
				+ "<OPFMessageCopyCCAddresses><emailAddress OPFContactEmailAddressAddress=\"Name Alone\" OPFContactEmailAddressName=\"Name Alone\" OPFContactEmailAddressType=\"0\"/><emailAddress OPFContactEmailAddressAddress=\"carol@example.com\" OPFContactEmailAddressName=\"Carol\" OPFContactEmailAddressType=\"0\"/></OPFMessageCopyCCAddresses>"
				+ "<OPFMessageCopySentTime>" + date + "</OPFMessageCopySentTime><OPFMessageCopyReceivedTime>" + date + "</OPFMessageCopyReceivedTime><OPFMessageCopyModDate>" + date + "</OPFMessageCopyModDate>"
				+ "<OPFMessageCopyBody>" + System.Net.WebUtility.HtmlEncode(body) + "</OPFMessageCopyBody><OPFMessageGetHasHTML>" + (html ? 1 : 0) + "</OPFMessageGetHasHTML><OPFMessageGetIsRead>1</OPFMessageGetIsRead>"
				+ list + "</email></emails>";
		}

		// An archive with the given files; every folder above them is a directory entry.
		public static string Write(string path, IEnumerable<KeyValuePair<string, string>> files)
		{
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				var folders = new HashSet<string>();
				foreach (var file in files)
				{
					string[] parts = file.Key.Split('/');
					for (int i = 1; i < parts.Length; i++)
					{
						string folder = string.Join("/", parts.Take(i)) + "/";
						// The set keeps a folder shared by many files to one directory entry.
						if (folders.Add(folder)) zip.CreateEntry(folder);
					}
					// UTF-8 without a byte order mark, so the XML declaration is the first bytes
					// of the entry.
					using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open(), new UTF8Encoding(false)))
					{
						writer.Write(file.Value);
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Over 100 characters with no space to break at.
		/// </summary>
		public const string LongWord = "https://example.com/a-link-that-is-longer-than-a-line-of-the-page/" + "0123456789" + "0123456789" + "0123456789" + "0123456789" + "0123456789";

		// Inbox with two messages (one with attachments: a file, one whose name holds a colon, an attached
		// message; one from 2020 with a link longer than a line), Inbox/Projects with the given number of
		// messages, Sent Items with one, contacts, a calendar (one event in a zone of UTC-02:30 then), and Categories.xml.
		public static string Sample(string folder, string name = "archive.olm", int projects = 2)
		{
			var files = new List<KeyValuePair<string, string>>
			{
				Pair(Account + "com.microsoft.__Attachments/notes.txt", "attachment text"),
				Pair(Account + "com.microsoft.__Attachments/Re: notes.txt", "reply text"),
				Pair(Account + "com.microsoft.__Attachments/forwarded.eml", "From: Bob <bob@example.com>\r\nSubject: Forwarded\r\n\r\nForwarded body\r\n"),
				Pair(Messages + "Inbox/message_00001.xml", Message("Hello Inbox", "alice@example.com", "2024-01-15T10:00:00", "Inbox body", false, "notes.txt", "Re: notes.txt", "forwarded.eml")),
				Pair(Messages + "Inbox/message_00002.xml", Message("Old news", "bob@example.com", "2020-06-01T08:30:00", "<html><body><p>Old html body " + LongWord + "</p></body></html>", html: true)),
				Pair(Messages + "Sent Items/message_00001.xml", Message("Sent one", "me@example.com", "2024-03-01T12:00:00", "Sent body")),
				Pair(Account + "Contacts/Contacts.xml", Contacts),
				Pair(Account + "Calendar/Calendar.xml", Calendar),
				Pair("Categories.xml", "<categories/>")
			};
			for (int i = 1; i <= projects; i++)
			{
				// The day is 1 + i % 9, always one digit: i = 1 gives 2024-02-02, i = 9 gives
				// 2024-02-01, so dates repeat every nine messages.
				files.Add(Pair(Messages + "Inbox/Projects/message_" + i.ToString("00000") + ".xml", Message("Project " + i, "dave@example.com", "2024-02-0" + (1 + i % 9) + "T09:00:00", "Project body " + i)));
			}
			Directory.CreateDirectory(folder);
			return Write(Path.Combine(folder, name), files);
		}

		static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);

		/// <summary>
		/// Ben's note is "Party! " and then 160 octets of Emoji, so his NOTE line in the vCard is
		/// longer than 75 octets and must be folded between characters.
		/// </summary>
		const string Contacts = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<contacts>"
			+ "<contact><OPFContactCopyDisplayName>Ann Able</OPFContactCopyDisplayName><OPFContactCopyFirstName>Ann</OPFContactCopyFirstName><OPFContactCopyLastName>Able</OPFContactCopyLastName><OPFContactCopyBusinessCompany>Acme</OPFContactCopyBusinessCompany><OPFContactCopyCellPhone>555-0101</OPFContactCopyCellPhone><OPFContactCopyEmailAddressList><contactEmailAddress OPFContactEmailAddressAddress=\"ann@example.com\"/></OPFContactCopyEmailAddressList></contact>"
			+ "<contact><OPFContactCopyDisplayName>Ben Baker</OPFContactCopyDisplayName><OPFContactCopyFirstName>Ben</OPFContactCopyFirstName><OPFContactCopyLastName>Baker</OPFContactCopyLastName><OPFContactCopyHomeStreetAddress>1 Main St</OPFContactCopyHomeStreetAddress><OPFContactCopyHomeCity>Springfield</OPFContactCopyHomeCity><OPFContactCopyNotesPlain>Party! " + Emoji + "</OPFContactCopyNotesPlain><OPFContactCopyEmailAddressList><contactEmailAddress OPFContactEmailAddressAddress=\"ben@example.com\"/></OPFContactCopyEmailAddressList></contact>"
			+ "</contacts>";

		// Forty characters outside the BMP, each two UTF-16 units and four octets of UTF-8.
		public const string Emoji = "\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389" + "\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389"
			+ "\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389" + "\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389\U0001F389";

		const string Calendar = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<appointments>"
			+ "<appointment><OPFCalendarEventCopySummary>Team meeting</OPFCalendarEventCopySummary><OPFCalendarEventCopyStartTime>2024-01-20T09:00:00</OPFCalendarEventCopyStartTime><OPFCalendarEventCopyEndTime>2024-01-20T10:00:00</OPFCalendarEventCopyEndTime><OPFCalendarEventCopyStartTimeZone>UTC</OPFCalendarEventCopyStartTimeZone><OPFCalendarEventCopyLocation>Room 1</OPFCalendarEventCopyLocation><OPFCalendarEventCopyDescriptionPlain>Weekly sync</OPFCalendarEventCopyDescriptionPlain><OPFCalendarEventGetIsAllDayEvent>0</OPFCalendarEventGetIsAllDayEvent><OPFCalendarEventCopyUUID>uuid-1</OPFCalendarEventCopyUUID></appointment>"
			+ "<appointment><OPFCalendarEventCopySummary>Old party</OPFCalendarEventCopySummary><OPFCalendarEventCopyStartTime>2019-05-05T18:00:00</OPFCalendarEventCopyStartTime><OPFCalendarEventCopyEndTime>2019-05-05T22:00:00</OPFCalendarEventCopyEndTime><OPFCalendarEventCopyStartTimeZone>America/St_Johns</OPFCalendarEventCopyStartTimeZone><OPFCalendarEventCopyLocation>Hall</OPFCalendarEventCopyLocation><OPFCalendarEventGetIsAllDayEvent>0</OPFCalendarEventGetIsAllDayEvent><OPFCalendarEventCopyUUID>uuid-2</OPFCalendarEventCopyUUID></appointment>"
			+ "</appointments>";
	}
}
