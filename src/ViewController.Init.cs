/*
 * Sets up the macOS export view controller and supplies the helpers its tabs use to scan OLM
 * archives and filter items by date. ViewDidLoad builds the root of the folder tree and then calls
 * initFunc, which puts controls, shared counters and paths into their starting state.
 * OlmFolderExtraction walks a zip-format OLM on a worker thread and posts progress to the main
 * thread. bkThreadTab1Next_DoWork runs the tab-2 fill step in the background and reports its
 * result through alerts and button state. The date checks read the shared nsDate1 and nsDate2
 * fields, and PSTSplitSizeCalculation turns the iPSTSizeVal index into a byte limit.
 */
using AppKit;
using Foundation;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Email.Mapi;
using System.Xml.Schema;
using Aspose.Email;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;

using CoreGraphics;
using System;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Each group of settings sits in its own try block. An exception in one group is logged
		/// with its own VC.IFnn tag, and the groups after it still run. Because of this, a single
		/// failing control cannot leave the rest of the view uninitialised.
		/// </summary>
		public void initFunc()
		{
			try
			{
				// Create product folder
				try
				{

					// Makes sure Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR exists. CreateDirectory
					// also creates any missing parent folders, so one call is enough.
					string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					folderPath = folderPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR;
					if (!Directory.Exists(folderPath))
					{
						Directory.CreateDirectory(folderPath);
					}

				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF01 func");
				}

				try
				{
					// The date range starts unticked, so all six start/end pickers start disabled
					// to match.
					DateRange.State = NSCellStateValue.Off;

					SMonth.Enabled = false;
					EMonth.Enabled = false;
					SDate.Enabled = false;
					EDate.Enabled = false;
					SYear.Enabled = false;
					EYear.Enabled = false;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF02 func");
				}


				try
				{
					// IMAP account fields start hidden and the stored credentials and host start
					// empty. Only the port field gets a pre-filled value.
					Tab3Box2THelp.Hidden = true;
					Tab3Box2THelp.ToolTip = Constants.TAB3_TB_HELP_TEXT;
					TBInstallFlag = 0;
					SkipFile = false;
					imapClient = null;
					Tab3Box4.Hidden = true;
					Tab3Box4Text.Hidden = true;

					Tab3Box4EditEmail.Hidden = true;
					Tab3Box4EditPassword.Hidden = true;

					Tab3Box4TeaxPass.Hidden = true;
					Tab3Box4TextEmail.Hidden = true;
					Tab3Box4EditPort.StringValue = "993";

					ComboExportType.Hidden = true;

					IMAPEmail = "";
					IMAPPass = "";
					IMAPHost = "";
					IMAPPort = "";

				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF03");
				}

				try
				{

					// Back is both disabled and hidden at start. Of the two Tab3Box4 check boxes,
					// the P one starts On and the A one starts Off.
					BackButton.Enabled = false;
					BackButton.Hidden = true;
					Tab3Box4ACheck.State = NSCellStateValue.Off;
					Tab3Box4PCheck.State = NSCellStateValue.On;

					Tab3Box4ACheck.Hidden = true;
					Tab3Box4PCheck.Hidden = true;

					Tab3DefaultFolder.Hidden = true;
					Tab3DefaultFolder.State = NSCellStateValue.Off;
					IMAPDestPath = "";
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF04");
				}


				try
				{
					// Choose date string
					bDateFlag = false;
					// The date labels are greyed out together with bDateFlag being false, so they
					// look inactive until a date range is chosen.
					Tab3Box3Text.TextColor = NSColor.LightGray;
					SDLabel.TextColor = NSColor.LightGray;
					EDateLabel.TextColor = NSColor.LightGray;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF05");
				}

				try
				{

					StopButton.Hidden = true;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF06");
				}




				try
				{
					// Builds new table data sources for tab 1 here and for tab 4 further down. Any
					// rows from a previous source are replaced.
					Tab1DataSourceObj = new Tab1TableDataSource();
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF07");
				}

				try
				{
					// Shows the first tab.
					NSTabViewItem item1 = TabView.Item(0);
					TabView.Select(item1);
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF08");
				}

				try
				{
					ComboExportType.Hidden = true;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF09");
				}

				try
				{
					PopupExportType.SelectItem(0);
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF11");
				}

				try
				{
					// Clears the naming popup and then adds ten fixed titles. Index 0 is selected
					// to match SelectedNamingCon = 0, which is set further down. The popup stays
					// disabled until other code enables it.
					PopupNameCon.RemoveAllItems();
					PopupNameCon.AddItem("Subject + Date (dd-mm-yyyy)");
					PopupNameCon.AddItem("From + Subject + Date (yyyy-mm-dd)");
					PopupNameCon.AddItem("From + Subject + Date (dd-mm-yyyy)");
					PopupNameCon.AddItem("Date (dd-mm-yyyy) + From + Subject");
					PopupNameCon.AddItem("Date (yyyy-mm-dd hh:mm:ss) + From + Subject");
					PopupNameCon.AddItem("Date (yyyy-mm-dd-hhmm)");
					PopupNameCon.AddItem("From + Date(yyyy-mm-dd-hhmm)");
					PopupNameCon.AddItem("Date (mm-dd-yyyy) + Subject + From");
					PopupNameCon.AddItem("Date(yyyy-mm-dd) + From + Subject");
					PopupNameCon.AddItem("Auto Increment");
					PopupNameCon.SelectItem(0);
					PopupNameCon.Enabled = false;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF12");
				}
				try
				{

					// The CheckPST1 option starts enabled and ticked. This goes with bOnePSTPerOLM
					// = true below.
					CheckPST1.Enabled = true;
					CheckPST1.State = NSCellStateValue.On;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF13");
				}





				try
				{
					Tab4DataSourceObj = new Tab4TableDataSource();
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF14");
				}

				try
				{
					// Clears the stop flag, the progress values and the export choices, so a fresh
					// run starts from zero. bSplitPST starts false and the first export type index
					// is used.
					StopFlag = false;

					FirstProgressBar.Hidden = true;
					Tab2WaitCursor.Hidden = true;

					ProgressValue = 0;
					Progress = 0;
					iFileCount = 0;
					iExportType = 0;
					SelectedNamingCon = 0;
					bOnePSTPerOLM = true;
					bSplitPST = false;
					iFileCountForDispaly = 0;
					IntermediateProgressValue = 0;
					IntermediateProgressValue2 = 0;
					IntermediateProgress = 0;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF15");
				}

				try
				{
					// The default destination is the Desktop. It is shown in DestPathField and
					// also kept in strDestFilePathTab3.
					DestPathField.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF16");
				}
				// These three resets sit outside any inner try block. An exception here skips
				// every later group and goes to the outer catch.
				strExpString = " ";
				Tab2StopFlag = 0;
				Tab2StatusUpdateStr = "";
				try
				{
					// strTempFolderLen holds the length of this path. OlmFolderExtraction later
					// overwrites it with the length of its own temp path.
					strTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					strTempFolderLen = strTempFolder.Length;
				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF17");
				}
				try
				{

					// Resets the OLM totals that OlmFolderExtraction only increments, and clears
					// the tab-4 status strings. singleVCFFlag starts true while singleICSFlag
					// starts false.
					iTotXMLFilesInOLM = 0;
					iTotFoldersCountInOLM = 0;
					iCurFoldersCountInOLM = 0;
					Tab4StatusText.StringValue = "";
					Tab4StatusText2.StringValue = "";
					Tab4StatusText3.StringValue = "";
					Tab4ContactStatusUpdateStr = "";
					Tab4FileStatusUpdateStr = "";
					Tab4FolderStatusUpdateStr = "";
					Tab3SingleVCF.Hidden = true;
					Tab3SingleICS.Hidden = true;
					singleVCFFlag = true;

					Tab4CalendarStatusUpdateStr = "";
					Tab4EmailStatusUpdateStr = "";
					Tab4FolderCountStatusUpdateStr = "";
					Tab4FilesCountStatusUpdateStr = "";

					iTotContactsInOLM = 0;
					iTotCalendarInOLM = 0;
					iTotMailInOLM = 0;

					Tab4CurXMLFileContactUpdateStr = "";
					strDestFilePathForDisplay = "";

					downFlag = false;
					singleICSFlag = false;

				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.IF18");
				}

			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.initFunc2 func");
			}

		}

		public override void ViewDidLoad()
		{
			try
			{
				// The root node is created before initFunc runs. Its parent is null, which marks
				// the top of the tree, and its state starts as CHECKED.
				nodeTree = new Node("Root", "Root", 101, 0, 0, 0);
				nodeTree.Parent = null;
				nodeTree.State = (int)ChekedState.CHECKED;

				// The base ViewDidLoad runs before initFunc, so the outlets are ready when
				// initFunc sets them.
				base.ViewDidLoad();
				initFunc();


			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.ViewDidLoad func");
			}

		}

		public void SetWindowTitle(string strTitle)
		{
			try
			{
				// View.Window is null while the view is not in a window. The resulting exception
				// is caught and logged, and the title stays unchanged.
				View.Window.Title = strTitle;

			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.SetWindowTitle func");
			}
		}


		public void GetTab3Date(ref DateTime SD, ref DateTime ED)
		{
			try
			{

				// Both outputs start at the zero-tick DateTime. If parsing the start fields
				// throws, neither output is changed after this point. If parsing the end fields
				// throws, SD keeps its parsed value and ED stays at zero.
				SD = DateTime.FromBinary(0);
				ED = DateTime.FromBinary(0);
				// starting date
				int iYear = int.Parse(SYear.SelectedItem.Title);
				// An unknown month title leaves the month at 1 (January) rather than failing.
				int iMonth = 1;
				switch (SMonth.SelectedItem.Title)
				{
					case "Jan":
						iMonth = 1;
						break;
					case "Feb":
						iMonth = 2;
						break;
					case "Mar":
						iMonth = 3;
						break;
					case "Apr":
						iMonth = 4;
						break;
					case "May":
						iMonth = 5;
						break;
					case "Jun":
						iMonth = 6;
						break;
					case "Jul":
						iMonth = 7;
						break;
					case "Aug":
						iMonth = 8;
						break;
					case "Sep":
						iMonth = 9;
						break;
					case "Oct":
						iMonth = 10;
						break;
					case "Nov":
						iMonth = 11;
						break;
					case "Dec":
						iMonth = 12;
						break;
				}

				int iDate = int.Parse(SDate.SelectedItem.Title);

				// The DateTime constructor throws if the day does not exist in that month, for
				// example day 31 with "Feb". The exception is logged and the method returns early.
				SD = new DateTime(iYear, iMonth, iDate);

				// ending date
				iYear = int.Parse(EYear.SelectedItem.Title);
				iMonth = 1;
				switch (EMonth.SelectedItem.Title)
				{
					case "Jan":
						iMonth = 1;
						break;
					case "Feb":
						iMonth = 2;
						break;
					case "Mar":
						iMonth = 3;
						break;
					case "Apr":
						iMonth = 4;
						break;
					case "May":
						iMonth = 5;
						break;
					case "Jun":
						iMonth = 6;
						break;
					case "Jul":
						iMonth = 7;
						break;
					case "Aug":
						iMonth = 8;
						break;
					case "Sep":
						iMonth = 9;
						break;
					case "Oct":
						iMonth = 10;
						break;
					case "Nov":
						iMonth = 11;
						break;
					case "Dec":
						iMonth = 12;
						break;
				}

				iDate = int.Parse(EDate.SelectedItem.Title);

				// The end date is built the same way as the start date, at midnight of the chosen
				// day. Range checks compare whole days against this value.
				ED = new DateTime(iYear, iMonth, iDate);


			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in GT3D01");
			}

		}
		public String FindThunderbirdPath()
		{
			// TBInstallFlag is set to 1 until a profile folder is found. On any failure the result
			// stays "Not Found", and callers can test for that string.
			String thunderbirdLocalFolderPath = "Not Found";
			TBInstallFlag = 1;
			try
			{

				string basepath;
				string ffQuery = String.Empty;

				string thunderbirdPath = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

				// Both paths start from the user profile. basepath is the Profiles folder, and the
				// ini file is its sibling.
				basepath = thunderbirdPath + "/Library/Thunderbird/Profiles";

				try
				{
					thunderbirdPath += "/Library/Thunderbird/profiles.ini";

					using (StreamReader profileDataReader = new StreamReader(thunderbirdPath))
					{
						// The first line of profiles.ini is skipped. The second line has its
						// "Default=Profiles/" prefix removed to leave the folder name. Any read
						// error is swallowed, so ffQuery can stay empty.
						profileDataReader.ReadLine();
						ffQuery = profileDataReader.ReadLine();
						ffQuery = ffQuery.Replace("Default=Profiles/", "");
					}

				}
				catch { }


				DirectoryInfo di = new DirectoryInfo(basepath);

				string strSelectedFolder = string.Empty;
				// The folder named in profiles.ini is used only if it exists and the name is not
				// empty.
				if (Directory.Exists(basepath + "/" + ffQuery) && ffQuery.Length > 0)
				{
					strSelectedFolder = basepath + "/" + ffQuery;
				}
				else
				{
					// Otherwise the first subfolder in enumeration order whose name ends in
					// ".default" is used. If basepath does not exist, enumerating it throws and
					// the result is "Not Found".
					foreach (DirectoryInfo d in di.EnumerateDirectories())
					{
						if (d.Name.EndsWith(".default"))
						{
							strSelectedFolder = d.FullName;
							break;
						}
					}
				}

				// A folder was found, so the flag is cleared and "/Mail/Local Folders" is added to
				// the path.
				if (strSelectedFolder.Length > 0)
				{
					TBInstallFlag = 0;
					strSelectedFolder +="/Mail/Local Folders";
					thunderbirdLocalFolderPath = strSelectedFolder;
				}
				return thunderbirdLocalFolderPath ;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.FTBP01");
				return thunderbirdLocalFolderPath ;
			}
		}
		public override NSObject RepresentedObject
		{
			get
			{
				return base.RepresentedObject;
			}
			set
			{
				base.RepresentedObject = value;
				// Update the view, if already loaded.
			}
		}
		public bool FindFileInInputList(string fileName)
		{
			try
			{
				bool retVal=true;
				// Returns true only when the list is not empty and has a match. Any exception, for
				// example from a null list, is logged and gives false.
				if(inputList.Count ==0){
					retVal = false;
				}
				// This is a substring match, so "a.olm" matches an entry such as "/x/data.olm".
				// The two Fin/Skip lookups below need exact equality instead.
				if( inputList.Find(x => x.Contains(fileName)) == null){
					retVal = false;
				}
				return retVal;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.FindFileInInputList func");
				return false;
			}
		}

		public bool FindIndexInSkipFileIndexList(int index)
		{
			try
			{

				bool retVal=true;
				// Returns true only if the index is in SkipFileIndexList. An empty list gives
				// false.
				if(SkipFileIndexList.Count ==0){
					retVal = false;
				}
				if( !SkipFileIndexList.Contains(index)){
					retVal = false;
				}
				return retVal;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.FindFileInInputListFin func");
				return false;
			}

		}
		public bool FindFileInSkipList(string fileName)
		{
			try
			{

				bool retVal=true;
				if(SkipFileNameList.Count ==0){
					retVal = false;
				}
				// Exact string match against the skip list.
				if( SkipFileNameList.Find(x => x==fileName) == null){
					retVal = false;
				}
				return retVal;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.FindFileInInputListFin func");
				return false;
			}

		}
		public bool FindFileInInputListFin(string fileName)
		{
			try
			{

				bool retVal=true;
				if(inputListFin.Count ==0){
					retVal = false;
				}
				// Exact string match against inputListFin.
				if( inputListFin.Find(x => x==fileName) == null){
					retVal = false;
				}
				return retVal;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.FindFileInInputListFin func");
				return false;
			}
		}
		public string OlmFolderExtraction(string strFilePath)
		{
			string tempFolderPath = "";
			try
			{
				// Despite its name, this method only recreates the archive's folder tree and
				// counts its entries; file contents are not written. The zip stream is disposed
				// when the method exits, including after a stop.
				string strFileName = System.IO.Path.GetFileName(strFilePath);
				using ZipInputStream s = new ZipInputStream(File.OpenRead(strFilePath));

				ZipEntry theEntry = s.GetNextEntry();

				// The path is built as <temp>/PRODUCTROOTDIR/<olm file name>. A "/" is added only
				// when GetTempPath does not already end with one. The resulting length is stored
				// in the shared strTempFolderLen.
				string folderPath = System.IO.Path.GetTempPath();
				if (folderPath.Substring(folderPath.Length - 1, 1) != "/")
				{
					folderPath += "/";
				}
				folderPath += Constants.PRODUCTROOTDIR + "/";
				folderPath += strFileName;
				//foldrPath contains the entire path of the temp OLM file
				strTempFolderLen = folderPath.Length;

				try
				{

					// Only top-level files in the folder are deleted. Subfolders left by an
					// earlier run stay in place.
					if (!Directory.Exists(folderPath))
					{
						Directory.CreateDirectory(folderPath);
					}
					//if yes delete everything
					foreach (string file in Directory.EnumerateFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly))
					{
						File.Delete(file);
					}

				}
				catch (Exception exOuter)
				{
					string strTemp = String.Format("{0} exception caught", exOuter);
					Log.WriteErrorLog(" " + strTemp + " in VC.OlmFolderExtraction01");
				}
				//Extracting and creating the folders in the temp folder path
				string pathStr = folderPath;
				tempFolderPath = folderPath;
				// There is one pass per zip entry. The loop ends at the last entry or at a stop
				// request.
				while (theEntry != null)
				{
					// The status string is set before the update is posted to the main thread,
					// because AppKit controls must be changed there.
					Tab2StatusUpdateStr = pathStr;
					// doing in main thread because file static data is failing
					BeginInvokeOnMainThread(new Action(() => { Tab2ScanInProgressStatusUpdate(); }));
					// When Tab2StopFlag is 1, the method returns "stop" instead of a path, and
					// callers can test for that value.
					if (Tab2StopFlag == 1)
					{
						tempFolderPath = "stop";
						break;
					}
					folderPath = tempFolderPath;
					pathStr = tempFolderPath;

					string bufferName = theEntry.Name;
					// Directory entries are recreated unless their name contains the attachments
					// marker. Such marked directories also fail the else-if test below, so they
					// are not counted anywhere.
					if (theEntry.IsDirectory && (bufferName.IndexOf("com.microsoft.__Attachments",
						 0, StringComparison.CurrentCultureIgnoreCase) == -1))
					{
						pathStr += "/";
						pathStr += bufferName;

						try
						{
							// The folder is created only if its resolved full path stays under the
							// extraction folder. For example, "Inbox/" becomes <base>/Inbox and is
							// created, while "../x/" resolves outside the base and is logged and
							// skipped.
							string baseFullPath = System.IO.Path.GetFullPath(tempFolderPath).TrimEnd('/') + "/";
							string dirFullPath = System.IO.Path.GetFullPath(pathStr);
							if (dirFullPath.StartsWith(baseFullPath, StringComparison.Ordinal))
							{
								Directory.CreateDirectory(dirFullPath);
							}
							else
							{
								Log.WriteErrorLog(" Skipped folder entry outside extraction folder: " + bufferName + " in VC.OlmFolderExtraction1");
							}

						}
						catch (Exception exOuter)
						{
							string strTemp = String.Format("{0} exception caught", exOuter);
							Log.WriteErrorLog(" " + strTemp + " in VC.OlmFolderExtraction1");
						}
						iTotFoldersCountInOLM++;
					}
					else if ((bufferName.IndexOf("Categories.xml",
						0, StringComparison.CurrentCultureIgnoreCase) == -1)
						&& (bufferName.IndexOf("com.microsoft.__Attachments",
							0, StringComparison.CurrentCultureIgnoreCase) == -1))
					{
						// This counts non-directory entries, except Categories.xml and anything
						// under the attachments marker.
						iTotXMLFilesInOLM++;
					}
					theEntry = s.GetNextEntry();
				}
				// On success this returns the extraction folder. On an early exception it returns
				// "", or the folder path if that had already been set.
				return tempFolderPath;


			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.OlmFolderExtraction2");
				return tempFolderPath;
			}
		}
		public void ShowAlert()
		{
			var alert = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Critical,
				Icon = NSImage.ImageNamed(NSImageName.StopProgressFreestandingTemplate),
				MessageText = "Ctitical error in initializing page 2 data."
			};
			// RunModal blocks until the user dismisses the alert. It is only reached through
			// BeginInvokeOnMainThread, so it runs on the main thread.
			alert.RunModal();
		}
		public void ShowAlertNoValidInput()
		{
			var alert = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Critical,
				Icon = NSImage.ImageNamed(NSImageName.StopProgressFreestandingTemplate),
				MessageText = "No valid olm file found."
			};
			alert.RunModal();
		}

		private void bkThreadTab1Next_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{

				// This is the worker-thread body. FillDataforTab2 returns 1 for an error, 2 when
				// no valid OLM was found, and any other value for success. All UI changes are
				// queued to the main thread.
				int retVal = FillDataforTab2();
				if (retVal == 1)
				{
					// some errors
					BeginInvokeOnMainThread(new Action(() => { ShowAlert(); }));
					BeginInvokeOnMainThread(new Action(() => { Tab2StopBusyCursor(); }));
					BeginInvokeOnMainThread(new Action(() => { Tab2UIStatusUpdatePostOLMScan(); }));

				}
				else if (retVal == 2)
				{
					BeginInvokeOnMainThread(new Action(() => { ShowAlertNoValidInput(); }));
					BeginInvokeOnMainThread(new Action(() => { Tab2StopBusyCursor(); }));
					BeginInvokeOnMainThread(new Action(() => { Tab2UIStatusUpdatePostOLMScan(); }));
				}
				else
				{
					// Only the success path enables Next. Every path, including the catch, stops
					// the busy cursor and runs the post-scan status update.
					BeginInvokeOnMainThread(new Action(() => { Tab2StopBusyCursor(); }));
					BeginInvokeOnMainThread(new Action(() => { EnableNextButton(); }));
					BeginInvokeOnMainThread(new Action(() => { Tab2UIStatusUpdatePostOLMScan(); }));
				}
			}
			catch (Exception exOuter)
			{
				BeginInvokeOnMainThread(new Action(() => { Tab2StopBusyCursor(); }));
				BeginInvokeOnMainThread(new Action(() => { Tab2UIStatusUpdatePostOLMScan(); }));
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.bkThreadTab1Next_DoWork func");
			}
		}

		public void EnableNextButton()
		{
			try
			{

				NextButton.Enabled = true;
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.EnableNextButton func");
			}
		}

		//Checking date range for mail client
		public bool CheckMessageSave(DateTime dtTimeMailMessage)
		{
			try
			{
				// Only calendar days are compared, so the time of day is ignored. The range
				// includes nsDate1's day and excludes nsDate2's day. For example, with a range
				// from day 10 to day 20, a message on day 20 returns false.
				var startDt = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day);
				var dateToCheck = new DateTime(dtTimeMailMessage.Year, dtTimeMailMessage.Month, dtTimeMailMessage.Day);
				if (DateTime.Compare(dateToCheck, startDt) >= 0)
				{
					var endDt = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day);
					if (DateTime.Compare(dateToCheck, endDt) < 0)
					{
						return true;
					}

				}
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.CMS01");
			}

			return false;
		}

		public bool CheckICSMessageSave(DateTime start, DateTime to)
		{
			int totalChkCount = 0;
			int dateMatchCount = 0;
			// start
			try
			{
				totalChkCount++;
				// The event's start day is checked first with the same half-open range, and a
				// match returns true straight away.
				var startDt = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day);
				var dateCmpStart = new DateTime(start.Year, start.Month, start.Day);
				if (DateTime.Compare(dateCmpStart, startDt) >= 0)
				{
					var endDt = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day);
					if (DateTime.Compare(dateCmpStart, endDt) < 0)
					{
						dateMatchCount++;
						return true;
					}
				}
			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.CMS01");
			}
			// end
			try
			{
				totalChkCount++;
				// If the start day did not match, the end day is checked against the same range.
				var startDt = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day);
				var dateCmpEnd = new DateTime(to.Year, to.Month, to.Day);
				if (DateTime.Compare(dateCmpEnd, startDt) >= 0)
				{
					var endDt = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day);
					if (DateTime.Compare(dateCmpEnd, endDt) < 0)
					{
						dateMatchCount++;
						return true;
					}
				}

			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.CICSMS02");
			}
			if (totalChkCount == 0)
			{
				return true;
			}
			if (dateMatchCount > 0 && totalChkCount == dateMatchCount)
			{
				return true;
			}

			// Reached when neither the start day nor the end day falls in the range.
			return false;
		}



		public void PSTSplitSizeCalculation()
		{
			try
			{
				// Maps the size index 0–14 to a fixed byte limit, and the values rise with the
				// index. From case 2 on the values exceed int.MaxValue, so lPSTFileSplitSize must
				// be 64-bit. An index outside 0–14 leaves the previous value unchanged.
				switch (iPSTSizeVal)
				{
					case 0:
						lPSTFileSplitSize = 524288000;
						break;
					case 1:
						lPSTFileSplitSize = 1073741824;
						break;
					case 2:
						lPSTFileSplitSize = 2147483648;
						break;
					case 3:
						lPSTFileSplitSize = 3221225472;
						break;
					case 4:
						lPSTFileSplitSize = 4294967296;
						break;
					case 5:
						lPSTFileSplitSize = 5368709120;
						break;
					case 6:
						lPSTFileSplitSize = 10737418240;
						break;
					case 7:
						lPSTFileSplitSize = 16106127360;
						break;
					case 8:
						lPSTFileSplitSize = 21474836480;
						break;
					case 9:
						lPSTFileSplitSize = 26843545600;
						break;
					case 10:
						lPSTFileSplitSize = 32212254720;
						break;
					case 11:
						lPSTFileSplitSize = 37580963840;
						break;
					case 12:
						lPSTFileSplitSize = 42949672960;
						break;
					case 13:
						lPSTFileSplitSize = 48318382080;
						break;
					case 14:
						lPSTFileSplitSize = 53687091200;
						break;
				}


			}
			catch (Exception exOuter)
			{
				string strTemp = String.Format("{0} exception caught", exOuter);
				Log.WriteErrorLog(" " + strTemp + " in VC.PSSC.01");
				// On failure the case 0 value is used.
				lPSTFileSplitSize = 524288000;
			}
		}
	}
}
