// Replacement for Aspose.Email's PST and MBOX storage (a paid product that cannot be had here).
// PersonalStorage is a plain stand-in: no package writes Outlook's PST format, so it keeps the
// folder tree and appends each item as a record (its path, then the item as MIME) to the .pst file.
// MboxrdStorageWriter writes real mboxrd files through MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
	public enum FileFormatVersion { Unicode }

	public class MessageStore
	{
		readonly PersonalStorage storage;
		internal MessageStore(PersonalStorage storage) { this.storage = storage; }
		public void ChangeDisplayName(string name) { storage.Append("STORE " + name, null); }
	}

	public class FolderInfo
	{
		readonly PersonalStorage storage;
		readonly List<FolderInfo> subFolders = new List<FolderInfo>();

		internal FolderInfo(PersonalStorage storage, string path)
		{
			this.storage = storage;
			FolderPath = path;
		}

		internal string FolderPath { get; }
		public string DisplayName => FolderPath.Substring(FolderPath.LastIndexOf('/') + 1);

		public FolderInfo GetSubFolder(string name, bool ignoreCase)
		{
			return subFolders.FirstOrDefault(f => string.Equals(f.DisplayName, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
		}

		public FolderInfo AddSubFolder(string name)
		{
			var folder = new FolderInfo(storage, FolderPath + "/" + name);
			subFolders.Add(folder);
			storage.Append("FOLDER " + folder.FolderPath, null);
			return folder;
		}

		public void AddMapiMessageItem(MapiMessageItemBase item)
		{
			storage.Append("ITEM " + FolderPath, Encoding.UTF8.GetBytes(item.ToText()));
		}

		public void AddMessage(MapiMessage message)
		{
			using (var data = new MemoryStream())
			{
				message.Mail.ToMime().WriteTo(data);
				storage.Append("ITEM " + FolderPath, data.ToArray());
			}
		}
	}

	public class PersonalStorage : IDisposable
	{
		readonly string fileName;

		PersonalStorage(string fileName)
		{
			this.fileName = fileName;
			RootFolder = new FolderInfo(this, "");
			Store = new MessageStore(this);
		}

		public FolderInfo RootFolder { get; }
		public MessageStore Store { get; }

		public static PersonalStorage Create(string fileName, FileFormatVersion version)
		{
			File.WriteAllText(fileName, "PST stand-in: records of folders and items\n");
			return new PersonalStorage(fileName);
		}

		internal void Append(string record, byte[] item)
		{
			using (var file = new FileStream(fileName, FileMode.Append, FileAccess.Write))
			{
				byte[] line = Encoding.UTF8.GetBytes(record + (item != null ? " " + item.Length : "") + "\n");
				file.Write(line, 0, line.Length);
				if (item != null)
				{
					file.Write(item, 0, item.Length);
					file.WriteByte((byte)'\n');
				}
			}
		}

		/// <summary>
		/// Each Append opens and closes the file itself, so nothing is released here, unlike the
		/// library's PersonalStorage, which holds the PST open until disposed.
		/// </summary>
		public void Dispose() { }
	}
}

namespace Aspose.Email.Storage.Mbox
{
	public class MboxLoadOptions { }

	// Opening a reader fails for a file that cannot be read; the file is not held open.
	public class MboxrdStorageReader : IDisposable
	{
		public MboxrdStorageReader(string fileName, MboxLoadOptions options) { File.OpenRead(fileName).Dispose(); }

		public void Dispose() { }
	}

	public class MboxrdStorageWriter : IDisposable
	{
		readonly FileStream stream;

		public MboxrdStorageWriter(string fileName, bool leaveOpen)
		{
			stream = new FileStream(fileName, FileMode.Append, FileAccess.Write);
		}

		// mboxrd: a "From " line, then the message with every ">*From " line quoted once more.
		public string WriteMessage(MailMessage message)
		{
			MimeKit.MimeMessage mime = message.ToMime();
			string sender = mime.From.Mailboxes.FirstOrDefault()?.Address ?? "MAILER-DAEMON";
			var text = new StringBuilder("From " + sender + " " + mime.Date.ToUniversalTime().ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\n");
			using (var data = new MemoryStream())
			{
				mime.WriteTo(new MimeKit.FormatOptions { NewLineFormat = MimeKit.NewLineFormat.Unix }, data);
				foreach (string line in Encoding.Latin1.GetString(data.ToArray()).Split('\n'))
				{
					text.Append(System.Text.RegularExpressions.Regex.IsMatch(line, "^>*From ") ? ">" + line : line).Append('\n');
				}
			}
			byte[] bytes = Encoding.Latin1.GetBytes(text.ToString());
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
			return sender;
		}

		public void Dispose() { stream.Dispose(); }
	}
}
