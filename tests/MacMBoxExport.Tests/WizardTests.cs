/*
 * Drives the export wizard end to end through an App harness, which each test creates fresh in a
 * using block and disposes at the end. Tests send text commands through Type and read the window
 * back as text through Show. In those commands, "send" fires a control action, "set" gives a
 * control a value, "segue" opens a dialog and "show" dumps the window. Type returns what its
 * commands produced, including ALERT lines. Olm writes sample archives on disk, and App.Scan takes
 * a test to the scanned folder tree, so Next moves it on to the export options.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MacMBoxExport.Tests
{
	public class WizardTests
	{
		[Fact]
		public void StartOpensTheTrialEditionAndWritesItsConfig()
		{
			using (var app = new App())
			{
				// The first Show after start-up must carry the demo title and the activation
				// button, and start-up must raise no alert.
				string show = app.Show();
				Assert.DoesNotContain("ALERT", app.Output);
				Assert.Contains("Window: " + Constants.PRODUCTNAMEDEMO, show);
				Assert.Contains("ActLic: (Activate License)", show);
				Assert.Contains("Tab: Tab1", show);
				string config = Path.Combine(app.Home, Constants.PRODUCTROOTDIR, Constants.PRODUCTNAMEDIR, Constants.CONFIGFILE);
				// The config file is read line by line and each line is decrypted with the product
				// key before the search, since the file itself holds only encrypted text.
				Assert.Contains("PType:1", File.ReadAllLines(config).Select(line => Security.Decrypt(line, Constants.ENC_DEC_KEY)));
			}
		}

		[Fact]
		public void Tab1AddsFilesAndFoldersAndRemovesThem()
		{
			using (var app = new App())
			{
				// Next on the first page with an empty table must raise this alert instead of
				// moving on.
				Assert.Contains("ALERT Informational: Details Missing | You have not selected any files or folders.", app.Type("send NextButtonClick:"));
				string olm = Olm.Sample(Path.Combine(app.Home, "olms"));
				string second = Olm.Sample(Path.Combine(app.Home, "olms"), "second.olm");
				// The last AddFiles click carries no path, and the table check below shows it adds
				// no row.
				app.Type("send Tab1AddFilesClick: " + olm + ";" + second, "send Tab1AddFolderClick: " + app.Home, "send Tab1AddFilesClick:");
				// The rows must appear in the order they were added: the two archives first, then
				// the home folder.
				Assert.Contains("Tab1Table: Files/ Folders\n    " + olm + "\n    " + second + "\n    " + app.Home + "\n", app.Show());

				app.Type("set Tab1Table " + second, "send Tab1RemoveClick:");
				Assert.Contains("Tab1Table: Files/ Folders\n    " + olm + "\n    " + app.Home + "\n", app.Show());
				// Remove with no row selected raises the same missing-details alert and leaves the
				// table as it was.
				Assert.Contains("Details Missing", app.Type("set Tab1Table nothing", "send Tab1RemoveClick:"));

				app.Type("send Tab1RemoveAllClick:");
				// The header runs straight into the Tab1AddFiles line, which proves no rows
				// remain.
				Assert.Contains("Tab1Table: Files/ Folders\n  Tab1AddFiles", app.Show());
			}
		}

		[Fact]
		public void ScanListsEachOlmFolderTreeChecked()
		{
			using (var app = new App())
			{
				string olms = Path.Combine(app.Home, "olms");
				Olm.Sample(olms);
				// The second archive sits in a subfolder of the added folder, so one Next must
				// find both the top-level and the nested archive.
				Olm.Sample(Path.Combine(olms, "Inbox"), "second.olm");
				app.Type("send Tab1AddFolderClick: " + olms, "send NextButtonClick:");
				string show = app.Show();
				Assert.Contains("Tab: Tab2", show);
				Assert.Contains("OLM Files scanning is complete", show);
				// Every node from Root down to the calendar must come out checked, which shows
				// that a fresh scan selects everything.
				foreach (string folder in new[] { "Root", olms, "archive.olm", "Accounts", "me@example.com", "com.microsoft.__Messages", "Inbox", "Projects", "Sent Items", "Contacts", "Calendar" })
				{
					Assert.Contains("[x] " + folder + "\n", show);
				}
				Assert.DoesNotContain("Attachments", show);
				Assert.DoesNotContain("[ ]", show);
				// A sub folder of the added folder is a node of its own beside the archive, holding its archive.
				Assert.Contains("\n        [x] Inbox\n          [x] second.olm\n", show);
			}
		}

		[Fact]
		public void StopAbortsAScan()
		{
			using (var app = new App())
			{
				// 20000 messages are spread over 500 folders by i % 500, which puts 40 messages in
				// each of F0 to F499. The archive is large enough that a scan is still running
				// when Stop arrives.
				var files = Enumerable.Range(1, 20000).Select(i => new System.Collections.Generic.KeyValuePair<string, string>(Olm.Messages + "Inbox/F" + (i % 500) + "/message_" + i + ".xml", "<emails/>"));
				string olm = Olm.Write(Path.Combine(app.Home, "big.olm"), files);
				string extracted = Path.Combine(Path.GetTempPath(), Constants.PRODUCTROOTDIR, "big.olm", "Accounts");
				// The condition watches for the big archive's Accounts folder under the temp
				// product folder. The Stop command carries the "now" prefix.
				app.Type(() => Directory.Exists(extracted), "send Tab1AddFilesClick: " + olm + ";" + Olm.Sample(app.Home), "send NextButtonClick:", "now send Tab2StopButtonClick:");
				string show = app.Show();
				Assert.Contains("OLM Files scanning is aborted", show);
				// After the abort no archive node may be listed: no line of the tree ends in
				// ".olm".
				Assert.DoesNotContain(".olm\n", show);
			}
		}

		[Fact]
		public void UncheckingAFolderUnchecksItsSubFoldersAndMarksItsParents()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				app.Type("set Tab2OutlineView Inbox");
				string show = app.Show();
				// Unchecking Inbox also unchecks its subfolder Projects and leaves its sibling
				// Sent Items checked.
				Assert.Contains("[ ] Inbox\n", show);
				Assert.Contains("[ ] Projects\n", show);
				Assert.Contains("[x] Sent Items\n", show);
				// Each ancestor of the unchecked folder shows [-] because only part of its subtree
				// is selected.
				Assert.Contains("[-] com.microsoft.__Messages\n", show);
				Assert.Contains("[-] Root\n", show);

				app.Type("set Tab2OutlineView Inbox");
				// Checking Inbox again restores the full selection, so Root returns from [-] to
				// [x].
				Assert.Contains("[x] Root\n", app.Show());

				// Root is fully checked here, so toggling it clears the whole tree. Next then
				// refuses with the missing-details alert and stays on Tab2.
				app.Type("set Tab2OutlineView Root");
				Assert.Contains("Details Missing", app.Type("send NextButtonClick:"));
				Assert.Contains("Tab: Tab2", app.Show());

				// Checking only Projects is enough to pass Tab2. On Tab3 the Next button becomes
				// the Export action.
				app.Type("set Tab2OutlineView Projects", "send NextButtonClick:");
				Assert.Contains("Tab: Tab3", app.Show());
				Assert.Contains("NextButton: (Export)", app.Show());

				app.Type("set PopupExportType EML", "send PopupExportTypeClick:", "send NextButtonClick:");
				// Single requires exactly one TalsaTix_ output folder on the desktop. The messages
				// are written under it in an archive folder, then the Olm.Messages path.
				string messages = Path.Combine(Directory.GetDirectories(app.Desktop, "TalsaTix_*").Single(), "archive", Olm.Messages);
				// Only the two sample messages in Inbox/Projects are exported, and the unchecked
				// Sent Items gets no folder at all.
				Assert.Equal(2, Directory.GetFiles(Path.Combine(messages, "Inbox", "Projects")).Length);
				Assert.False(Directory.Exists(Path.Combine(messages, "Sent Items")));
			}
		}

		[Fact]
		public void EachExportTypeShowsItsOwnFields()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				app.Type("send NextButtonClick:");

				string pst = app.Show();
				// PST is the default export type: its check box is ticked and no email field is
				// shown.
				Assert.Contains("CheckPST1: [x]", pst);
				Assert.DoesNotContain("Tab3Box4EditEmail", pst);

				// Changing the popup value needs the PopupExportTypeClick action before the shown
				// fields change. A trailing "show" puts the dump in the returned text.
				string imap = app.Type("set PopupExportType IMAP", "send PopupExportTypeClick:", "show");
				Assert.Contains("Tab3Box4Text: \"Enter IMAP details\"", imap);
				Assert.Contains("Tab3Box4EditHost: \"\"", imap);
				// IMAP swaps the destination path and PST options for host and account fields.
				Assert.DoesNotContain("DestPathField", imap);
				Assert.DoesNotContain("CheckPST1", imap);

				string gmail = app.Type("set PopupExportType Gmail", "send PopupExportTypeClick:", "show");
				Assert.Contains("Tab3Box4EditHost: \"Host\" (disabled)", gmail);

				string exchange = app.Type("set PopupExportType Exchange Server", "send PopupExportTypeClick:", "show");
				Assert.Contains("Tab3Box4TextEmail: \"Domain\\User Name\"", exchange);
				Assert.Contains("Tab3Box4ACheck: [ ] Archive Mailbox", exchange);

				string vcard = app.Type("set PopupExportType vCard", "send PopupExportTypeClick:", "show");
				Assert.Contains("Tab3SingleVCF: [ ]", vcard);
				Assert.Contains("DateRange: [ ] Date Range (disabled)", vcard);
				// For vCard the date range is disabled and the destination defaults to the desktop
				// path.
				Assert.Contains("DestPathField: \"" + app.Desktop + "\"", vcard);

				string eml = app.Type("set PopupExportType EML", "send PopupExportTypeClick:", "send BrowseButtonClick: /tmp/somewhere", "show");
				Assert.Contains("DestPathField: \"/tmp/somewhere\"", eml);
				// Only the PopupNameCon line's closing brace is checked.
				Assert.EndsWith("}", eml.Split('\n').First(l => l.Contains("PopupNameCon")));
			}
		}

		[Fact]
		public void DateActionsKeepARealDay()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				app.Type("send NextButtonClick:");
				Assert.Contains("SMonth: Jan {Jan", app.Show().Split('\n').First(l => l.Contains("SMonth")) + " ");
				// Until the date range box is on, the date popups stay disabled.
				Assert.Contains("(disabled)", app.Show().Split('\n').First(l => l.Contains("SMonth")));
				app.Type("set DateRange on", "send DateRangeClick:");
				Assert.DoesNotContain("(disabled)", app.Show().Split('\n').First(l => l.Contains("SMonth")));

				// April has 30 days, so the date action turns day 31 into 30.
				app.Type("set SMonth Apr", "set SDate 31", "send SDateClick:");
				Assert.Contains("SDate: 30 ", app.Show());
				// 2023 is not a leap year, so February 29 is cut to 28. The same pick in 2024
				// keeps 29.
				app.Type("set SYear 2023", "set SMonth Feb", "set SDate 29", "send SMonthClick:");
				Assert.Contains("SDate: 28 ", app.Show());
				app.Type("set SYear 2024", "set SDate 29", "send SYearClick:");
				Assert.Contains("SDate: 29 ", app.Show());
				// The end date follows the same rule: February 2023 turns 31 into 28, and November
				// turns 31 into 30.
				app.Type("set EYear 2023", "set EMonth Feb", "set EDate 31", "send EMonthClick:");
				Assert.Contains("EDate: 28 ", app.Show());
				app.Type("set EMonth Nov", "set EDate 31", "send EDateClick:");
				Assert.Contains("EDate: 30 ", app.Show());
			}
		}

		[Fact]
		public void BackStepsBackPageByPage()
		{
			using (var app = new App())
			{
				app.Scan(Olm.Sample(Path.Combine(app.Home, "olms")));
				// Back from Tab3 goes only one page, to the scanned tree.
				app.Type("send NextButtonClick:", "send BackButtonClick:");
				Assert.Contains("Tab: Tab2", app.Show());
				app.Type("send BackButtonClick:");
				string show = app.Show();
				Assert.Contains("Tab: Tab1", show);
				// On the first page the Back button is not shown at all.
				Assert.DoesNotContain("BackButton", show);
			}
		}

		[Fact]
		public void LicenceDialogRefusesMissingAndWrongKeysAndStaysInTrial()
		{
			using (var app = new App())
			{
				Assert.Contains("Window: Activate License", app.Type("segue LicModalSegue", "show"));
				// Apply checks the email first, so the key warning only appears once an email is
				// set.
				Assert.Contains("ALERT Warning: Email id is missing.", app.Type("send ApplyButtonClick:"));
				Assert.Contains("ALERT Warning: License key is missing.", app.Type("set EmailText someone@example.com", "send ApplyButtonClick:"));
				// A key that looks well formed but does not match the email is refused with this
				// warning.
				Assert.Contains("ALERT Warning: Wrong Email id or License key.", app.Type("set LicText 0123456789ABCDEF0123456789ABCDEF", "send ApplyButtonClick:"));
				// OK closes the dialog, and the main window must still be in the demo state.
				string show = app.Type("send OKButtonClick:", "show");
				Assert.Contains("Window: " + Constants.PRODUCTNAMEDEMO, show);
				Assert.Contains("ActLic: (Activate License)", show);
			}
		}

		[Fact]
		public void AboutDialogOpensAndItsButtonClosesIt()
		{
			using (var app = new App())
			{
				Assert.Contains("Window: About", app.Type("segue AbtModalSegue", "show"));
				// ButtonClick: closes the About dialog and returns to the main window.
				Assert.Contains("Window: " + Constants.PRODUCTNAMEDEMO, app.Type("send ButtonClick:", "show"));
			}
		}

		[Fact]
		public void HelpSupportAndBuyOpenTheirPages()
		{
			using (var app = new App())
			{
				// Only the part of ErrorLog added since the previous button is searched. This way
				// a URL logged by an earlier button cannot satisfy a later check.
				string log = "";
				foreach (var button in new[] { ("HelpButtonClick:", Constants.HELPURL), ("SuportBottonClick:", Constants.SUPPORTURL), ("BuyButtonClick:", Constants.BUYURL) })
				{
					app.Type("send " + button.Item1);
					// Each button must log its own URL wrapped in single quotes.
					Assert.Contains("'" + button.Item2 + "'", app.ErrorLog.Substring(log.Length));
					log = app.ErrorLog;
				}
			}
		}
	}
}
