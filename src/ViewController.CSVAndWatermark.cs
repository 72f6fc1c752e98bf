/*
 * Builds the pieces an export run needs: an IMAP connection from the user's host, port and
 * credentials; CSV rows for messages, contacts and calendar items from Aspose.Email MAPI objects;
 * and a text watermark stamped onto a finished PDF with iText. Each CSV builder reads one MAPI
 * field per try block. When a field cannot be read, it writes an empty quoted column instead, so
 * every row keeps the same column count. IMAPAppendAlert reports its outcome through
 * IMAPAppendAlertReturnFlag rather than a return value, and it replaces the shared imapClient
 * field. WaterMarkPdf writes a temporary copy of the PDF and then moves it over the original path.
 */
using System;
using System.IO;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.IO.Font;
using Foundation;
using AppKit;
using PdfDocument = iText.Kernel.Pdf.PdfDocument;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Rebuilds imapClient from the IMAPHost, IMAPPort, IMAPEmail and IMAPPass fields and sets
        /// IMAPAppendAlertReturnFlag for the caller. The flag is 1 after an unparsable port. It is
        /// 0 after a successful connect or after a failure caught by the outermost handler. If the
        /// ImapClient constructor throws, the failure is only logged and the flag keeps whatever
        /// value it had before. Each handler logs a distinct tag, VC.IAA01 to VC.IAA04, so the log
        /// shows which stage failed.
        /// </summary>
        public void IMAPAppendAlert()
        {
            try
            {
                // Releases the previous client before replacing it. Any exception here skips all
                // the later steps and lands in the outermost handler, which leaves the flag at 0.
                imapClient.Dispose();
                imapClient = null;
                // The 993 start value is overwritten by the parse below on success. It is never
                // used on failure, because the method returns.
                int iIMAPPort = 993;
                try
                {
                    // The port string is parsed even for the preset providers. So a bad port
                    // string stops the method before the preset host and port below are applied.
                    iIMAPPort = int.Parse(IMAPPort);
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in VC.IAA01");
                    // RunModal blocks until the user dismisses the warning. Only after that are
                    // the flag and return reached.
                    var alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                    alert.InformativeText = "Invalid port number- " + IMAPPort;
                    alert.MessageText = "Error";
                    alert.RunModal();
                    IMAPAppendAlertReturnFlag = 1;
                    return;
                }
                try
                {
                    // For the four preset account kinds, the user's host and port are replaced
                    // with a fixed host constant and port 993. The Office365 and Outlook types
                    // share the same host constant. Any other export type keeps the parsed port
                    // and the user-entered host.
                    if (iExportType == (int)IMAPExportType.Gmail)
                    {
                        iIMAPPort = 993;
                        IMAPHost = Constants.GMAIL_HOST;
                    }

                    if (iExportType == (int)IMAPExportType.Office365)
                    {
                        iIMAPPort = 993;
                        IMAPHost = Constants.OUTLOOK_HOST;
                    }

                    if (iExportType == (int)IMAPExportType.Yahoo)
                    {
                        iIMAPPort = 993;
                        IMAPHost = Constants.YAHOO_HOST;
                    }

                    if (iExportType == (int)IMAPExportType.Outlook)
                    {
                        iIMAPPort = 993;
                        IMAPHost = Constants.OUTLOOK_HOST;
                    }

                    try
                    {
                        // Aspose's constructor takes the host, port and credentials. Connection
                        // and login errors from it are handled by the catch below.
                        imapClient = new ImapClient(IMAPHost, iIMAPPort, IMAPEmail, IMAPPass);
                        // Auto lets the client negotiate the connection security itself rather
                        // than forcing one mode.
                        imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                        // The flag is set to 0 only after both the construction and the security
                        // setting succeed.
                        IMAPAppendAlertReturnFlag = 0;
                    }
                    catch (Exception IMAPAppendExceptionex)
                    {
                        var IMAPAppendmsg = string.Format("{0} exception caught", IMAPAppendExceptionex);
                        Log.WriteErrorLog(" " + IMAPAppendmsg + " in VC.IAA02");
                    }
                }
                catch (Exception IAA03Ex)
                {
                    var IMAPAppendmsg = string.Format("{0} exception caught", IAA03Ex);
                    Log.WriteErrorLog(" " + IMAPAppendmsg + " in VC.IAA03");
                }
            }
            catch (Exception IAA04Ex)
            {
                var IMAPAppendmsg = string.Format("{0} exception caught", IAA04Ex);
                Log.WriteErrorLog(" " + IMAPAppendmsg + " in VC.IAA04");
                // Any failure that escapes the inner handlers also reports 0, so the caller cannot
                // tell it apart from success by the flag alone.
                IMAPAppendAlertReturnFlag = 0;
            }
        }

        /// <summary>
        /// Produces one six-column CSV fragment for a mail item: delivery time, subject, body,
        /// sender address, To display line and Cc display line. Each column is wrapped in double
        /// quotes and followed by a comma, so the fragment ends with a trailing comma. A field that
        /// throws on read, for example a null string hitting Replace, becomes an empty quoted
        /// column, which keeps the columns aligned.
        /// </summary>
        private string GetEmailCSVString(MapiMessage mapiMessageItem)
        {
            string sbuf = string.Empty;
            try
            {
                // Character codes 34 and 44 are the double quote and the comma that frame and
                // separate every column.
                string sQuotedTxt = Convert.ToChar(34).ToString();
                string sSepTxt = Convert.ToChar(44).ToString();

                try
                {
                    // DeliveryTime.ToString() uses the current culture's date format, so the text
                    // in this column depends on the machine's locale.
                    DateTime datTemp = mapiMessageItem.DeliveryTime;
                    sbuf = sbuf + sQuotedTxt + datTemp.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    // An empty quoted column keeps the later columns in their places when the date
                    // cannot be read.
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // Inner quotes are doubled, the standard CSV escape. For example, a subject of
                    // say "hi" is written as "say ""hi""", so a reader does not end the field
                    // early.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Subject.Replace("\"", "\"\"") + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // The body is escaped the same way. Line breaks are left as they are, and they
                    // remain inside the quoted field.
                    string sTemp = mapiMessageItem.Body;
                    sTemp = sTemp.Replace("\"", "\"\"");
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // A null address throws at Replace, and the catch turns it into an empty
                    // column. That gives the same output as an empty address.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.SenderEmailAddress.Replace("\"", "\"\"") + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.DisplayTo.Replace("\"", "\"\"") + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.DisplayCc.Replace("\"", "\"\"") + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }
            }
            catch
            {
            }

            // If the outer try fails, the partial row built so far is still returned, and no error
            // is logged.
            return sbuf;
        }


        /// <summary>
        /// Produces one contact row of exactly 94 comma-terminated columns, in a fixed column order
        /// that the bare separators keep in place. The columns are name parts, company details,
        /// work and home addresses, phone and fax numbers, events, assistant, four categories,
        /// first child, three email addresses, gender, notes, spouse and four user fields. A bare
        /// sSepTxt adds an unquoted empty column. An empty pair of quotes adds a quoted empty
        /// column. Unlike the email builder, contact values are inserted without doubling embedded
        /// quotes, except the notes field.
        /// </summary>
        private string GetCSVString(MapiContact mapiMessageItem)
        {
            string sbuf = string.Empty;
            try
            {
                // These are char values here. Appending them to the string sbuf is string
                // concatenation, so each adds a single character.
                char sQuotedTxt = Convert.ToChar(34);
                char sSepTxt = Convert.ToChar(44);

                // The grouping try blocks only log, under tags GCS01 to GCS05. Per-field failures
                // are already turned into empty columns by the inner catches.
                try
                {
                    try
                    {
                        // A null value in string concatenation adds no text. So a missing prefix
                        // gives an empty quoted column without throwing, and only a null NameInfo
                        // reaches the catch.
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.NameInfo.DisplayNamePrefix + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.NameInfo.GivenName + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.NameInfo.MiddleName + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.NameInfo.Surname + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.NameInfo.Generation + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in GCS01");
                }

                try
                {
                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.ProfessionalInfo.CompanyName + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.ProfessionalInfo.DepartmentName + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.ProfessionalInfo.Title + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in GCS02");
                }

                try
                {
                    // Only the street, city, state or province, postal code and country of the
                    // work address are read. The two bare separators after the street hold two
                    // further address columns empty.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.WorkAddress.Street + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                // These two empty columns must stay paired with the street column. Removing one
                // shifts every later column left.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.WorkAddress.City + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.WorkAddress.StateOrProvince + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.WorkAddress.PostalCode + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.WorkAddress.Country + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in GCS03");
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.HomeAddress.Street + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.HomeAddress.City + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.HomeAddress.StateOrProvince + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.HomeAddress.PostalCode + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.PhysicalAddresses.HomeAddress.Country + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in GCS04");
                }

                // Seven empty columns sit between the home address and the assistant's phone
                // number. Counting them is how the 94-column total comes out, so any edit here
                // must keep the count.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Telephones.AssistantTelephoneNumber + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.ElectronicAddresses.BusinessFax.FaxNumber + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }

                    try
                    {
                        sbuf = sbuf + sQuotedTxt + mapiMessageItem.Telephones.BusinessTelephoneNumber + sQuotedTxt + sSepTxt;
                    }
                    catch
                    {
                        sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                    }
                }
                catch (Exception exportprocessEx)
                {
                    var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                    Log.WriteErrorLog(" " + exportprocessmsg + " in GCS05");
                }

                // Five empty columns separate the business phone from the home phone.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Telephones.HomeTelephoneNumber + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Telephones.MobileTelephoneNumber + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Telephones.OtherTelephoneNumber + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                // This column is always written as an empty quoted value rather than a bare comma.
                sbuf = sbuf + sQuotedTxt + "" + sQuotedTxt + sSepTxt;
                try
                {
                    // ToString() on the anniversary produces culture-formatted text. If reading it
                    // throws, the fixed placeholder text below is written instead of an empty
                    // column.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Events.WeddingAnniversary.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + "0-0-00" + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.ProfessionalInfo.Assistant + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Events.Birthday.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    // Birthday uses the same fallback placeholder as the anniversary.
                    sbuf = sbuf + sQuotedTxt + "0-0-00" + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;

                try
                {
                    // Categories are read by fixed index 0 to 3. A contact with fewer categories,
                    // or none, gets empty columns for the missing slots through the catch. Any
                    // fifth or later category is dropped.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Categories[0] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Categories[1] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Categories[2] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Categories[3] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // Only the first child is exported. An empty or null list gives an empty
                    // column.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.PersonalInfo.Children[0] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.ElectronicAddresses.Email1.EmailAddress + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }


                // A constant SMTP address-type column follows the first email address. The empty
                // column after it fills the next slot.
                sbuf = sbuf + sQuotedTxt + "SMTP" + sQuotedTxt + sSepTxt;
                sbuf = sbuf + sQuotedTxt + "" + sQuotedTxt + sSepTxt;

                try
                {
                    // The second and third email addresses are each followed by two empty columns,
                    // matching the spacing of the row layout.
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.ElectronicAddresses.Email2.EmailAddress + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.ElectronicAddresses.Email3.EmailAddress + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.PersonalInfo.Gender + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                // Ten empty columns separate gender from notes.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                try
                {
                    // Notes is the only contact field whose quotes are doubled, because free text
                    // is the most likely to contain them. A null note throws at Replace and
                    // becomes an empty column.
                    string sTemp = mapiMessageItem.PersonalInfo.Notes;
                    sTemp = sTemp.Replace("\"", "\"\"");
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                // Eight empty columns separate notes from the spouse name.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;
                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.PersonalInfo.SpouseName + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                // The four user fields close the row. The last one still adds a trailing comma,
                // like every other column.
                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.OtherFields.UserField1 + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.OtherFields.UserField2 + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.OtherFields.UserField3 + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.OtherFields.UserField4 + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }
            }
            catch (Exception exportprocessEx)
            {
                var exportprocessmsg = string.Format("{0} exception caught", exportprocessEx);
                Log.WriteErrorLog(" " + exportprocessmsg + " in GCS06");
            }
            // The row is returned even if the outermost catch fired, so a partial row can reach
            // the output.
            return sbuf;
        }

        /// <summary>
        /// Produces a twelve-column calendar row. The columns are subject, start, end, all-day
        /// flag, reminder ON/OFF, reminder file, two empty columns, billing, first category,
        /// location and mileage. Unlike the email builder, the values are inserted without escaping
        /// embedded quotes. A failing read yields an empty quoted column, and an exception outside
        /// the per-field blocks returns the partial row without logging.
        /// </summary>
        private string GetCalendarCSVString(MapiCalendar mapiMessageItem)
        {
            string sbuf = string.Empty;
            try
            {
                char sQuotedTxt = Convert.ToChar(34);
                char sSepTxt = Convert.ToChar(44);

                try
                {
                    sbuf = sbuf + sQuotedTxt + mapiMessageItem.Subject + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // Convert.ToDateTime normalises the start value to a DateTime before it is
                    // formatted with the current culture. If the conversion throws, the column is
                    // left empty.
                    DateTime datTemp = Convert.ToDateTime(mapiMessageItem.StartDate);
                    sbuf = sbuf + sQuotedTxt + datTemp.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    DateTime datTemp = Convert.ToDateTime(mapiMessageItem.EndDate);
                    sbuf = sbuf + sQuotedTxt + datTemp.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // bool.ToString() writes True or False, with a capital first letter.
                    bool result = mapiMessageItem.IsAllDay;
                    sbuf = sbuf + sQuotedTxt + result.ToString() + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // The reminder column holds the words ON or OFF instead of the boolean text
                    // used for the all-day column.
                    if (mapiMessageItem.ReminderSet)
                    {
                        sbuf = sbuf + sQuotedTxt + "ON" + sQuotedTxt + sSepTxt;
                    }
                    else
                    {
                        sbuf = sbuf + sQuotedTxt + "OFF" + sQuotedTxt + sSepTxt;
                    }
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    string sTemp = mapiMessageItem.ReminderFileParameter;
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                // Two empty columns sit between the reminder file and billing.
                sbuf = sbuf + sSepTxt;
                sbuf = sbuf + sSepTxt;

                try
                {
                    string sTemp = mapiMessageItem.Billing;
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    // Only the first category is exported. A null or empty array throws here and
                    // gives an empty column.
                    string[] sTempArr = mapiMessageItem.Categories;
                    sbuf = sbuf + sQuotedTxt + sTempArr[0] + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    string sTemp = mapiMessageItem.Location;
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }

                try
                {
                    string sTemp = mapiMessageItem.Mileage;
                    sbuf = sbuf + sQuotedTxt + sTemp + sQuotedTxt + sSepTxt;
                }
                catch
                {
                    sbuf = sbuf + sQuotedTxt + sQuotedTxt + sSepTxt;
                }
            }
            catch
            {
            }
            return sbuf;
        }

        /// <summary>
        /// Stamps a red, half-transparent text line near the upper middle of every page of the PDF
        /// at strFile, then replaces the file in place. The original is deleted once the stamped
        /// copy is fully written, and the copy is moved to the original path.
        /// </summary>
        protected void WaterMarkPdf(string strFile)
        {
            // Drops the last four characters, taken as the .pdf extension, and appends 1.pdf. For
            // example, /x/mail.pdf becomes /x/mail1.pdf. A path shorter than four characters makes
            // Remove throw.
            string outputPdf = strFile.Remove(strFile.Length - 4);
            outputPdf += ("1.pdf");
            // The reader and writer point at different files, because iText cannot write to the
            // file it is still reading.
            PdfDocument pdfDoc = new PdfDocument(new PdfReader(strFile), new PdfWriter(outputPdf));
            PdfCanvas over = new PdfCanvas(pdfDoc.GetFirstPage().NewContentStreamBefore(), new iText.Kernel.Pdf.PdfResources(), pdfDoc);
            // Helvetica is one of the standard PDF fonts, so no font file is needed. It is created
            // once and shared by all pages.
            PdfFont font = PdfFontFactory.CreateFont(FontProgramFactory.CreateFont("Helvetica"));
            int numberOfPages = pdfDoc.GetNumberOfPages();
            // iText page numbers start at 1, so the loop runs up to and including the page count.
            for (int i = 1; i <= numberOfPages; i++)
            {
                // A canvas built from the page appends to its content. The text is therefore drawn
                // over whatever the page already shows.
                PdfCanvas over1 = new PdfCanvas(pdfDoc.GetPage(i));
                over1.SetFillColor(iText.Kernel.Colors.ColorConstants.RED);
                // The watermark text is picked by comparing Constants.PRODUCTROOTDIR with three
                // product names. Any other value keeps this default text.
                string srtnmsg = "www.talsatix.com";
                if (Constants.PRODUCTROOTDIR == "SyriRa")
                {
                    srtnmsg = "www.syrira.com";
                }
                else if (Constants.PRODUCTROOTDIR == "LanvoTro")
                {
                    srtnmsg = "www.lanvotro.com";
                }
                else if (Constants.PRODUCTROOTDIR == "Calromex")
                {
                    srtnmsg = "www.ixmedex.com";
                }
                Paragraph p = new Paragraph(srtnmsg).SetFont(font).SetFontSize(30);
                // SaveState and RestoreState bracket the opacity change, so the graphics state of
                // content added to this page later is not affected by it.
                over1.SaveState();
                PdfExtGState gs1 = new PdfExtGState();
                // A fill opacity of 0.5 lets the page content show through the red text.
                gs1.SetFillOpacity((float)0.5);
                over1.SetExtGState(gs1);
                // The coordinates are in PDF points and are measured against the default page
                // size, which in iText is A4 (595 by 842 points). So x=297 is about the horizontal
                // centre. With TOP alignment, the text hangs below y=450. The rotation angle is 0.
                new Canvas(over1, pdfDoc, pdfDoc.GetDefaultPageSize()).ShowTextAligned(p, 297, 450, 1, TextAlignment.CENTER, VerticalAlignment.TOP, 0);
                over1.RestoreState();
            }
            // Close writes and releases the output file. It must run before the file moves below,
            // or the copy would be incomplete.
            pdfDoc.Close();
            // The original is deleted only after the stamped copy is complete, and the copy then
            // takes over the original name.
            File.Delete(strFile);
            File.Move(outputPdf, strFile);
            File.Delete(outputPdf);
        }
    }
}
