/*
 * Drives the date-range controls, the help link and the forward button of a tabbed export wizard.
 * The DateRange checkbox enables or greys out the start and end date popups. The end-date handlers
 * move the selected day back when it does not fit the chosen month and year. NextButtonClick moves
 * forward one tab per click: from the first tab it needs at least one listed source and starts a
 * background scan, and from the second it collects the ticked tree items. From the third it
 * validates account or destination input, copies every option into shared controller fields and
 * starts the export worker. Fields such as IMAPEmail, strDestFilePath, bDateFlag and the PST
 * options are all written before RunWorkerAsync is called, and the background workers run with
 * them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using AppKit;
using Foundation;
using Aspose.Email.Clients.Exchange;
using System.Net.Security;
using Aspose.Email.Clients;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Treats the date-range group as one unit: the eight start and end day, month and year
        /// popups and their two labels follow the checkbox. NextButtonClick reads the dates only
        /// when DateRange is On.
        /// </summary>
        [Action("DateRangeClick:")]
        void DateRangeClick(NSObject sender)
        {
            if (DateRange.State == NSCellStateValue.On)
            {
                SDLabel.Enabled = true;
                EDateLabel.Enabled = true;
                SDate.Enabled = true;
                EDate.Enabled = true;
                SMonth.Enabled = true;
                EMonth.Enabled = true;
                SYear.Enabled = true;
                EYear.Enabled = true;

                // Label colour depends on iBKMode: a value of 1 gives black text and any other
                // value gives white. Turning the group off sets both labels to light gray whatever
                // iBKMode holds.
                if (iBKMode == 1)
                {
                    SDLabel.TextColor = NSColor.Black;
                    EDateLabel.TextColor = NSColor.Black;
                }
                else
                {
                    SDLabel.TextColor = NSColor.White;
                    EDateLabel.TextColor = NSColor.White;
                }
                
            }
            else
            {
                // Disabled popups keep their last selection. They are ignored later because
                // NextButtonClick sets bDateFlag to false when DateRange is Off.
                SDLabel.Enabled = false;
                EDateLabel.Enabled = false;
                SDate.Enabled = false;
                EDate.Enabled = false;
                SMonth.Enabled = false;
                EMonth.Enabled = false;
                SYear.Enabled = false;
                EYear.Enabled = false;
                SDLabel.TextColor = NSColor.LightGray;
                EDateLabel.TextColor = NSColor.LightGray;
            }
        }

        /// <summary>
        /// Keeps the end day valid after the day popup changes by moving the selection back to the
        /// last valid entry for the month. The popup is compared by its title parsed as a number
        /// but is set by index, so index 28 is the 29th entry, 27 the 28th and 29 the 30th.
        /// </summary>
        [Action("EDateClick:")]
        void EDateClick(NSObject sender)
        {
            // February uses the Gregorian leap rule on the end year: divisible by 4 but not by
            // 100, or divisible by 400. For 2024 the test passes and day 31 is cut back to the
            // 29th entry. For 1900 (divisible by 100, not by 400) it fails and the day is cut to
            // the 28th entry. 2000 passes through the 400 clause.
            if (EMonth.SelectedItem.Title == "Feb")
            {
                // int.Parse requires a numeric year title. A FormatException here is not caught in
                // this handler, whereas EYearClick catches and logs the same kind of error.
                int yr = int.Parse(EYear.SelectedItem.Title);
                if ((yr % 4 == 0 && yr % 100 != 0) || yr % 400 == 0)
                {
                    if (int.Parse(EDate.SelectedItem.Title) > 29)
                    {
                        EDate.SelectItem(28);
                    }
                }
                else
                {
                    if (int.Parse(EDate.SelectedItem.Title) > 28)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            // The 30-day months are matched by their three-letter titles, and a day above 30
            // becomes the 30th entry (index 29). Months not named here, including the 31-day
            // months, leave the day as it is.
            if (EMonth.SelectedItem.Title == "Apr" && int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(29);
            }
            if (EMonth.SelectedItem.Title == "Jun" && int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(29);
            }
            if (EMonth.SelectedItem.Title == "Sep" && int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(29);
            }
            if (EMonth.SelectedItem.Title == "Nov" && int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(29);
            }
        }

        /// <summary>
        /// Applies the same clamping as EDateClick, but it is triggered by a month change. For
        /// example, switching from "Jan" with day 31 to "Apr" moves the day to the 30th entry. Here
        /// the 30-day checks sit in the else branch, so February is handled only by the leap-year
        /// block.
        /// </summary>
        [Action("EMonthClick:")]
        void EMonthClick(NSObject sender)
        {
            if (EMonth.SelectedItem.Title == "Feb")
            {
                // The end year is read here because February's limit depends on it. Choosing "Feb"
                // with day 30 gives the 28th entry in 2023 and the 29th entry in 2024.
                int yr = int.Parse(EYear.SelectedItem.Title);
                if ((yr % 4 == 0 && yr % 100 != 0) || yr % 400 == 0)
                {
                    if (int.Parse(EDate.SelectedItem.Title) > 29)
                    {
                        EDate.SelectItem(28);
                    }
                }
                else
                {
                    if (int.Parse(EDate.SelectedItem.Title) > 28)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            else
            {
                if (EMonth.SelectedItem.Title == "Apr" && int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(29);
                }
                if (EMonth.SelectedItem.Title == "Jun" && int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(29);
                }
                if (EMonth.SelectedItem.Title == "Sep" && int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(29);
                }
                if (EMonth.SelectedItem.Title == "Nov" && int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(29);
                }
            }
        }

        /// <summary>
        /// A year change can only make a February day invalid, since the other month lengths do not
        /// depend on the year, so only "Feb" is tested. Parse or selection errors are caught and
        /// logged instead of leaving the action.
        /// </summary>
        [Action("EYearClick:")]
        void EYearClick(NSObject sender)
        {
            try
            {
                int yr = int.Parse(EYear.SelectedItem.Title);
                if ((yr % 4 == 0 && yr % 100 != 0) || yr % 400 == 0)
                {
                    // In a leap year only days above 29 need moving, so Feb 29 stays selected when
                    // 2024 is picked. Moving from 2024 to 2023 with Feb 29 selected goes through
                    // the 28-day branch below.
                    if (EMonth.SelectedItem.Title == "Feb" && int.Parse(EDate.SelectedItem.Title) > 29)
                    {
                        // An inner catch logs a SelectItem failure under its own tag, so the log
                        // shows which step failed.
                        try
                        {
                            EDate.SelectItem(28);
                        }
                        catch (Exception ex)
                        {
                            string exstr = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + exstr + " in EC01");
                        }
                    }

                }
                else
                {
                    if (EMonth.SelectedItem.Title == "Feb" && int.Parse(EDate.SelectedItem.Title) > 28)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            catch (Exception e)
            {
                string exstr = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + exstr + " in EC13");
            }
        }

        /// <summary>
        /// Opens the address in Constants.HELPURL through Process.Start. A failure is only written
        /// to the error log and no message is shown.
        /// </summary>
        [Action("HelpButtonClick:")]
        void HelpButtonClick(NSObject sender)
        {
            try
            {
                Process.Start(Constants.HELPURL);
            }
            catch (Exception ex)
            {
                string newStr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + newStr + " in VC.HelpButtonClick func");
            }

        }

        #region NextButtonClick

        /// <summary>
        /// Each click moves the wizard forward by one tab. Three try blocks test TabView.Selected
        /// in turn for Tab1, Tab2 and Tab3, and every successful branch ends with return. Each
        /// later block re-reads TabView.Selected, which the branch has just changed, so without the
        /// return a later block could also run in the same click.
        /// </summary>
        [Action("NextButtonClick:")]
        void NextButtonClick(NSObject sender)
        {
            try
            {
                if (TabView.Selected == Tab1)
                {
                    // An empty Tab1TableList means nothing has been added yet, so an informational
                    // alert is shown and the tab does not change.
                    if (Tab1DataSourceObj.Tab1TableList.Count == 0)
                    {
                        NSAlert objAlert = new NSAlert();
                        objAlert.AlertStyle = NSAlertStyle.Informational;
                        objAlert.InformativeText = "You have not selected any files or folders.";
                        objAlert.MessageText = "Details Missing";
                        objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                        objAlert.RunModal();
                        return;
                    }

                    // Next is disabled before the scan starts so that a second click cannot start
                    // another scan. It is still disabled when this branch returns.
                    NextButton.Enabled = false;

                    // The wait cursor on the second tab is shown before the switch, so activity is
                    // visible while the worker scans.
                    Tab2WaitCursor.Hidden = false;
                    Tab2ShowBusyCursor();

                    NSTabViewItem target = TabView.Item(1);
                    TabView.Select(target);
                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Enabled = true;
                    StopButton.Hidden = true;
                    NextButton.Enabled = false;
                    NextButton.Hidden = false;
                    NextButton.Title = "Next";
                    Tab2WaitMessage2.StringValue = "OLM Files scanning is in progress";
                    Tab2WaitMessage.StringValue = " ";

                    // The scan runs on a BackgroundWorker so the click handler can return at once.
                    // Only DoWork is wired here, with no completion handler attached.
                    BackgroundWorker objMultiFileBackgroundWorker = new BackgroundWorker();
                    objMultiFileBackgroundWorker.DoWork += new DoWorkEventHandler(bkThreadTab1Next_DoWork);
                    objMultiFileBackgroundWorker.RunWorkerAsync();
                    return;
                }
            }
            catch (Exception ex)
            {
                // If anything in the Tab1 step throws, the busy cursor is stopped and Next is
                // re-enabled so the user can try again. The full exception text becomes the alert
                // message.
                Tab2StopBusyCursor();
                NextButton.Enabled = true;
                string strErrMessage = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.NextButtonClick01 func");
                NSAlert objAlert = new NSAlert();
                objAlert.AlertStyle = NSAlertStyle.Informational;
                objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                objAlert.MessageText = strErrMessage;
                objAlert.RunModal();
                return;
            }

            try
            {
                // On the second tab the three lists are emptied before GetSelectedItems walks
                // nodeTree, so items from an earlier pass through this tab are not carried over.
                // The count check below relies on that call refilling inputListFin.
                if (TabView.Selected == Tab2)
                {
                    inputListFin.Clear();
                    SkipFileIndexList.Clear();
                    SkipFileNameList.Clear();
                    GetSelectedItems(nodeTree);

                    // With no selected item the wizard stays on Tab2 and shows an alert.
                    if (inputListFin.Count <= 0)
                    {
                        NSAlert objAlert = new NSAlert();
                        objAlert.AlertStyle = NSAlertStyle.Informational;
                        objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                        objAlert.InformativeText = "You have not selected any files or folders.";
                        objAlert.MessageText = "Details Missing";
                        objAlert.RunModal();
                        return;
                    }

                    // Leaving Tab2 relabels Next as "Export" and keeps it enabled, so the next
                    // click, made on the third tab, runs the export block below.
                    NSTabViewItem target = TabView.Item(2);
                    TabView.Select(target);
                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Hidden = true;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                    NextButton.Title = "Export";
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors from the Tab2 step are logged under their own tag and shown. The method
                // then returns without trying the Tab3 block.
                string strErrMessage = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.NextButtonClick02 func");
                NSAlert objAlert = new NSAlert();
                objAlert.AlertStyle = NSAlertStyle.Informational;
                objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                objAlert.MessageText = strErrMessage;
                objAlert.RunModal();
                return;
            }
            try
            {
                if (TabView.Selected == Tab3)
                {
                    // The results table on the last tab is emptied, rebound to its data source and
                    // delegate, and reloaded before any validation. A previous run's rows are
                    // therefore gone even when validation stops this click.
                    Tab4DataSourceObj.Tab4TableList.Clear();

                    this.Tab4Table.DataSource = Tab4DataSourceObj;
                    this.Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                    this.Tab4Table.ReloadData();

                    // Each export type has its own required fields, checked in order. The first
                    // empty field shows an alert and ends the click. The checks look at the raw
                    // length, and the stored values are trimmed afterwards.
                    if (PopupExportType.SelectedItem.Title == "IMAP")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered IMAP email address.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered IMAP password.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditHost.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered IMAP host.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPort.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered IMAP port.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        // For plain IMAP all four values come from the form, and the port is kept
                        // as a string.
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Tab3Box4EditHost.StringValue.Trim();
                        IMAPPort = Tab3Box4EditPort.StringValue.Trim();
                    }
                    else if (PopupExportType.SelectedItem.Title == "Gmail")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered gmail email address.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered gmail password.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        // Gmail needs only address and password from the form. The host comes from
                        // Constants.GMAIL_HOST and the port is fixed at "993".
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Constants.GMAIL_HOST;
                        IMAPPort = "993";
                    }
                    else if (PopupExportType.SelectedItem.Title == "Outlook")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered outlook email address.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered outlook password.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Constants.OUTLOOK_HOST;
                        IMAPPort = "993";
                    }
                    else if (PopupExportType.SelectedItem.Title == "Yahoo")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered yahoo email address.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered Yahoo password.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Constants.YAHOO_HOST;
                        IMAPPort = "993";
                    }
                    else if (PopupExportType.SelectedItem.Title == "Office365")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered Office 365 id";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered Office 365 password.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        // Office365 uses the same Constants.OUTLOOK_HOST as the Outlook and
                        // Hotmail branches, with port "993".
                        IMAPHost = Constants.OUTLOOK_HOST;
                        IMAPPort = "993";
                    }
                    else if (PopupExportType.SelectedItem.Title == "Exchange Server")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered  Exchange Server Domain\\User Name";
                            objAlert.MessageText = "Data Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered Exchange Server password.";
                            objAlert.MessageText = "Data Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditHost.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered Server Name";
                            objAlert.MessageText = "Data Missing";
                            objAlert.RunModal();
                            return;
                        }
                        // Exchange credentials go into the separate EWSEmail, EWSPass and
                        // EWSServer fields rather than the IMAP ones. The host box is read as the
                        // server name, and the port box is not checked for this type.
                        EWSEmail = Tab3Box4EditEmail.StringValue.Trim();
                        EWSPass = Tab3Box4EditPassword.StringValue.Trim();
                        EWSServer = Tab3Box4EditHost.StringValue.Trim();
                        IMAPPort = "993";
                    }
                    else if (PopupExportType.SelectedItem.Title == "Hotmail")
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered hotmail id.";
                            objAlert.MessageText = "Data Missing";
                            objAlert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not entered hotmail password.";
                            objAlert.MessageText = "Data Missing";
                            objAlert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Constants.OUTLOOK_HOST;
                        IMAPPort = "993";
                    }
                    else
                    {

                        // Every remaining export type needs only a destination path, and no
                        // account fields are checked for it.
                        if (DestPathField.StringValue.Length == 0)
                        {
                            NSAlert objAlert = new NSAlert();
                            objAlert.AlertStyle = NSAlertStyle.Informational;
                            objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                            objAlert.InformativeText = "You have not selected destination path.";
                            objAlert.MessageText = "Details Missing";
                            objAlert.RunModal();
                            return;
                        }
                    }
                    // With the range on, GetTab3Date fills nsDate1 and nsDate2 by ref. If it
                    // throws, the error is logged and bDateFlag is set to false, so the export
                    // still starts as if the range were off.
                    if (DateRange.State == NSCellStateValue.On)
                    {
                        try
                        {
                            GetTab3Date(ref nsDate1, ref nsDate2);
                            bDateFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string strExpMessage = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strExpMessage + " in VC.GWS01");
                            bDateFlag = false;
                        }
                    }
                    else
                    {
                        bDateFlag = false;
                    }

                    // From here the click commits to the export: the progress tab is shown, Back
                    // is disabled, Stop is shown and Next is hidden.
                    NSTabViewItem target = TabView.Item(3);
                    TabView.Select(target);
                    FirstProgressBar.Hidden = false;
                    FirstProgressBar.StartAnimation(this);

                    BackButton.Enabled = false;
                    BackButton.Hidden = false;
                    StopButton.Hidden = false;
                    StopButton.Enabled = true;
                    NextButton.Enabled = false;
                    NextButton.Hidden = true;

                    // Counters and progress displays are reset so that a second export in the same
                    // session starts from zero.
                    iFileCount = 0;
                    Tab4ProgressBar.DoubleValue = 0;
                    Tab4FileCount.DoubleValue = 0;
                    Tab4StatusText.StringValue = "";
                    Progress = 0;
                    IntermediateProgress = 0;

                    // GetSelectedExportType runs before iExportType is compared further down at
                    // the destination step.
                    GetSelectedExportType();

                    try
                    {
                        // The two mailbox checkboxes map directly to bPMailBox and bAMailBox. If
                        // reading them fails, the error is logged and the flags keep their
                        // previous values.
                        if (Tab3Box4PCheck.State == NSCellStateValue.Off)
                        {
                            bPMailBox = false;
                        }
                        else
                        {
                            bPMailBox = true;
                        }
                        if (Tab3Box4ACheck.State == NSCellStateValue.Off)
                        {
                            bAMailBox = false;
                        }
                        else
                        {
                            bAMailBox = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        string strExpMessage = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strExpMessage + " in NBC1010098");
                    }




                    // bOnePSTPerOLM and bSplitPST mirror their checkboxes. The naming popup and
                    // the size popup are stored as zero-based selected indexes, not titles.
                    // PSTSplitSizeCalculation is called only after all of these are stored.
                    if (CheckPST1.State == NSCellStateValue.On)
                    {
                        bOnePSTPerOLM = true;
                    }
                    else
                    {
                        bOnePSTPerOLM = false;
                    }
                    if (CheckPst2.State == NSCellStateValue.On)
                    {
                        bSplitPST = true;
                    }
                    else
                    {
                        bSplitPST = false;
                    }
                    SelectedNamingCon = (int)PopupNameCon.IndexOfSelectedItem;
                    iPSTSizeVal = (int)CheckPST3.IndexOfSelectedItem;

                    PSTSplitSizeCalculation();

                    // StopFlag is cleared before the worker starts. Otherwise a true value left by
                    // an earlier stopped run would still be set.
                    StopFlag = false;

                    // The output folder name is built from the current local time, with each part
                    // padded to two digits except the year. For 5 March 2024 at 09:07:03, Day "5"
                    // becomes "05" through Insert(0, "0"), and strDateName is "05-03-2024
                    // 09:07:03".
                    DateTime myVal = System.DateTime.Now;

                    string strDateName = string.Empty;
                    string myDateStrDay = myVal.Day.ToString();
                    if (myDateStrDay.Length == 1)
                    {
                        myDateStrDay = myDateStrDay.Insert(0, "0");
                    }
                    string myDateStrMonth = myVal.Month.ToString();
                    if (myDateStrMonth.Length == 1)
                    {
                        myDateStrMonth = myDateStrMonth.Insert(0, "0");
                    }
                    string myDateStrYear = myVal.Year.ToString();
                    string myDateHrs = myVal.Hour.ToString();
                    if (myDateHrs.Length == 1)
                    {
                        myDateHrs = myDateHrs.Insert(0, "0");
                    }
                    string myDateMin = myVal.Minute.ToString();
                    if (myDateMin.Length == 1)
                    {
                        myDateMin = myDateMin.Insert(0, "0");
                    }
                    string myDateSec = myVal.Second.ToString();
                    if (myDateSec.Length == 1)
                    {
                        myDateSec = myDateSec.Insert(0, "0");
                    }
                    strDateName = myDateStrDay + "-" + myDateStrMonth + "-" + myDateStrYear + " " + myDateHrs + ":" + myDateMin + ":" +
                          myDateSec;
                    // The prefix defaults to the first assignment and is replaced when
                    // Constants.PRODUCTROOTDIR equals one of the three names tested. The rest of
                    // the path, strDestFilePathTab3 plus "/" plus prefix, underscore and
                    // timestamp, is the same in every case.
                    strDestFilePath =  strDestFilePathTab3 + "/TalsaTix_" + strDateName;
                    if (Constants.PRODUCTROOTDIR == "SyriRa")
                    {
                        strDestFilePath =  strDestFilePathTab3 + "/SyriRa_" + strDateName;
                    }
                    else if (Constants.PRODUCTROOTDIR == "LanvoTro")
                    {
                        strDestFilePath =  strDestFilePathTab3 + "/LanvoTro_" + strDateName;
                    }
                    else if (Constants.PRODUCTROOTDIR == "Calromex")
                    {
                        strDestFilePath =  strDestFilePathTab3 + "/Calromex_" + strDateName;
                    }

                    // For the mail-server types listed here no local folder is created, and only
                    // the default-folder checkbox is read into bDefaultFolder. Every other type
                    // gets the timestamped directory created on disk.
                    if (iExportType == (int)Constants.MailServerType.OUTLOOK || iExportType == (int)Constants.MailServerType.OFFICE365 || iExportType == (int)Constants.MailServerType.HOTMAIL || iExportType == (int)Constants.MailServerType.EXCHANGE || iExportType == (int)Constants.MailServerType.GSUITE || iExportType == (int)Constants.MailServerType.YANDEX || iExportType == (int)Constants.MailServerType.THUNDERBIRD)
                    {
                        try
                        {
                            if (Tab3DefaultFolder.State == NSCellStateValue.On)
                            {
                                bDefaultFolder = true;
                            }
                            else
                            {
                                bDefaultFolder = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            string strExpMessage = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strExpMessage + " in NBC10101");
                        }
                    }
                    else
                    {
                        try
                        {
                            // If the directory cannot be created, strDestFilePath falls back to
                            // the folder chosen on Tab3. Output then goes directly into that
                            // folder and the export still starts.
                            System.IO.Directory.CreateDirectory(strDestFilePath);
                        }
                        catch (Exception ex)
                        {
                            string strExpMessage = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strExpMessage + " in VC.NBC0233 func");
                            strDestFilePath = strDestFilePathTab3;
                        }
                    }

                    // The display copy is taken after the fallback, so it shows the path actually
                    // in use.
                    strDestFilePathForDisplay = strDestFilePath;

                    // The per-run contact, mail and calendar totals are zeroed before the worker
                    // starts.
                    iTotContactsInOLM = 0;
                    iTotMailInOLM = 0;
                    iTotCalendarInOLM = 0;

                    HideXButton();

                    BackgroundWorker objMultiFileBackgroundWorker = new BackgroundWorker();

                    // The worker body is chosen by the popup title. Office365, Exchange Server,
                    // Outlook and Hotmail use bkThreadTab4Next_DoWorkEWS, and all other titles,
                    // including IMAP, Gmail and Yahoo, use bkThreadTab4Next_DoWork. This title
                    // list is separate from the iExportType list above, which also names GSUITE,
                    // YANDEX and THUNDERBIRD.
                    if (PopupExportType.SelectedItem.Title == "Office365" || PopupExportType.SelectedItem.Title == "Exchange Server" || PopupExportType.SelectedItem.Title == "Outlook" || PopupExportType.SelectedItem.Title == "Hotmail")
                    {
                        objMultiFileBackgroundWorker.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkEWS);
                    }
                    else
                    {
                        objMultiFileBackgroundWorker.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
                    }

                    // The single VCF and ICS flags are set before RunWorkerAsync, so they are
                    // already in place when the worker starts.
                    if (Tab3SingleVCF.State == NSCellStateValue.On)
                    {
                        singleVCFFlag = true;
                    }
                    else
                    {
                        singleVCFFlag = false;
                    }

                    if (Tab3SingleICS.State == NSCellStateValue.On)
                    {
                        singleICSFlag = true;
                    }
                    else
                    {
                        singleICSFlag = false;
                    }

                    // The worker is started last, after every shared field above has been written.
                    // Nothing here waits for it, so the click handler returns while the export
                    // runs.
                    objMultiFileBackgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the Tab3 step hides the first progress bar and shows the
                // exception text. Tab selection and button states already changed in the block
                // stay as they were set.
                HideFirstProgressBar();
                string strErrMessage = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.NextButtonClick04 func");
                NSAlert objAlert = new NSAlert();
                objAlert.AlertStyle = NSAlertStyle.Informational;
                objAlert.Icon = NSImage.ImageNamed(NSImageName.StatusUnavailable);
                objAlert.MessageText = strErrMessage;
                objAlert.RunModal();
            }
        }
        #endregion
    }
}
