using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Email;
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
		const int TRIAL_ITEMS_PER_FOLDER = 25;

		// Converts the checked folders (listOfFolders: their paths inside the archive) of one OLM file
		// into the export iSavingType, under strDestPath, and counts what it converted.
		void ReadFolderStructure(int iSavingType, ref FolderInfo folderInfo, ref PersonalStorage pst, string strDestPath, string strOLMFile, string strFolderPath, List<string> listOfFolders, ref MboxrdStorageWriter mboxWriter)
		{
			int iEmailCount = 0;
			int iContactCount = 0;
			int iCalendarCount = 0;
			int iOtherCount = 0;
			int iItemCount = 0;
			ZipFile zipFile = null;
			try
			{
				string strTempPath = Path.GetTempPath();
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
				Dictionary<string, List<ZipEntry>> dictFolderItems = new Dictionary<string, List<ZipEntry>>();
				foreach (ZipEntry entry in zipFile)
				{
					if (!entry.IsFile)
					{
						continue;
					}
					if (entry.Name.IndexOf("com.microsoft.__Attachments", StringComparison.OrdinalIgnoreCase) != -1)
					{
						ExtractZipEntry(zipFile, entry, strTempPath + "/" + Path.GetFileName(entry.Name));
						continue;
					}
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
					if (StopFlag)
					{
						break;
					}
					iFolderNo++;
					Tab4FolderStatusUpdateStr = strFolder;
					Tab4FolderCountStatusUpdateStr = "Folder : " + iFolderNo + "/" + listOfItemFolders.Count;
					Tab4FilesCountStatusUpdateStr = "File : " + iFileCountForDispaly + "/" + inputOLMFilesList.Count;
					BeginInvokeOnMainThread(() => { Tab4FolderStatusUpdate(); });

					int iFolderEmails = 0;
					string strIMAPFolder = null;
					foreach (ZipEntry entry in dictFolderItems[strFolder])
					{
						if (StopFlag)
						{
							break;
						}
						string strEntryName = Path.GetFileName(entry.Name);
						if (!strEntryName.StartsWith("message_", StringComparison.OrdinalIgnoreCase))
						{
							iOtherCount++;
							continue;
						}
						iItemCount++;
						IntermediateProgress += IntermediateProgressValue;
						BeginInvokeOnMainThread(() => { UpdateIntermediateProgressBar(); });
						if (strProductType == "1" && iFolderEmails >= TRIAL_ITEMS_PER_FOLDER)
						{
							continue;
						}
						MailMessage mailMessage = ReadOLMMessage(zipFile, entry, strTempPath);
						if (mailMessage == null)
						{
							continue;
						}
						if (bDateFlag && !CheckMessageSave(mailMessage.Date))
						{
							continue;
						}
						iFolderEmails++;
						Tab4EmailStatusUpdateStr = mailMessage.Subject;
						BeginInvokeOnMainThread(() => { Tab4EmailStatusUpdate(); });
						if (SaveMailMessage(iSavingType, mailMessage, strDestPath, strFolder, iFolderEmails, ref folderInfo, ref pst, ref strIMAPFolder))
						{
							iEmailCount++;
						}
					}
					Log.WriteLog("Folder : " + strFolder + " , Emails : " + iFolderEmails);
				}

				Tab4CurXMLFileContactUpdateStr = "Emails : " + iEmailCount + " Contacts : " + iContactCount + " Calendars : " + iCalendarCount;
				TotFilesCountList.Insert(iFileCount, iItemCount);
				TotExportedCountList.Insert(iFileCount, iEmailCount + iContactCount + iCalendarCount);
				TotEmailCountList.Insert(iFileCount, iEmailCount);
				TotContactCountList.Insert(iFileCount, iContactCount);
				TotCalendarCountList.Insert(iFileCount, iCalendarCount);
				TotOtherCountList.Insert(iFileCount, iOtherCount);
				iTotMailInOLM = iEmailCount;
				iTotContactsInOLM = iContactCount;
				iTotCalendarInOLM = iCalendarCount;
			}
			catch (Exception ex)
			{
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
				string strXmlPath = strTempPath + "/OLMMessage.xml";
				string strEmlPath = strTempPath + "/OLMMessage.eml";
				ExtractZipEntry(zipFile, entry, strXmlPath);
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
			string strName = GetSavingName(mapiMessage, mailMessage, iFileNo);
			string strFile = strDir + "/" + strName + strExtension;
			int num = 1;
			while (File.Exists(strFile))
			{
				strFile = strDir + "/" + strName + "_" + num + strExtension;
				num++;
			}
			return strFile;
		}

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

		bool SaveMailMessage(int iSavingType, MailMessage mailMessage, string strDestPath, string strFolder, int iFileNo, ref FolderInfo folderInfo, ref PersonalStorage pst, ref string strIMAPFolder)
		{
			try
			{
				MapiMessage mapiMessage = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);
				string strDir = strDestPath + "/" + strFolder;
				switch (iSavingType)
				{
					case (int)Constants.msgType.PST:
						AddToPST(mapiMessage, strFolder, ref folderInfo, ref pst);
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
						Document document = new Document(new PdfDocument(new PdfWriter(strPdf)));
						document.Add(new Paragraph(GetMessageText(mailMessage)));
						document.Close();
						if (strProductType == "1")
						{
							WaterMarkPdf(strPdf);
						}
						break;
					case (int)Constants.msgType.MBOX:
						Directory.CreateDirectory(Path.GetDirectoryName(strDir));
						using (MboxrdStorageWriter mboxWriter = new MboxrdStorageWriter(strDir + ".mbox", false))
						{
							mboxWriter.WriteMessage(mailMessage);
						}
						break;
					case (int)Constants.MailServerType.THUNDERBIRD:
						using (MboxrdStorageWriter mboxWriter = new MboxrdStorageWriter(GetThunderbirdFolder(strDestPath, strFolder), false))
						{
							mboxWriter.WriteMessage(mailMessage);
						}
						break;
					case (int)Constants.msgType.CSV:
						Directory.CreateDirectory(strDir);
						if (!File.Exists(strDir + ".csv"))
						{
							File.WriteAllText(strDir + ".csv", "\"Date\",\"Subject\",\"Body\",\"From\",\"To\",\"CC\",\"Attachments\",\"Attachment Folder\"\n");
						}
						File.AppendAllText(strDir + ".csv", GetCSVStringFromEmail(mapiMessage, mailMessage, strDir) + "\n");
						break;
					case (int)Constants.MailServerType.GSUITE:
					case (int)Constants.MailServerType.YANDEX:
					case (int)Constants.MailServerType.IMAP:
						return AppendToIMAP(mailMessage, strDestPath, strFolder, ref strIMAPFolder);
					default:
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.SMM01");
				return false;
			}
		}

		// The PST folder of the archive folder; a PST that reached the split size goes on in a new file.
		void AddToPST(MapiMessage mapiMessage, string strFolder, ref FolderInfo folderInfo, ref PersonalStorage pst)
		{
			if (bSelectedChcekBox2Val && new FileInfo(strDestFile).Length >= lPSTFileSplitSize)
			{
				string strBase = strDestFileG.Remove(strDestFileG.Length - 4);
				int num = 1;
				while (File.Exists(strBase + "_" + num + ".pst"))
				{
					num++;
				}
				strDestFile = strBase + "_" + num + ".pst";
				pst = PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
				pst.Store.ChangeDisplayName(Path.GetFileNameWithoutExtension(strDestFile));
				folderInfo = bSelectedChcekBox1Val ? pst.RootFolder : pst.RootFolder.AddSubFolder(folderInfo.DisplayName);
				PSObject = pst;
			}
			FolderInfo folder = folderInfo;
			foreach (string strName in strFolder.Split('/'))
			{
				folder = folder.GetSubFolder(strName, true) ?? folder.AddSubFolder(strName);
			}
			folder.AddMessage(mapiMessage);
		}

		// Thunderbird: an mbox file per folder, named as the folder, its sub folders in "<name>.sbd".
		string GetThunderbirdFolder(string strDestPath, string strFolder)
		{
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
		// append logs in again (IMAPAppendAlert) and is tried again, then asks the user (IMAPAppendAlert1).
		bool AppendToIMAP(MailMessage mailMessage, string strDestPath, string strFolder, ref string strIMAPFolder)
		{
			if (strIMAPFolder == null)
			{
				strIMAPFolder = strDestPath + imapClient.Delimiter + strFolder.Replace("/", imapClient.Delimiter);
				if (CreateIMAPFolder(ref strIMAPFolder, imapClient) == 1)
				{
					Log.WriteErrorLog(" Unable to create IMAP folder " + strIMAPFolder + " in VC.AIM01");
				}
			}
			int iTry = 0;
			while (true)
			{
				try
				{
					imapClient.AppendMessage(strIMAPFolder, mailMessage);
					return true;
				}
				catch (Exception ex)
				{
					string str = string.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + str + " in VC.AIM02");
					IMAPAppendAlertReturnFlag = 1;
					if (iTry == 0)
					{
						IMAPAppendAlert();
					}
					else
					{
						IMAPAppendAlert1();
					}
					iTry++;
					if (IMAPAppendAlertReturnFlag == 1)
					{
						return false;
					}
				}
			}
		}
	}
}
