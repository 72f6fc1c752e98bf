/*
 * Turns one message exported as an XML file of OPF-named elements into an .eml file on disk. Two
 * text passes first cut body content out of the XML and write the shortened file back to strPath.
 * An XmlReader pass then walks that file and fills local strings and three attachment lists,
 * steered by strStartTag, which holds the most recent opening or closing tag. The collected values
 * go onto an Aspose MailMessage, inline references in the body are rewritten to attachment names,
 * a date is chosen, files already in the temp folder are attached, and the message is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using AppKit;
using Foundation;
using System.Xml.Serialization;
using ObjCRuntime;
using System.Security.Cryptography;
using Aspose.Email.Mapi;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using CoreGraphics;
using Microsoft.Identity.Client;
using System.Net;
using System.Xml;
using Aspose.Email;

namespace MacMBoxExport
{
	/**************************************************************
	* 
	*  Class : ViewController
	*  Extends : NSViewController
	* 
	**************************************************************/
	[Register ("ViewController")]
	public partial class ViewController : NSViewController
	{
        /**************************************************
         * Member Function: ReadXMLFile(
         *                   string strPath, 
         *                   string strEmlPath,
         *                   string strEntryPath)
         * Member of: ViewController
         * 
         **************************************************/
        private void ReadXMLFile (string strPath, string strEmlPath, string strEntryPath)
        {
            // strEntryPath is used only to decide which timestamp wins later. Any path holding
            // /Sent in any letter case marks the message as sent, which makes the sent time
            // preferred over the received time. Any path containing /Sent Mail also contains
            // /Sent, so the first test alone settles the flag. The match is on a substring
            // anywhere in the path, so Inbox/Sent Items/a.xml sets it too.
            bool blSent = false;
            if (strEntryPath.IndexOf("/Sent", 0, StringComparison.OrdinalIgnoreCase) != -1 ||
                strEntryPath.IndexOf("/Sent Mail", 0, StringComparison.OrdinalIgnoreCase) != -1)
            {
                blSent = true;
            }
            // Each local below receives the text of the element named in its trailing comment. All
            // of them stay empty when that element is absent, and most later steps test Length > 0
            // before using them.
            string strSubject = string.Empty; /* <OPFMessageCopySubject></OPFMessageCopySubject> */
            string strTo = string.Empty; //<OPFMessageCopyToAddresses></OPFMessageCopyToAddresses>
            string strFrom = string.Empty; //<OPFMessageCopyFromAddresses></OPFMessageCopyFromAddresses>
            string strBcc = string.Empty; // <OPFMessageCopyBCCAddresses>
            string strCc = string.Empty; //<OPFMessageCopyCCAddresses>
            string strSender = string.Empty; //<OPFMessageCopySenderAddress></OPFMessageCopySenderAddress>
            string strBody = string.Empty; //<OPFMessageCopyBody></OPFMessageCopyBody>
            string strModDate = string.Empty; //<OPFMessageCopyModDate></OPFMessageCopyModDate>
            string strRefData = string.Empty; //<OPFMessageCopyReceivedTime></OPFMessageCopyReceivedTime>
            string strSentData = string.Empty; //<OPFMessageCopySentTime></OPFMessageCopySentTime>
            string strIsRead = string.Empty; /* <OPFMessageGetIsRead></OPFMessageGetIsRead> */
            // strHasBody is read later only through its first character: "1" stores the body as
            // HTML and anything else as plain text. An empty value makes that Substring call
            // throw, so the message is then saved with no body at all.
            string strHasBody = string.Empty; /* <OPFMessageGetHasHTML></OPFMessageGetHasHTML> */

            // Three parallel lists filled while parsing the attachment list and read by the same
            // index later: content ID, display name and URL. One entry is appended per
            // messageAttachment child that has the matching attributes. listAttachUniqueId gets an
            // empty entry whenever a name is added without an ID, which keeps those two counts
            // equal in that case.
            List<string> listAttachUniqueId = new List<string>();
            List<string> listAttachName = new List<string>();
            List<string> listHRef = new List<string>();

            // The whole file is loaded as plain text so body content can be cut out before XML
            // parsing. This pre-pass has no try/catch, so a missing file, or a missing closing tag
            // that makes Substring get a negative length, ends the method with an exception to the
            // caller.
            string strXmlFileData = File.ReadAllText(strPath);
            string strHTMLBody = "";
            string strData = "";

            // Set only when the decoded plain body turns out to contain body markup. It decides
            // whether that element is also emptied on disk.
            bool blBodyFound = false;
            // For OPFMessageCopyHTMLBody
            int intStart = strXmlFileData.IndexOf("OPFMessageCopyHTMLBody");
            // IndexOf finds the element name just after its '<', and the first '>' after that ends
            // the opening tag. The slice between that '>' and the closing tag is therefore the raw
            // element content. For <OPFMessageCopyHTMLBody>abc</OPFMessageCopyHTMLBody> at offset
            // 0, intStart is 1, startTagStart is 23 and startTagEnd is 27, giving Substring(24, 3)
            // = "abc".
            if (intStart != -1)
            {
                // Starting Tag
                int startTagStart = strXmlFileData.IndexOf(">", intStart);
                // The closing tag is searched from intStart rather than from 0, so it belongs to
                // the same element whose name was found.
                int startTagEnd = strXmlFileData.IndexOf("</OPFMessageCopyHTMLBody>", intStart);

                strHTMLBody = strXmlFileData.Substring(startTagStart+1, startTagEnd-startTagStart-1);
                // Remove keeps both tags and drops only the content between them. The file stays
                // well-formed, and the later reader meets an empty element instead of the full
                // HTML text.
                strData = strXmlFileData.Remove(startTagStart+1, startTagEnd-startTagStart-1);
                // Writing back replaces the source file on disk. The second pass and the XmlReader
                // both reopen strPath, so both see this trimmed version.
                File.WriteAllText(strPath, strData);
            }

            intStart = -1;
            // The file is reloaded because the previous block may have rewritten it. Working from
            // the old string would put the removed HTML back into the file when this block writes.
            strXmlFileData = File.ReadAllText(strPath);
            // For OPFMessageCopyBody
            intStart = strXmlFileData.IndexOf("OPFMessageCopyBody");
            // Same slicing as above, this time for the plain body element. Its content is
            // HTML-decoded once into strBody, and an upper-cased copy is then searched for body
            // markup.
            if (intStart != -1)
            {
                // Starting Tag
                int startTagStart = strXmlFileData.IndexOf(">", intStart);
                int startTagEnd = strXmlFileData.IndexOf("</OPFMessageCopyBody>", intStart);

                strHTMLBody = strXmlFileData.Substring(startTagStart+1, startTagEnd-startTagStart-1);
                // strBody keeps the decoded text in its original case, while strHTMLBody takes the
                // upper-case copy used for the tests below. For example, content
                // &lt;html&gt;&lt;body&gt;hi&lt;/body&gt; decodes to <html><body>hi</body>, whose
                // upper form contains <BODY.
                strHTMLBody = (strBody = System.Net.WebUtility.HtmlDecode(strHTMLBody)).ToUpper();
                // After one decode, <BODY means the markup was escaped once in the XML. &lt;BODY
                // means it was escaped twice, and that still counts as body markup.
                if (strHTMLBody.IndexOf("<BODY") == -1)
                {
                    if (strHTMLBody.IndexOf("&lt;BODY") != -1)
                    {
                        blBodyFound = true;
                    }
                }
                else
                {
                    blBodyFound = true;
                }
                // Only bodies with body markup are emptied on disk. In that case the reader later
                // finds no text inside OPFMessageCopyBody, so strBody keeps the decoded value from
                // here. Otherwise the Text case below overwrites strBody with the reader's own
                // entity-decoded value.
                if (blBodyFound == true)
                {
                    strData = strXmlFileData.Remove(startTagStart+1, startTagEnd-startTagStart-1);
                    File.WriteAllText(strPath, strData);
                }
            }

            // With default settings, whitespace between elements is reported as its own node. The
            // ReadOuterXml loops below stop on such a node.
            XmlReaderSettings settings = new XmlReaderSettings();
            // The reader is opened on the trimmed file. It is closed after the parse loop and
            // before the message is built.
            XmlReader _reader = XmlReader.Create(strPath, settings);

            // strStartTag is the parse state: it holds the last tag seen, as <Name> or </Name>,
            // and each case below compares against it to learn which element the current node
            // belongs to. strDocData collects a flattened copy of the tag names and text, with
            // attributes dropped.
            string strStartTag = string.Empty;
            string strDocData = string.Empty;

            // An exception thrown by Read itself leaves the inner loop, is logged as RXF25-01, and
            // continue calls Read again on the same reader. The outer loop is left through break
            // only after the inner loop finishes without throwing, either at the end of the
            // document or at the contacts/appointments stop.
            while (true)
            {
                try 
                {
                    while (_reader.Read())
                    {
                        try
                        {
                            try
                            {
                                // Reaching an element named contacts or appointments stops the
                                // whole parse. This break leaves the Read loop, and the break
                                // after the outer try then leaves the retry loop, so nothing after
                                // that element is collected.
                                if(_reader.Name == "contacts" || _reader.Name == "appointments")
                                    break;
                            }
                            catch(Exception ex)
                            {
                                string strMsg = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF01");
                            }

                            // Element nodes drive the list sections, Text nodes fill the
                            // single-value fields, and EndElement nodes update strStartTag. Other
                            // node types, such as whitespace, comments and CDATA, go to default
                            // and change nothing.
                            switch (_reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    {
                                        // If strStartTag still equals <OPFMessageCopyToAddresses>,
                                        // the element now under the reader is the first element
                                        // child of that container. Whitespace in between does not
                                        // alter the state, so it does not break this test. The
                                        // state is cleared before the section runs so later
                                        // comparisons in this case do not match it again.
                                        if (strStartTag == "<OPFMessageCopyToAddresses>")
                                        {
                                            strStartTag = string.Empty;
                                            // ReadOuterXml returns the markup of the current
                                            // element with all its children and moves the reader
                                            // past it, so each pass consumes one sibling. On a
                                            // node that is neither an element nor an attribute,
                                            // such as the container's end tag or whitespace, it
                                            // returns an empty string without moving, and the loop
                                            // stops there.
                                            while (true)
                                            {
                                                try 
                                                {
                                                    string strContent = _reader.ReadOuterXml();
                                                    if (strContent.Length == 0)
                                                        break;

                                                    // Only children whose markup begins with
                                                    // <emailAddress, in any letter case, are parsed.
                                                    // Other element children are consumed and skipped.
                                                    if (strContent.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        try
                                                        {
                                                            string strAddr = string.Empty;
                                                            string content = strContent;
                                                            // Addresses are cut from the raw markup text rather
                                                            // than read as attributes. Each pass takes the text
                                                            // from OPFContactEmailAddressAddress up to
                                                            // OPFContactEmailAddressType. The address attribute
                                                            // must therefore come before the type attribute, and
                                                            // a name attribute is picked up only if it lies
                                                            // between them.
                                                            while (true)
                                                            {
                                                                int ind = content.IndexOf
                                                            ("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                                int ind1 = content.IndexOf
                                                            ("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);

                                                                if (ind == -1 || ind1 == -1)
                                                                    break;
                                                                string strName = "";

                                                                strAddr = content.Substring(ind, ind1 - ind);

                                                                int nameind = strAddr.IndexOf
                                                        ("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                                // The name part runs from the name attribute to the
                                                                // end of the slice. Dropping the attribute label,
                                                                // the leading quote, one trailing space and the
                                                                // closing quote turns
                                                                // OPFContactEmailAddressName="Ann" plus a space into
                                                                // Ann. Each trim checks a single character, so only
                                                                // one space and one quote are removed at each end.
                                                                if (nameind != -1)
                                                                {
                                                                    strName = strAddr.Substring(nameind, strAddr.Length - nameind);
                                                                    strName = strName.Replace("OPFContactEmailAddressName=", "");
                                                                    if (strName[0] == '\"')
                                                                        strName = strName.Remove(0, 1);
                                                                    if (strName[strName.Length - 1] == ' ')
                                                                        strName = strName.Remove(strName.Length - 1, 1);
                                                                    if (strName[strName.Length - 1] == '\"')
                                                                        strName = strName.Remove(strName.Length - 1, 1);

                                                                    strAddr = strAddr.Remove(nameind, strAddr.Length - nameind);
                                                                }

                                                                strAddr = strAddr.Replace("OPFContactEmailAddressAddress=", "");
                                                                if (strAddr[0] == '\"')
                                                                    strAddr = strAddr.Remove(0, 1);
                                                                if (strAddr[strAddr.Length - 1] == ' ')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                                if (strAddr[strAddr.Length - 1] == '\"')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);

                                                                if (strTo.Length > 0)
                                                                    strTo += "; ";

                                                                if (strName.Length > 0)
                                                                    strTo += strName + " " + "<" + strAddr + ">";
                                                                else
                                                                    strTo += strAddr;
                                                                // This drops everything through the first five
                                                                // letters of OPFContactEmailAddressType, moving past
                                                                // the current pair. The next IndexOf calls then find
                                                                // the following address/type pair in the same
                                                                // markup. The loop ends as soon as either marker is
                                                                // missing.
                                                                content = content.Remove(0, ind1 + 5);
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            // A failure inside the text slicing abandons only
                                                            // the rest of this child's markup. The surrounding
                                                            // loop goes on reading siblings.
                                                            string strMsg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF03");
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    // Any exception reaching this handler, including one
                                                    // from ReadOuterXml on malformed markup, ends this
                                                    // section's loop. Parsing then continues from
                                                    // wherever the reader stopped.
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF04");
                                                    break;
                                                }
                                            }
                                        }
                                    
                                        // BCC list: same consumption and attribute slicing as the
                                        // To list. It accumulates into strBcc with the same "; "
                                        // separator and Name <address> form.
                                        if (strStartTag == "<OPFMessageCopyBCCAddresses>")
                                        {
                                            strStartTag = string.Empty;
                                            while (true)
                                            {
                                                try
                                                {
                                                    string strContent = _reader.ReadOuterXml();
                                                    if (strContent.Length == 0)
                                                        break;

                                                    if (strContent.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        try
                                                        {
                                                            string strAddr = string.Empty;
                                                            string content = strContent;
                                                            while (true)
                                                            {
                                                                int ind = content.IndexOf
                                                            ("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                                int ind1 = content.IndexOf
                                                            ("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);

                                                                if (ind == -1 || ind1 == -1)
                                                                    break;

                                                                string strName = "";

                                                                strAddr = content.Substring(ind, ind1 - ind);

                                                                int nameind = strAddr.IndexOf
                                                        ("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                                if (nameind != -1)
                                                                {
                                                                    strName = strAddr.Substring(nameind, strAddr.Length - nameind);
                                                                    strName = strName.Replace("OPFContactEmailAddressName=", "");
                                                                    if (strName[0] == '\"')
                                                                        strName = strName.Remove(0, 1);
                                                                    if (strName[strName.Length - 1] == ' ')
                                                                        strName = strName.Remove(strName.Length - 1, 1);
                                                                    if (strName[strName.Length - 1] == '\"')
                                                                        strName = strName.Remove(strName.Length - 1, 1);

                                                                    strAddr = strAddr.Remove(nameind, strAddr.Length - nameind);
                                                                }
                                                                strAddr = strAddr.Replace("OPFContactEmailAddressAddress=", "");
                                                                if (strAddr[0] == '\"')
                                                                    strAddr = strAddr.Remove(0, 1);
                                                                if (strAddr[strAddr.Length - 1] == ' ')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                                if (strAddr[strAddr.Length - 1] == '\"')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);

                                                                if (strBcc.Length > 0)
                                                                    strBcc += "; ";
                                                                if (strName.Length > 0)
                                                                    strBcc += strName + " " + "<" + strAddr + ">";
                                                                else
                                                                    strBcc += strAddr;

                                                                content = content.Remove(0, ind1 + 5);
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            string strMsg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF06");
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF07");
                                                    break;
                                                }
                                            }
                                        }
                                    
                                        // CC list: the same pattern again, feeding strCc.
                                        if (strStartTag == "<OPFMessageCopyCCAddresses>")
                                        {
                                            strStartTag = string.Empty;
                                            while (true)
                                            {
                                                try 
                                                {
                                                    string strContent = _reader.ReadOuterXml();
                                                    if (strContent.Length == 0)
                                                        break;

                                                    if (strContent.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        try
                                                        {
                                                            string strAddr = string.Empty;
                                                            string content = strContent;
                                                            while (true)
                                                            {
                                                                int ind = content.IndexOf
                                                            ("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                                int ind1 = content.IndexOf
                                                            ("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);

                                                                if (ind == -1 || ind1 == -1)
                                                                    break;

                                                                string strName = "";

                                                                strAddr = content.Substring(ind, ind1 - ind);

                                                                int nameind = strAddr.IndexOf
                                                        ("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                                if (nameind != -1)
                                                                {
                                                                    strName = strAddr.Substring(nameind, strAddr.Length - nameind);
                                                                    strName = strName.Replace("OPFContactEmailAddressName=", "");
                                                                    if (strName[0] == '\"')
                                                                        strName = strName.Remove(0, 1);
                                                                    if (strName[strName.Length - 1] == ' ')
                                                                        strName = strName.Remove(strName.Length - 1, 1);
                                                                    if (strName[strName.Length - 1] == '\"')
                                                                        strName = strName.Remove(strName.Length - 1, 1);

                                                                    strAddr = strAddr.Remove(nameind, strAddr.Length - nameind);
                                                                }
                                                                strAddr = strAddr.Replace("OPFContactEmailAddressAddress=", "");
                                                                if (strAddr[0] == '\"')
                                                                    strAddr = strAddr.Remove(0, 1);
                                                                if (strAddr[strAddr.Length - 1] == ' ')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                                if (strAddr[strAddr.Length - 1] == '\"')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);

                                                                if (strCc.Length > 0)
                                                                    strCc += "; ";
                                                                if (strName.Length > 0)
                                                                    strCc += strName + " " + "<" + strAddr + ">";
                                                                else
                                                                    strCc += strAddr;
                                                                content = content.Remove(0, ind1 + 5);
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            string strMsg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF09");
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF10");
                                                    break;
                                                }
                                            }
                                        }

                                        // The sender element is handled with a single ReadOuterXml
                                        // call instead of a loop, so only its first element child
                                        // is read. If that call returns an empty string, the break
                                        // exits the switch case and skips the state update at the
                                        // end of this case.
                                        if (strStartTag == "<OPFMessageCopySenderAddress>")
                                        {
                                            strStartTag = string.Empty;
                                            string strContent = _reader.ReadOuterXml();
                                            if (strContent.Length == 0)
                                                break;

                                            // The ReadOuterXml call above is outside any local
                                            // try. Its exceptions reach the RXF25 handler, and the
                                            // reader then continues with the next node.
                                            if (strContent.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                try
                                                {
                                                    string strAddr = string.Empty;
                                                    string content = strContent;
                                                    while (true)
                                                    {
                                                        int ind = content.IndexOf
                                                    ("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                        int ind1 = content.IndexOf
                                                    ("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);

                                                        if (ind == -1 || ind1 == -1)
                                                            break;

                                                        string strName = "";

                                                        strAddr = content.Substring(ind, ind1 - ind);

                                                        int nameind = strAddr.IndexOf
                                                ("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (nameind != -1)
                                                        {
                                                            strName = strAddr.Substring(nameind, strAddr.Length - nameind);
                                                            strName = strName.Replace("OPFContactEmailAddressName=", "");
                                                            if (strName[0] == '\"')
                                                                strName = strName.Remove(0, 1);
                                                            if (strName[strName.Length - 1] == ' ')
                                                                strName = strName.Remove(strName.Length - 1, 1);
                                                            if (strName[strName.Length - 1] == '\"')
                                                                strName = strName.Remove(strName.Length - 1, 1);

                                                            strAddr = strAddr.Remove(nameind, strAddr.Length - nameind);
                                                        }
                                                        strAddr = strAddr.Replace("OPFContactEmailAddressAddress=", "");
                                                        if (strAddr[0] == '\"')
                                                            strAddr = strAddr.Remove(0, 1);
                                                        if (strAddr[strAddr.Length - 1] == ' ')
                                                            strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                        if (strAddr[strAddr.Length - 1] == '\"')
                                                            strAddr = strAddr.Remove(strAddr.Length - 1, 1);

                                                        // Unlike the lists above, no "; " separator is
                                                        // inserted here. The value takes the same Name
                                                        // <address> or bare address form.
                                                        if (strName.Length > 0)
                                                            strSender += strName + " " + "<" + strAddr + ">";
                                                        else
                                                            strSender += strAddr;

                                                        content = content.Remove(0, ind1 + 5);
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF12");
                                                }
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageCopyFromAddresses>")
                                        {
                                            // From list: same loop and slicing as the To list,
                                            // into strFrom. It is tested only when the sender
                                            // state did not match, and the sender branch clears
                                            // the state anyway.
                                            strStartTag = string.Empty;
                                            while (true)
                                            {
                                                try 
                                                {
                                                    string strContent = _reader.ReadOuterXml();
                                                    if (strContent.Length == 0)
                                                        break;

                                                    if (strContent.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        try
                                                        {
                                                            string strAddr = string.Empty;
                                                            string content = strContent;
                                                            while (true)
                                                            {
                                                                int ind = content.IndexOf
                                                            ("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                                int ind1 = content.IndexOf
                                                            ("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);

                                                                if (ind == -1 || ind1 == -1)
                                                                    break;

                                                                string strName = "";

                                                                strAddr = content.Substring(ind, ind1 - ind);

                                                                int nameind = strAddr.IndexOf
                                                        ("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                                if (nameind != -1)
                                                                {
                                                                    strName = strAddr.Substring(nameind, strAddr.Length - nameind);
                                                                    strName = strName.Replace("OPFContactEmailAddressName=", "");
                                                                    if (strName[0] == '\"')
                                                                        strName = strName.Remove(0, 1);
                                                                    if (strName[strName.Length - 1] == ' ')
                                                                        strName = strName.Remove(strName.Length - 1, 1);
                                                                    if (strName[strName.Length - 1] == '\"')
                                                                        strName = strName.Remove(strName.Length - 1, 1);

                                                                    strAddr = strAddr.Remove(nameind, strAddr.Length - nameind);
                                                                }
                                                                strAddr = strAddr.Replace("OPFContactEmailAddressAddress=", "");
                                                                if (strAddr[0] == '\"')
                                                                    strAddr = strAddr.Remove(0, 1);
                                                                if (strAddr[strAddr.Length - 1] == ' ')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                                if (strAddr[strAddr.Length - 1] == '\"')
                                                                    strAddr = strAddr.Remove(strAddr.Length - 1, 1);
                                                                if (strFrom.Length > 0)
                                                                    strFrom += "; ";
                                                                if (strName.Length > 0)
                                                                    strFrom += strName + " " + "<" + strAddr + ">";
                                                                else
                                                                    strFrom += strAddr;
                                                                content = content.Remove(0, ind1 + 5);
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            string strMsg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF14");
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF15");
                                                    break;
                                                }
                                            }
                                        }

                                        // Attachment list: each child element whose markup begins
                                        // with <messageAttachment is consumed with ReadOuterXml.
                                        // Its content ID, file name and URL are cut from the raw
                                        // markup into the three lists.
                                        if (strStartTag == "<OPFMessageCopyAttachmentList>")
                                        {
                                            strStartTag = string.Empty;
                                            while (true)
                                            {
                                                try 
                                                {
                                                    string strContent = _reader.ReadOuterXml();
                                                    if (strContent.Length == 0)
                                                        break;

                                                    if (strContent.IndexOf("<messageAttachment", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {

                                                        try
                                                        {
                                                            string strAttachmentList = string.Empty;
                                                            string content = strContent;
                                                            // The slice runs from <messageAttachment to
                                                            // </messageAttachment>, so an attachment element
                                                            // written without a separate end tag is never
                                                            // sliced. On the first pass ind is 0, because the
                                                            // markup was checked to start with that tag. Offsets
                                                            // found in content and in strAttachmentList
                                                            // therefore coincide there.
                                                            while (true)
                                                            {
                                                                int ind = content.IndexOf
                                                            ("<messageAttachment", 0, StringComparison.OrdinalIgnoreCase);
                                                                int ind1 = content.IndexOf
                                                            ("</messageAttachment>", 0, StringComparison.OrdinalIgnoreCase);

                                                                if (ind == -1 || ind1 == -1)
                                                                    break;

                                                                string strContentId = "";

                                                                strAttachmentList = content.Substring(ind, ind1 - ind);

                                                                int nStart = strAttachmentList.IndexOf
                                                        ("OPFAttachmentContentID", 0, StringComparison.OrdinalIgnoreCase);
                                                                // The ID is the text from OPFAttachmentContentID up
                                                                // to OPFAttachmentContentType, trimmed like the
                                                                // addresses. For example,
                                                                // OPFAttachmentContentID="img1@x" plus a space
                                                                // becomes img1@x. The ID attribute must come before
                                                                // the content type attribute.
                                                                if (nStart != -1)
                                                                {
                                                                    int nEnd = content.IndexOf
                                                            ("OPFAttachmentContentType", 0, StringComparison.OrdinalIgnoreCase);
                                                                    if (nEnd != -1)
                                                                    {
                                                                        strContentId = strAttachmentList.Substring(nStart, nEnd - nStart);
                                                                        strContentId = strContentId.Replace("OPFAttachmentContentID=", "");
                                                                        if (strContentId[0] == '\"')
                                                                            strContentId = strContentId.Remove(0, 1);
                                                                        if (strContentId[strContentId.Length - 1] == ' ')
                                                                            strContentId = strContentId.Remove(strContentId.Length - 1, 1);
                                                                        if (strContentId[strContentId.Length - 1] == '\"')
                                                                            strContentId = strContentId.Remove(strContentId.Length - 1, 1);

                                                                        listAttachUniqueId.Add(strContentId);
                                                                    }
                                                                }
                                                                
                                                                string strAttachName = string.Empty;
                                                                nStart = strAttachmentList.IndexOf
                                                            ("OPFAttachmentName", 0, StringComparison.OrdinalIgnoreCase);
                                                                // The name is cut between OPFAttachmentName and
                                                                // OPFAttachmentURL, so the URL attribute must follow
                                                                // the name. For example, OPFAttachmentName="a.png"
                                                                // plus a space becomes a.png.
                                                                if (nStart != -1)
                                                                {
                                                                    int nEnd = content.IndexOf
                                                            ("OPFAttachmentURL", 0, StringComparison.OrdinalIgnoreCase);
                                                                    if (nEnd != -1)
                                                                    {
                                                                        strAttachName = strAttachmentList.Substring(nStart, nEnd - nStart);
                                                                        strAttachName = strAttachName.Replace("OPFAttachmentName=", "");
                                                                        if (strAttachName[0] == '\"')
                                                                            strAttachName = strAttachName.Remove(0, 1);
                                                                        if (strAttachName[strAttachName.Length - 1] == ' ')
                                                                            strAttachName = strAttachName.Remove(strAttachName.Length - 1, 1);
                                                                        if (strAttachName[strAttachName.Length - 1] == '\"')
                                                                            strAttachName = strAttachName.Remove(strAttachName.Length - 1, 1);

                                                                        listAttachName.Add(strAttachName);
                                                                        // The count check pads the ID list when this
                                                                        // attachment had no content ID. For example, a
                                                                        // name-only attachment leaves 0 IDs and 1 name, and
                                                                        // the empty string brings the IDs to 1, so index i
                                                                        // in both lists refers to the same attachment.
                                                                        if (listAttachUniqueId.Count != listAttachName.Count)
                                                                        {
                                                                            string strBlank = "";
                                                                            listAttachUniqueId.Add(strBlank);
                                                                        }
                                                                    }
                                                                }
                                                                // The URL runs to the end of the slice, which ends
                                                                // with the > of the opening tag. Trimming the
                                                                // leading quote, that > and the closing quote turns
                                                                // OPFAttachmentURL="x/a.png"> into x/a.png.
                                                                nStart = strAttachmentList.IndexOf
                                                            ("OPFAttachmentURL", 0, StringComparison.OrdinalIgnoreCase);
                                                                if (nStart != -1)
                                                                {
                                                                    strContentId = strAttachmentList.Substring(nStart, strAttachmentList.Length - nStart);
                                                                    strContentId = strContentId.Replace("OPFAttachmentURL=", "");
                                                                    if (strContentId[0] == '\"')
                                                                        strContentId = strContentId.Remove(0, 1);
                                                                    if (strContentId[strContentId.Length - 1] == '>')
                                                                        strContentId = strContentId.Remove(strContentId.Length - 1, 1);
                                                                    if (strContentId[strContentId.Length - 1] == '\"')
                                                                        strContentId = strContentId.Remove(strContentId.Length - 1, 1);

                                                                    listHRef.Add(strContentId);
                                                                }

                                                                // Skipping the first five characters of
                                                                // </messageAttachment> lets the loop look for
                                                                // another attachment tag in the same markup. The
                                                                // loop ends when either tag is missing.
                                                                content = content.Remove(0, ind1 + 5);
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            string strMsg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF17");
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    string strMsg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF18");
                                                    break;
                                                }
                                            }
                                        }

                                        // Every element becomes the new state, including one
                                        // reached after a section has consumed its siblings. After
                                        // such a section the reader may sit on the container's end
                                        // tag, so the NodeType test records </Name> instead. On a
                                        // whitespace node the name is empty, so the state becomes
                                        // <>, which matches no section, and later siblings are
                                        // then treated as ordinary elements.
                                        strStartTag = "<" + _reader.Name + ">";
                                        strDocData = strDocData + "<" + _reader.Name + ">";
                                        if (_reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            strStartTag = "</" + _reader.Name + ">";
                                            strDocData = strDocData + "</" + _reader.Name + ">";
                                        }
                                    }

                                    break;
                                    
                                // Text nodes take their meaning from strStartTag: text directly
                                // after an opening tag is the value of that element. Value is
                                // already entity-decoded by the reader, so &amp; in the file
                                // arrives as &.
                                case XmlNodeType.Text:
                                    {
                                        try
                                        {
                                            strDocData += _reader.Value;
                                        }
                                        catch(Exception ex)
                                        {
                                            string strMsg = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF18-01");
                                        }
                                        // Only one field can match per text node. If an element's
                                        // text is split into several Text nodes, for example by a
                                        // comment, each one overwrites the previous value instead
                                        // of appending.
                                        if (strStartTag == "<OPFMessageCopySubject>")
                                        {
                                            try
                                            {
                                                strSubject = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF19");
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageCopyModDate>")
                                        {
                                            try
                                            {
                                                strModDate = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF20");
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageCopySentTime>")
                                        {
                                            try
                                            {
                                                strSentData = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF21");
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageCopyReceivedTime>")
                                        {
                                            try
                                            {
                                                strRefData = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF22");
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageCopyBody>")
                                        {
                                            // This only happens when the body element still has
                                            // text, which means the pre-pass found no body markup
                                            // and left it on disk. It replaces the decoded value
                                            // set during the pre-pass.
                                            try
                                            {
                                                strBody = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF23");
                                            }
                                        }
                                        else if (strStartTag == "<OPFMessageGetHasHTML>")
                                        {
                                            // The HasHTML text is kept unchanged here. Only its
                                            // first character is examined when the body is stored.
                                            try
                                            {
                                                strHasBody = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF23-01");
                                            }
                                        }
                                    
                                        else if (strStartTag == "<OPFMessageGetIsRead>")
                                        {
                                            try
                                            {
                                                strIsRead = _reader.Value;
                                            }
                                            catch(Exception ex)
                                            {
                                                string strMsg = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF24");
                                            }
                                        }
                                        break;
                                    }
                                // Recording the end tag as state means text after a closed element
                                // is not taken as that element's value. This holds until a new
                                // opening tag arrives.
                                case XmlNodeType.EndElement:
                                    {
                                        strStartTag = "</" + _reader.Name + ">";
                                        strDocData = strDocData + "</" + _reader.Name + ">";
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch(Exception ex)
                        {
                            string strMsg = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF25");
                        }
                    }
                }
                catch(Exception ex)
                {
                    string strMsg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF25-01");
                    continue;
                }
                break;
            }
            // After this point only the collected strings and lists are used. The XML file on disk
            // stays in its trimmed form.
            _reader.Close();

            using MailMessage mailMessage = new MailMessage();
            try
            {
                if (strFrom.Length > 0)
                    mailMessage.From = strFrom;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF26");
            }
            try
            {
                if (strTo.Length > 0)
                    mailMessage.To = strTo;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF27");
            }
            try
            {
                if (strCc.Length > 0)
                    mailMessage.CC = strCc;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF28");
            }
            try
            {
                if (strBcc.Length > 0)
                    mailMessage.Bcc = strBcc;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF29");
            }
            try
            {
                if (strSubject.Length > 0)
                    mailMessage.Subject = strSubject;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF30");
            }

            // Inline references are rewritten before the body is stored. For each attachment whose
            // name contains a dot and that has a non-empty content ID, every occurrence of the ID
            // in the body becomes the name. For example, ID img1@x and name a.png turn
            // src="cid:img1@x" into src="cid:a.png". A missing ID entry for this index is logged
            // as RXF32 and leaves the body unchanged for it.
            for (int index = 0; index < listAttachName.Count; index++)
            {
                try
                {
                    string strName = string.Empty;

                    try
                    {
                        if (listAttachName[index].LastIndexOf('.') != -1)
                        {
                            strName = listAttachName[index];
                        }
                    }
                    catch(Exception ex)
                    {
                        strName = string.Empty;
                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF31");
                    }

                    string strUniqueId = string.Empty;
                    try
                    {
                        strUniqueId = listAttachUniqueId[index];
                    }
                    catch(Exception ex)
                    {
                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF32");
                    }

                    // A name without a dot leaves strName empty, so that ID stays in the body as
                    // it was.
                    if (strUniqueId.Length > 0 && strName.Length > 0)
                        strBody = strBody.Replace(strUniqueId, strName);
                }
                catch(Exception ex)
                {
                    string strMsg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF33");
                }
            }

            // blRemoveString records that the body held cid: references. It decides below whether
            // each attachment file is also copied under its chosen name.
            bool blRemoveString = false;

            try
            {
                // With the prefix removed, src="cid:a.png" becomes src="a.png", a bare file name,
                // as in the example above.
                string strSearchString = "cid:";
                if (strBody.IndexOf(strSearchString, 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    blRemoveString = true;
                    strBody = strBody.Replace("cid:", "");
                }
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF34");
            }

            // The first character of the HasHTML value chooses the target: "1" stores the text as
            // HTML and anything else as plain text. An empty value throws, which is logged as
            // RXF35, and no body is set.
            try
            {
                if (strHasBody.Substring(0, 1) == "1")
                    mailMessage.HtmlBody = strBody;
                else
                    mailMessage.Body = strBody;
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF35");
            }
            // Date priority is as follows. For entries under a Sent path, the sent time is used if
            // present. Otherwise the received time is used, then the sent time, and finally the
            // modification date. Each text is parsed with Convert.ToDateTime, read as UTC and
            // converted to the machine's local zone before it becomes the message date.
            try
            {
                if (blSent == true && strSentData.Length > 0)
                {
                    try
                    {
                        // Convert.ToDateTime parses with the current culture, and the result is
                        // then shifted from UTC to local time. For example, 10:00 becomes 11:00 on
                        // a machine one hour ahead of UTC.
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSentData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;
                    }
                    catch(Exception ex)
                    {
                        // When parsing or conversion fails, single-digit time parts after T get a
                        // zero and the conversion is tried once more. cnt starts as the number of
                        // characters after T. Eight is the length of a full hh:mm:ss, so only
                        // shorter times are changed. If the retry throws, that exception reaches
                        // the RXF36 handler and no date is set.
                        int ind = strSentData.IndexOf("T");
                        if (ind != -1)
                        {
                            int cnt = strSentData.Length - ind - 1;
                            if (cnt < 8)
                            {
                                cnt = strSentData.IndexOf(":");
                                // A first colon three characters after T means the hour already
                                // has two digits. If the two colons are also three apart, the
                                // minutes are complete and a zero goes after the last colon. For
                                // example, 2021-03-04T05:06:7 becomes 2021-03-04T05:06:07.
                                if (cnt - ind == 3)
                                {
                                    int dd = strSentData.LastIndexOf(":");
                                    if (dd - cnt == 3)
                                    {
                                        strSentData = strSentData.Insert(dd + 1, "0");
                                    }
                                    else
                                    {
                                        // Otherwise the minutes are padded after the first colon,
                                        // and if the time is still short the seconds are padded
                                        // before the last character. Trace for 2021-03-04T05:6:7:
                                        // the first colon is at 13 and the last at 15. The insert
                                        // at 14 gives 2021-03-04T05:06:7, whose length 18 minus 15
                                        // is 3, so the insert at 17 gives 2021-03-04T05:06:07.
                                        strSentData = strSentData.Insert(cnt + 1, "0");
                                        cnt = strSentData.Length - ind - 1;
                                        if (cnt < 8)
                                        {
                                            if (strSentData.Length - dd == 3)
                                            {
                                                strSentData = strSentData.Insert(strSentData.Length - 1, "0");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A one-digit hour gets its zero right after T. If the time is
                                    // still short, the last colon decides: two characters after it
                                    // means the minutes are short, so the zero goes before the
                                    // minute digit, otherwise after the colon. For example,
                                    // 2021-03-04T5:6:07 becomes 2021-03-04T05:6:07 and then
                                    // 2021-03-04T05:06:07.
                                    strSentData = strSentData.Insert(ind + 1, "0");
                                    cnt = strSentData.Length - ind - 1;
                                    if (cnt < 8)
                                    {
                                        cnt = strSentData.LastIndexOf(":");
                                        if (strSentData.Length - cnt == 3)
                                        {
                                            strSentData = strSentData.Insert(cnt - 1, "0");
                                        }
                                        else
                                            strSentData = strSentData.Insert(cnt + 1, "0");
                                    }
                                }
                            }
                        }
                        // The original exception is logged only after the repaired text converts.
                        // If this retry throws, the log line below is never reached.
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSentData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;

                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF35-01");
                    }
                }
                else if (strRefData.Length > 0)
                {
                    // The received time is used when the entry is not under a Sent path or has no
                    // sent time. The repair steps are the same as for the sent time, applied to
                    // strRefData.
                    try
                    {
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strRefData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;
                    }
                    catch (Exception ex)
                    {
                        int ind = strRefData.IndexOf("T");
                        if (ind != -1)
                        {
                            int cnt = strRefData.Length - ind - 1;
                            if (cnt < 8)
                            {
                                cnt = strRefData.IndexOf(":");
                                if (cnt - ind == 3)
                                {
                                    int dd = strRefData.LastIndexOf(":");
                                    if (dd - cnt == 3)
                                    {
                                        strRefData = strRefData.Insert(dd + 1, "0");
                                    }
                                    else
                                    {
                                        strRefData = strRefData.Insert(cnt + 1, "0");
                                        cnt = strRefData.Length - ind - 1;
                                        if (cnt < 8)
                                        {
                                            if (strRefData.Length - dd == 3)
                                            {
                                                strRefData = strRefData.Insert(strRefData.Length - 1, "0");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    strRefData = strRefData.Insert(ind + 1, "0");
                                    cnt = strRefData.Length - ind - 1;
                                    if (cnt < 8)
                                    {
                                        cnt = strRefData.LastIndexOf(":");
                                        if (strRefData.Length - cnt == 3)
                                        {
                                            strRefData = strRefData.Insert(cnt - 1, "0");
                                        }
                                        else
                                            strRefData = strRefData.Insert(cnt + 1, "0");
                                    }
                                }
                            }
                        }
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strRefData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;

                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF35-02");
                    }
                }
                else if (strRefData.Length == 0 && strSentData.Length > 0)
                {
                    // The sent time is the fallback when no received time was collected, even
                    // outside Sent paths. It uses the same parse and repair steps.
                    try
                    {
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSentData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;
                    }
                    catch(Exception ex)
                    {
                        int ind = strSentData.IndexOf("T");
                        if (ind != -1)
                        {
                            int cnt = strSentData.Length - ind - 1;
                            if (cnt < 8)
                            {
                                cnt = strSentData.IndexOf(":");
                                if (cnt - ind == 3)
                                {
                                    int dd = strSentData.LastIndexOf(":");
                                    if (dd - cnt == 3)
                                    {
                                        strSentData = strSentData.Insert(dd + 1, "0");
                                    }
                                    else
                                    {
                                        strSentData = strSentData.Insert(cnt + 1, "0");
                                        cnt = strSentData.Length - ind - 1;
                                        if (cnt < 8)
                                        {
                                            if (strSentData.Length - dd == 3)
                                            {
                                                strSentData = strSentData.Insert(strSentData.Length - 1, "0");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    strSentData = strSentData.Insert(ind + 1, "0");
                                    cnt = strSentData.Length - ind - 1;
                                    if (cnt < 8)
                                    {
                                        cnt = strSentData.LastIndexOf(":");
                                        if (strSentData.Length - cnt == 3)
                                        {
                                            strSentData = strSentData.Insert(cnt - 1, "0");
                                        }
                                        else
                                            strSentData = strSentData.Insert(cnt + 1, "0");
                                    }
                                }
                            }
                        }
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSentData), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;

                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF35-03");
                    }
                }
                else
                {
                    // The modification date is the last resort. If it is empty as well,
                    // Convert.ToDateTime throws on the empty string and the repair finds no T. The
                    // retry then throws into the RXF36 handler, so no date is set here.
                    try
                    {
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strModDate), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;
                    }
                    catch (Exception ex)
                    {
                        int ind = strModDate.IndexOf("T");
                        if (ind != -1)
                        {
                            int cnt = strModDate.Length - ind - 1;
                            if (cnt < 8)
                            {
                                cnt = strModDate.IndexOf(":");
                                if (cnt - ind == 3)
                                {
                                    int dd = strModDate.LastIndexOf(":");
                                    if (dd - cnt == 3)
                                    {
                                        strModDate = strModDate.Insert(dd + 1, "0");
                                    }
                                    else
                                    {
                                        strModDate = strModDate.Insert(cnt + 1, "0");
                                        cnt = strModDate.Length - ind - 1;
                                        if (cnt < 8)
                                        {
                                            if (strModDate.Length - dd == 3)
                                            {
                                                strModDate = strModDate.Insert(strModDate.Length - 1, "0");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    strModDate = strModDate.Insert(ind + 1, "0");
                                    cnt = strModDate.Length - ind - 1;
                                    if (cnt < 8)
                                    {
                                        cnt = strModDate.LastIndexOf(":");
                                        if (strModDate.Length - cnt == 3)
                                        {
                                            strModDate = strModDate.Insert(cnt - 1, "0");
                                        }
                                        else
                                            strModDate = strModDate.Insert(cnt + 1, "0");
                                    }
                                }
                            }
                        }
                        DateTime localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strModDate), TimeZoneInfo.Local);
                        mailMessage.Date = localDateTime;

                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF35-04");
                    }
                }
            }
                
            catch(Exception ex)
            {
                // Any exception escaping a repair retry lands here. The message is still saved
                // afterwards, just without a date from this step.
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF36");
            }

            try
            {
                // Attachment files are looked up in a folder named PDS_WizardTemp under the system
                // temp path. This method only reads and copies files there and never creates the
                // folder. The trailing slash check keeps the join correct whether or not
                // GetTempPath ends with one.
                string strTempPath = string.Empty;
                strTempPath = Path.GetTempPath();
                if (strTempPath.Substring(strTempPath.Length - 1, 1) != "/")
                {
                    strTempPath = strTempPath + "/";
                }
                strTempPath = strTempPath + "PDS_WizardTemp";
                // For each collected name, the file name the attachment will carry is picked. That
                // is the display name if it contains a dot, otherwise the content ID, otherwise
                // the display name again when the ID has no dot but the name has one.
                for (int index = 0; index < listAttachName.Count; index++)
                {
                    try
                    {
                        string strName = string.Empty;

                        try
                        {
                            if (listAttachName[index].LastIndexOf('.') != -1)
                            {
                                strName = listAttachName[index];
                            }
                        }
                        catch(Exception ex)
                        {
                            strName = string.Empty;
                            string strMsg = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF38");
                        }

                        try
                        {
                            if (strName == string.Empty)
                            {
                                strName = listAttachUniqueId[index];
                                if ((strName.LastIndexOf('.') == -1) && (listAttachName[index].LastIndexOf('.') != -1))
                                {
                                    strName = listAttachName[index];
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the ID list has no entry at this index, that lookup throws. The
                            // display name is then used even without a dot.
                            strName = listAttachName[index];
                            string strMsg = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strMsg + " in VC.RXF39");
                        }


                        // Only the part after the last slash is kept, so x/a.png becomes a.png and
                        // the copy lands directly in the temp folder.
                        int slashIdx = strName.LastIndexOf("/", StringComparison.CurrentCulture);
                        if (slashIdx != -1)
                        {
                            int len = strName.Length;
                            strName = strName.Substring(slashIdx + 1, len - slashIdx - 1);
                        }

                        // strModPath is where the file is copied under its chosen name. It is also
                        // the path later handed to the Attachment constructor.
                        string strModPath = strTempPath + "/" + strName;

                        string strHrefModified = string.Empty;
                        int idx = listHRef[index].LastIndexOf('/');
                        if (idx != -1)
                        {
                            strHrefModified = listHRef[index].Substring(idx + 1);
                            strHrefModified = strHrefModified.Replace("&lt;", "_");
                            strHrefModified = strHrefModified.Replace("&gt;", "_");
                            strHrefModified = strHrefModified.Replace("amp;", "&");
                        }

                        string strAttachPath = strTempPath + "/" + strHrefModified;

                        // An attachment whose source file is missing is skipped without a log
                        // entry. When the source and target paths already match, the copy is
                        // skipped because the file is already in place.
                        if (File.Exists(strAttachPath))
                        {
                            if (strAttachPath != strModPath)
                                File.Copy(strAttachPath, strModPath, true);

                            // When the body had cid: references, the file is copied again under
                            // strName into the same temp folder, which is the same path as
                            // strModPath. Failures here are logged as RXF41 and do not stop the
                            // attachment from being added.
                            if (blRemoveString == true)
                            {
                                try
                                {
                                    string strTempName = Path.GetTempPath();
                                    if (strTempName.Substring(strTempName.Length - 1, 1) != "/")
                                    {
                                        strTempName = strTempName + "/";
                                    }
                                    strTempName = strTempName + "PDS_WizardTemp";
                                    strTempName = strTempName + "/" + strName;
                                    File.Copy(strAttachPath, strTempName, true);
                                }
                                catch(Exception ex)
                                {
                                    string strMsg = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strMsg + " in VC.RXF41");
                                }
                            }

                            try
                            {
                                // The attachment is built from the copy under the chosen name, not
                                // from the source file named by the URL.
                                mailMessage.Attachments.Add(new Attachment(strModPath));
                            }
                            catch(Exception ex)
                            {
                                string strMsg = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strMsg + " in VC.RXF41-01");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        string strMsg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strMsg + " in VC.RXF42");
                    }
                }
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF44");
            }

            try
            {
                // The message is written as EML to strEmlPath with IsDraft cleared. A save failure
                // is only logged, and the method still returns normally.
                mailMessage.IsDraft = false;
                mailMessage.Save(strEmlPath, SaveOptions.DefaultEml);
            }
            catch(Exception ex)
            {
                string strMsg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strMsg + " in VC.RXF45");
            }
        }
    }
}
