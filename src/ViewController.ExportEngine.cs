/*
 * Turns the checked folders of one OLM archive, opened as a zip file, into files, PST stores or
 * messages on a mail server. ReadFolderStructure makes one pass to extract attachment files into a
 * temp folder and group the other entries by folder. It then walks those folders, sending each
 * message_ entry through ReadOLMMessage and SaveMailMessage and each Contacts.xml or Calendar.xml
 * to SaveContacts or SaveCalendars. One int, iSavingType, holds either a msgType or a
 * MailServerType value and picks the target. Status goes to the UI through partial-class fields
 * and BeginInvokeOnMainThread. ReadFolderStructureEWS runs the same walk with a server folder URI
 * as destination.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using SaveOptions = Aspose.Email.SaveOptions;
using AppKit;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Messages past the cap are still walked for progress and the item count but not
		/// converted, while contacts and events past it end their loop.
		/// </summary>
		const int TRIAL_ITEMS_PER_FOLDER = 25;

		// The trial: every product type that is not a licensed one (2 Standard, 3 Pro), as ShowProductType takes it.
		bool IsTrial => strProductType != "2" && strProductType != "3";

		// Converts the checked folders (listOfFolders: their paths inside the archive) of one OLM file
		// into the export iSavingType, under strDestPath (and strFolderPath below it), and counts what it converted.
		void ReadFolderStructure(int iSavingType, ref FolderInfo folderInfo, ref PersonalStorage pst, string strDestPath, string strOLMFile, string strFolderPath, List<string> listOfFolders, ref MboxrdStorageWriter mboxWriter)
		{
			// iItemCount counts every message_ entry of a checked folder, including entries
			// skipped by the cap, the date range or a failed read. iEmailCount counts only saves
			// that SaveMailMessage reported. iOtherCount counts files that are neither messages
			// nor Contacts.xml or Calendar.xml.
			int iEmailCount = 0;
			int iContactCount = 0;
			int iCalendarCount = 0;
			int iOtherCount = 0;
			int iItemCount = 0;
			// Declared outside the try so finally can close the archive after a normal end, a stop
			// or an exception; null means opening it failed.
			ZipFile zipFile = null;
			try
			{
				string strTempPath = Path.GetTempPath();
				// Adds a slash only when the path lacks one, so "/tmp" and "/tmp/" both give
				// "/tmp/PDS_WizardTemp".
				if (strTempPath.Substring(strTempPath.Length - 1, 1) != "/")
				{
					strTempPath += "/";
				}
				strTempPath += "PDS_WizardTemp";
				Directory.CreateDirectory(strTempPath);

				Tab4FileStatusUpdateStr = strOLMFile;
				BeginInvokeOnMainThread(() => { Tab4FileStatusUpdate(); });
				IntermediateProgress = Progress;

				zipFile = new ZipFile(strOLMFile);

				// The attachment files go where ReadXMLFile looks for them; the items are taken folder by folder.
				List<string> listOfItemFolders = new List<string>();
				// listOfItemFolders keeps folders in the order their first entry appears in the
				// archive, since dictionary order is not to be relied on.
				Dictionary<string, List<ZipEntry>> dictFolderItems = new Dictionary<string, List<ZipEntry>>();
				foreach (ZipEntry entry in zipFile)
				{
					if (!entry.IsFile)
					{
						continue;
					}
					// Attachments are extracted in this first pass, before any message is
					// converted, so each one is on disk wherever it sits in the archive; only its
					// file name is kept.
					if (entry.Name.IndexOf("com.microsoft.__Attachments", StringComparison.OrdinalIgnoreCase) != -1)
					{
						ExtractZipEntry(zipFile, entry, strTempPath + "/" + Path.GetFileName(entry.Name));
						continue;
					}
					// The folder is the path up to the last slash: "A/B/message_1.xml" gives
					// "A/B", and a root entry gives "". Contains matches exactly and by case, so a
					// sub folder's entries are taken only when that folder is checked itself.
					int iSlash = entry.Name.LastIndexOf('/');
					string strFolder = iSlash == -1 ? "" : entry.Name.Substring(0, iSlash);
					if (!listOfFolders.Contains(strFolder))
					{
						continue;
					}
					if (!dictFolderItems.ContainsKey(strFolder))
					{
						dictFolderItems.Add(strFolder, new List<ZipEntry>());
						listOfItemFolders.Add(strFolder);
					}
					dictFolderItems[strFolder].Add(entry);
				}

				int iFolderNo = 0;
				foreach (string strFolder in listOfItemFolders)
				{
					// Breaking on StopFlag still reaches the totals below, so a stopped archive
					// reports what it has done so far.
					if (StopFlag)
					{
						break;
					}
					iFolderNo++;
					Tab4FolderStatusUpdateStr = strFolder;
					Tab4FolderCountStatusUpdateStr = "Folder : " + iFolderNo + "/" + listOfItemFolders.Count;
					Tab4FilesCountStatusUpdateStr = "File : " + iFileCountForDispaly + "/" + inputOLMFilesList.Count;
					BeginInvokeOnMainThread(() => { Tab4FolderStatusUpdate(); });

					// Reset for each folder. iFolderEmails numbers the messages from 1 for naming
					// and the trial cap. strMailboxFolder starts null, so the server folder is
					// made on the first message and reused through the ref.
					int iFolderEmails = 0;
					string strMailboxFolder = null;
					// "Mail" and "A/B" give "Mail/A/B"; an empty prefix leaves "A/B".
					string strOutFolder = strFolderPath.Length > 0 ? strFolderPath + "/" + strFolder : strFolder;
					foreach (ZipEntry entry in dictFolderItems[strFolder])
					{
						if (StopFlag)
						{
							break;
						}
						string strEntryName = Path.GetFileName(entry.Name);
						// Contacts.xml and Calendar.xml are matched by name in any case and
						// handled whole, with their saved counts added in; other non-message files
						// are only counted.
						if (strEntryName.Equals("Contacts.xml", StringComparison.OrdinalIgnoreCase))
						{
							iContactCount += SaveContacts(iSavingType, zipFile, entry, strDestPath, strOutFolder, ref folderInfo, ref pst);
							continue;
						}
						if (strEntryName.Equals("Calendar.xml", StringComparison.OrdinalIgnoreCase))
						{
							iCalendarCount += SaveCalendars(iSavingType, zipFile, entry, strDestPath, strOutFolder, ref folderInfo, ref pst);
							continue;
						}
						if (!strEntryName.StartsWith("message_", StringComparison.OrdinalIgnoreCase))
						{
							iOtherCount++;
							continue;
						}
						iItemCount++;
						// The bar advances for every message entry, skipped or not, so it ends
						// full for the folder.
						IntermediateProgress += IntermediateProgressValue;
						BeginInvokeOnMainThread(() => { UpdateIntermediateProgressBar(); });
						// VCARD and ICALENDER take only contacts and events. The cap compares
						// iFolderEmails, which counts messages that passed the read and date
						// checks, not those saved.
						if ((IsTrial && iFolderEmails >= TRIAL_ITEMS_PER_FOLDER) || iSavingType == (int)Constants.msgType.VCARD || iSavingType == (int)Constants.msgType.ICALENDER)
						{
							continue;
						}
						// A message that cannot be read comes back null and is skipped without
						// counting toward the folder.
						MailMessage mailMessage = ReadOLMMessage(zipFile, entry, strTempPath);
						if (mailMessage == null)
						{
							continue;
						}
						if (bDateFlag && !CheckMessageSave(mailMessage.Date))
						{
							continue;
						}
						// Counted before saving, so a failed save still takes a number and counts
						// toward the cap and the log, while iEmailCount grows only on success.
						iFolderEmails++;
						Tab4EmailStatusUpdateStr = mailMessage.Subject;
						BeginInvokeOnMainThread(() => { Tab4EmailStatusUpdate(); });
						if (SaveMailMessage(iSavingType, mailMessage, strDestPath, strOutFolder, iFolderEmails, ref folderInfo, ref pst, ref strMailboxFolder))
						{
							iEmailCount++;
						}
					}
					Log.WriteLog("Folder : " + strFolder + " , Emails : " + iFolderEmails);
				}

				Tab4CurXMLFileContactUpdateStr = "Emails : " + iEmailCount + " Contacts : " + iContactCount + " Calendars : " + iCalendarCount;
				// Each list gets this archive's numbers at index iFileCount, which shifts later
				// entries. TotExportedCountList sums three counts: 10 emails, 2 contacts and 3
				// events give 15.
				TotFilesCountList.Insert(iFileCount, iItemCount);
				TotExportedCountList.Insert(iFileCount, iEmailCount + iContactCount + iCalendarCount);
				TotEmailCountList.Insert(iFileCount, iEmailCount);
				TotContactCountList.Insert(iFileCount, iContactCount);
				TotCalendarCountList.Insert(iFileCount, iCalendarCount);
				TotOtherCountList.Insert(iFileCount, iOtherCount);
				// Each call replaces these values, so they hold only the latest archive's counts.
				iTotMailInOLM = iEmailCount;
				iTotContactsInOLM = iContactCount;
				iTotCalendarInOLM = iCalendarCount;
			}
			catch (Exception ex)
			{
				// Not rethrown; a failure before the totals leaves this archive's counts
				// unrecorded.
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.RFS01");
			}
			finally
			{
				if (zipFile != null)
				{
					zipFile.Close();
				}
			}
		}

		void ExtractZipEntry(ZipFile zipFile, ZipEntry entry, string strPath)
		{
			// File.Create replaces any file at the path, and both streams are disposed even if the
			// copy fails.
			using (Stream input = zipFile.GetInputStream(entry))
			using (FileStream output = File.Create(strPath))
			{
				input.CopyTo(output);
			}
		}

		// One message file of the archive, as ReadXMLFile turns it into an EML.
		MailMessage ReadOLMMessage(ZipFile zipFile, ZipEntry entry, string strTempPath)
		{
			try
			{
				// Every message uses these same two temp files, so messages must be converted one
				// at a time.
				string strXmlPath = strTempPath + "/OLMMessage.xml";
				string strEmlPath = strTempPath + "/OLMMessage.eml";
				ExtractZipEntry(zipFile, entry, strXmlPath);
				// File.Delete ignores a missing file. Removing the old EML means that if
				// ReadXMLFile writes none, Load fails and null is returned instead of the previous
				// message.
				File.Delete(strEmlPath);
				ReadXMLFile(strXmlPath, strEmlPath, entry.Name);
				return MailMessage.Load(strEmlPath);
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.ROM01 " + entry.Name);
				return null;
			}
		}

		// A free file name in the folder: the naming convention's name, with a number when it is taken.
		string GetFreeFileName(string strDir, MapiMessage mapiMessage, MailMessage mailMessage, int iFileNo, string strExtension)
		{
			// The base name comes from GetSavingName and the number, and the overload below adds a
			// suffix if that name is taken.
			return GetFreeFileName(strDir, GetSavingName(mapiMessage, mailMessage, iFileNo), strExtension);
		}

		string GetFreeFileName(string strDir, string strName, string strExtension)
		{
			string strFile = strDir + "/" + strName + strExtension;
			int num = 1;
			// With "Inbox/Report.eml" and "Inbox/Report_1.eml" taken, this returns
			// "Inbox/Report_2.eml". It only checks what exists at call time and reserves nothing.
			while (File.Exists(strFile))
			{
				strFile = strDir + "/" + strName + "_" + num + strExtension;
				num++;
			}
			return strFile;
		}

		/// <summary>
		/// Plain text for TXT and PDF: header lines, with Cc and Attachments only when present,
		/// then a blank line and the body. Attachments a.pdf and b.jpg give "Attachments: a.pdf;
		/// b.jpg".
		/// </summary>
		string GetMessageText(MailMessage mailMessage)
		{
			string strText = "From: " + mailMessage.From + "\n";
			strText += "Sent: " + mailMessage.Date + "\n";
			strText += "To: " + mailMessage.To + "\n";
			if (mailMessage.CC.Count > 0)
			{
				strText += "Cc: " + mailMessage.CC + "\n";
			}
			strText += "Subject: " + mailMessage.Subject + "\n";
			if (mailMessage.Attachments.Count > 0)
			{
				List<string> listNames = new List<string>();
				foreach (Attachment attachment in mailMessage.Attachments)
				{
					listNames.Add(attachment.Name);
				}
				strText += "Attachments: " + string.Join("; ", listNames) + "\n";
			}
			return strText + "\n" + mailMessage.Body;
		}

		bool SaveMailMessage(int iSavingType, MailMessage mailMessage, string strDestPath, string strFolder, int iFileNo, ref FolderInfo folderInfo, ref PersonalStorage pst, ref string strMailboxFolder)
		{
			try
			{
				// Built for every target, since PST and MSG store it and the naming and CSV rows
				// read from it.
				MapiMessage mapiMessage = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);
				string strDir = strDestPath + "/" + strFolder;
				switch (iSavingType)
				{
					case (int)Constants.msgType.PST:
						GetPSTFolder(strFolder, ref folderInfo, ref pst).AddMessage(mapiMessage);
						break;
					case (int)Constants.msgType.MSG:
						Directory.CreateDirectory(strDir);
						mapiMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".msg"));
						break;
					case (int)Constants.msgType.EML:
						Directory.CreateDirectory(strDir);
						mailMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".eml"), SaveOptions.DefaultEml);
						break;
					case (int)Constants.msgType.EMLX:
						Directory.CreateDirectory(strDir);
						mailMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".emlx"), SaveOptions.DefaultEmlx);
						break;
					case (int)Constants.msgType.HTML:
						Directory.CreateDirectory(strDir);
						mailMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".html"), SaveOptions.DefaultHtml);
						break;
					case (int)Constants.msgType.MHTML:
						Directory.CreateDirectory(strDir);
						mailMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".mht"), SaveOptions.DefaultMhtml);
						break;
					// The MHTML rendering, saved under a .doc name.
					case (int)Constants.msgType.DOC:
						Directory.CreateDirectory(strDir);
						mailMessage.Save(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".doc"), SaveOptions.DefaultMhtml);
						break;
					case (int)Constants.msgType.TXT:
						Directory.CreateDirectory(strDir);
						File.WriteAllText(GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".txt"), GetMessageText(mailMessage));
						break;
					case (int)Constants.msgType.PDF:
						Directory.CreateDirectory(strDir);
						string strPdf = GetFreeFileName(strDir, mapiMessage, mailMessage, iFileNo, ".pdf");
						// The document must be closed so the file is complete before WaterMarkPdf
						// works on it.
						Document document = new Document(new PdfDocument(new PdfWriter(strPdf)));
						document.Add(new Paragraph(GetMessageText(mailMessage)));
						document.Close();
						if (IsTrial)
						{
							WaterMarkPdf(strPdf);
						}
						break;
					case (int)Constants.msgType.MBOX:
						// One mbox file per folder, strDir plus ".mbox", so only its parent
						// directory is made. A writer is opened and disposed for each message.
						Directory.CreateDirectory(Path.GetDirectoryName(strDir));
						using (MboxrdStorageWriter mboxWriter = new MboxrdStorageWriter(strDir + ".mbox", false))
						{
							mboxWriter.WriteMessage(mailMessage);
						}
						break;
					// This is a MailServerType label inside a msgType switch, which compiles only
					// because the two enums share no number.
					case (int)Constants.MailServerType.THUNDERBIRD:
						using (MboxrdStorageWriter mboxWriter = new MboxrdStorageWriter(GetThunderbirdFolder(strDestPath, strFolder), false))
						{
							mboxWriter.WriteMessage(mailMessage);
						}
						break;
					case (int)Constants.msgType.CSV:
						Directory.CreateDirectory(strDir);
						// strDir also serves as the attachment folder column, and the header is
						// written only when the CSV file is created.
						AppendCSVRow(strDir + ".csv", "\"Date\",\"Subject\",\"Body\",\"From\",\"To\",\"CC\",\"Attachments\",\"Attachment Folder\"", GetCSVStringFromEmail(mapiMessage, mailMessage, strDir));
						break;
					case (int)Constants.MailServerType.GSUITE:
					case (int)Constants.MailServerType.YANDEX:
					case (int)Constants.MailServerType.IMAP:
						// Server targets return their own result, while the file targets above
						// fall through to return true if nothing threw.
						return AppendToIMAP(mailMessage, strDestPath, strFolder, ref strMailboxFolder);
					case (int)Constants.MailServerType.OUTLOOK:
					case (int)Constants.MailServerType.OFFICE365:
					case (int)Constants.MailServerType.HOTMAIL:
					case (int)Constants.MailServerType.EXCHANGE:
						return AppendToEWS(iSavingType, mailMessage, strDestPath, strFolder, ref strMailboxFolder);
					// An unknown type saves nothing, so the message is not counted.
					default:
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// Logged as VC.SMM01, and the message is counted as not saved.
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.SMM01");
				return false;
			}
		}

		// The PST folder of the archive folder; a PST that reached the split size goes on in a new file.
		FolderInfo GetPSTFolder(string strFolder, ref FolderInfo folderInfo, ref PersonalStorage pst)
		{
			// The file size is checked before each item goes in, so a store can pass
			// lPSTFileSplitSize by the item added after the check. With "/out/Mail.pst" and
			// "/out/Mail_1.pst" present, the next store is "/out/Mail_2.pst"; Remove drops the
			// last four characters.
			if (bSplitPST && new FileInfo(strDestFile).Length >= lPSTFileSplitSize)
			{
				string strBase = strDestFileG.Remove(strDestFileG.Length - 4);
				int num = 1;
				while (File.Exists(strBase + "_" + num + ".pst"))
				{
					num++;
				}
				strDestFile = strBase + "_" + num + ".pst";
				// The old store is disposed first. The ref parameters and PSObject then point at
				// the new store, so later calls add to it.
				pst.Dispose();
				pst = PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
				pst.Store.ChangeDisplayName(Path.GetFileNameWithoutExtension(strDestFile));
				folderInfo = bOnePSTPerOLM ? pst.RootFolder : pst.RootFolder.AddSubFolder(folderInfo.DisplayName);
				PSObject = pst;
			}
			FolderInfo folder = folderInfo;
			// Walks the path one segment at a time and adds any missing folder: "A/B" gives
			// folderInfo, then A, then B.
			foreach (string strName in strFolder.Split('/'))
			{
				folder = folder.GetSubFolder(strName, true) ?? folder.AddSubFolder(strName);
			}
			return folder;
		}

		static string GetXMLValue(XElement element, string strName)
		{
			// Casting a missing XElement to string gives null, so absent fields come back as null
			// rather than throwing.
			return (string)element.Element(strName);
		}

		XDocument ReadZipXML(ZipFile zipFile, ZipEntry entry)
		{
			// The whole document is loaded before the entry stream is disposed.
			using (Stream input = zipFile.GetInputStream(entry))
			{
				return XDocument.Load(input);
			}
		}

		// A CSV file of the folder, begun with its header row.
		void AppendCSVRow(string strFile, string strHeader, string strRow)
		{
			// Because the header is written only when the file is created, an existing file keeps
			// its rows and new rows follow them.
			if (!File.Exists(strFile))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(strFile));
				File.WriteAllText(strFile, strHeader + "\n");
			}
			File.AppendAllText(strFile, strRow + "\n");
		}

		/// <summary>
		/// Written once as the first line of a folder's contact CSV; the rows come from
		/// GetCSVString.
		/// </summary>
		const string CONTACT_CSV_HEADER = "\"Title\",\"First Name\",\"Middle Name\",\"Last Name\",\"Suffix\",\"Company\",\"Department\",\"Job Title\",\"Business Street\",\"Business Street 2\",\"Business Street 3\",\"Business City\",\"Business State\",\"Business Postal Code\",\"Business Country/Region\",\"Home Street\",\"Home Street 2\",\"Home Street 3\",\"Home City\",\"Home State\",\"Home Postal Code\",\"Home Country/Region\",\"Other Street\",\"Other Street 2\",\"Other Street 3\",\"Other City\",\"Other State\",\"Other Postal Code\",\"Other Country/Region\",\"Assistant's Phone\",\"Business Fax\",\"Business Phone\",\"Business Phone 2\",\"Callback\",\"Car Phone\",\"Company Main Phone\",\"Home Fax\",\"Home Phone\",\"Home Phone 2\",\"ISDN\",\"Mobile Phone\",\"Other Fax\",\"Other Phone\",\"Pager\",\"Primary Phone\",\"Radio Phone\",\"TTY/TDD Phone\",\"Telex\",\"Account\",\"Anniversary\",\"Assistant's Name\",\"Billing Information\",\"Birthday\",\"Business Address PO Box\",\"Categories\",\"Categories 2\",\"Categories 3\",\"Categories 4\",\"Children\",\"Directory Server\",\"E-mail Address\",\"E-mail Type\",\"E-mail Display Name\",\"E-mail 2 Address\",\"E-mail 2 Type\",\"E-mail 2 Display Name\",\"E-mail 3 Address\",\"E-mail 3 Type\",\"E-mail 3 Display Name\",\"Gender\",\"Government ID Number\",\"Hobby\",\"Home Address PO Box\",\"Initials\",\"Internet Free Busy\",\"Keywords\",\"Language\",\"Location\",\"Manager's Name\",\"Mileage\",\"Notes\",\"Office Location\",\"Organizational ID Number\",\"Other Address PO Box\",\"Priority\",\"Private\",\"Profession\",\"Referred By\",\"Sensitivity\",\"Spouse\",\"User 1\",\"User 2\",\"User 3\",\"User 4\"";
		/// <summary>
		/// The first line of a folder's event CSV; the rows come from GetCalendarCSVString.
		/// </summary>
		const string CALENDAR_CSV_HEADER = "\"Subject\",\"Start\",\"End\",\"All day event\",\"Reminder on/off\",\"Reminder Sound\",\"Meeting Organizer\",\"Required Attendees\",\"Billing Information\",\"Categories\",\"Location\",\"Mileage\"";

		MapiContact ReadContact(XElement element)
		{
			try
			{
				MapiContact contact = new MapiContact();
				// Each field takes one OPF element's text, and a missing element leaves that field
				// null.
				contact.NameInfo.DisplayName = GetXMLValue(element, "OPFContactCopyDisplayName");
				contact.NameInfo.GivenName = GetXMLValue(element, "OPFContactCopyFirstName");
				contact.NameInfo.MiddleName = GetXMLValue(element, "OPFContactCopyMiddleName");
				contact.NameInfo.Surname = GetXMLValue(element, "OPFContactCopyLastName");
				contact.ProfessionalInfo.CompanyName = GetXMLValue(element, "OPFContactCopyBusinessCompany");
				contact.ProfessionalInfo.DepartmentName = GetXMLValue(element, "OPFContactCopyBusinessDepartment");
				contact.ProfessionalInfo.Title = GetXMLValue(element, "OPFContactCopyBusinessTitle");
				contact.Telephones.BusinessTelephoneNumber = GetXMLValue(element, "OPFContactCopyBusinessPhone");
				contact.Telephones.HomeTelephoneNumber = GetXMLValue(element, "OPFContactCopyHomePhone");
				contact.Telephones.MobileTelephoneNumber = GetXMLValue(element, "OPFContactCopyCellPhone");
				contact.ElectronicAddresses.BusinessFax.FaxNumber = GetXMLValue(element, "OPFContactCopyBusinessFax");
				contact.PhysicalAddresses.WorkAddress.Street = GetXMLValue(element, "OPFContactCopyBusinessStreetAddress");
				contact.PhysicalAddresses.WorkAddress.City = GetXMLValue(element, "OPFContactCopyBusinessCity");
				contact.PhysicalAddresses.WorkAddress.StateOrProvince = GetXMLValue(element, "OPFContactCopyBusinessState");
				contact.PhysicalAddresses.WorkAddress.PostalCode = GetXMLValue(element, "OPFContactCopyBusinessZip");
				contact.PhysicalAddresses.WorkAddress.Country = GetXMLValue(element, "OPFContactCopyBusinessCountry");
				contact.PhysicalAddresses.HomeAddress.Street = GetXMLValue(element, "OPFContactCopyHomeStreetAddress");
				contact.PhysicalAddresses.HomeAddress.City = GetXMLValue(element, "OPFContactCopyHomeCity");
				contact.PhysicalAddresses.HomeAddress.StateOrProvince = GetXMLValue(element, "OPFContactCopyHomeState");
				contact.PhysicalAddresses.HomeAddress.PostalCode = GetXMLValue(element, "OPFContactCopyHomeZip");
				contact.PhysicalAddresses.HomeAddress.Country = GetXMLValue(element, "OPFContactCopyHomeCountry");
				contact.PersonalInfo.Notes = GetXMLValue(element, "OPFContactCopyNotesPlain");
				List<string> listEmails = new List<string>();
				// Addresses fill the three email slots in document order. Extra addresses are
				// dropped, and unused slots are set to null.
				foreach (XElement email in element.Descendants("contactEmailAddress"))
				{
					listEmails.Add((string)email.Attribute("OPFContactEmailAddressAddress"));
				}
				contact.ElectronicAddresses.Email1.EmailAddress = listEmails.Count > 0 ? listEmails[0] : null;
				contact.ElectronicAddresses.Email2.EmailAddress = listEmails.Count > 1 ? listEmails[1] : null;
				contact.ElectronicAddresses.Email3.EmailAddress = listEmails.Count > 2 ? listEmails[2] : null;
				return contact;
			}
			catch (Exception ex)
			{
				// The contact is logged as VC.RCT01 and returned as null, which SaveContacts
				// skips.
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.RCT01");
				return null;
			}
		}

		// An event, its times taken from its time zone by GetTimeZoneOffset.
		MapiCalendar ReadCalendar(XElement element)
		{
			try
			{
				MapiCalendar calendar = new MapiCalendar();
				// Falls back to "" because SaveCalendars calls Replace on the subject when naming
				// ICS files.
				calendar.Subject = GetXMLValue(element, "OPFCalendarEventCopySummary") ?? "";
				calendar.Location = GetXMLValue(element, "OPFCalendarEventCopyLocation");
				calendar.Body = GetXMLValue(element, "OPFCalendarEventCopyDescriptionPlain");
				// Only the text "1" makes an all-day event; any other or missing value gives
				// false.
				calendar.IsAllDay = GetXMLValue(element, "OPFCalendarEventGetIsAllDayEvent") == "1";
				// Keeps the Uid the new MapiCalendar already holds when the element is missing.
				calendar.Uid = GetXMLValue(element, "OPFCalendarEventCopyUUID") ?? calendar.Uid;
				string sTime = GetXMLValue(element, "OPFCalendarEventCopyStartTime");
				// With no end time the end equals the start, which gives a zero-length event.
				string eTime = GetXMLValue(element, "OPFCalendarEventCopyEndTime") ?? sTime;
				string strTimeZone = GetXMLValue(element, "OPFCalendarEventCopyStartTimeZone");
				if (!string.IsNullOrEmpty(strTimeZone))
				{
					// GetTimeZoneOffset rewrites both times through the refs before they are
					// parsed.
					GetTimeZoneOffset(strTimeZone, ref sTime, ref eTime, 2);
				}
				// Parsed with the invariant culture and only labelled UTC, with no shift. A
				// missing start leaves sTime null, so Parse throws and the event is logged and
				// skipped.
				calendar.StartDate = DateTime.SpecifyKind(DateTime.Parse(sTime, CultureInfo.InvariantCulture), DateTimeKind.Utc);
				calendar.EndDate = DateTime.SpecifyKind(DateTime.Parse(eTime, CultureInfo.InvariantCulture), DateTimeKind.Utc);
				return calendar;
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.RCL01");
				return null;
			}
		}

		// The contacts of a Contacts.xml: vCard, CSV or PST. Answers how many it saved.
		int SaveContacts(int iSavingType, ZipFile zipFile, ZipEntry entry, string strDestPath, string strFolder, ref FolderInfo folderInfo, ref PersonalStorage pst)
		{
			int iCount = 0;
			try
			{
				string strDir = strDestPath + "/" + strFolder;
				foreach (XElement element in ReadZipXML(zipFile, entry).Root.Elements("contact"))
				{
					// Both the stop and the cap end the loop at once; the cap counts contacts
					// saved from this Contacts.xml.
					if (StopFlag || (IsTrial && iCount >= TRIAL_ITEMS_PER_FOLDER))
					{
						break;
					}
					MapiContact contact = ReadContact(element);
					if (contact == null)
					{
						continue;
					}
					// Every contact of the folder is appended to one strDir plus ".vcf", so an
					// existing file keeps its cards. "/out" and "Mail/Contacts" give
					// "/out/Mail/Contacts.vcf".
					if (iSavingType == (int)Constants.msgType.VCARD && singleVCFFlag)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(strDir));
						using (FileStream stream = new FileStream(strDir + ".vcf", FileMode.Append, FileAccess.Write))
						{
							contact.Save(stream, ContactSaveFormat.VCard);
						}
					}
					else if (iSavingType == (int)Constants.msgType.VCARD)
					{
						Directory.CreateDirectory(strDir);
						// Slashes become underscores so the name stays one file in strDir, and a
						// contact with no display name is named "Contact".
						contact.Save(GetFreeFileName(strDir, (contact.NameInfo.DisplayName ?? "Contact").Replace('/', '_'), ".vcf"), ContactSaveFormat.VCard);
					}
					else if (iSavingType == (int)Constants.msgType.CSV)
					{
						AppendCSVRow(strDir + ".csv", CONTACT_CSV_HEADER, GetCSVString(contact));
					}
					else if (iSavingType == (int)Constants.msgType.PST)
					{
						GetPSTFolder(strFolder, ref folderInfo, ref pst).AddMapiMessageItem(contact);
					}
					else
					{
						// Other targets take no contacts, so the loop ends with a count of 0.
						break;
					}
					Tab4ContactStatusUpdateStr = contact.NameInfo.DisplayName;
					BeginInvokeOnMainThread(() => { Tab4ContactsStatusUpdate(); });
					iCount++;
				}
			}
			catch (Exception ex)
			{
				// A failure partway through returns the count reached so far.
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.SCT01");
			}
			Log.WriteLog("Folder : " + strFolder + " , Contacts : " + iCount);
			return iCount;
		}

		// The events of a Calendar.xml that fall in the date range: ICS, CSV or PST. Answers how many it saved.
		int SaveCalendars(int iSavingType, ZipFile zipFile, ZipEntry entry, string strDestPath, string strFolder, ref FolderInfo folderInfo, ref PersonalStorage pst)
		{
			int iCount = 0;
			try
			{
				string strDir = strDestPath + "/" + strFolder;
				foreach (XElement element in ReadZipXML(zipFile, entry).Root.Elements("appointment"))
				{
					if (StopFlag || (IsTrial && iCount >= TRIAL_ITEMS_PER_FOLDER))
					{
						break;
					}
					MapiCalendar calendar = ReadCalendar(element);
					if (calendar == null)
					{
						continue;
					}
					// Out-of-range events are skipped only when bDateFlag is set, and they don't
					// count toward the cap.
					if (bDateFlag && !CheckICSMessageSave(calendar.StartDate, calendar.EndDate))
					{
						continue;
					}
					if (iSavingType == (int)Constants.msgType.ICALENDER && singleICSFlag)
					{
						// One VCALENDAR holding every event of the folder: each event goes in before its END:VCALENDAR.
						Directory.CreateDirectory(Path.GetDirectoryName(strDir));
						using (MemoryStream stream = new MemoryStream())
						{
							calendar.Save(stream, AppointmentSaveFormat.Ics);
							string strEvent = Encoding.UTF8.GetString(stream.ToArray());
							string strIcs = strDir + ".ics";
							if (File.Exists(strIcs))
							{
								string strCalendar = File.ReadAllText(strIcs);
								// The existing text is kept up to its last "END:VCALENDAR", and
								// the new event is added from "BEGIN:VEVENT" onward, so its own
								// calendar header is dropped and its closing line ends the file.
								// The file is read and written whole for each event.
								strEvent = strCalendar.Remove(strCalendar.LastIndexOf("END:VCALENDAR")) + strEvent.Substring(strEvent.IndexOf("BEGIN:VEVENT"));
							}
							File.WriteAllText(strIcs, strEvent);
						}
					}
					else if (iSavingType == (int)Constants.msgType.ICALENDER)
					{
						Directory.CreateDirectory(strDir);
						// Relies on ReadCalendar's empty-subject default, and slashes become
						// underscores so the name stays in strDir.
						calendar.Save(GetFreeFileName(strDir, calendar.Subject.Replace('/', '_'), ".ics"), AppointmentSaveFormat.Ics);
					}
					else if (iSavingType == (int)Constants.msgType.CSV)
					{
						AppendCSVRow(strDir + ".csv", CALENDAR_CSV_HEADER, GetCalendarCSVString(calendar));
					}
					else if (iSavingType == (int)Constants.msgType.PST)
					{
						GetPSTFolder(strFolder, ref folderInfo, ref pst).AddMapiMessageItem(calendar);
					}
					else
					{
						break;
					}
					Tab4CalendarStatusUpdateStr = calendar.Subject;
					BeginInvokeOnMainThread(() => { Tab4CalendarStatusUpdate(); });
					iCount++;
				}
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.SCL01");
			}
			Log.WriteLog("Folder : " + strFolder + " , Calendars : " + iCount);
			return iCount;
		}

		// Thunderbird: an mbox file per folder, named as the folder, its sub folders in "<name>.sbd".
		string GetThunderbirdFolder(string strDestPath, string strFolder)
		{
			// "/p" and "A/B" make directory "/p", empty file "/p/A", directory "/p/A.sbd" and
			// empty file "/p/A.sbd/B", which is returned. An empty file is made at each level so
			// every parent is a mailbox too.
			string strDir = strDestPath;
			string strMbox = strDestPath;
			foreach (string strName in strFolder.Split('/'))
			{
				Directory.CreateDirectory(strDir);
				strMbox = strDir + "/" + strName;
				if (!File.Exists(strMbox))
				{
					File.Create(strMbox).Dispose();
				}
				strDir = strMbox + ".sbd";
			}
			return strMbox;
		}

		// IMAP: the folder is made under the destination folder once, then each message appended; a failed
		// append logs in again (IMAPAppendAlert) and is tried again, then asks the user (IMAPAppendRetryAlert).
		bool AppendToIMAP(MailMessage mailMessage, string strDestPath, string strFolder, ref string strMailboxFolder)
		{
			if (strMailboxFolder == null)
			{
				// With delimiter ".", "Export" and "A/B" give "Export.A.B". CreateIMAPFolder may
				// change the name through the ref, and a result of 1 is only logged while the
				// append is still tried.
				strMailboxFolder = strDestPath + imapClient.Delimiter + strFolder.Replace("/", imapClient.Delimiter);
				if (CreateIMAPFolder(ref strMailboxFolder, imapClient) == 1)
				{
					Log.WriteErrorLog(" Unable to create IMAP folder " + strMailboxFolder + " in VC.AIM01");
				}
			}
			int iTry = 0;
			while (true)
			{
				try
				{
					imapClient.AppendMessage(strMailboxFolder, mailMessage);
					return true;
				}
				catch (Exception ex)
				{
					string str = string.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + str + " in VC.AIM02");
					// The flag is set to 1 before each alert, and the loop goes on only if the
					// alert changed it, so the alerts decide how long it retries.
					IMAPAppendAlertReturnFlag = 1;
					if (iTry == 0)
					{
						IMAPAppendAlert();
					}
					else
					{
						IMAPAppendRetryAlert();
					}
					iTry++;
					if (IMAPAppendAlertReturnFlag == 1)
					{
						return false;
					}
				}
			}
		}

		// Outlook.com, Hotmail, Office 365 and Exchange: the checked folders of the OLM file go under the
		// export folder (RootFolderEWS), or the mailbox root with the default folders, in a folder named as the file.
		void ReadFolderStructureEWS(int iSavingType, IEWSClient ewsClient, string strDestFolder, string strBaseUri, string strOLMFile, List<string> listOfFolders, string strRootFolder, string strOLMFileName, string strFolderPath)
		{
			try
			{
				// These stay null because the server targets in SaveMailMessage never read them.
				FolderInfo folderInfo = null;
				PersonalStorage pst = null;
				MboxrdStorageWriter mboxWriter = null;
				// The chosen URI goes in as the destination path, which SaveMailMessage later
				// passes to AppendToEWS as the parent.
				string strParentUri = bDefaultFolder ? strBaseUri : RootFolderEWS.Uri;
				// "Backup.olm" with an empty strFolderPath turns archive folder "A/B" into
				// "Backup/A/B".
				string strOLMName = Path.GetFileNameWithoutExtension(strOLMFileName);
				ReadFolderStructure(iSavingType, ref folderInfo, ref pst, strParentUri, strOLMFile, strFolderPath.Length > 0 ? strFolderPath + "/" + strOLMName : strOLMName, listOfFolders, ref mboxWriter);
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.RFSE01");
			}
		}

		// The folder is made once with CreateEWSFolder, then each message appended; when Office 365 answers
		// 401 the token is renewed (RefreshOfficeToken) and the call made again.
		bool AppendToEWS(int iSavingType, MailMessage mailMessage, string strParentUri, string strFolder, ref string strMailboxFolder)
		{
			// The second try exists only for an Office 365 token renewal, so any other failure
			// returns false on the first.
			for (int iTry = 0; iTry < 2; iTry++)
			{
				try
				{
					if (strMailboxFolder == null)
					{
						ExchangeFolderInfo exchangeFolderInfo = null;
						int iRet = CreateEWSFolder(ref Client, strFolder, strParentUri, ref exchangeFolderInfo);
						// strMailboxFolder stays null until the folder exists, so a retry after
						// renewal makes it again, while a failed append reuses it.
						if (iRet == 2 && iSavingType == (int)Constants.MailServerType.OFFICE365 && iTry == 0)
						{
							RefreshOfficeToken(iSavingType, IMAPEmail, ref RootFolderEWS, IMAPDestPath, strFolder, strFolder, false, false);
							continue;
						}
						if (iRet != 0)
						{
							return false;
						}
						strMailboxFolder = exchangeFolderInfo.Uri;
					}
					Client.AppendMessage(strMailboxFolder, mailMessage);
					return true;
				}
				catch (Exception ex)
				{
					string str = string.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + str + " in VC.ATE01");
					// Searches the whole exception text, stack trace included, for "401"; a second
					// 401 ends the loop with false.
					if (str.IndexOf("401") == -1 || iSavingType != (int)Constants.MailServerType.OFFICE365)
					{
						return false;
					}
					RefreshOfficeToken(iSavingType, IMAPEmail, ref RootFolderEWS, IMAPDestPath, strFolder, strFolder, false, false);
				}
			}
			return false;
		}
	}
}
