// Replacement for Aspose.Email's MAPI items (a paid product that cannot be had here): a message, a
// contact and a calendar item with the members the program reads; vCard and iCalendar text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aspose.Email.Mapi
{
	public class MapiConversionOptions
	{
		public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
	}

	public class MapiAttachment
	{
		readonly Attachment attachment;
		internal MapiAttachment(Attachment attachment) { this.attachment = attachment; }
		public string LongFileName => attachment.Name;
		public string DisplayName => attachment.Name;
		public string FileName => attachment.Name;
		public void Save(string fileName) { File.WriteAllBytes(fileName, attachment.Data); }
	}

	public class MapiMessage
	{
		internal MailMessage Mail;

		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options) => new MapiMessage { Mail = message };

		public DateTime DeliveryTime => Mail.Date;
		public string Subject => Mail.Subject;
		public string Body => Mail.Body;
		public string SenderEmailAddress => Mail.From?.Address ?? "";
		public string DisplayTo => Mail.To.ToString();
		public string DisplayCc => Mail.CC.ToString();
		public List<MapiAttachment> Attachments => Mail.Attachments.Select(a => new MapiAttachment(a)).ToList();

		public void Save(string fileName) { Mail.Save(fileName, SaveOptions.DefaultMsgUnicode); }
	}
}
