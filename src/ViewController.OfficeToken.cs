/*
 * Replaces the shared EWS client with one built from a freshly refreshed OAuth token, then looks
 * up a named folder again through the new client. Each call disposes the current Client, gets a
 * new token for the first cached account, builds a new client and stores fresh mailbox info in
 * mailboxInfo. Errors are logged, not thrown.
 */
using System;
using System.Linq;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using System.Timers;
using AppKit;
using Foundation;
using Microsoft.Identity.Client;
namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        private void RefreshOfficeToken(int iSavingType, string strExchangeUserName, ref ExchangeFolderInfo exchangeFolderInfo, string newDefName, string strFolderOffice365, string strPathFwSlash, bool blCalendarEntry, bool blContactEntry)
        {
            try
            {
                try
                {
                    // The old client is released before the field is replaced. A failure here is
                    // only logged, so the refresh still goes ahead.
                    Client.Dispose();
                }
                catch (Exception ext)
                {
                    string strExt1 = string.Format("{0} exception caught", ext);
                    Log.WriteErrorLog(" " + strExt1 + " in VC.ROT01");
                }
                string[] EwsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
                var accounts = publicClientAppBkpTarget.GetAccountsAsync().Result;
                // WithForceRefresh skips the cached token and asks for a new one. The .Result
                // calls block this thread until the token arrives. Any failure here falls to the
                // outer catch.
                string accesstoken1 = publicClientAppBkpTarget.AcquireTokenSilent(EwsScopes, accounts.FirstOrDefault())
                    .WithForceRefresh(true)
                    .ExecuteAsync().Result.AccessToken;
                credentialsTarget = new Aspose.Email.Clients.OAuthNetworkCredential(accesstoken1);
                if (credentialsTarget != null)
                {
                    Client = EWSClient.GetEWSClient(strOffice365URINameTarget, credentialsTarget);
                }
                else
                {
                    Client = EWSClient.GetEWSClient(strOffice365URINameTarget, IMAPEmail, IMAPPass);
                }
                Client.UseSlashAsFolderSeparator = true;
                mailboxInfo = Client.GetMailboxInfo(IMAPEmail);
                string strRootFolderPath = string.Empty;
                // bPMailBox chooses the search root: the primary mailbox root from mailboxInfo, or
                // the archive root otherwise.
                if (bPMailBox == true)
                {
                    strRootFolderPath = mailboxInfo.RootUri;
                }
                else
                {
                    strRootFolderPath = "archivemsgfolderroot";
                }

                // The folder found under that root is written back to the caller through the ref
                // exchangeFolderInfo.
                Client.FolderExists(strRootFolderPath, newDefName, out exchangeFolderInfo);
            }
            catch (Exception ext)
            {
                string strExt1 = string.Format("{0} exception caught", ext);
                // The ROT05 tag marks failures in the whole refresh, apart from the ROT01 dispose
                // step.
                Log.WriteErrorLog(" " + strExt1 + " in VC.ROT05");
            }
        }

    }
}
