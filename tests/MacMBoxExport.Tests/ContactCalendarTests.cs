/*
 * Tests that contact and calendar items from the sample archive come out as vCard, iCalendar and
 * CSV files. Each test makes a fresh App, drives one export through scripted commands, then finds
 * the account folder inside the single export folder on the desktop and reads the files written
 * there. The status row's count columns follow messages, contacts and events, so a vCard run
 * reports two contacts and nothing else.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MacMBoxExport.Tests
{
	public class ContactCalendarTests
	{
		/// <summary>
		/// Single() fails unless exactly one export folder exists, which holds because each test
		/// starts its own App with an empty desktop.
		/// </summary>
		static string Account(App app) => Path.Combine(Directory.GetDirectories(app.Desktop, "TalsaTix_*").Single(), "archive", Olm.Account);

		[Fact]
		public void VCardIsAFilePerContact()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 0 | 2 | 0 | 0 | Complete", app.Export("vCard"));
				string ann = File.ReadAllText(Path.Combine(Account(app), "Contacts", "Ann Able.vcf"));
				Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Able\r\nN:Able;Ann;;;\r\n", ann);
				Assert.Contains("ORG:Acme;\r\n", ann);
				Assert.Contains("TEL;TYPE=CELL:555-0101\r\n", ann);
				Assert.Contains("EMAIL;TYPE=INTERNET:ann@example.com\r\n", ann);
				// Read as bytes, so the line-length check below counts UTF-8 bytes rather than
				// characters.
				byte[] ben = File.ReadAllBytes(Path.Combine(Account(app), "Contacts", "Ben Baker.vcf"));
				string[] lines = System.Text.Encoding.UTF8.GetString(ben).Split("\r\n");
				Assert.Contains("ADR;TYPE=HOME:;;1 Main St;Springfield;;;", lines);
				// Every physical line must fit in 75 bytes, which means long values are folded
				// onto continuation lines that start with a space.
				Assert.All(lines, line => Assert.True(System.Text.Encoding.UTF8.GetByteCount(line) <= 75));
				// Removing each CRLF plus space undoes the folding, so the note must reassemble
				// with the multi-byte emoji intact rather than cut between lines.
				Assert.Contains("NOTE:Party! " + Olm.Emoji + "\r\n", string.Join("\r\n", lines).Replace("\r\n ", ""));
			}
		}

		[Fact]
		public void SingleVCardHoldsEveryContact()
		{
			using (var app = new App())
			{
				app.Export("vCard", "set Tab3SingleVCF on");
				string vcf = File.ReadAllText(Path.Combine(Account(app), "Contacts.vcf"));
				// Splitting on the marker gives one more piece than there are cards, so 3 pieces
				// minus 1 means 2 cards.
				Assert.Equal(2, vcf.Split("BEGIN:VCARD").Length - 1);
				Assert.Contains("FN:Ben Baker", vcf);
				// In single-file mode the per-contact folder is not made at all.
				Assert.False(Directory.Exists(Path.Combine(Account(app), "Contacts")));
			}
		}

		[Fact]
		public void IcsIsAFilePerEventInTheDateRange()
		{
			using (var app = new App())
			{
				// With the year range switched on, only one event falls inside it, so the event
				// count is 1.
				Assert.Contains("archive.olm | 0 | 0 | 1 | 0 | Complete", app.Export("ICS", "set DateRange on", "send DateRangeClick:", "set SYear 2024", "set EYear 2025"));
				string meeting = File.ReadAllText(Path.Combine(Account(app), "Calendar", "Team meeting.ics"));
				Assert.Contains("BEGIN:VEVENT\r\nUID:uuid-1\r\n", meeting);
				Assert.Contains("DTSTART:20240120T090000Z\r\nDTEND:20240120T100000Z\r\nSUMMARY:Team meeting\r\nLOCATION:Room 1\r\nDESCRIPTION:Weekly sync\r\n", meeting);
				// The older event lies outside the range, so no file is written for it.
				Assert.False(File.Exists(Path.Combine(Account(app), "Calendar", "Old party.ics")));
			}
		}

		[Fact]
		public void SingleIcsIsOneCalendarHoldingEveryEvent()
		{
			using (var app = new App())
			{
				Assert.Contains("archive.olm | 0 | 0 | 2 | 0 | Complete", app.Export("ICS", "set Tab3SingleICS on"));
				string ics = File.ReadAllText(Path.Combine(Account(app), "Calendar.ics"));
				Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
				Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR\r\n", ics);
				Assert.Equal(1, ics.Split("BEGIN:VCALENDAR").Length - 1);
				Assert.Contains("SUMMARY:Team meeting", ics);
				// Times are written in UTC with a Z suffix, and the end can fall on the next day
				// as it does here.
				Assert.Contains("DTSTART:20190505T203000Z\r\nDTEND:20190506T003000Z\r\nSUMMARY:Old party", ics);
				// As with vCard, single-file mode makes no per-event folder.
				Assert.False(Directory.Exists(Path.Combine(Account(app), "Calendar")));
			}
		}

		[Fact]
		public void CsvHoldsTheContactsAndEventsBesideTheMail()
		{
			using (var app = new App())
			{
				// CSV writes contacts and events as well as mail, so all three counts are filled.
				Assert.Contains("archive.olm | 5 | 2 | 2 | 0 | Complete", app.Export("CSV"));
				string[] contacts = File.ReadAllLines(Path.Combine(Account(app), "Contacts.csv"));
				// One header row plus one row for each of the 2 contacts.
				Assert.Equal(3, contacts.Length);
				Assert.StartsWith("\"Title\",\"First Name\",\"Middle Name\",\"Last Name\"", contacts[0]);
				Assert.StartsWith("\"\",\"Ann\",\"\",\"Able\",\"\",\"Acme\"", contacts[1]);
				Assert.Contains("\"ann@example.com\",\"SMTP\"", contacts[1]);
				string[] events = File.ReadAllLines(Path.Combine(Account(app), "Calendar.csv"));
				Assert.Equal(3, events.Length);
				// A DateTime concatenated into a string uses the current culture, so the expected
				// date cell follows the culture of the machine running the test.
				Assert.StartsWith("\"Team meeting\",\"" + new DateTime(2024, 1, 20, 9, 0, 0) + "\"", events[1]);
				Assert.Contains("\"Room 1\"", events[1]);
				// The mail CSV is written beside the contact and calendar files in the messages
				// folder.
				Assert.True(File.Exists(Path.Combine(Account(app), "com.microsoft.__Messages", "Inbox.csv")));
			}
		}
	}
}
