/*
 * Turns parsed mail messages into CSV rows and export file names, and keeps an encrypted config
 * file with one entry per line that decides which product edition the window shows.
 * GetCSVStringFromEmail and GetSavingName read the same message through both its MapiMessage and
 * MailMessage forms. GetSavingName also relies on the SelectedNamingCon field to pick a naming
 * pattern. CreateConfigFile gives a fresh file its header line, AddEntryInToConfigFile only
 * appends, and ReadEntryFromConfigFile and CheckProductType decrypt the lines one at a time
 * looking for a key prefix. The license dialog segue rereads the PType entry and passes it to
 * ShowProductType, which sets the title, the activation button and the export choices.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using Aspose.Email;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Methods
        /// <summary>
        /// Builds one CSV row from a message: delivery time, subject, body, sender, To, Cc,
        /// attachment names, then the folder path when any attachment name was found. Each field is
        /// wrapped in double quotes and followed by a comma, so the row ends with a comma. Each
        /// field has its own try/catch, so a failing field becomes an empty quoted field and the
        /// columns after it keep their places. If an error escapes, the partly built row is still
        /// returned. Attachments are also saved to disk along the way.
        /// </summary>
        public string GetCSVStringFromEmail(MapiMessage mapiMessageObj, MailMessage mailMessageObj, string strFolderPath)
        {
            string str1 = string.Empty;
            try
            {
                var DoubleQuote = '"';
                var comma = ',';

                try
                {
                   // DeliveryTime is written with DateTime's default ToString, so the text follows
                   // the current culture's date and time format.
                   DateTime originalDateTime =  mapiMessageObj.DeliveryTime;
                    str1 = str1 + DoubleQuote.ToString() + originalDateTime + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                try
                {
                    // Double quotes are removed rather than escaped because the field is wrapped
                    // in quotes. A null Subject throws here and falls through to the empty field.
                    str1 = str1 + DoubleQuote.ToString() + mapiMessageObj.Subject.Replace("\"", "") + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                try
                {
                    string strBody = mapiMessageObj.Body;
                    strBody = strBody.Replace("\"", "");
                    // The body is cut to at most 32500 characters, so a 40000-character body keeps
                    // its first 32500. Commas are left in because the field is quoted.
                    if (strBody.Length > 32500)
                    {
                        strBody = strBody.Remove(32500);
                    }
                    str1 = str1 + DoubleQuote.ToString() + strBody + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                try
                {
                    string strFrom = mapiMessageObj.SenderEmailAddress;
                    strFrom = strFrom.Replace("\"", "");
                    // Commas in the address become semicolons, so "a@x, b@y" is written as "a@x;
                    // b@y". The To and Cc fields below get the same treatment.
                    strFrom = strFrom.Replace(",", ";");
                    str1 = str1 + DoubleQuote.ToString() + strFrom + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                try
                {
                    string strTo = mapiMessageObj.DisplayTo;
                    strTo = strTo.Replace("\"", "");
                    strTo = strTo.Replace(",", ";");
                    str1 = str1 + DoubleQuote.ToString() + strTo + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                try
                {
                    string strCC = mapiMessageObj.DisplayCc;
                    strCC = strCC.Replace("\"", "");
                    strCC = strCC.Replace(",", ";");
                    str1 = str1 + DoubleQuote.ToString() + strCC + DoubleQuote.ToString() + comma.ToString();
                }
                catch
                {
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                }

                
                string strAttachmentNames = string.Empty;
                try
                {
                    // The attachment list comes from converting the MailMessage form with Unicode
                    // MAPI conversion, not from mapiMessageObj.
                    foreach (MapiAttachment attachment in MapiMessage.FromMailMessage(mailMessageObj, MapiConversionOptions.UnicodeFormat).Attachments)
                    {
                        string attachmentName = string.Empty;
                        // The name is taken from LongFileName, then DisplayName, then FileName. If
                        // all three are null the name stays empty, and the attachment is neither
                        // listed nor saved.
                        if (attachment.LongFileName != null)
                        {
                            attachmentName = attachment.LongFileName;
                        }

                        else if (attachment.DisplayName != null)
                        {
                            attachmentName = attachment.DisplayName;
                        }
                        else if (attachment.FileName != null)
                        {
                            attachmentName = attachment.FileName;
                        }

                        if (attachmentName.Length > 0)
                        {
                            // The CSV list keeps the name with only quotes removed and puts "; "
                            // after each entry, so "a.pdf" and "b.png" give "a.pdf; b.png; ". The
                            // cleaned-up name built below is used only for the file on disk.
                            strAttachmentNames+= attachmentName.Replace("\"", "");
                            strAttachmentNames+= "; ";
                            // Characters that are unusable or awkward in file names become
                            // underscores: colon, asterisk, question mark, angle brackets, pipe,
                            // quote, both slashes, tab and newline. For example, "q1/q2:notes.txt"
                            // is saved as "q1_q2_notes.txt".
                            attachmentName = attachmentName.Replace(':', '_');
                            attachmentName = attachmentName.Replace('*', '_');
                            attachmentName = attachmentName.Replace('?', '_');
                            attachmentName = attachmentName.Replace('>', '_');
                            attachmentName = attachmentName.Replace('<', '_');
                            attachmentName = attachmentName.Replace('|', '_');
                            attachmentName = attachmentName.Replace('\"', '_');
                            attachmentName = attachmentName.Replace('\\', '_');
                            attachmentName = attachmentName.Replace('/', '_');
                            attachmentName = attachmentName.Replace('\t', '_');
                            attachmentName = attachmentName.Replace('\n', '_');

                            try
                            {
                                // A failed save is logged and the loop moves on, so the name is
                                // still listed in the CSV even when its file was not written.
                                string path = strFolderPath + "/" + attachmentName;
                                attachment.Save(path);
                            }
                            catch (Exception atchex)
                            {
                                string strMessageg = string.Format("{0} exception caught", atchex);
                                Log.WriteErrorLog(" " + strMessageg + " in ThreadRunFunc60 func");
                            }
                        }
                    }
                    // The list closes with its trailing "; " inside the quotes.
                    str1 = str1 + DoubleQuote.ToString() + strAttachmentNames + DoubleQuote.ToString() + comma.ToString();
                }
                catch (Exception error)
                {
                    // If conversion or iteration fails, this column is empty. Names collected
                    // before the failure stay in strAttachmentNames and still decide whether the
                    // folder column is added.
                    str1 = str1 + DoubleQuote.ToString() + DoubleQuote.ToString() + comma.ToString();
                    string strMessage = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + strMessage + " in ThreadRunFunc61 func");
                }

                try
                {
                    // The folder path column is added only when names were collected, so rows
                    // without attachments have one column fewer.
                    if (strAttachmentNames.Length > 0)
                    {
                        str1 = str1 + DoubleQuote.ToString() + strFolderPath + DoubleQuote.ToString() + comma.ToString();
                    }
                }
                catch (Exception error)
                {
                    string strMessage = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + strMessage + " in ThreadRunFunc62 func");
                }             
            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in ThreadRunFunc63 func");
            }            

            return str1;
        }

        /// <summary>
        /// Builds an export file name from the sender, subject and delivery date and time according
        /// to the SelectedNamingCon index 0–9. Subject and sender get the same character
        /// replacement as attachment names. iFileNo is used only by pattern 9. Any index outside
        /// 0–9 returns an empty string, and no extension is added here.
        /// </summary>
        public string GetSavingName(MapiMessage mapiMessage, MailMessage mailMessages, int iFileNo)
        {

            string FileName = string.Empty;
            string From = string.Empty;
            string Subject = string.Empty;
            string strDay = string.Empty;
            string strMonth = string.Empty;
            string strYear = string.Empty;
            string strHour = string.Empty;
            string strMinute = string.Empty;
            string strSecond = string.Empty;

            try
            {
                // A null Subject throws on Length. The exception is logged and Subject stays
                // empty, so the name still builds with an empty part. From below behaves the same
                // way.
                if (mailMessages.Subject.Length > 0)
                {
                    Subject = mailMessages.Subject;
                    Subject = Subject.Replace(':', '_');
                    Subject = Subject.Replace('*', '_');
                    Subject = Subject.Replace('?', '_');
                    Subject = Subject.Replace('>', '_');
                    Subject = Subject.Replace('<', '_');
                    Subject = Subject.Replace('|', '_');
                    Subject = Subject.Replace('\"', '_');
                    Subject = Subject.Replace('\\', '_');
                    Subject = Subject.Replace('/', '_');
                    Subject = Subject.Replace('\t', '_');
                    Subject = Subject.Replace('\n', '_');
                }
            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in GetSavingName01 func");
            }

            try
            {
                // From is the MailMessage sender's string form, not the MAPI sender address that
                // the CSV row uses.
                if (mailMessages.From.ToString().Length > 0)
                {
                    From = mailMessages.From.ToString();
                    From = From.Replace(':', '_');
                    From = From.Replace('*', '_');
                    From = From.Replace('?', '_');
                    From = From.Replace('>', '_');
                    From = From.Replace('<', '_');
                    From = From.Replace('|', '_');
                    From = From.Replace('\"', '_');
                    From = From.Replace('\\', '_');
                    From = From.Replace('/', '_');
                    From = From.Replace('\t', '_');
                    From = From.Replace('\n', '_');
                }
            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in GetSavingName02 func");
            }

            try
            {
                // Day, month, hour, minute and second are zero-padded to two digits, so day 5
                // gives "05" and hour 9 gives "09". The year is padded to four digits, so 99 gives
                // "0099".
                strDay = mapiMessage.DeliveryTime.Day.ToString();
                if (strDay.Length == 1)
                {
                    strDay = strDay.Insert(0, "0");
                }
                strMonth = mapiMessage.DeliveryTime.Month.ToString();
                if (strMonth.Length == 1)
                {
                    strMonth = strMonth.Insert(0, "0");
                }
                strYear = mapiMessage.DeliveryTime.Year.ToString();
                if (strYear.Length == 1)
                {
                    strYear = strYear.Insert(0, "000");
                }
                else if (strYear.Length == 2)
                {
                    strYear = strYear.Insert(0, "00");
                }
                else if (strYear.Length == 3)
                {
                    strYear = strYear.Insert(0, "0");
                }
                strHour = mapiMessage.DeliveryTime.Hour.ToString();
                if (strHour.Length == 1)
                {
                    strHour = strHour.Insert(0, "0");
                }
                strMinute = mapiMessage.DeliveryTime.Minute.ToString();
                if (strMinute.Length == 1)
                {
                    strMinute = strMinute.Insert(0, "0");
                }
                strSecond = mapiMessage.DeliveryTime.Second.ToString();
                if (strSecond.Length == 1)
                {
                    strSecond = strSecond.Insert(0, "0");
                }

            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);

                // When reading the MAPI delivery time fails, the MailMessage date is used instead.
                // These values are not zero-padded, so day 5 stays "5". Any parts already set
                // before the failure are overwritten.
                strDay = mailMessages.Date.Day.ToString();
                strMonth = mailMessages.Date.Month.ToString();
                strYear = mailMessages.Date.Year.ToString();                
                strHour = mailMessages.Date.Hour.ToString();                
                strMinute = mailMessages.Date.Minute.ToString();
                strSecond = mailMessages.Date.Second.ToString();


                Log.WriteErrorLog(" " + strMessage + " in GetSavingName03 func");
            }

            // The patterns are: 0 Subject_D-M-Y; 1 From_Subject_Y-M-D; 2 From_Subject_D-M-Y; 3
            // D-M-Y_From_Subject; 4 Y-M-D H_M_S_From_Subject; 5 Y-M-D-HM; 6 From_Y-M-D-HM; 7
            // M-D-Y_Subject_From; 8 Y-M-D_From_Subject; 9 the file number alone, so 17 gives "17".
            if (SelectedNamingCon == 0)
            {
                FileName = Subject + "_" + strDay + "-" + strMonth + "-" + strYear;
            }
            else if (SelectedNamingCon == 1)
            {
                FileName = From + "_" + Subject + "_" + strYear + "-" + strMonth + "-" + strDay;
            }
            else if (SelectedNamingCon == 2)
            {
                FileName = From + "_" + Subject + "_" + strDay + "-" + strMonth + "-" + strYear;
            }
            else if (SelectedNamingCon == 3)
            {
                FileName = strDay + "-" + strMonth + "-" + strYear + "_" + From + "_" + Subject;
            }
            else if (SelectedNamingCon == 4)
            {
                FileName = strYear + "-" + strMonth + "-" + strDay + " " + strHour + "_" + strMinute + "_" + strSecond + "_" + From + "_" + Subject;
            }
            else if (SelectedNamingCon == 5)
            {
                // Patterns 5 and 6 join hour and minute with no separator, so hour 09 and minute
                // 07 give "0907".
                FileName = strYear + "-" + strMonth + "-" + strDay + "-" + strHour + strMinute;
            }
            else if (SelectedNamingCon == 6)
            {
                FileName = From + "_" + strYear + "-" + strMonth + "-" + strDay + "-" + strHour + strMinute;
            }
            else if (SelectedNamingCon == 7)
            {
                FileName = strMonth + "-" + strDay + "-" + strYear + "_" + Subject + "_" + From;
            }
            else if (SelectedNamingCon == 8)
            {
                FileName = strYear + "-" + strMonth + "-" + strDay + "_" + From + "_" + Subject;
            }
            else if (SelectedNamingCon == 9)
            {
                FileName = iFileNo.ToString();
            }
            return FileName;
        }

        /// <summary>
        /// Creates CONFIGFILEPATH if needed, then creates or truncates the named file in it and
        /// writes one encrypted header line built from the product directory name. Any entries
        /// already in that file are lost. Errors are only logged, so callers cannot tell whether
        /// the file exists afterward.
        /// </summary>
        public void CreateConfigFile(string strFileName)
        {
            try
            {
                if (!Directory.Exists(CONFIGFILEPATH))
                {
                    Directory.CreateDirectory(CONFIGFILEPATH);
                }
                FileStream fs = new FileStream(CONFIGFILEPATH + "/" + strFileName, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter s = new StreamWriter(fs);
                string encdata1 = Security.Encrypt(Constants.PRODUCTNAMEDIR + " config File", Constants.SECURITY_KEY);
                s.WriteLine(encdata1.ToString());
                s.Close();
                fs.Close();

            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in CreateConfigFile func");
            }
        }

        /// <summary>
        /// Appends one encrypted line per entry to the fixed CONFIGFILENAMEWITHPATH, not to a name
        /// passed in. FileMode.Append creates that file if it is missing, but not its directory.
        /// Readers decrypt line by line, so each entry has to stay on one line.
        /// </summary>
        public void AddEntryInToConfigFile(string strData)
        {
            try
            {
                FileStream fs = new FileStream(CONFIGFILENAMEWITHPATH, FileMode.Append, FileAccess.Write);
                StreamWriter s = new StreamWriter(fs);
                string encdata1 = Security.Encrypt(strData, Constants.SECURITY_KEY);
                s.WriteLine(encdata1.ToString());
                s.Close();
                fs.Close();
            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in AddEntryInToConfigFile func");
            }
        }

        /// <summary>
        /// Looks up a key such as "PType:" in the named config file and returns the text after it.
        /// It returns "1" when the file is missing, and also on any error after showing a modal
        /// warning. It returns an empty string when no line contains the key.
        /// </summary>
        public string ReadEntryFromConfigFile(string strFileName, string strDataToRead)
        {
            string strValue = "";
            try
            {
                string strFile = CONFIGFILEPATH + "/" + strFileName;
                if (!File.Exists(strFile))
                {
                    return "1";
                }
                StreamReader r = new StreamReader(new FileStream(strFile, FileMode.Open, FileAccess.Read));
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    string decdata1;
                    decdata1 = Security.Decrypt(line, Constants.ENC_DEC_KEY);
                    if (decdata1.Contains(strDataToRead))
                    {
                        // The value is taken by skipping the key's length from the start of the
                        // line, so "PType:3" with key "PType:" gives "3". The first matching line
                        // wins.
                        strValue = decdata1.Substring(strDataToRead.Length);
                        break;
                    }
                }
            }
            catch (Exception error)
            {

                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in RConfig");
                NSAlert alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "ErrorCode008: Error in reading product config file. ",
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
                strValue = "1";
            }
            return strValue;
        }

        /// <summary>
        /// Reads the edition number from the fixed config file. It returns 1 or 2 from a "PType:"
        /// line, 0 when no such line holds one of those values, 1 when reading fails, and 3 when
        /// the file is missing. The missing-file case also shows an NSAlert and reveals the
        /// activation button, which AppKit expects on the main thread.
        /// </summary>
        public int CheckProductType()
        {
            int ProductType = 0;
            try
            {             
                if (!File.Exists(CONFIGFILENAMEWITHPATH))
                {
                    NSAlert alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        InformativeText = "Product config file is missing. You have to re-activate your product.",
                        MessageText = "Details Missing",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
                    };
                    alert.RunModal();
                    ActLic.Hidden = false;
                    ActLic.Enabled = true;

                    return 3;//exit with error
                }
                StreamReader r = new StreamReader(new FileStream(CONFIGFILENAMEWITHPATH, FileMode.Open, FileAccess.Read));
                string line;

                while ((line = r.ReadLine()) != null)
                {
                    string decdata1 = Security.Decrypt(line, Constants.SECURITY_KEY);
                    if (decdata1.Contains("PType:"))
                    {
                        // Substring(6) drops the six characters of "PType:", so "PType:2" gives
                        // "2". Other values such as "3" are skipped and the search goes on.
                        string strProductTypetemp = decdata1.Substring(6);
                        if (strProductTypetemp == "1")
                        {
                            ProductType = 1;
                            break;
                        }
                        else if (strProductTypetemp == "2")
                        {
                            ProductType = 2;
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {

                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in CheckProductType func");
                // A failure to read or decrypt counts as edition 1.
                ProductType = 1;
            }
            return ProductType;
        }

        #endregion
        /// <summary>
        /// For the license dialog, this subscribes to its HideActButton event and sets this
        /// controller as its presenter. For the about dialog only the presenter is set. Other segue
        /// identifiers get only the base behavior.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            string identifier = segue.Identifier;
            switch (identifier)
            {
                case "LicModalSegue":
                    var LicDlg = (segue.DestinationController as ActivateLicDlg);

                    // When the dialog raises the event, the activation button is hidden, the
                    // edition is reread from the config file, and ShowProductType refreshes the
                    // title and the popup. A missing file yields "1", which falls into the demo
                    // state and shows the button again.
                    LicDlg.HideActButton += (object s, EventArgs e) =>
                    {
                        ActLic.Hidden = true;                        
                        strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
                        ShowProductType();
                    };

                    LicDlg.Presentor = this;
                    break;
                case "AbtModalSegue":
                    (segue.DestinationController as CustomDialogController).Presentor = this;
                    break;
            }
        }

        // Title and export list by product type: 1 trial, 2 standard, 3 pro.
        public void ShowProductType()
        {
            try
            {
                // Edition "2" removes a fixed set of export targets from the popup by title, then
                // selects the first remaining entry.
                if (strProductType == "2")
                {
                    ActLic.Enabled = false;
                    ActLic.Hidden = true;
                    SetWindowTitle(Constants.STANDARD_PRODUCTNAME);
                    PopupExportType.RemoveItem("Gmail");
                    PopupExportType.RemoveItem("Outlook");
                    PopupExportType.RemoveItem("Hotmail");
                    PopupExportType.RemoveItem("Yahoo");
                    PopupExportType.RemoveItem("PDF");
                    PopupExportType.RemoveItem("Thunderbird");
                    PopupExportType.RemoveItem("Office365");
                    PopupExportType.RemoveItem("Exchange Server");
                    PopupExportType.RemoveItem("IMAP");
                    PopupExportType.RemoveItem("DOC");
                    PopupExportType.RemoveItem("TXT");
                    PopupExportType.SelectItem(0);
                }
                else if (strProductType == "3")
                {
                    // Edition "3" keeps every export target.
                    ActLic.Enabled = false;
                    ActLic.Hidden = true;
                    SetWindowTitle(Constants.PRO_PRODUCTNAME);
                }
                else
                {
                    // Any other value, including "1", "0" or an empty string, shows and enables
                    // the activation button and uses the demo title.
                    ActLic.Enabled = true;
                    ActLic.Hidden = false;
                    SetWindowTitle(Constants.PRODUCTNAMEDEMO);
                }                        
            }
            catch (Exception error)
            {
                string strMessage = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + strMessage + " in VC.SPT01");
            }
        }
    }
}
