// Replacement for Aspose.Email (a paid product that cannot be had here): the mail message and its
// saving, handed on to MimeKit (EML, EMLX, HTML, MHTML) and MsgKit (MSG).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
	/// <summary>
	/// Messages keep headers, bodies and attachments in plain properties and pass through MimeKit
	/// both ways: Load reads a MimeMessage from a file, and ToMime builds one for EML, EMLX and MSG
	/// saving and for the IMAP append, while HTML and MHTML saving render ToHtml's page of headers
	/// and body. Save writes nothing for a format it does not know, though only the five named
	/// options can be built.
	/// </summary>
	public class MailAddress
	{
		internal readonly InternetAddressList List;

		// Each address of the list on its own: one that cannot be parsed (an X500 address, a name alone) is left out.
		public MailAddress(string address)
		{
			List = new InternetAddressList();
			foreach (string part in address.Split(';'))
			{
				if (InternetAddressList.TryParse(part, out InternetAddressList parsed)) List.AddRange(parsed);
			}
			MailboxAddress first = List.Mailboxes.First();
			Address = first.Address;
			DisplayName = first.Name ?? "";
		}

		public string Address { get; }
		public string DisplayName { get; }

		public static implicit operator MailAddress(string address) => new MailAddress(address);

		public override string ToString() => DisplayName.Length > 0 ? DisplayName + " <" + Address + ">" : Address;
	}

	public class MailAddressCollection : List<MailAddress>
	{
		public static implicit operator MailAddressCollection(string addresses) => new MailAddressCollection { new MailAddress(addresses) };

		public override string ToString() => string.Join("; ", this.SelectMany(a => a.List.Mailboxes).Select(m => new MailAddress(m.ToString()).ToString()));
	}

	public class Attachment
	{
		public Attachment(string fileName) : this(Path.GetFileName(fileName), File.ReadAllBytes(fileName), MimeTypes.GetMimeType(fileName)) { }

		internal Attachment(string name, byte[] data, string contentType)
		{
			Name = name;
			Data = data;
			ContentType = contentType;
		}

		public string Name { get; }
		internal byte[] Data { get; }
		internal string ContentType { get; }
	}

	public class SaveOptions
	{
		internal readonly string Format;
		internal SaveOptions(string format) { Format = format; }
		public static SaveOptions DefaultEml => new SaveOptions("eml");
		public static SaveOptions DefaultEmlx => new SaveOptions("emlx");
		public static SaveOptions DefaultHtml => new SaveOptions("html");
		public static SaveOptions DefaultMhtml => new SaveOptions("mhtml");
		public static SaveOptions DefaultMsgUnicode => new SaveOptions("msg");
	}

	public class MailMessage : IDisposable
	{
		string body;

		public MailAddress From { get; set; }
		public MailAddressCollection To { get; set; } = new MailAddressCollection();
		public MailAddressCollection CC { get; set; } = new MailAddressCollection();
		public MailAddressCollection Bcc { get; set; } = new MailAddressCollection();
		public string Subject { get; set; } = "";
		public string HtmlBody { get; set; }
		public DateTime Date { get; set; }
		public bool IsDraft { get; set; }
		public List<Attachment> Attachments { get; } = new List<Attachment>();

		// The text of the message: its plain body, else its HTML body as text.
		public string Body
		{
			get { return body ?? (HtmlBody != null ? HtmlText(HtmlBody) : ""); }
			set { body = value; }
		}

		static string HtmlText(string html)
		{
			var text = new StringBuilder();
			var tokenizer = new MimeKit.Text.HtmlTokenizer(new StringReader(html));
			bool skip = false;
			while (tokenizer.ReadNextToken(out MimeKit.Text.HtmlToken token))
			{
				if (token is MimeKit.Text.HtmlTagToken tag)
				{
					if (tag.Id == MimeKit.Text.HtmlTagId.Style || tag.Id == MimeKit.Text.HtmlTagId.Script || tag.Id == MimeKit.Text.HtmlTagId.Head) skip = !tag.IsEndTag;
					else if (tag.Id == MimeKit.Text.HtmlTagId.Br || (tag.IsEndTag && (tag.Id == MimeKit.Text.HtmlTagId.P || tag.Id == MimeKit.Text.HtmlTagId.Div || tag.Name == "tr"))) text.Append('\n');
				}
				else if (token is MimeKit.Text.HtmlDataToken data && !skip)
				{
					text.Append(WebUtility.HtmlDecode(data.Data));
				}
			}
			return text.ToString().Trim();
		}

		// The attachments are read into memory: no file stays open to be released.
		public void Dispose() { }

		public static MailMessage Load(string fileName)
		{
			MimeMessage mime = MimeMessage.Load(fileName);
			var message = new MailMessage
			{
				Subject = mime.Subject ?? "",
				body = mime.TextBody,
				HtmlBody = mime.HtmlBody,
				Date = mime.Date.LocalDateTime
			};
			MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
			if (from != null) message.From = new MailAddress(from.ToString());
			message.To.AddRange(mime.To.Mailboxes.Select(m => new MailAddress(m.ToString())));
			message.CC.AddRange(mime.Cc.Mailboxes.Select(m => new MailAddress(m.ToString())));
			message.Bcc.AddRange(mime.Bcc.Mailboxes.Select(m => new MailAddress(m.ToString())));
			// An attached message (message/rfc822) is kept as an attachment too.
			foreach (MimeEntity part in mime.Attachments)
			{
				using (var data = new MemoryStream())
				{
					if (part is MessagePart attached) attached.Message.WriteTo(data);
					else ((MimePart)part).Content.DecodeTo(data);
					message.Attachments.Add(new Attachment(part.ContentDisposition?.FileName ?? part.ContentType.Name ?? "attachment", data.ToArray(), part.ContentType.MimeType));
				}
			}
			return message;
		}

		internal MimeMessage ToMime()
		{
			var mime = new MimeMessage();
			if (From != null) mime.From.AddRange(From.List);
			foreach (MailAddress a in To) mime.To.AddRange(a.List);
			foreach (MailAddress a in CC) mime.Cc.AddRange(a.List);
			foreach (MailAddress a in Bcc) mime.Bcc.AddRange(a.List);
			mime.Subject = Subject ?? "";
			if (Date != default(DateTime)) mime.Date = new DateTimeOffset(Date);
			var builder = new BodyBuilder { TextBody = body, HtmlBody = HtmlBody };
			foreach (Attachment a in Attachments) builder.Attachments.Add(a.Name, a.Data, ContentType.Parse(a.ContentType));
			mime.Body = builder.ToMessageBody();
			return mime;
		}

		// The message as a page: its headers, then its body.
		internal string ToHtml()
		{
			var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(Subject) + "</title></head><body>\n<table>\n");
			foreach (var header in new[] { ("From", From?.ToString()), ("Sent", Date.ToString()), ("To", To.ToString()), ("Cc", CC.ToString()), ("Subject", Subject), ("Attachments", string.Join("; ", Attachments.Select(a => a.Name))) })
			{
				if (!string.IsNullOrEmpty(header.Item2)) html.Append("<tr><td><b>" + header.Item1 + ":</b></td><td>" + WebUtility.HtmlEncode(header.Item2) + "</td></tr>\n");
			}
			html.Append("</table>\n<hr/>\n");
			html.Append(HtmlBody ?? "<pre>" + WebUtility.HtmlEncode(Body) + "</pre>");
			return html.Append("\n</body></html>\n").ToString();
		}

		public void Save(string fileName, SaveOptions options)
		{
			switch (options.Format)
			{
				case "eml":
					ToMime().WriteTo(fileName);
					break;
				case "emlx":
					using (var eml = new MemoryStream())
					{
						ToMime().WriteTo(eml);
						using (var file = File.Create(fileName))
						{
							byte[] length = Encoding.ASCII.GetBytes(eml.Length + "\n");
							file.Write(length, 0, length.Length);
							eml.WriteTo(file);
							byte[] plist = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n\t<key>flags</key>\n\t<integer>0</integer>\n</dict>\n</plist>\n");
							file.Write(plist, 0, plist.Length);
						}
					}
					break;
				case "html":
					File.WriteAllText(fileName, ToHtml());
					break;
				case "mhtml":
					var page = new MimeMessage();
					page.From.AddRange(ToMime().From);
					page.Subject = Subject ?? "";
					if (Date != default(DateTime)) page.Date = new DateTimeOffset(Date);
					var related = new MultipartRelated { new TextPart("html") { Text = ToHtml() } };
					foreach (Attachment a in Attachments)
					{
						related.Add(new MimePart(ContentType.Parse(a.ContentType)) { Content = new MimeContent(new MemoryStream(a.Data)), ContentLocation = new Uri(Uri.EscapeDataString(a.Name), UriKind.Relative), FileName = a.Name, ContentTransferEncoding = ContentEncoding.Base64 });
					}
					page.Body = related;
					page.WriteTo(fileName);
					break;
				case "msg":
					using (var eml = new MemoryStream())
					using (var msg = File.Create(fileName))
					{
						ToMime().WriteTo(eml);
						eml.Position = 0;
						MsgKit.Converter.ConvertEmlToMsg(eml, msg);
					}
					break;
			}
		}
	}
}
