/*
 * Prepares the main window's controller. When the class is first used, a static map is built from
 * the city part of each system time zone id to that id. Each time the view is about to appear, the
 * controller makes sure a config file exists in the home folder, reads the product type from it,
 * shows it, and binds the Tab2 outline view to a data source and a delegate that shares it. The
 * fields hold export options, counters, status text and IMAP and Exchange client state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Pst;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		#region Fields
		Node nodeTree;
		Tab1TableDataSource Tab1DataSourceObj;
		Tab4TableDataSource Tab4DataSourceObj;

		string CONFIGFILEPATH;
		string CONFIGFILENAMEWITHPATH;
		/// <summary>
		/// Defaults to "1"; ViewWillAppear replaces it with the value read after the "PType:" key
		/// of the config file.
		/// </summary>
		string strProductType = "1";
		int iBKMode = Constants.iBKModeG;

		List<string> inputList = new List<string>();
		List<string> inputListFin = new List<string>();
		List<string> inputOLMFilesList = new List<string>();
		List<string> inputOLMFilesRootList = new List<string>();
		List<string> SkipFileNameList = new List<string>();
		List<int> SkipFileIndexList = new List<int>();
		List<int> TotXMLFilesInOLMCountList = new List<int>();
		List<int> TotFolderCountList = new List<int>();
		List<int> TotFilesCountList = new List<int>();
		List<int> TotExportedCountList = new List<int>();
		List<int> TotEmailCountList = new List<int>();
		List<int> TotContactCountList = new List<int>();
		List<int> TotCalendarCountList = new List<int>();
		List<int> TotOtherCountList = new List<int>();
		List<string> ExportedStatusList = new List<string>();

		int iExportType;
		int SelectedNamingCon;
		int iPSTSizeVal;
		long lPSTFileSplitSize;
		bool bOnePSTPerOLM;
		bool bSplitPST;
		bool singleVCFFlag;
		bool singleICSFlag;
		bool bDateFlag;
		DateTime nsDate1;
		DateTime nsDate2;
		bool bDefaultFolder;
		bool bPMailBox;
		bool bAMailBox;

		string strDestFilePath;
		string strDestFilePathTab3;
		string strDestFilePathForDisplay;
		string strDestFile;
		string strDestFileG;
		string strTempFolder;
		int strTempFolderLen;
		string TBProfilePath;
		int TBInstallFlag;
		bool SkipFile;
		bool downFlag;
		string strExpString;

		/// <summary>
		/// Volatile, so a value set by one thread is read fresh by another rather than from a
		/// cached copy.
		/// </summary>
		volatile bool StopFlag;
		volatile int Tab2StopFlag;
		int iFileCount;
		int iFileCountForDispaly;
		int iTotalMailCount;
		int iExportedMailCount;
		int iTotExportedItemCount;
		int iTotXMLFilesInOLM;
		int iTotFoldersCountInOLM;
		int iCurFoldersCountInOLM;
		int iTotMailInOLM;
		int iTotContactsInOLM;
		int iTotCalendarInOLM;
		int ProgressValue;
		int Progress;
		int IntermediateProgressValue;
		int IntermediateProgressValue2;
		int IntermediateProgress;

		string Tab2StatusUpdateStr;
		string Tab4FileStatusUpdateStr;
		string Tab4FolderStatusUpdateStr;
		string Tab4FolderCountStatusUpdateStr;
		string Tab4FilesCountStatusUpdateStr;
		string Tab4EmailStatusUpdateStr;
		string Tab4ContactStatusUpdateStr;
		string Tab4CalendarStatusUpdateStr;
		string Tab4CurXMLFileContactUpdateStr;

		PersonalStorage PSObject;
		ImapClient imapClient;
		string IMAPEmail;
		string IMAPPass;
		string IMAPHost;
		string IMAPPort;
		string IMAPDestPath;
		bool bLoginFlag;
		int IMAPAppendAlertReturnFlag;

		IEWSClient Client;
		ExchangeMailboxInfo mailboxInfo;
		ExchangeFolderInfo RootFolderEWS;
		OAuthNetworkCredential credentialsTarget;
		IPublicClientApplication publicClientAppBkpTarget;
		volatile int iAsyncThreadRet;
		string EWSEmail;
		string EWSPass;
		string EWSServer;
		string strOffice365URINameTarget;
		string strMailUserName;
		string strExchangeDomainName;
		string strExchangeURIName;

		// GetTimeZoneID's map: the city part of each of the machine's time zone ids, to that id.
		static readonly Dictionary<string, string> cityToTimeZone = CityToTimeZone();
		#endregion

		public ViewController(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Any exception while listing or adding zones is logged, and the map built so far is
		/// returned, possibly empty, so filling the static field never makes the class's type
		/// initializer throw.
		/// </summary>
		static Dictionary<string, string> CityToTimeZone()
		{
			var map = new Dictionary<string, string>();
			try
			{
				foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones())
				{
					// Takes the text after the last '/' and turns underscores into spaces:
					// "America/St_Johns" gives "St Johns". An id without '/', such as "UTC", gives
					// the whole id, since LastIndexOf returns -1 and the substring starts at 0.
					string strCity = zone.Id.Substring(zone.Id.LastIndexOf('/') + 1).Replace('_', ' ');
					// When two zones share a city name, the first one GetSystemTimeZones lists
					// keeps the entry; Add would throw on the duplicate key.
					if (!map.ContainsKey(strCity))
					{
						map.Add(strCity, zone.Id);
					}
				}
			}
			catch (Exception ex)
			{
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.CTTZ01");
			}
			return map;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			try
			{
				CONFIGFILEPATH = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR;
				CONFIGFILENAMEWITHPATH = CONFIGFILEPATH + "/" + Constants.CONFIGFILE;
				// A missing config file is created and given the default entry "PType:1" before
				// the read below, so that read finds the key on a first run.
				if (!File.Exists(CONFIGFILENAMEWITHPATH))
				{
					CreateConfigFile(Constants.CONFIGFILE);
					AddEntryInToConfigFile("PType:1");
				}
				strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
				ShowProductType();

				// The delegate gets the same data source object, so the outline view and its
				// delegate work on one node tree.
				Tab2TableDataSource Tab2DataSourceObj = new Tab2TableDataSource(nodeTree);
				Tab2OutlineView.DataSource = Tab2DataSourceObj;
				Tab2OutlineView.Delegate = new Tab2TableDelegate(Tab2DataSourceObj);
			}
			catch (Exception ex)
			{
				// The failure is only logged; the view still appears with whatever steps above had
				// finished.
				string str = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + str + " in VC.VWA01");
			}
		}
	}
}
