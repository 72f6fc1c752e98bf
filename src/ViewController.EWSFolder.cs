/*
 * Handles connection trouble during export and builds nested Exchange folders for a partial view
 * controller. The retry alert reports the user's choice through the shared
 * IMAPAppendAlertReturnFlag field and may replace the shared imapClient. The connectivity check
 * reports whether a web request succeeds. Folder creation walks a slash-separated path, reusing or
 * creating each level under the given root and returning a status code.
 */
using System;
using System.Net;
using AppKit;
using Foundation;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Imap;

namespace MacMBoxExport
{	
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Abort and Ignore both set the flag to 1; Retry sets it to 0 only if the new client is
		/// constructed, otherwise the flag keeps its previous value.
		/// </summary>
		public void IMAPAppendRetryAlert()
		{
			try
			{
				string aMessage = "Some problem encountered while saving the message, Connection lost. Try Again?";
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					Icon = NSImage.ImageNamed(NSImageName.Info),
					InformativeText = aMessage,
					MessageText = "Connection Error"
				};
				alert.AddButton("Abort");
				alert.AddButton("Retry");
				alert.AddButton("Ignore");
				nint rs = alert.RunModal();
				if (rs == 1000) // For First Button pressed => "Abort".
				{
					IMAPAppendAlertReturnFlag = 1;
				}
				if (rs == 1001) // For Second Button pressed => "Retry".
				{
					// The old client is disposed before its replacement exists; if IMAPPort is not
					// numeric, int.Parse throws to the outer handler, which still sets the flag to
					// 0.
					imapClient.Dispose();
					int uniqueport = int.Parse(IMAPPort);
					try
					{
						imapClient = new ImapClient(IMAPHost, uniqueport, IMAPEmail, IMAPPass);
						imapClient.SecurityOptions = SecurityOptions.SSLImplicit;
						IMAPAppendAlertReturnFlag = 0; //Come back into while loop
					}
					catch (Exception ex)
					{
						string errS = string.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + errS + " in VC.IAA101");
					}
				}
				if (rs == 1002) // For Third Button pressed => "Ignore".
				{
					IMAPAppendAlertReturnFlag = 1;
				}
			}
			catch (Exception ex)
			{
				string errS = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + errS + " in VC.IAA102");
				IMAPAppendAlertReturnFlag = 0; //Come back into while loop
			}
		}

		/// <summary>
		/// Returns true only when the response stream opens; any failure, such as no network, is
		/// logged and gives false.
		/// </summary>
		public bool CheckForInternetConnection()
		{
			try
			{
				using (var client = new WebClient())
				using (client.OpenRead("http://www.google.com"))
					return true;
			}
			catch (Exception ex)
			{
				string errS = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + errS + " in VC.CFIC.01");
				return false;
			}
		}

		/// <summary>
		/// Returns 0 on success, 2 if the exception text contains "401", or 1 otherwise;
		/// exchangeFolderInfoTemp ends holding the deepest folder. For "A/B", k is 1, "A" is found
		/// or created, folder becomes "B", then "B" is handled under A's URI.
		/// </summary>
		public int CreateEWSFolder(ref IEWSClient client, string folder, string rootURI, ref ExchangeFolderInfo exchangeFolderInfoTemp)
		{
			try
			{
				int k = 0;
				while (k != -1)
				{
					k = folder.IndexOf("/");
					if (k != -1)
					{
						string subfolder = folder.Substring(0, k);
						if (client.FolderExists(rootURI, subfolder, out exchangeFolderInfoTemp))
						{
							// Each level's URI becomes the parent for the next segment.
							rootURI = exchangeFolderInfoTemp.Uri;
						}
						else
						{
							exchangeFolderInfoTemp = client.CreateFolder(rootURI, subfolder);
							rootURI = exchangeFolderInfoTemp.Uri;
						}
						folder = folder.Remove(0, k + 1);
					}
					else
					{
						if (client.FolderExists(rootURI, folder, out exchangeFolderInfoTemp))
						{
							rootURI = exchangeFolderInfoTemp.Uri;
							break;
						}
						else
						{
							exchangeFolderInfoTemp = client.CreateFolder(rootURI, folder);
							rootURI = exchangeFolderInfoTemp.Uri;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				string errS = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + errS + " in VC.T3026");
				if (errS.IndexOf("401") != -1)
				{
					return 2;
				}
				return 1;
			}
			return 0;
		}
	}
}
