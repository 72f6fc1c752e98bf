/*
 * Logs in to IMAP and Exchange Web Services mail accounts, shows the alerts for their failures,
 * and runs the background export that writes each input file in inputOLMFilesList into a new
 * timestamped folder of an EWS mailbox. The worker handler bkThreadTab4Next_DoWorkEWS starts
 * EWSLogin on a task, polls the shared iAsyncThreadRet field until the login sets it, and then
 * reads the task result. After login it creates or reuses the destination folder under a base
 * folder URI chosen from the server type and mailbox options. It then hands each file to
 * ReadFolderStructureEWS while keeping several per-file lists aligned by the shared index
 * iFileCount. Alerts and button changes run on the main thread, reached from the worker through
 * BeginInvokeOnMainThread, and the IMAP helpers reconnect an Aspose ImapClient and create nested
 * IMAP folders one level at a time.
 */
using System;

using Foundation;
using AppKit;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Shared icon for every alert in this file, built by casting a number to the NSImageName
        /// enumeration.
        /// </summary>
        static readonly NSImageName AlertIconName = (NSImageName)29;

        /// <summary>
        /// Rebuilds the IMAP connection from the current IMAPHost, IMAPPort, IMAPEmail and IMAPPass
        /// fields, replacing the client stored in imapClient. Every failure is logged under its own
        /// VC.ILA code rather than rethrown, so callers get no return value and must check
        /// imapClient themselves.
        /// </summary>
        public void IMAPLoginAgain()
        {
            try
            {
                // The old client is disposed and cleared before a new one is built, so no earlier
                // connection stays in the field once this method has run.
                imapClient.Dispose();
                imapClient = null;
                // 993 is only a starting value; the parse below replaces it for custom servers,
                // and the provider cases force it back to 993.
                int iPort = 993;
                try
                {
                    // A non-numeric port text such as "abc" makes int.Parse throw. The catch then
                    // queues PortError on the main thread and leaves without creating a client, so
                    // imapClient stays null.
                    iPort = int.Parse(IMAPPort);
                }
                catch(Exception ex)
                {
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErr + " in VC.ILA01");
                    this.BeginInvokeOnMainThread(delegate
                    {
                        PortError();
                        // This return only ends the queued delegate. The return that follows is
                        // what stops IMAPLoginAgain itself.
                        return;
                    });
                    return;
                }
                try
                {
                    // Each known provider type overrides both the host and the port, so the user's
                    // IMAPHost and IMAPPort only take effect for other export types. Outlook and
                    // Office365 both map to OUTLOOK_HOST.
                    if (iExportType == (int)IMAPExportType.Gmail)
                    {
                        iPort = 993;
                        IMAPHost = Constants.GMAIL_HOST;
                    }
                    if (iExportType == (int)IMAPExportType.Outlook)
                    {
                        iPort = 993;
                        IMAPHost = Constants.OUTLOOK_HOST;
                    }
                    if (iExportType == (int)IMAPExportType.Yahoo)
                    {
                        iPort = 993;
                        IMAPHost = Constants.YAHOO_HOST;
                    }
                    if (iExportType == (int)IMAPExportType.Office365)
                    {
                        iPort = 993;
                        IMAPHost = Constants.OUTLOOK_HOST;
                    }                    
                    try
                    {
                        // The constructor receives host, port and credentials together, and
                        // SecurityOptions.Auto is set just after it. If construction throws, the
                        // error is logged and imapClient keeps the null set above.
                        imapClient = new Aspose.Email.Clients.Imap.ImapClient(IMAPHost, iPort, IMAPEmail, IMAPPass);
                        imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                        bLoginFlag = false;
                    }
                    catch(Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.ILA02");
                    }
                    try
                    {
                        // The value of AccessToken is discarded. Only an exception from reading it
                        // matters, and that exception is logged under ILA03 and then ignored.
                        _ = imapClient.AccessToken;
                    }
                    catch (Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.ILA03");
                    }
                    try
                    {
                        // CurrentConnection is read the same way, discarding the value and logging
                        // any exception under ILA04.
                        _ = imapClient.CurrentConnection;
                    }
                    catch (Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.ILA04");
                    }
                    if (imapClient != null)
                    {
                        bLoginFlag = false;
                    }
                }
                catch (Exception ex)
                {
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErr + " in VC.ILA05");
                }
            }
            catch (Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.ILA06");
            }
        }
        /// <summary>
        /// Shows a modal warning for a rejected login, with text naming the provider chosen by
        /// iExportType. Any type other than the four named ones keeps the generic IMAP wording.
        /// RunModal blocks until the user dismisses the alert, so this method must run on the main
        /// thread.
        /// </summary>
        public void IMAPLoginAlert()
        {
            try
            {
                string strErr = "Email or password is wrong. Please enter valid IMAP Email Address or Password.";
                if (iExportType == (int)IMAPExportType.Gmail)
                {
                    strErr = "Email or password is wrong. Please enter valid Gmail Address or Password.";
                }
                if (iExportType == (int)IMAPExportType.Outlook)
                {
                    strErr = "Email or password is wrong. Please enter valid Outlook.com Address or Password.";
                }
                if (iExportType == (int)IMAPExportType.Yahoo)
                {
                    strErr = "Email or password is wrong. Please enter valid Yahoo mail Address or Password.";
                }
                if (iExportType == (int)IMAPExportType.Office365)
                {
                    strErr = "Email or password is wrong. Please enter valid Office 365 Address or Password.";
                }
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(AlertIconName),
                    InformativeText = strErr,
                    MessageText = "Authentication failed",
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.ILA01");
            }
        }
        /// <summary>
        /// Modal warning asking for a valid host address. The provider-specific wording is chosen
        /// the same way as in IMAPLoginAlert, and the title is also "Authentication failed".
        /// </summary>
        public void IMAPTimeOutAlert()
        {
            try
            {
                string strErr = "Please enter valid IMAP host address.";
                if (iExportType == (int)IMAPExportType.Gmail)
                {
                    strErr = "Please enter valid Gmail host address.";
                }
                if (iExportType == (int)IMAPExportType.Outlook)
                {
                    strErr = "Please enter valid Outlook.com host address.";
                }
                if (iExportType == (int)IMAPExportType.Yahoo)
                {
                    strErr = "Please enter valid Yahoo mail host address.";
                }
                if (iExportType == (int)IMAPExportType.Office365)
                {
                    strErr = "Please enter valid Office 365 address.";
                }
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(AlertIconName),
                    InformativeText = strErr,
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.ITOA01");
            }
        }
        /// <summary>
        /// Modal warning that points at the network connection or the host address. It is the alert
        /// the EWS worker queues when EWSLogin returns 1 or throws.
        /// </summary>
        public void IMAPAlert()
        {
            try
            {
                string strErr = "Please check your internet connection or IMAP host address.";
                if (iExportType == (int)IMAPExportType.Gmail)
                {
                    strErr = "Please check your internet connection or Gmail host address.";
                }
                if (iExportType == (int)IMAPExportType.Outlook)
                {
                    strErr = "Please check your internet connection or outlook.com host address.";
                }
                if (iExportType == (int)IMAPExportType.Yahoo)
                {
                    strErr = "Please check your internet connection or Yahoo mail host address.";
                }
                if (iExportType == (int)IMAPExportType.Office365)
                {
                    strErr = "Please check your internet connection or Office 365 host address.";
                }
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(AlertIconName),
                    InformativeText = strErr,
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.IA01");
            }
        }
        /// <summary>
        /// Re-enables Back and disables Stop after an export ends or is abandoned. Both are AppKit
        /// controls, so the worker reaches this method through BeginInvokeOnMainThread.
        /// </summary>
        public void EnableTab4BackButton()
        {
            BackButton.Enabled = true;
            StopButton.Enabled = false;
        }
        /// <summary>
        /// Creates every missing level of the path in dir on the IMAP server. It returns 0 and
        /// writes the final path, which may contain renamed segments, back into dir, or it returns
        /// 1 on the first failure that cannot be recovered. Example with delimiter "/" and dir
        /// "A/B/C": the loop checks or creates "A", then "A/B", and finally "A/B/C" in the branch
        /// without a delimiter.
        /// </summary>
        public int CreateIMAPFolder(ref string dir,Aspose.Email.Clients.Imap.ImapClient imapClient)
        {
            int iStart = 0;
            string strDir = dir;
            string strDirPath = "";
            try
            {
                // iStart becomes -1 only when no delimiter is left, and the branch for that case
                // handles the last segment. Apart from a final creation that needs the rename
                // retry, it also leaves the loop with break.
                while (iStart != -1)
                {
                    iStart = strDir.IndexOf(imapClient.Delimiter);
                    if (iStart != -1)
                    {
                        // strDirTmp is the next segment, and strDirPath grows as the cumulative
                        // server path, joined with the server's own delimiter rather than a fixed
                        // slash.
                        string strDirTmp = strDir.Substring(0, iStart);
                        if (strDirPath.Length <= 0)
                        {
                            strDirPath = strDirTmp;
                        }
                        else
                        {
                            strDirPath = strDirPath + imapClient.Delimiter + strDirTmp;
                        }
                        // The value of CurrentFolder is read and discarded before the existence
                        // check.
                        _ = imapClient.CurrentFolder;
                        if (!imapClient.ExistFolder(strDirPath))
                        {
                            try
                            {
                                imapClient.CreateFolder(strDirPath);
                            }
                            catch(Exception ex)
                            {
                                string strErr = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strErr + " in VC.CIF01");
                                // The failure is detected only by matching "NAME NOT ALLOWED" in
                                // the exception text, compared in upper case. In that case the
                                // segment is renamed once by appending "1" (for example "A/B"
                                // becomes "A/B1"). Deeper segments are then built under the
                                // renamed folder, and any second failure returns 1.
                                if(strErr.ToUpper().Contains("NAME NOT ALLOWED"))
                                {
                                    try
                                    {
                                        strDirPath += "1";
                                        imapClient.CreateFolder(strDirPath);
                                    }
                                    catch(Exception ex1)
                                    {
                                        string strErr1 = string.Format("{0} exception caught", ex1);
                                        Log.WriteErrorLog(" " + strErr1 + " in VC.CIF0101");
                                        return 1;
                                    }
                                }
                                else
                                {
                                    return 1;
                                }
                                
                            }
                        }
                        // Removing iStart + 1 characters drops the segment just handled together
                        // with one delimiter character. For "A/B/C" the remainder becomes "B/C".
                        strDir = strDir.Remove(0, iStart + 1);
                    }
                    else
                    {
                        // The remainder holds no delimiter and is the last segment. A
                        // single-segment input like "Inbox" goes straight to this branch with
                        // strDirPath still empty.
                        if (strDirPath.Length <= 0)
                        {
                            strDirPath = strDir;
                        }
                        else
                        {
                            strDirPath = strDirPath + imapClient.Delimiter + strDir;
                        }
                        if (imapClient.ExistFolder(strDirPath))
                        {
                            break;
                        }
                        else
                        {
                            try
                            {
                                imapClient.CreateFolder(strDirPath);
                                break;
                            }
                            catch (Exception ex)
                            {
                                string strErr = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strErr + " in VC.CIF02");
                                // The rename rule for the last segment is the same as above. After
                                // a successful retry the loop still ends, because iStart is
                                // already -1.
                                if (strErr.ToUpper().Contains("NAME NOT ALLOWED"))
                                {
                                    try
                                    {
                                        strDirPath += "1";
                                        imapClient.CreateFolder(strDirPath);
                                    }
                                    catch (Exception ex1)
                                    {
                                        string strErr1 = string.Format("{0} exception caught", ex1);
                                        Log.WriteErrorLog(" " + strErr1 + " in VC.CIF0101");
                                        return 1;
                                    }
                                }
                                else
                                {
                                    return 1;
                                }
                                
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.CIF03");
                return 1;
            }

            // dir is written only on success, so when the method returns 1 the caller's string
            // keeps its original value.
            dir = strDirPath;
            return 0;
        }
        /// <summary>
        /// Modal warning used when an mbox file cannot be created. It has no informative text, only
        /// the message line.
        /// </summary>
        public void MboxErrorAlert()
        {
            try
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(AlertIconName),
                    MessageText = "Error in creating mbox file.",
                };
                alert.RunModal();
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.MEA01");
            }
        }
        /// <summary>
        /// Splits a path on '/' into its parts. For example, "a/b" gives ["a","b"] and "a//b" gives
        /// an empty middle part. A null dir throws inside the try, so the method returns null.
        /// </summary>
        public string[] getSubDirInfo(string dir)
        {
            try
            {
                return dir.Split('/');
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.GSDI01");
                return null;
            }
        }

        /// <summary>
        /// Modal port-number error. It has no try/catch, so any exception from building or showing
        /// the alert reaches the caller.
        /// </summary>
        public void IMAPPortError()
        {
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                Icon = NSImage.ImageNamed(AlertIconName),
                MessageText = "Error",
                InformativeText = "Please enter valid port number.",
            };
            alert.RunModal();
        }

        /// <summary>
        /// TLS certificate callback that accepts a server certificate only when the SSL policy
        /// check reported no errors at all.
        /// </summary>
        static bool RemoteCertificateValidationHandler(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Connects an EWS client for the chosen server type and stores it in Client, along with
        /// mailboxInfo and the endpoint or account details used. It returns 0 on success and 1 on
        /// failure. Every return path sets iAsyncThreadRet to 1, and the worker thread polls that
        /// field to know the login has finished.
        /// </summary>
        public async System.Threading.Tasks.Task<int> EWSLogin()
        {
            // Client is cleared first, so a failed login never leaves an earlier client in place
            // for the export to use.
            Client = null;
            try
            {
                // The TLS setting is only changed when it is not SystemDefault; in that case it is
                // forced to TLS 1.2.
                if (System.Net.ServicePointManager.SecurityProtocol != System.Net.SecurityProtocolType.SystemDefault)
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
                // The handler is attached to the process-wide ServicePointManager, so it applies
                // to all later HTTPS connections made through that manager, not just this login.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationHandler;

                System.Net.NetworkCredential networkCredentials = null;

                // Outlook, Office365 and Hotmail share the hosted endpoint list below. Office365
                // signs in through an interactive token, while the other two use the stored email
                // and password.
                if (iExportType == (int)Constants.MailServerType.OUTLOOK || iExportType == (int)Constants.MailServerType.OFFICE365 || iExportType == (int)Constants.MailServerType.HOTMAIL)
                {
                    if (iExportType == (int)Constants.MailServerType.OFFICE365)
                    {
                        Microsoft.Identity.Client.IPublicClientApplication publicClientApp = Microsoft.Identity.Client.PublicClientApplicationBuilder.Create("YOUR_AZURE_APP_CLIENT_ID")
                      .WithRedirectUri("https://localhost:80")
                      .WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, "common",
                      validateAuthority: true)
                      .Build();
                        string[] scopesToRequest = { "https://outlook.office.com/EWS.AccessAsUser.All" };

                        // AcquireTokenInteractive asks the user to sign in for the EWS
                        // AccessAsUser.All scope. The resulting access token is wrapped as an
                        // OAuth credential, and the client application object is kept in
                        // publicClientAppBkpTarget.
                        var accessToken = (await publicClientApp.AcquireTokenInteractive(scopesToRequest).ExecuteAsync()).AccessToken;
                        credentialsTarget = new Aspose.Email.Clients.OAuthNetworkCredential(accessToken);
                        publicClientAppBkpTarget = publicClientApp;
                    }
                    else
                    {
                        networkCredentials = new System.Net.NetworkCredential(IMAPEmail, IMAPPass);
                    }                    

                    // The endpoints are tried in this order, and the first one for which
                    // GetEWSClient does not throw is used.
                    System.Collections.Generic.List<string> listOutlookURN = new System.Collections.Generic.List<string>();

                    listOutlookURN.Add("https://outlook.office365.com/EWS/Exchange.asmx");
                    listOutlookURN.Add("https://outlook.office.de/EWS/Exchange.asmx");
                    listOutlookURN.Add("https://partner.outlook.cn/EWS/Exchange.asmx");
                    listOutlookURN.Add("https://outlook-dod.office365.us/EWS/Exchange.asmx");
                    listOutlookURN.Add("https://outlook.office365.us/EWS/Exchange.asmx");
                    listOutlookURN.Add("https://webmail.apps.mil/EWS/Exchange.asmx");


                    // A failed endpoint is logged under T2EWSL.01 and Client is reset to null
                    // before the next one is tried. If all six fail, the null check after the loop
                    // returns 1.
                    for (int i = 0; i < listOutlookURN.Count; i++)
                    {
                        try
                        {
                            // Only Office365 reaches the OAuth branch here. credentialsTarget is
                            // assigned only in the Office365 branch above, and the other two types
                            // pass networkCredentials.
                            if (iExportType != (int)Constants.MailServerType.OUTLOOK && iExportType != (int)Constants.MailServerType.HOTMAIL)
                            {
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(listOutlookURN[i], credentialsTarget);
                            }
                            else
                            {
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(listOutlookURN[i], networkCredentials);
                            }
                            // The URL that worked is recorded in strOffice365URINameTarget.
                            strOffice365URINameTarget = listOutlookURN[i];
                            break;
                        }
                        catch (Exception ex)
                        {
                            string strErr = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErr + " in VC.T2EWSL.01");
                            Client = null;
                        }
                    }
                    if (Client == null)
                    {
                        iAsyncThreadRet = 1;
                        return 1;
                    }

                    // Folder paths on this client are then written with '/' as the separator.
                    Client.UseSlashAsFolderSeparator = true;
                    // The mailbox information for IMAPEmail is read here; its RootUri later serves
                    // as the base folder for the export.
                    mailboxInfo = Client.GetMailboxInfo(IMAPEmail);
                }
                if (iExportType == (int)Constants.MailServerType.EXCHANGE)
                {
                    try
                    {
                        string strEWSUrl = "https://" + EWSServer + "/ews/exchange.asmx";
                        int iIndex = EWSEmail.IndexOf("\\");
                        string strUserName = string.Empty;
                        string strDomainUserName = string.Empty;
                        if (iIndex != -1)
                        {
                            strDomainUserName = EWSEmail.Substring(0, iIndex);
                            strUserName = EWSEmail.Substring(iIndex + 1);
                        }
                        else
                        {
                            strUserName = EWSEmail;
                        }

                        Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(strEWSUrl, strUserName, EWSPass, strDomainUserName);

                        mailboxInfo = Client.GetMailboxInfo();
                        // Reading the inbox folder info makes a mailbox that cannot be reached
                        // throw here, inside this try, so the method returns 1 instead of failing
                        // later during export.
                        Client.GetFolderInfo(Client.GetMailboxInfo().InboxUri);

                        // The split user name, domain and URL are saved in fields, so other code
                        // can use the same connection details.
                        strMailUserName = strUserName;
                        strExchangeDomainName = strDomainUserName;
                        strExchangeURIName = strEWSUrl;
                        if (Client == null)
                        {
                            iAsyncThreadRet = 1;
                            return 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.T1EWSL02");
                        iAsyncThreadRet = 1;
                        return 1;
                    }
                }    
            }
            catch (Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.T2EWSL.02");
                iAsyncThreadRet = 1;
                return 1;
            }
            // The success path also sets iAsyncThreadRet to 1, because the field only signals
            // completion; the worker reads success or failure from the task's return value.
            iAsyncThreadRet = 1;
            return 0;
        }
        /// <summary>
        /// Critical alert shown when creating the destination folder fails with "Create folder
        /// failed" in the error text.
        /// </summary>
        public void CreatFolderFailedAlert()
        {
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                InformativeText = "Create folder failed. Error code: ErrorFolderNotFound",
                MessageText = "Failed",
                Icon = NSImage.ImageNamed(AlertIconName)
            };
            alert.RunModal();
        }
        /// <summary>
        /// BackgroundWorker DoWork handler for exports to EWS targets. It logs a start header, logs
        /// in, builds a timestamped destination folder, and exports each input file. On each early
        /// exit it queues the same main-thread reset sequence: hide the progress bar, show the X
        /// button, enable Back, and run BackButtonClick.
        /// </summary>
        private void bkThreadTab4Next_DoWorkEWS(object sender, System.ComponentModel.DoWorkEventArgs eArgs)
        {
            try
            {
                // A failure while writing the start header is logged under Thread01 only, and the
                // export still goes ahead.
                Log.WriteLog("\n\n");
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("Start Date & Time : " + System.DateTime.Now.ToString());
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("\n");
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.Thread01");
            }
            try
            {
                string exportType = GetExportTypeString(iExportType);
                Log.WriteLog("Saving Type : " + exportType);
                Log.WriteLog("\n");
                ThreadInitializaion();
                try
                {                    
                    // iFilecountDispaly is the 1-based file number, used to pick this file's
                    // folders from inputListFin. It advances once per input file in both branches
                    // below.
                    bLoginFlag = false;

                    int iFilecountDispaly = 0;
                    System.Collections.Generic.List<string> listOfFolders = new System.Collections.Generic.List<string>();
                    // ProgressValue is each file's share of 100 in integer division, so 3 files
                    // give 33 each. An empty list throws here, and the surrounding catch reports
                    // the error through OnExportCompleteInCaseOfError.
                    ProgressValue = 100 / inputOLMFilesList.Count;
                    int iTotalFileCount = inputOLMFilesList.Count;

                    // Only the four EWS server types continue. Any other type resets the UI and
                    // returns without exporting.
                    if (iExportType == (int)Constants.MailServerType.OUTLOOK || iExportType == (int)Constants.MailServerType.OFFICE365 || iExportType == (int)Constants.MailServerType.HOTMAIL || iExportType == (int)Constants.MailServerType.EXCHANGE)
                    {
                        // A port text that is not a number throws here, and the surrounding catch
                        // handles it, because this parse sits outside the login try.
                        int iPort = int.Parse(IMAPPort);
                        try
                        {
                            iAsyncThreadRet = 0;
                            // EWSLogin runs on a thread-pool task while this worker sleeps in 100
                            // ms steps until iAsyncThreadRet leaves 0. The field is cleared just
                            // before the task starts, so a value left from an earlier run cannot
                            // end the wait early. Result then gives the login outcome, 0 for
                            // success and 1 for failure.
                            System.Threading.Tasks.Task<int> tsiAsyncRet = System.Threading.Tasks.Task.Run<int>(async () => await EWSLogin());
                            while (iAsyncThreadRet == 0)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                            if (tsiAsyncRet.Result == 1)
                            {
                                // On failure the alert and the UI reset steps are queued on the
                                // main thread in this order, and the worker returns without
                                // touching the mailbox.
                                this.BeginInvokeOnMainThread(delegate
                                {
                                    IMAPAlert();
                                });
                                this.BeginInvokeOnMainThread(delegate
                                {
                                    HideFirstProgressBar();
                                });
                                this.BeginInvokeOnMainThread(delegate
                                {
                                    ShowXButton();
                                });
                                this.BeginInvokeOnMainThread(delegate
                                {
                                    EnableTab4BackButton();

                                });

                                this.BeginInvokeOnMainThread(delegate
                                {
                                    BackButtonClick(null);
                                });
                                return;
                            }
                        }
                        catch(Exception ex)
                        {
                            string strErr = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErr + " in VCEWS.03");
                            this.BeginInvokeOnMainThread(delegate
                            {
                                IMAPAlert();
                            });
                            this.BeginInvokeOnMainThread(delegate
                            {
                                HideFirstProgressBar();
                            });
                            this.BeginInvokeOnMainThread(delegate
                            {
                                ShowXButton();
                            });
                            this.BeginInvokeOnMainThread(delegate
                            {
                                EnableTab4BackButton();

                            });

                            this.BeginInvokeOnMainThread(delegate
                            {
                                BackButtonClick(null);
                            });
                            return;
                        }
                    }
                    else
                    {
                        this.BeginInvokeOnMainThread(delegate
                        {
                            HideFirstProgressBar();
                        });
                        this.BeginInvokeOnMainThread(delegate
                        {
                            ShowXButton();
                        });
                        this.BeginInvokeOnMainThread(delegate
                        {
                            EnableTab4BackButton();

                        });

                        this.BeginInvokeOnMainThread(delegate
                        {
                            BackButtonClick(null);
                        });
                        return;
                    }

                    // The folder name is built as day-month-year and hour:minute:second, with each
                    // part padded to two digits. For example, day 5 becomes "05" and hour 9
                    // becomes "09". The year is not padded.
                    DateTime dts = System.DateTime.Now;
                    string destFilePath = "";
                    string day = dts.Day.ToString();
                    if (day.Length == 1) day = day.Insert(0, "0");
                    string month = dts.Month.ToString();
                    if (month.Length == 1) month = month.Insert(0, "0");
                    string year = dts.Year.ToString();
                    string hour = dts.Hour.ToString();
                    if (hour.Length == 1) hour = hour.Insert(0, "0");
                    string minute = dts.Minute.ToString();
                    if (minute.Length == 1) minute = minute.Insert(0, "0");
                    string second = dts.Second.ToString();
                    if (second.Length == 1) second = second.Insert(0, "0");
                    destFilePath = day + "-" + month + "-" + year + " " + hour + ":" + minute + ":" + second;
                    strDestFilePath = "TalsaTix " + destFilePath;
                    // The prefix before the timestamp depends on Constants.PRODUCTROOTDIR; any
                    // value not listed keeps the first prefix.
                    if (Constants.PRODUCTROOTDIR == "SyriRa")
                    {
                        strDestFilePath = "SyriRa " + destFilePath;
                    }
                    else if (Constants.PRODUCTROOTDIR == "LanvoTro")
                    {
                        strDestFilePath = "LanvoTro " + destFilePath;
                    }
                    else if (Constants.PRODUCTROOTDIR == "Calromex")
                    {
                        strDestFilePath = "Calromex " + destFilePath;
                    }
                    // IMAPDestPath holds the folder name used on the server, and strSaveDestPath
                    // keeps a copy so strDestFilePath can be restored for each input file.
                    IMAPDestPath = strDestFilePath;
                    var strSaveDestPath = strDestFilePath;
                    var ewsClient = Client;

                    string baseUri = string.Empty;
                    // Office365 and Exchange export to the mailbox root only when bPMailBox is
                    // set. Otherwise they use "archivemsgfolderroot", the EWS distinguished name
                    // of the archive mailbox's folder root. Outlook and Hotmail always use the
                    // mailbox root.
                    if (iExportType == (int)Constants.MailServerType.OFFICE365 || iExportType == (int)Constants.MailServerType.EXCHANGE)
                    {
                        if (bPMailBox)
                        {
                            baseUri = mailboxInfo.RootUri;
                        }
                        else
                        {
                            baseUri = "archivemsgfolderroot";
                        }                            
                    }
                    else
                    {
                        baseUri = mailboxInfo.RootUri;
                    }
                    try
                    {
                        // When bDefaultFolder is set, no timestamped folder is created or looked
                        // up, and RootFolderEWS is not assigned here.
                        if (!bDefaultFolder)
                        {
                            if (!ewsClient.FolderExists(baseUri, IMAPDestPath))
                            {
                                RootFolderEWS = ewsClient.CreateFolder(baseUri, IMAPDestPath);
                            }
                            else
                            {
                                RootFolderEWS = ewsClient.GetFolderInfo(IMAPDestPath);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VCEWS.04");
                        // Only an error text containing "Create folder failed" gets the dedicated
                        // alert. Every error in this step resets the UI and ends the export.
                        if(strErr.IndexOf("Create folder failed")!=-1)
                        {
                            this.BeginInvokeOnMainThread(delegate
                            {
                                CreatFolderFailedAlert();
                            });
                        }
                        
                        this.BeginInvokeOnMainThread(delegate
                        {
                            HideFirstProgressBar();
                        });
                        this.BeginInvokeOnMainThread(delegate
                        {
                            ShowXButton();
                        });
                        this.BeginInvokeOnMainThread(delegate
                        {
                            EnableTab4BackButton();
                        });

                        this.BeginInvokeOnMainThread(delegate
                        {
                            BackButtonClick(null);
                        });
                        return;
                    }
                    foreach (var OLMFile in inputOLMFilesList)
                    {
                        // StopFlag is checked before each file, so a stop request takes effect
                        // between files. Files not yet started get no entries in the status or
                        // count lists.
                        if (StopFlag)
                        {
                            break;
                        }
                        // Restoring the saved name gives each file the same destination folder
                        // name as the first.
                        strDestFilePath = strSaveDestPath;
                        iTotContactsInOLM = 0;
                        iTotCalendarInOLM = 0;
                        iTotMailInOLM = 0;
                        iFileCountForDispaly++;
                        listOfFolders.Clear();
                        // The status of each file is stored at index iFileCount. The count lists
                        // below are filled at the same index, and the lists must stay aligned by
                        // it.
                        ExportedStatusList.Insert(iFileCount, "in progress");
                        // Entries in inputListFin have the form "N:folder", where N is the 1-based
                        // file number. Only entries whose N matches this file are added, without
                        // the prefix. An entry with no colon leaves the prefix empty, so
                        // Convert.ToInt32 throws and the export stops through the outer catch.
                        foreach (string strTmp in inputListFin)
                        {
                            int iIndex = strTmp.IndexOf(":", StringComparison.CurrentCultureIgnoreCase);
                            string strTmpIndex = "";
                            if (iIndex != -1)
                            {
                                strTmpIndex = strTmp.Substring(0, iIndex);
                            }
                            if (Convert.ToInt32(strTmpIndex) == (iFilecountDispaly + 1))
                            {
                                listOfFolders.Add(strTmp.Remove(0, iIndex + 1));
                            }
                        }
                        try
                        {
                            // An index missing from TotXMLFilesInOLMCountList falls back to a
                            // total of 1, which keeps the division below defined.
                            iTotalMailCount = TotXMLFilesInOLMCountList[iFileCount];
                        }
                        catch (Exception ex)
                        {
                            string strErr = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErr + " in VC.Thread38");
                            iTotalMailCount = 1;
                        }
                        try
                        {
                            // When this division throws, the per-item progress step falls back to
                            // 1.
                            IntermediateProgressValue = (ProgressValue) / iTotalMailCount;
                        }
                        catch (Exception e)
                        {
                            string strErr = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + strErr + " in VC.Thread39");
                            IntermediateProgressValue = 1;
                        }
                        // When FindFileInSkipList returns false, the file is not exported. It gets
                        // its total count, the current iExportedMailCount and zeros in the count
                        // lists, and both counters advance. Its status stays "in progress".
                        if (!FindFileInSkipList(OLMFile))
                        {
                            TotFilesCountList.Insert(iFileCount, iTotalMailCount);
                            TotExportedCountList.Insert(iFileCount, iExportedMailCount);
                            TotEmailCountList.Insert(iFileCount, 0);
                            TotContactCountList.Insert(iFileCount, 0);
                            TotCalendarCountList.Insert(iFileCount, 0);
                            TotOtherCountList.Insert(iFileCount, 0);
                            iFilecountDispaly++;
                            iFileCount++;
                        }
                        else
                        {
                            Log.WriteLog("OLM File Path: " + OLMFile);
                            Log.WriteLog("\n");
                            try
                            {
                                // The timestamped folder name and the input path are each passed
                                // twice, along with the base URI and this file's selected folders.
                                // An exception here is logged under Thread52, and the file is
                                // still given a status.
                                ReadFolderStructureEWS(iExportType, ewsClient, IMAPDestPath, baseUri, OLMFile, listOfFolders, IMAPDestPath, OLMFile, "");
                            }
                            catch (Exception ex)
                            {
                                string strErr = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strErr + " in VC.Thread52");
                            }
                            iFilecountDispaly++;
                            if (StopFlag)
                            {
                                // The status becomes "aborted" if a stop was requested while this
                                // file was being exported, and "Complete" otherwise.
                                ExportedStatusList[iFileCount] = "aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete";
                            }
                            // If TotEmailCountList holds no entry for this file after the export,
                            // zeros are inserted into all six count lists and the status becomes
                            // "Failed". This keeps every list aligned with iFileCount.
                            if (TotEmailCountList.Count < iFileCount + 1)
                            {
                                TotFilesCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                TotEmailCountList.Insert(iFileCount, 0);
                                TotContactCountList.Insert(iFileCount, 0);
                                TotCalendarCountList.Insert(iFileCount, 0);
                                TotOtherCountList.Insert(iFileCount, 0);
                                ExportedStatusList[iFileCount] = "Failed";
                            }
                            // The status display and the progress bar are refreshed on the main
                            // thread after each exported file.
                            this.BeginInvokeOnMainThread(delegate
                            {
                                UpdateExportStatus();
                            });
                            this.BeginInvokeOnMainThread(delegate
                            {
                                UpdateProgressBar();
                            });
                            iFileCount++;
                            if (iExportType == (int)Constants.MailServerType.OUTLOOK || iExportType == (int)Constants.MailServerType.HOTMAIL || iExportType == (int)Constants.MailServerType.OFFICE365)
                            {
                                Log.WriteLog("Destination Path :" + IMAPEmail + "/" + strDestFilePath);
                            }
                            if (iExportType == (int)Constants.MailServerType.EXCHANGE)
                            {
                                Log.WriteLog("Destination Path : Exchange Server/" + strDestFilePath);
                            }
                            Log.WriteLog("\n");
                            // The separator line is written only between files, not after the last
                            // one.
                            if (iFileCount < iTotalFileCount)
                                Log.WriteLog("----------------------------------------------");
                        }
                    }
                    // The shared client is disposed after the last file or after a stop.
                    // OnExportComplete is queued on the main thread whether or not StopFlag was
                    // set.
                    Client.Dispose();
                    this.BeginInvokeOnMainThread(delegate
                    {
                        OnExportComplete();
                    });
                    if (StopFlag)
                    {
                        Log.WriteLog("Conversion aborted.");
                    }
                    else
                    {
                        Log.WriteLog("Conversion completed successfully");
                    }
                    Log.WriteLog("----------------------------------------------");
                    // The temp path is given a trailing "/" before the wizard folder name is
                    // appended. Only files under that folder are deleted, at every depth, and its
                    // subfolders are kept. A delete failure is logged under Thread55.
                    String TMP_DIR = System.IO.Path.GetTempPath();
                    if (TMP_DIR.Substring(TMP_DIR.Length - 1, 1) != "/") TMP_DIR += "/";
                    try
                    {
                        TMP_DIR = TMP_DIR + "PDS_WizardTemp";
                        if (System.IO.Directory.Exists(TMP_DIR))
                        {
                            foreach (string subFile in System.IO.Directory.EnumerateFiles(TMP_DIR, "*.*", System.IO.SearchOption.AllDirectories))
                            {
                                System.IO.File.Delete(subFile);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.Thread55");
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the guarded steps end the export through
                    // OnExportCompleteInCaseOfError, run on the main thread.
                    this.BeginInvokeOnMainThread(delegate
                    {
                        OnExportCompleteInCaseOfError();
                    });
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErr + " in VC.Thread56");
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes ThreadInitializaion or the export-type lookup hides
                // the progress bar and runs the normal OnExportComplete instead.
                this.BeginInvokeOnMainThread(delegate
                {
                    HideFirstProgressBar();
                });
                this.BeginInvokeOnMainThread(delegate
                {
                    OnExportComplete();
                });
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.Thread57");
            }

        }
    }

}
