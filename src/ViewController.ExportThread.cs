/*
 * Runs a whole export on a background worker thread. It logs a header, then prepares one shared
 * destination for the chosen export type: a PST store, an IMAP-style account with a base folder,
 * or a profile directory for the THUNDERBIRD type. It then walks inputOLMFilesList, gives each
 * input file its own folder, store or directory, and passes it to ReadFolderStructure. Per-file
 * results go into parallel lists indexed by iFileCount, which UpdateExportStatus and
 * UpdateProgressBar read on the main thread. UI calls are queued with BeginInvokeOnMainThread, and
 * a failed connection queues alerts, resets the tab and returns early.
 */
using System.ComponentModel;
using System;
using System.IO;
using System.Collections.Generic;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Win32;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Clients.Imap;
using Foundation;
using System.Net.Mail;
using Microsoft.Identity.Client;
using Aspose.Email.Clients;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// This is a DoWork handler, so its body runs on a worker thread and reaches the UI only
		/// through queued main-thread calls. It reads and rewrites many fields that
		/// ReadFolderStructure and the UI callbacks also use, including strDestFilePath,
		/// strDestFile, PSObject, imapClient, iFileCount and the count lists. Their values at each
		/// step therefore matter to those other methods.
		/// </summary>
		void bkThreadTab4Next_DoWork(object sender, DoWorkEventArgs eArgs)
		{
			// The start banner has its own try block, so a logging failure is only recorded and
			// the export still goes ahead.
			try
			{
				Log.WriteLog("\n\n");
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog("\n");
			}
			catch(Exception E)
			{
				// Each handler logs the exception's full text followed by a short location tag, so
				// the error log shows which step failed.
				string strException = String.Format("{0} exception caught", E);
				Log.WriteErrorLog(" " + strException + " in VC.Thread01");
			}
			try
			{
				// The export type is logged by its display string before ThreadInitializaion runs.
				// An exception from either call goes to the outermost catch, which hides the
				// progress bar and queues the normal OnExportComplete rather than the error
				// variant.
				string exportType = GetExportTypeString(iExportType);
				Log.WriteLog("Saving Type : " + exportType);
				Log.WriteLog("\n");

				ThreadInitializaion();
				// Everything from here through the temp-folder cleanup shares one catch, which
				// queues OnExportCompleteInCaseOfError. Any exception not handled locally ends the
				// whole run there, including the rethrow from the per-file folder creation below.
				try
				{
					// DO THE WORK

					bLoginFlag = false;

					// idx is the 0-based position of the current input file. It is compared with
					// the 1-based number prefixes in inputListFin to pick out that file's selected
					// folders.
					int idx = 0;
					List<string> listOfFolders = new List<string>();
					
					// Integer division gives each input file an equal share of a 100-point bar: 3
					// files give 33 each, 7 give 14, and more than 100 files give 0. An empty list
					// throws DivideByZeroException here, which lands in the catch that queues
					// OnExportCompleteInCaseOfError.
					ProgressValue = 100 / inputOLMFilesList.Count;
					
					int nCount = inputOLMFilesList.Count;
					// folderToExtractG keeps the root folder of the single shared PST, so each
					// loop iteration can start again from the root. Both variables stay null for
					// every other export type.
					Aspose.Email.Storage.Pst.FolderInfo folderToExtract = null;
					Aspose.Email.Storage.Pst.FolderInfo folderToExtractG = null;
					DateTime convDate;
					string convStrDay, convStrMonth, convStrYear, convStrHour, convStrMin, convStrSec;

					// The time is read once, so every timestamped name below (PST, IMAP base
					// folder, profile directory) uses the same instant, even though each branch
					// formats it separately.
					convDate = DateTime.Now;

					// A single writer reference is shared by all input files. It is passed by ref
					// into ReadFolderStructure, which can set or replace it.
					MboxrdStorageWriter mboxWriterMain = null;

					// In shared-PST mode, one store is created before the loop and each input file
					// becomes a subfolder of it. With bOnePSTPerOLM set, a store is created per
					// file inside the loop instead.
					if (iExportType == (int)Constants.msgType.PST && !bOnePSTPerOLM)
					{
						string fileName = string.Empty;

						// Each part is left-padded to two digits by inserting "0" when its text
						// has one character, so day 5 becomes "05" and minute 7 becomes "07". The
						// year is used as it is, which gives the form DD-MM-YYYY HH:MM:SS. The
						// same padding is repeated in each branch below.
						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");
						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;

						// The store is named after Constants.PRODUCTROOTDIR in the destination
						// folder. If that file exists, suffixes _1, _2 and so on are tried in
						// order until a free name is found, so an existing PST is not overwritten.
						strDestFile = strDestFilePath + "/" + Constants.PRODUCTROOTDIR + ".pst";

						int num = 1;
						while (File.Exists(strDestFile))
						{
							strDestFile = (strDestFilePath + "/" + Constants.PRODUCTROOTDIR + "_" + num.ToString() + ".pst");
							num++;
						}

						try
						{
							// A Unicode-format store is created and its root becomes the start
							// folder. If creation fails, the method returns at once; the failure
							// is only logged and no UI callback is queued.
							PSObject = Aspose.Email.Storage.Pst.PersonalStorage.Create(strDestFile, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
							folderToExtract = PSObject.RootFolder;
							folderToExtractG = folderToExtract;

							// The store's display name is Constants.PRODUCTROOTDIR here. In
							// per-file mode it is set to each file's folderName instead.
							PSObject.Store.ChangeDisplayName(Constants.PRODUCTROOTDIR);
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread02");
							return;
						}
					}

					// The IMAP branch connects with the user's own host, port and credentials and
					// checks the connection. It then prepares a timestamped base folder unless
					// bDefaultFolder is set.
					if (iExportType == (int)Constants.MailServerType.IMAP)
					{
						try
						{
							if (inputOLMFilesList.Count > 0)
							{
								int port = 993;
							
								try
								{
									// The default 993 is replaced by the entered IMAPPort. A
									// non-numeric value aborts the run with IMAPPortError,
									// followed by the same four-step UI reset used by every
									// connection failure in this method.
									port = int.Parse(IMAPPort);
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread03");
									// The reset calls are queued one at a time in this order: hide
									// the progress bar, show the close button, re-enable Back,
									// then simulate a Back click. The worker returns without
									// waiting for any of them.
									BeginInvokeOnMainThread(() =>
									{
										IMAPPortError();
									});
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
                                    // A failure while constructing the client is sorted by
                                    // searching the exception's text. That text includes both the
                                    // exception type name and its message.
                                    imapClient = new ImapClient(IMAPHost, port, IMAPEmail, IMAPPass) { SecurityOptions = SecurityOptions.Auto };
                                }
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread04");
									// The text decides which alert appears. "Invalid Credentials"
									// or "NO LOGIN failed" gives the login alert,
									// "TimeoutException" gives the timeout alert, and anything
									// else gives the generic IMAP alert. Matching is
									// case-insensitive, and the first match wins.
									if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPTimeOutAlert();
										});
									}
									else
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPAlert();
										});
									}
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
									// Reading AccessToken is tried inside its own try block. An
									// exception from it is only logged, and the connection steps
									// continue.
									_ = imapClient.AccessToken;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.T1NT_L0100001");
								}

								try
								{
									// Reading CurrentConnection serves as the connection check. If
									// it throws, the run is abandoned with the UI reset but
									// without any alert.
									_ = imapClient.CurrentConnection;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread05");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								// A client that is still null after construction is handled the
								// same way as a failed connection check.
								if (imapClient == null)
								{
									Log.WriteErrorLog("imapclient is null in VC.Thread06");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}


							}
						}
						catch (Exception E)
						{
							// This catch handles anything thrown in the connection steps outside
							// the inner handlers. It applies the same text-based alert choice and
							// UI reset, then returns.
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread07");
							if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPTimeOutAlert();
								});
							}
							else
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPAlert();
								});
							}
							BeginInvokeOnMainThread(() =>
							{
								HideFirstProgressBar();
							});
							BeginInvokeOnMainThread(() =>
							{
								ShowXButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								EnableTab4BackButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								BackButtonClick(null);
							});
							return;
						}

						string fileName = string.Empty;
						convStrDay = string.Empty;
						convStrMonth = string.Empty;
						convStrYear = string.Empty;
						convStrHour = string.Empty;
						convStrMin = string.Empty;
						convStrSec = string.Empty;

						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");

						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
						// The IMAP base folder name is PRODUCTROOTDIR followed directly by the
						// timestamp, with no space between them, unlike the server branches below.
						strDestFilePath = (Constants.PRODUCTROOTDIR) + fileName;
					
							if (!bDefaultFolder)
							{
							try
							{
								// When the server's hierarchy delimiter is ".", the timestamped
								// name is dropped. Instead "MU", "MU1", "MU2" and so on are tried
								// until ExistFolder reports a free name. After "MU1000" the loop
								// stops and that name is used whether or not it exists.
								if (imapClient.Delimiter == ".")
								{
									strDestFilePath = "MU";

									int y = 1;

									while (imapClient.ExistFolder(strDestFilePath))
									{
										if (y > 1000)
									{
												break;
										}
										strDestFilePath = "MU" + y.ToString();
										y++;
									}
								}
								// CreateIMAPFolder takes the path by ref and may rewrite it. A
								// return value of 1 makes the code retry the name under the
								// "INBOX." prefix. Failures are only logged, so the export
								// continues with whatever strDestFilePath holds.
								if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
									{
										strDestFilePath = "INBOX." + strDestFilePath;
										CreateIMAPFolder(ref strDestFilePath, imapClient);
									}
							}
							catch (Exception E)
							{
								string strException = String.Format("{0} exception caught", E);
								Log.WriteErrorLog(" " + strException + " in VC.Thread08");
							}
						}
					}
				
					// GSUITE follows the IMAP pattern but uses a fixed host constant and port 993,
					// ignoring IMAPPort. Its alert matching has no "NO LOGIN failed" case.
					if (iExportType == (int)Constants.MailServerType.GSUITE)
					{
						try
						{
							if (inputOLMFilesList.Count > 0)
							{
								int port = 993;
								try
								{
									// A bare user name is completed with the domain constant. This
									// rewrites the IMAPEmail field itself, so the destination log
									// written later shows the full address.
									if (!IMAPEmail.Contains("@"))
									{
										IMAPEmail = IMAPEmail + Constants.GMAIL_DOMAIN;
									}
									imapClient = new ImapClient(Constants.GMAIL_HOST, port, IMAPEmail, IMAPPass) { SecurityOptions = SecurityOptions.Auto };
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread09");
									if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPTimeOutAlert();
										});
									}
									else
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPAlert();
										});
									}
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
									_ = imapClient.AccessToken;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread10");
								}

								try
								{
									_ = imapClient.CurrentConnection;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread11");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								if (imapClient == null)
								{
									Log.WriteErrorLog("imapclient is null in VC.Thread12");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								
							}
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread13");
							if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPTimeOutAlert();
								});
							}
							else
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPAlert();
								});
							}
							BeginInvokeOnMainThread(() =>
							{
								HideFirstProgressBar();
							});
							BeginInvokeOnMainThread(() =>
							{
								ShowXButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								EnableTab4BackButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								BackButtonClick(null);
							});
							return;
						}

						string fileName = string.Empty;
						convStrDay = string.Empty;
						convStrMonth = string.Empty;
						convStrYear = string.Empty;
						convStrHour = string.Empty;
						convStrMin = string.Empty;
						convStrSec = string.Empty;

						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");

						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
						// The base folder here, and in the branches below, is PRODUCTROOTDIR, a
						// space, then the timestamp.
						strDestFilePath = (Constants.PRODUCTROOTDIR) + " " + fileName;
					
							if (!bDefaultFolder)
							{
							try
							{
								// With a "." delimiter, every period in the base name is turned
								// into ":" so that it cannot be read as a level separator. The
								// branches below do the same.
								if (imapClient.Delimiter == ".")
								{
									strDestFilePath = strDestFilePath.Replace(".", ":");
								}
								if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
									{
										strDestFilePath = "INBOX." + strDestFilePath;
										CreateIMAPFolder(ref strDestFilePath, imapClient);
									}
							}
							catch (Exception E)
							{
								string strException = String.Format("{0} exception caught", E);
								Log.WriteErrorLog(" " + strException + " in VC.Thread14");
							}
						}
					}
				
					// OUTLOOK connects using the host and domain constants shown. Unlike IMAP,
					// GSUITE and YANDEX, it creates the base folder whether or not bDefaultFolder
					// is set. On a return of 1 it repeats the call with the same path rather than
					// adding "INBOX.".
					if (iExportType == (int)Constants.MailServerType.OUTLOOK)
					{
						try
						{
							if (inputOLMFilesList.Count > 0)
							{
								int port = 993;
								try
								{
									if (!IMAPEmail.Contains("@"))
									{
										IMAPEmail = IMAPEmail + Constants.OUTLOOK_DOMAIN;
									}
									imapClient = new ImapClient(Constants.OUTLOOK_HOST, port, IMAPEmail, IMAPPass) { SecurityOptions = SecurityOptions.Auto };
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread15");
									if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPTimeOutAlert();
										});
									}
									else
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPAlert();
										});
									}
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
									_ = imapClient.AccessToken;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread16");
								}

								try
								{
									_ = imapClient.CurrentConnection;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread17");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								if (imapClient == null)
								{
									Log.WriteErrorLog("imapclient is null in VC.Thread18");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}
								
							}
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread19");
							if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPTimeOutAlert();
								});
							}
							else
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPAlert();
								});
							}
							BeginInvokeOnMainThread(() =>
							{
								HideFirstProgressBar();
							});
							BeginInvokeOnMainThread(() =>
							{
								ShowXButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								EnableTab4BackButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								BackButtonClick(null);
							});
							return;
						}

						string fileName = string.Empty;
						convStrDay = string.Empty;
						convStrMonth = string.Empty;
						convStrYear = string.Empty;
						convStrHour = string.Empty;
						convStrMin = string.Empty;
						convStrSec = string.Empty;

						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");

						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
						strDestFilePath = (Constants.PRODUCTROOTDIR) + " " + fileName;
					
							try
							{
								if (imapClient.Delimiter == ".")
								{
									strDestFilePath = strDestFilePath.Replace(".", ":");
								}
								if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
									{
										CreateIMAPFolder(ref strDestFilePath, imapClient);
									}
							}
							catch (Exception E)
							{
								string strException = String.Format("{0} exception caught", E);
								Log.WriteErrorLog(" " + strException + " in VC.Thread20");
							}
					}

					// YANDEX follows the GSUITE pattern: it connects to Constants.YAHOO_HOST and
					// completes bare names with Constants.YAHOO_DOMAIN. On a return of 1 it
					// retries with the same path.
					if (iExportType == (int)Constants.MailServerType.YANDEX)
					{
						try
						{
							if (inputOLMFilesList.Count > 0)
							{
								int port = 993;
								try
								{
									if (!IMAPEmail.Contains("@"))
									{
										IMAPEmail = IMAPEmail + Constants.YAHOO_DOMAIN;
									}
									imapClient = new ImapClient(Constants.YAHOO_HOST, port, IMAPEmail, IMAPPass) { SecurityOptions = SecurityOptions.Auto };
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread21");
									if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPTimeOutAlert();
										});
									}
									else
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPAlert();
										});
									}
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
									_ = imapClient.AccessToken;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread22");
								}

								try
								{
									_ = imapClient.CurrentConnection;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread23");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								if (imapClient == null)
								{
									Log.WriteErrorLog("imapclient is null in VC.Thread24");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}
								
							}
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread25");
							if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPTimeOutAlert();
								});
							}
							else
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPAlert();
								});
							}
							BeginInvokeOnMainThread(() =>
							{
								HideFirstProgressBar();
							});
							BeginInvokeOnMainThread(() =>
							{
								ShowXButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								EnableTab4BackButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								BackButtonClick(null);
							});
							return;
						}

						string fileName = string.Empty;
						convStrDay = string.Empty;
						convStrMonth = string.Empty;
						convStrYear = string.Empty;
						convStrHour = string.Empty;
						convStrMin = string.Empty;
						convStrSec = string.Empty;

						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");

						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
						strDestFilePath = (Constants.PRODUCTROOTDIR) + " " + fileName;
					
							if (!bDefaultFolder)
							{
							try
							{
								if (imapClient.Delimiter == ".")
								{
									strDestFilePath = strDestFilePath.Replace(".", ":");
								}
								if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
									{
										CreateIMAPFolder(ref strDestFilePath, imapClient);
									}
							}
							catch (Exception E)
							{
								string strException = String.Format("{0} exception caught", E);
								Log.WriteErrorLog(" " + strException + " in VC.Thread26");
							}
						}
					}

					// OFFICE365 uses the same host and domain constants as OUTLOOK. Like OUTLOOK,
					// it creates the base folder regardless of bDefaultFolder.
					if (iExportType == (int)Constants.MailServerType.OFFICE365)
					{
						try
						{
							if (inputOLMFilesList.Count > 0)
							{
								int port = 993;
								try
								{
									if (!IMAPEmail.Contains("@"))
									{
										IMAPEmail = IMAPEmail + Constants.OUTLOOK_DOMAIN;
									}
									imapClient = new ImapClient(Constants.OUTLOOK_HOST, port, IMAPEmail, IMAPPass) { SecurityOptions = SecurityOptions.Auto };
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread27");
									if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPLoginAlert();
										});
									}
									else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPTimeOutAlert();
										});
									}
									else
									{
										BeginInvokeOnMainThread(() =>
										{
											IMAPAlert();
										});
									}
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								try
								{
									_ = imapClient.AccessToken;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread28");
								}

								try
								{
									_ = imapClient.CurrentConnection;
								}
								catch (Exception E)
								{
									string strException = String.Format("{0} exception caught", E);
									Log.WriteErrorLog(" " + strException + " in VC.Thread29");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}

								if (imapClient == null)
								{
									Log.WriteErrorLog("imapclient is null in VC.Thread30");
									BeginInvokeOnMainThread(() =>
									{
										HideFirstProgressBar();
									});
									BeginInvokeOnMainThread(() =>
									{
										ShowXButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										EnableTab4BackButton();
									});
									BeginInvokeOnMainThread(() =>
									{
										BackButtonClick(null);
									});
									return;
								}
								
							}
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread31");
							if (strException.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPLoginAlert();
								});
							}
							else if (strException.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPTimeOutAlert();
								});
							}
							else
							{
								BeginInvokeOnMainThread(() =>
								{
									IMAPAlert();
								});
							}
							BeginInvokeOnMainThread(() =>
							{
								HideFirstProgressBar();
							});
							BeginInvokeOnMainThread(() =>
							{
								ShowXButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								EnableTab4BackButton();
							});
							BeginInvokeOnMainThread(() =>
							{
								BackButtonClick(null);
							});
							return;
						}

						string fileName = string.Empty;
						convStrDay = string.Empty;
						convStrMonth = string.Empty;
						convStrYear = string.Empty;
						convStrHour = string.Empty;
						convStrMin = string.Empty;
						convStrSec = string.Empty;

						convStrDay = convDate.Day.ToString();
						if (convStrDay.Length == 1)
							convStrDay = convStrDay.Insert(0, "0");
						convStrMonth = convDate.Month.ToString();
						if (convStrMonth.Length == 1)
							convStrMonth = convStrMonth.Insert(0, "0");
						convStrYear = convDate.Year.ToString();
						convStrHour = convDate.Hour.ToString();
						if (convStrHour.Length == 1)
							convStrHour = convStrHour.Insert(0, "0");
						convStrMin = convDate.Minute.ToString();
						if (convStrMin.Length == 1)
							convStrMin = convStrMin.Insert(0, "0");
						convStrSec = convDate.Second.ToString();
						if (convStrSec.Length == 1)
							convStrSec = convStrSec.Insert(0, "0");

						fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
						strDestFilePath = (Constants.PRODUCTROOTDIR) + " " + fileName;

						try
						{
							if (imapClient.Delimiter == ".")
							{
								strDestFilePath = strDestFilePath.Replace(".", ":");
							}
							if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
							{
								CreateIMAPFolder(ref strDestFilePath, imapClient);
							}
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread32");
						}
					}
				
					// The THUNDERBIRD type writes into the profile path returned by
					// FindThunderbirdPath. When that method returns the "Not Found" marker, the
					// chosen destination is used instead.
					if (iExportType == (int)Constants.MailServerType.THUNDERBIRD)
					{
						string thunderBirdProfilePath  = FindThunderbirdPath();
						if (thunderBirdProfilePath == "Not Found")
						{
							thunderBirdProfilePath = strDestFilePath;
						}
                        try
                        {
                            // An empty path skips all of this setup, leaving strDestFilePath
                            // unchanged.
                            if (thunderBirdProfilePath.Length > 0)
                            {
                                TBProfilePath = thunderBirdProfilePath;
                                if (TBProfilePath.Length > 0)
                                {
									string fileName = string.Empty;

									convStrDay = convDate.Day.ToString();
									if (convStrDay.Length == 1)
										convStrDay = convStrDay.Insert(0, "0");
									convStrMonth = convDate.Month.ToString();
									if (convStrMonth.Length == 1)
										convStrMonth = convStrMonth.Insert(0, "0");
									convStrYear = convDate.Year.ToString();
									convStrHour = convDate.Hour.ToString();
									if (convStrHour.Length == 1)
										convStrHour = convStrHour.Insert(0, "0");
									convStrMin = convDate.Minute.ToString();
									if (convStrMin.Length == 1)
										convStrMin = convStrMin.Insert(0, "0");
									convStrSec = convDate.Second.ToString();
									if (convStrSec.Length == 1)
										convStrSec = convStrSec.Insert(0, "0");
									fileName = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;
									string fileName1 = TBProfilePath;
									// Folders are laid out as a directory named X.sbd with an
									// empty file named X beside it. Here X is PRODUCTROOTDIR, an
									// underscore and the timestamp, so the name contains a space
									// and colons. The .sbd directory becomes both strDestFilePath
									// and the display path.
									TBProfilePath = TBProfilePath + "/" + Constants.PRODUCTROOTDIR + "_" + fileName + ".sbd";
									strDestFilePathForDisplay = TBProfilePath;
									strDestFilePath = TBProfilePath;
                                    try
                                    {
                                        System.IO.Directory.CreateDirectory(TBProfilePath);
                                    }
                                    catch (Exception e)
                                    {
                                        string strException = String.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + strException + " in VC.Thread33");
                                    }
                                    
                                    // The empty file is created only once the directory exists. A
                                    // failure to create the file shows MboxErrorAlert but does not
                                    // stop the run.
                                    if (System.IO.Directory.Exists(TBProfilePath))
                                    {
                                        try
                                        {
											string thunderBirdMBOXPath;
											thunderBirdMBOXPath = fileName1 + "/" + Constants.PRODUCTROOTDIR + "_" + fileName;
											try
                                            {
                                                // File.Create returns an open stream, and disposing
                                                // it at once leaves an empty file on disk that is
                                                // not held open.
                                                System.IO.File.Create(thunderBirdMBOXPath).Dispose();
                                            }
                                            catch (Exception e)
                                            {
                                                string strException = String.Format("{0} exception caught", e);
                                                Log.WriteErrorLog(" " + strException + " in VC.Thread34");
												BeginInvokeOnMainThread(() =>
												{
													MboxErrorAlert();
												});
											}
                                        }
                                        catch (Exception e)
                                        {
                                            string strException = String.Format("{0} exception caught", e);
                                            Log.WriteErrorLog(" " + strException + " in VC.Thread35");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            string strException = String.Format("{0} exception caught", E);
                            Log.WriteErrorLog(" " + strException + " in VC.Thread36");
                        }
                    }
                    // saveFN keeps the base destination. Each iteration appends its own folder
                    // name to strDestFilePath, so every file must start again from this base.
                    string saveFN = strDestFilePath;

					foreach (string file in inputOLMFilesList)
					{
						// StopFlag is checked only at the start of each file. Once it is set, the
						// remaining files are neither exported nor given entries in the count
						// lists.
						if (StopFlag == true)
						{
							break;
						}
                        strDestFilePath = saveFN;
                        iTotContactsInOLM = 0;
                        iTotCalendarInOLM = 0;
                        iTotMailInOLM = 0;
                        // Per-file state is reset here: the counters, the PST start folder (back
                        // to the shared root) and the folder selection list. iFileCountForDispaly
                        // counts every file reached, whether or not it is later read.
                        folderToExtract = folderToExtractG;
                        iFileCountForDispaly++;
                        listOfFolders.Clear();

                        // A status slot is opened at position iFileCount. For files that are read,
                        // it is later overwritten with "Complete", "aborted" or "Failed".
                        ExportedStatusList.Insert(iFileCount, "in progress");

						// Entries in inputListFin have the form "N:path", where N is the 1-based
						// file number. For the second file (idx 1), the entry "2:Inbox/Work" adds
						// "Inbox/Work".
						foreach (string path in inputListFin)
						{
							// Only the first colon splits an entry, so any later colons stay part
							// of the path. An entry with no colon leaves input empty, and
							// Int32.Parse("") then throws FormatException, which ends the run in
							// the outer catch.
							int index = path.IndexOf(":", StringComparison.CurrentCultureIgnoreCase);
							string input = "";
							if (index != -1)
							{
								input = path.Substring(0, index);
							}
							if (Int32.Parse(input) == (idx + 1))
							{
								listOfFolders.Add(path.Remove(0, (index + 1)));
							}
						}
						
						try
						{
							// If no entry exists at this index in TotXMLFilesInOLMCountList, the
							// failure is logged and the file is counted as one item. This keeps
							// the divisor below nonzero.
							iTotalMailCount = TotXMLFilesInOLMCountList[iFileCount];
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread38");
							iTotalMailCount = 1;
						}
						try
						{
							// The file's share of the bar is divided among its items; for example,
							// a share of 33 over 10 items gives 3 per item. If the division
							// throws, 1 is used instead.
							IntermediateProgressValue = ProgressValue / iTotalMailCount;
						}
						catch (Exception E)
						{
							string strException = String.Format("{0} exception caught", E);
							Log.WriteErrorLog(" " + strException + " in VC.Thread39");
							IntermediateProgressValue = 1;
						}
                        FileInfo info = new FileInfo(file);
                        string fileName = info.Name;
                        string fileExtenstion = info.Extension;
                        // The extension, including its dot, is cut off the file name, so
                        // "Archive.olm" gives folderName "Archive". The full name with the
                        // extension is still used for the shared-PST subfolder below.
                        string folderName = fileName.Remove(fileName.Length - fileExtenstion.Length, fileExtenstion.Length);


                        convStrDay = string.Empty;
                        convStrMonth = string.Empty;
                        convStrYear = string.Empty;
                        convStrHour = string.Empty;
                        convStrMin = string.Empty;
                        convStrSec = string.Empty;

                        convStrDay = convDate.Day.ToString();
                        if (convStrDay.Length == 1)
                            convStrDay = convStrDay.Insert(0, "0");
                        convStrMonth = convDate.Month.ToString();
                        if (convStrMonth.Length == 1)
                            convStrMonth = convStrMonth.Insert(0, "0");
                        convStrYear = convDate.Year.ToString();
                        convStrHour = convDate.Hour.ToString();
                        if (convStrHour.Length == 1)
                            convStrHour = convStrHour.Insert(0, "0");
                        convStrMin = convDate.Minute.ToString();
                        if (convStrMin.Length == 1)
                            convStrMin = convStrMin.Insert(0, "0");
                        convStrSec = convDate.Second.ToString();
                        if (convStrSec.Length == 1)
                            convStrSec = convStrSec.Insert(0, "0");

                        string fileNameDelete = convStrDay + "-" + convStrMonth + "-" + convStrYear + " " + convStrHour + ":" + convStrMin + ":" + convStrSec;

                        int num = 1;

                        // In per-file PST mode, each input gets its own store named after
                        // folderName. If that name is taken, _1, _2 and so on are appended until
                        // the name is free.
                        if (bOnePSTPerOLM)
                        {
                            strDestFile = strDestFilePath + "/" + folderName + ".pst";
                            while (File.Exists(strDestFile))
                            {
                                strDestFile = (strDestFilePath + "/" + folderName + "_" + num + ".pst");
                                num++;
                            }
                        }

                        // strDestFileG receives strDestFile for every file. Outside PST mode it
                        // holds whatever path was last set.
                        strDestFileG = strDestFile;

                        if (iExportType == (int)Constants.msgType.PST)
                        {
                            try
                            {
                                // The previous file's store is disposed before the next one is
                                // created, so only one store is open at a time. The last store is
                                // disposed after the loop.
                                if (bOnePSTPerOLM)
                                {
                                    if (PSObject != null)
                                    {
                                        PSObject.Dispose();
                                    }
                                    PSObject = PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
                                    folderToExtract = PSObject.RootFolder;
                                    PSObject.Store.ChangeDisplayName(folderName);
                                }
                                else
                                {
                                    // In the shared store, a subfolder named after the full input
                                    // file name is reused if GetSubFolder finds it and added
                                    // otherwise. Any exception skips to the next file through
                                    // continue, without advancing idx or iFileCount.
                                    FolderInfo sF = folderToExtract.GetSubFolder(fileName, true);
                                    if (sF == null)
                                        folderToExtract = folderToExtract.AddSubFolder(fileName);
                                    else
                                        folderToExtract = sF;
                                }
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread40");
                                continue;
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.IMAP)
                        {
                            // With bDefaultFolder set, the folder is created at the top level of
                            // the account under the file's name. Otherwise it is nested under the
                            // base folder created before the loop.
                            if (bDefaultFolder)
                            {
                                strDestFilePath = folderName;
                                string newDelemiter = string.Empty;
                                if (imapClient.Delimiter == ".")
                                {
                                    // With a "." delimiter, each period in the top-level name
                                    // first becomes "-", so in default mode "My.Mail" ends up as
                                    // "My-Mail".
                                    strDestFilePath = strDestFilePath.Replace(".", "-");
                                }
                                // The path is built with "/" between levels and then mapped to the
                                // server's delimiter. Occurrences of the delimiter inside names
                                // are first replaced ("_" for most punctuation, "." when the
                                // delimiter is "_"), then each "/" becomes the delimiter. Example
                                // with delimiter "." in nested mode: "MU/My.Mail" becomes
                                // "MU/My_Mail", then "MU.My_Mail".
                                if (imapClient.Delimiter != "/")
                                {
                                    if (imapClient.Delimiter == "`" || imapClient.Delimiter == "~" || imapClient.Delimiter == "!" || imapClient.Delimiter == "@" || imapClient.Delimiter == "#" || imapClient.Delimiter == "$" || imapClient.Delimiter == "%" || imapClient.Delimiter == "^" || imapClient.Delimiter == "&" || imapClient.Delimiter == "(" || imapClient.Delimiter == ")" || imapClient.Delimiter == "-")
                                    {
                                        newDelemiter = "_";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else if (imapClient.Delimiter == "_")
                                    {
                                        newDelemiter = ".";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else if (imapClient.Delimiter == "+" || imapClient.Delimiter == "=" || imapClient.Delimiter == "[" || imapClient.Delimiter == "{" || imapClient.Delimiter == "}" || imapClient.Delimiter == "]" || imapClient.Delimiter == "'" || imapClient.Delimiter == ";" || imapClient.Delimiter == "." || imapClient.Delimiter == ",")
                                    {
                                        newDelemiter = "_";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else
                                    {
                                        // For any other delimiter, newDelemiter is still empty, so
                                        // occurrences of the delimiter are simply removed before
                                        // the "/" mapping.
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                }
                                // If the folder still does not exist after creation, the name is
                                // tried under "[IMAP]/". The unprefixed name is kept so that, if
                                // that attempt returns 1, the last try uses "INBOX." plus the
                                // original name rather than the "[IMAP]/" form.
                                string strDestFilePathForTemp = strDestFilePath;
                                CreateIMAPFolder(ref strDestFilePath, imapClient);
                                if (!imapClient.ExistFolder(strDestFilePath))
                                {
                                    strDestFilePath = "[IMAP]/" + strDestFilePath;
                                    if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
                                    {
                                        strDestFilePath = "INBOX." + strDestFilePathForTemp;
                                        CreateIMAPFolder(ref strDestFilePath, imapClient);
                                    }
                                }
                            }
                            else
                            {
                                strDestFilePath = strDestFilePath + "/" + folderName;
                                string newDelemiter = string.Empty;
                                if (imapClient.Delimiter != "/")
                                {
                                    if (imapClient.Delimiter == "`" || imapClient.Delimiter == "~" || imapClient.Delimiter == "!" || imapClient.Delimiter == "@" || imapClient.Delimiter == "#" || imapClient.Delimiter == "$" || imapClient.Delimiter == "%" || imapClient.Delimiter == "^" || imapClient.Delimiter == "&" || imapClient.Delimiter == "(" || imapClient.Delimiter == ")" || imapClient.Delimiter == "-")
                                    {
                                        newDelemiter = "_";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else if (imapClient.Delimiter == "_")
                                    {
                                        newDelemiter = ".";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else if (imapClient.Delimiter == "+" || imapClient.Delimiter == "=" || imapClient.Delimiter == "[" || imapClient.Delimiter == "{" || imapClient.Delimiter == "}" || imapClient.Delimiter == "]" || imapClient.Delimiter == "'" || imapClient.Delimiter == ";" || imapClient.Delimiter == "." || imapClient.Delimiter == ",")
                                    {
                                        newDelemiter = "_";
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                    else
                                    {
                                        strDestFilePath = strDestFilePath.Replace(imapClient.Delimiter, newDelemiter);
                                        strDestFilePath = strDestFilePath.Replace("/", imapClient.Delimiter);
                                    }
                                }
                            }
                            // In both modes the path, possibly rewritten, is created once more
                            // here, with a retry under "INBOX." on a return of 1. Errors are only
                            // logged.
                            try
                            {
                                if (CreateIMAPFolder(ref strDestFilePath, imapClient) == 1)
                                {
                                    strDestFilePath = "INBOX." + strDestFilePath;
                                    CreateIMAPFolder(ref strDestFilePath, imapClient);
                                }
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread41");
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.GSUITE)
                        {
                            // GSUITE and YANDEX use the file's name alone in default mode and
                            // base/name otherwise, with "/" as separator and no delimiter mapping.
                            // OUTLOOK and OFFICE365 always nest under the base folder.
                            if (bDefaultFolder)
                            {
                                strDestFilePath = folderName;
                            }
                            else
                            {
                                strDestFilePath = strDestFilePath + "/" + folderName;
                            }
                            try
                            {
                                CreateIMAPFolder(ref strDestFilePath, imapClient);
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread42");
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.OUTLOOK)
                        {
                            strDestFilePath = strDestFilePath + "/" + folderName;
                            try
                            {
                                CreateIMAPFolder(ref strDestFilePath, imapClient);
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread43");
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.YANDEX)
                        {
                            if (bDefaultFolder)
                            {
                                strDestFilePath = folderName;
                            }
                            else
                            {
                                strDestFilePath = strDestFilePath + "/" + folderName;
                            }
                            try
                            {
                                CreateIMAPFolder(ref strDestFilePath, imapClient);
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread44");
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.OFFICE365)
                        {
                            strDestFilePath = strDestFilePath + "/" + folderName;
                            try
                            {
                                CreateIMAPFolder(ref strDestFilePath, imapClient);
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread45");
                            }
                        }
                        else if (iExportType == (int)Constants.MailServerType.THUNDERBIRD)
                        {
                            // Each input file gets an empty file named folderName plus a
                            // folderName.sbd directory inside the current destination.
                            string DirPath = "";
                            DirPath = strDestFilePath + "/" + folderName + ".sbd";
                            try
                            {
                                System.IO.Directory.CreateDirectory(DirPath);
                            }
                            catch (Exception e)
                            {
                                string strException = String.Format("{0} exception caught", e);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread46");
                            }
                           
                            if (System.IO.Directory.Exists(DirPath))
                            {
                                try
                                {
                                    string thunderBirdMBOXPath = strDestFilePath + "/" + folderName;
                                    try
                                    {
                                        // strDestFilePath moves into the .sbd directory only after
                                        // the empty file is created. If creation throws, it stays
                                        // at the parent directory and MboxErrorAlert is queued.
                                        System.IO.File.Create(thunderBirdMBOXPath).Dispose();
                                        strDestFilePath = DirPath;
                                    }
                                    catch (Exception e)
                                    {
                                        string strException = String.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + strException + " in VC.Thread47");
										BeginInvokeOnMainThread(() =>
										{
											MboxErrorAlert();
										});
									}
                                }
                                catch (Exception e)
                                {
                                    string strException = String.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + strException + " in VC.Thread48");
                                }
                            }
                        }
						else
						{
							// Every other export type gets a new directory per input file:
							// folderName, or folderName_1, folderName_2 and so on when taken. An
							// existing directory is never reused.
							string DirPath = "";
							try
                            {
								DirPath = strDestFilePath + "/" + folderName;

								num = 1;
								string tempDest = DirPath;
								while (Directory.Exists(DirPath))
                                {
                                    DirPath = tempDest + "_" + num.ToString();
                                    num++;
                                }

                                System.IO.Directory.CreateDirectory(DirPath);
                                strDestFilePath = DirPath;
                            }
                            catch (Exception e)
                            {
                                // A failure to create the directory queues a warning that shows
                                // the path, then rethrows. This ends the whole run through the
                                // outer catch instead of moving on to the next file.
                                string strException = String.Format("{0} exception caught", e);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread49");
								try
								{
									BeginInvokeOnMainThread(() =>
									{
										new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Computer), MessageText = "Error", InformativeText = "Unable to create folder - " + DirPath }.RunModal();
									});
								}
								catch (Exception e1)
								{
									string strException1 = String.Format("{0} exception caught", e1);
									Log.WriteErrorLog(" " + strException1 + " in VC.Thread50");
								}
								throw;
							}
						}
						// When FindFileInSkipList returns false, the file is not read. The current
						// iTotalMailCount and iExportedMailCount, plus zeros for the other counts,
						// are inserted at iFileCount. The "in progress" status set above is left
						// unchanged.
						if (FindFileInSkipList(file) == false)
						{
							TotFilesCountList.Insert(iFileCount, iTotalMailCount);
							TotExportedCountList.Insert(iFileCount, iExportedMailCount);
							TotEmailCountList.Insert(iFileCount, 0);
							TotContactCountList.Insert(iFileCount, 0);
							TotCalendarCountList.Insert(iFileCount, 0);
							TotOtherCountList.Insert(iFileCount, 0);
							// Both counters advance for an unread file too, so idx keeps matching
							// the inputListFin numbers and the next file's slots follow this one.
							idx++;
							iFileCount++;
							// In per-file PST mode, the store created for this unread file is
							// deleted from disk. A failed delete is only logged.
							if (iExportType == (int)Constants.msgType.PST && bOnePSTPerOLM)
							{
								try
								{
									if (File.Exists(strDestFile))
									{
										File.Delete(strDestFile);
									}
								}
								catch (Exception e)
								{
									string strException = String.Format("{0} exception caught", e);
									Log.WriteErrorLog(" " + strException + " in VC.Thread51");
								}
							}
						}
						else
						{
                            Log.WriteLog("OLM File Path: " + file);
							Log.WriteLog("\n");
                            try
                            {
                                // ReadFolderStructure receives this file's folder selection and
                                // may replace the PST folder, the store and the writer through the
                                // ref arguments. An exception from it is logged, and the status
                                // bookkeeping below still runs.
                                ReadFolderStructure(iExportType, ref folderToExtract, ref PSObject, strDestFilePath, file, "", listOfFolders, ref mboxWriterMain);
                            }
                            catch (Exception E)
                            {
                                string strException = String.Format("{0} exception caught", E);
                                Log.WriteErrorLog(" " + strException + " in VC.Thread52");
                            }
							idx++;
							// If StopFlag was set while the file was being read, the file is
							// marked "aborted", and the loop ends at the next check.
							if (StopFlag == true)
								ExportedStatusList[iFileCount] = "aborted";
							else
								ExportedStatusList[iFileCount] = "Complete";
							// If TotEmailCountList has fewer than iFileCount + 1 entries, this
							// file has no slot yet. Zero entries are then inserted into every
							// count list, and the status is set to "Failed", overriding "Complete"
							// or "aborted".
							if (TotEmailCountList.Count < (iFileCount + 1))
							{
								TotFilesCountList.Insert(iFileCount, 0);
								TotExportedCountList.Insert(iFileCount, 0);
								TotEmailCountList.Insert(iFileCount, 0);
								TotContactCountList.Insert(iFileCount, 0);
								TotCalendarCountList.Insert(iFileCount, 0);
								TotOtherCountList.Insert(iFileCount, 0);
								ExportedStatusList[iFileCount] = "Failed";
							}
							// The status table and progress bar refreshes are queued on the main
							// thread before iFileCount advances for the next file.
							BeginInvokeOnMainThread(() =>
							{
								UpdateExportStatus();
							});
							BeginInvokeOnMainThread(() =>
							{
								UpdateProgressBar();
							});
							iFileCount++;
							// For GSUITE, YANDEX and IMAP in default mode, only the account
							// address is logged. OUTLOOK and OFFICE365 fall through to the plain
							// path log.
							if (iExportType == (int)Constants.MailServerType.GSUITE || iExportType == (int)Constants.MailServerType.YANDEX || iExportType == (int)Constants.MailServerType.IMAP)
							{
								if (bDefaultFolder)
								{
									Log.WriteLog("Destination Path :" + IMAPEmail);
								}
								else
								{
									Log.WriteLog("Destination Path :" + IMAPEmail + "/" + strDestFilePath);
								}
							}
							else
							{
								Log.WriteLog("Destination Path :" + strDestFilePath);
							}

							Log.WriteLog("\n");
							// A separator line is written between files but not after the last
							// one, because iFileCount reaches nCount there.
							if (iFileCount < nCount)
							{
								Log.WriteLog("----------------------------------------------");
							}
						}
					}

					// Whichever store is still open, shared or the final per-file one, is disposed
					// once after the loop.
					if (PSObject != null)
					{
						PSObject.Dispose();
					}
					// Completion is queued before the final log lines are written, so the UI can
					// report completion before they appear.
					BeginInvokeOnMainThread(() =>
					{
						OnExportComplete();
					});

					if (StopFlag == true)
					{
						Log.WriteLog("Conversion aborted.");
					}
					else
					{
						Log.WriteLog("Conversion completed successfully");
					}
					Log.WriteLog("----------------------------------------------");

					// This code is to clear the temp folder
					string strTempFolder = System.IO.Path.GetTempPath();
					// A trailing "/" is added to GetTempPath's result when it is missing, so that
					// appending the folder name forms a child path.
					if (strTempFolder.Substring(strTempFolder.Length - 1, 1) != "/")
					{
						strTempFolder += "/";
					}
					try
					{
						strTempFolder += "PDS_WizardTemp";

						if (Directory.Exists(strTempFolder))
						{
							// Every file under the temp folder is deleted, including files in
							// subfolders, but the directories themselves remain. A failure stops
							// the cleanup at that point and is only logged.
							foreach (string file in Directory.EnumerateFiles(strTempFolder, "*.*", SearchOption.AllDirectories))
							{
								System.IO.File.Delete(file);
							}
						}
					}
					catch (Exception E)
					{
						string strException = String.Format("{0} exception caught", E);
						Log.WriteErrorLog(" " + strException + " in VC.Thread55");
					}
				}
				catch (Exception E)
				{
					// Errors that escape the export body reach here. The error variant of the
					// completion callback is queued, then the exception is logged.
					BeginInvokeOnMainThread(() =>
					{
						OnExportCompleteInCaseOfError();
					});
					string strException = String.Format("{0} exception caught", E);
					Log.WriteErrorLog(" " + strException + " in VC.Thread56");
				}
			}
			catch(Exception E)
			{
				// This handler is reached only by failures outside the inner try, such as in
				// GetExportTypeString or ThreadInitializaion. It hides the progress bar and queues
				// the normal completion callback.
				BeginInvokeOnMainThread(() =>
				{
					HideFirstProgressBar();
				});
				BeginInvokeOnMainThread(() =>
				{
					OnExportComplete();
				});
				string strException = String.Format("{0} exception caught", E);
				Log.WriteErrorLog(" " + strException + " in VC.Thread57");
			}
		}
    }
}
