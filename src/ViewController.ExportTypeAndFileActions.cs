/*
 * Drives the export-type and source-selection controls of the view controller. Choosing an export
 * type reshapes the third tab. The start-date popups keep the chosen day within the chosen month
 * and year. The first tab collects input paths. The export-type handler first puts most third-tab
 * controls into a baseline state and then reveals what the selected type needs. The input handlers
 * append to inputList and to the list behind the table in the same step, then rebind and reload
 * the table, while the stop action works through the StopButton title and the shared StopFlag.
 */
using System;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using Microsoft.Identity.Client;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using System.Diagnostics;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Rebuilds the third tab whenever the export-type popup changes, branching on the selected
        /// item's title string. File formats keep the destination folder box, while IMAP, webmail,
        /// Office365 and Exchange Server hide it and show the credential box instead. Afterwards
        /// the destination path is set: the path FindThunderbirdPath returns for Thunderbird, the
        /// user's Desktop for every other title. Titles are compared as exact strings, so a title
        /// matching no branch falls through to the final else.
        /// </summary>
        [Action("PopupExportTypeClick:")]
        void PopupExportTypeClick(NSObject sender)
        {
            try
            {
                // Baseline: show Tab3Box2 and Tab3Box3 with their labels and controls, and hide
                // the credential box, the PST checkboxes and the single-file vCard and ICS
                // toggles; the branches below only turn on what their type needs.
                Tab3Box2.Hidden = false;
                Tab3Box2DestText.Hidden = false;
                Tab3Box2DestEdit.Hidden = false;
                Tab3Box2DestBrowseButton.Hidden = false;
                Tab3Box3.Hidden = false;
                Tab3Box3C2.Hidden = false;
                Tab3Box3Text.Hidden = false;
                Tab3Box4.Hidden = true;
                CheckPST1.Hidden = true;
                CheckPst2.Hidden = true;
                CheckPST3.Hidden = true;
                Tab3SingleVCF.Hidden = true;
                Tab3SingleICS.Hidden = true;

                Tab3Box4EditEmail.Hidden = true;
                Tab3Box4EditPassword.Hidden = true;
                Tab3Box4TeaxPass.Hidden = true;
                Tab3Box4TextEmail.Hidden = true;
                Tab3Box4Text.Hidden = true;
                // DateRange is re-enabled and DateRangeClick invoked here because the vCard branch
                // below disables DateRange and the date popups, and nothing else in this method
                // turns them back on.
                DateRange.Enabled = true;
                DateRangeClick(this);
                // The Exchange branch overwrites these label texts and IMAP clears the host field,
                // so they are restored to their defaults on every selection.
                Tab3Box4EditHost.StringValue = "Host";
                Tab3Box4TextEmail.StringValue = "Email Address";
                Tab3Box4TextHost.StringValue = "IMAP Host";
                Tab3Box4ACheck.Hidden = true;
                Tab3Box4PCheck.Hidden = true;
                // An iBKMode of 1 gives black label text and any other value gives white; branches
                // below may then gray individual labels.
                if (iBKMode == 1)
                { Tab3Box4TextPort.TextColor = NSColor.Black; Tab3Box4TextHost.TextColor = NSColor.Black; Tab3Box3Text.TextColor = NSColor.Black; }
                else
                { Tab3Box4TextPort.TextColor = NSColor.White; Tab3Box4TextHost.TextColor = NSColor.White;Tab3Box3Text.TextColor = NSColor.White; }

                Tab3DefaultFolder.Hidden = true;
                // PST shows its option checkboxes, disables PopupNameCon and grays the
                // Tab3Box3Text label to match.
                if (PopupExportType.SelectedItem.Title == "PST")
                {
                    CheckPST1.Hidden = false;
                    CheckPST1.Hidden = false;
                    CheckPst2.Hidden = false;
                    CheckPST3.Hidden = false;
                    PopupNameCon.Enabled = false;
                    Tab3SingleVCF.Hidden=true;
                    Tab3SingleICS.Hidden=true;
                  Tab3Box3Text.TextColor = NSColor.LightGray;
}
                else if (PopupExportType.SelectedItem.Title == "ICS" || PopupExportType.SelectedItem.Title == "vCard" || PopupExportType.SelectedItem.Title == "CSV" || PopupExportType.SelectedItem.Title == "MBOX")
                {
                    PopupNameCon.Enabled = false;
                      Tab3Box3Text.TextColor = NSColor.LightGray;
                    if (PopupExportType.SelectedItem.Title == "vCard")
                    {
                        Tab3SingleVCF.Hidden=false;
                        SDLabel.Enabled=false;
                        EDateLabel.Enabled=false;
                        SDate.Enabled=false;
                        EDate.Enabled=false;
                        SMonth.Enabled=false;
                        EMonth.Enabled=false;
                        SYear.Enabled=false;
                        EYear.Enabled=false;
                        DateRange.Enabled=false;
                        SDLabel.TextColor = NSColor.LightGray;
                        EDateLabel.TextColor = NSColor.LightGray;
                    }
                    else { Tab3SingleVCF.Hidden=true; }
                    if (PopupExportType.SelectedItem.Title=="ICS")
                    {Tab3SingleICS.Hidden =false;}
                    else { Tab3SingleICS.Hidden=true; }
                }
                else if (PopupExportType.SelectedItem.Title == "Thunderbird")
                {
                    PopupNameCon.Enabled = false;
                     Tab3Box3Text.TextColor = NSColor.LightGray;
                }
                else if (PopupExportType.SelectedItem.Title == "IMAP")
                {
                    Tab3Box2.Hidden = true;
                        Tab3Box2DestText.Hidden = true;
                        Tab3Box2DestEdit.Hidden = true;
                        Tab3Box2DestBrowseButton.Hidden = true;
                        Tab3Box3C2.Hidden = true;
                        Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter IMAP details";

                        Tab3Box4EditEmail.Hidden = false;
                        Tab3Box4EditPassword.Hidden = false;
                        Tab3Box4TeaxPass.Hidden = false;
                        Tab3Box4TextEmail.Hidden = false;
                        Tab3Box4TextHost.Hidden = false;
                        Tab3Box4EditHost.Hidden = false;
                        Tab3Box4TextPort.Hidden = false;
                        Tab3Box4EditPort.Hidden = false;

                    Tab3Box4TextHost.Enabled = true;
                    Tab3Box4EditHost.Enabled = true;
                    Tab3Box4TextPort.Enabled = true;
                    Tab3Box4EditPort.Enabled = true;
                    Tab3Box4EditHost.StringValue = "";
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Gmail")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Gmail account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextHost.Enabled = false;
                    Tab3Box4EditHost.Enabled = false;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;
                    Tab3Box4TextHost.TextColor = NSColor.LightGray;
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Yahoo")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Yahoo account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextHost.Enabled = false;
                    Tab3Box4EditHost.Enabled = false;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;
                    Tab3Box4TextHost.TextColor = NSColor.LightGray;
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Outlook")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Outlook.com account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextHost.Enabled = false;
                    Tab3Box4EditHost.Enabled = false;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;
                    Tab3Box4TextHost.TextColor = NSColor.LightGray;
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Hotmail")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Hotmail account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextHost.Enabled = false;
                    Tab3Box4EditHost.Enabled = false;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;
                    Tab3Box4TextHost.TextColor = NSColor.LightGray;
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Office365")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Office 365 account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextHost.Enabled = false;
                    Tab3Box4EditHost.Enabled = false;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;
                    Tab3Box4TextHost.TextColor = NSColor.LightGray;

                  Tab3Box4ACheck.Hidden = false;
                    Tab3Box4PCheck.Hidden = false;
                    Tab3DefaultFolder.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == "Exchange Server")
                {
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2DestBrowseButton.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4Text.StringValue = "Enter Exchange Server account details";

                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;

                    Tab3Box4TextEmail.StringValue = "Domain\\User Name";

                    Tab3Box4EditHost.StringValue = "";
                    Tab3Box4TextHost.StringValue = "Server Name";

                    Tab3Box4TextHost.Enabled = true;
                    Tab3Box4EditHost.Enabled = true;
                    Tab3Box4TextPort.Enabled = false;
                    Tab3Box4EditPort.Enabled = false;
                    Tab3Box4TextPort.TextColor = NSColor.LightGray;

                    Tab3Box4ACheck.Hidden = false;
                    Tab3Box4PCheck.Hidden = false;
                    Tab3DefaultFolder.Hidden = false;
                }
                else
                {
                    PopupNameCon.Enabled = true;
                    Tab3SingleVCF.Hidden=true;
                    Tab3SingleICS.Hidden=true;
                }

                // FindThunderbirdPath reports failure with the literal "Not Found"; on success its
                // result becomes both the stored destination and the displayed path.
                if (PopupExportType.SelectedItem.Title == "Thunderbird")
                {
                    string strDest = FindThunderbirdPath();
                    if (strDest != "Not Found")
                    {
                        strDestFilePathTab3 = strDest;
                        DestPathField.StringValue = strDest;
                        Tab3Box2THelp.Hidden = true;
                    }
                    else
                    {
                        // On failure TBInstallFlag is set to 1, the destination field is emptied,
                        // the help text is shown and a modal warning runs; strDestFilePathTab3
                        // keeps whatever it held before.
                        TBInstallFlag = 1;
                        DestPathField.StringValue = "";
                        Tab3Box2THelp.Hidden = false;

                        var thAlert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = Constants.TAB3_TB_HELP_TEXT };
                        thAlert.RunModal();
                    }
                }
                else
                {
                    // Every non-Thunderbird type resets the destination to the Desktop, including
                    // account types whose destination box is hidden, so a folder picked earlier is
                    // replaced when the type changes.
                    Tab3Box2THelp.Hidden = true;
                    strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    DestPathField.StringValue = strDestFilePathTab3;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure partway through leaves the
                // controls in whatever mixed state had been reached.
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in PopupExportTypeClick func");
            }
        }

        /// <summary>
        /// Clamps the start-day popup when the day changes: February allows 29 days in leap years
        /// and 28 otherwise, and Apr, Jun, Sep and Nov allow 30; other months are not checked.
        /// </summary>
        [Action("SDateClick:")]
        void SDateClick(NSObject sender)
        {
            if (SMonth.SelectedItem.Title == "Feb")
            {
                // There is no try block here, so int.Parse throws FormatException on a non-numeric
                // year or day title, and that exception leaves the handler.
                int year = int.Parse(SYear.SelectedItem.Title);
                // Gregorian leap rule: 2024 is divisible by 4 but not by 100, so it is leap; 1900
                // is divisible by 100 but not by 400, so it is not; 2000 is divisible by 400, so
                // it is leap.
                if (((year % 4 == 0) && (year % 100 != 0)) || (year % 400 == 0))
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 29)
                    {
                        // SelectItem takes a zero-based index, so index 28 is the 29th entry. With
                        // days listed from 1, a chosen 30 or 31 Feb becomes 29, and index 27 below
                        // likewise gives 28.
                        SDate.SelectItem(28);
                    }
                }
                else
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 28)
                    {
                        SDate.SelectItem(27);
                    }
                }
            }
            if (SMonth.SelectedItem.Title == "Apr")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(29);
                }
            }
            if (SMonth.SelectedItem.Title == "Jun")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(29);
                }
            }
            if (SMonth.SelectedItem.Title == "Sep")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(29);
                }
            }
            if (SMonth.SelectedItem.Title == "Nov")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(29);
                }
            }
        }
        /// <summary>
        /// Applies the same clamping when the month changes. The February branch returns right
        /// after adjusting, and the 30-day months sit in the else branch, so the two paths do not
        /// both run.
        /// </summary>
        [Action("SMonthClick:")]
        void SMonthClick(NSObject sender)
        {
            if (SMonth.SelectedItem.Title == "Feb")
            {
                int year = int.Parse(SYear.SelectedItem.Title);
                if (((year % 4 == 0) && (year % 100 != 0)) || (year % 400 == 0))
                {

                    // Example: 31 is selected and the month switched to Feb 2023; 2023 is not leap
                    // and 31 > 28, so index 27, day 28, is selected.
                    if (int.Parse(SDate.SelectedItem.Title) > 29)
                    {
                        SDate.SelectItem(28);
                        return;
                    }
                }
                else
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 28)
                    {
                        SDate.SelectItem(27);
                        return;
                    }
                }
            }
            else
            {

                // Apr, Jun, Sep and Nov pull a 31st back to index 29, the 30th entry.
                if (SMonth.SelectedItem.Title == "Apr")
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 30)
                    {
                        SDate.SelectItem(29);
                    }
                }
                if (SMonth.SelectedItem.Title == "Jun")
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 30)
                    {
                        SDate.SelectItem(29);
                    }
                }
                if (SMonth.SelectedItem.Title == "Sep")
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 30)
                    {
                        SDate.SelectItem(29);
                    }
                }
                if (SMonth.SelectedItem.Title == "Nov")
                {
                    if (int.Parse(SDate.SelectedItem.Title) > 30)
                    {
                        SDate.SelectItem(29);
                    }
                }
            }
        }

        /// <summary>
        /// StopButton's title acts as its mode: "Stop" asks for confirmation, "Show Report" opens
        /// the saving log, and any other title does nothing.
        /// </summary>
        [Action("StopButtonClick:")]
        void StopButtonClick(NSObject sender)
        {
            try
            {
                if (StopButton.Title == "Stop")
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Are you sure, you want to stop ?",
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Aborted"
                    };
                    alert.AddButton("Ok");
                    alert.AddButton("Cancel");


                    // AppKit returns 1000 for the first button added, here "Ok"; Cancel leaves
                    // StopFlag as it was. The handler only raises StopFlag and does not halt any
                    // work itself.
                    if (alert.RunModal() == 1000)
                    {
                        StopFlag = true;
                    }
                }
                else if (StopButton.Title == "Show Report")
                {
                    // The report path is Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR/SavingLog.txt,
                    // joined with "/" separators; if Process.Start throws, the error is only
                    // logged.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    path = path + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt";
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.T4StopButtonClick func");
            }
        }

        /// <summary>
        /// Opens Constants.SUPPORTURL through Process.Start; failures are written to the error log
        /// and not shown to the user.
        /// </summary>
        [Action("SuportBottonClick:")]
        void SuportBottonClick(NSObject sender)
        {
            try
            {
                Process.Start(Constants.SUPPORTURL);
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.SuportBottonClick func");
            }
        }

        /// <summary>
        /// Re-checks the day when the year changes, since only February's length depends on the
        /// year. For example, moving from 2024 to 2023 with 29 Feb selected turns the day into 28.
        /// </summary>
        [Action("SYearClick:")]
        void SYearClick(NSObject sender)
        {
            try
            {
                int year = int.Parse(SYear.SelectedItem.Title);
                if (((year % 4 == 0) && (year % 100 != 0)) || (year % 400 == 0))
                {
                    if (SMonth.SelectedItem.Title == "Feb")
                    {
                        if (int.Parse(SDate.SelectedItem.Title) > 29)
                        {
                            // An error from this SelectItem is swallowed on the spot, so it does
                            // not reach the outer log.
                            try
                            {
                                SDate.SelectItem(28);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // For months other than February the current index is selected again,
                        // leaving the day unchanged.
                        nint selectedItemIndex = SDate.IndexOfSelectedItem;
                        SDate.SelectItem(selectedItemIndex);
                    }
                }
                else
                {
                    if (SMonth.SelectedItem.Title == "Feb")
                    {
                        if (int.Parse(SDate.SelectedItem.Title) > 28)
                        {
                            SDate.SelectItem(27);
                        }
                    }
                    else
                    {
                        nint selectedItemIndex = SDate.IndexOfSelectedItem;
                        SDate.SelectItem(selectedItemIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in SYC01");
            }
        }

        /// <summary>
        /// Adds one or more chosen files as sources. Each path is opened with MboxrdStorageReader
        /// and default MboxLoadOptions before it is listed, and the reader is disposed at the end
        /// of each loop pass. Paths that FindFileInInputList reports are skipped.
        /// </summary>
        [Action("Tab1AddFilesClick:")]
        void Tab1AddFilesClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openDlg = NSOpenPanel.OpenPanel;
                openDlg.CanChooseFiles = true;
                openDlg.AllowsMultipleSelection = true;
                openDlg.CanChooseDirectories = false;

                // RunModal returns 1 for OK; Cancel or closing the panel skips every change.
                if (openDlg.RunModal() == 1)
                {
                    var urls = openDlg.Urls;
                    int flag = 0;
                    foreach (var cc in urls)
                    {
                        string fileName = cc.Path;

                        // Any exception from opening a file leaves the loop, so files earlier in
                        // the selection stay added while that file and later ones are not.
                        MboxLoadOptions loadOptions = new MboxLoadOptions();
                        using MboxrdStorageReader mboxStorageReader = new MboxrdStorageReader(fileName, loadOptions);

                        // The path is appended to inputList and, wrapped in a Tab1Table, to the
                        // table's list in the same step.
                        if (!FindFileInInputList(fileName))
                        {
                            inputList.Add(fileName);
                            this.Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(fileName));
                        }
                    }

                    if (flag == 1)
                    {
                        var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "Please add valid olm file.", Icon = NSImage.ImageNamed(NSImageName.Caution) };
                        alert.RunModal();
                    }

                    // DataSource and Delegate are reassigned and the table reloaded so the new
                    // rows appear; a fresh Tab1TableDelegate is built each time around the same
                    // data source object.
                    this.Tab1Table.DataSource = Tab1DataSourceObj;
                    this.Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    this.Tab1Table.ReloadData();
                }
            }
            catch (NullReferenceException ex)
            {
                // The NullReferenceException and ArgumentNullException catches must stay ahead of
                // the general Exception one. Each logs with its own numbered suffix and shows the
                // full exception text in a warning alert.
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFilesClick01 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
            catch (ArgumentNullException ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFilesClick02 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFilesClick03 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Adds chosen folders as sources. The entry in inputList gets a "_D" suffix, so /data/Mail
        /// is stored as /data/Mail_D, while the table shows the unsuffixed path. The duplicate
        /// check is given the suffixed form, so a folder is compared against other folder entries
        /// rather than against a file with the same path.
        /// </summary>
        [Action("Tab1AddFolderClick:")]
        void Tab1AddFolderClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openDlg = NSOpenPanel.OpenPanel;
                openDlg.CanChooseFiles = false;
                openDlg.AllowsMultipleSelection = true;
                openDlg.CanChooseDirectories = true;

                if (openDlg.RunModal() == 1)
                {
                    foreach (var cc in openDlg.Urls)
                    {
                        string fileName = cc.Path;
                        string orgFileName = fileName;
                        fileName = fileName + "_D";
                        if (!FindFileInInputList(fileName))
                        {
                            inputList.Add(fileName);
                            this.Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(orgFileName));
                        }
                    }

                    this.Tab1Table.DataSource = Tab1DataSourceObj;
                    this.Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    this.Tab1Table.ReloadData();
                }
            }
            catch (NullReferenceException ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFolderClick01 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
            catch (ArgumentNullException ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFolderClick02 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1AddFolderClick03 func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Empties both the table's list and inputList and reloads the table, so later additions
        /// start from an empty set and no earlier path counts as a duplicate.
        /// </summary>
        [Action("Tab1RemoveAllClick:")]
        void Tab1RemoveAllClick(NSObject sender)
        {
            try
            {
                this.Tab1DataSourceObj.Tab1TableList.Clear();
                this.Tab1Table.DataSource = Tab1DataSourceObj;
                this.Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                this.Tab1Table.ReloadData();
                inputList.Clear();
            }
            catch (Exception ex)
            {
                string oveMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + oveMsg + " in VC.Tab1RemoveAllClick func");
                var alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = oveMsg, Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
            }
        }

    }
}
