// Replacement for Aspose.Email's MapiContact and MapiCalendar (a paid product that cannot be had
// here): the fields the program reads, saved as vCard 3.0 and iCalendar (RFC 5545) text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Email.Mapi
{
	/// <summary>
	/// Each format enum has one value here and Save ignores it, so a contact is always written as
	/// vCard 3.0 and a calendar as iCalendar; Aspose.Email's enums also offer MSG output.
	/// </summary>
	public enum ContactSaveFormat { VCard }
	public enum AppointmentSaveFormat { Ics }

	public abstract class MapiMessageItemBase
	{
		internal abstract string ToText();

		protected static string Escape(string value) => (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r", "").Replace("\n", "\\n");

		// Content lines longer than 75 octets of UTF-8 are folded, never inside a character.
		protected static void AddLine(StringBuilder text, string line)
		{
			int octets = 0;
			for (int i = 0; i < line.Length; i++)
			{
				string character = char.IsSurrogatePair(line, i) ? line.Substring(i++, 2) : line.Substring(i, 1);
				int size = Encoding.UTF8.GetByteCount(character);
				if (octets + size > 75)
				{
					text.Append("\r\n ");
					octets = 1;
				}
				text.Append(character);
				octets += size;
			}
			text.Append("\r\n");
		}

		protected void SaveText(Stream stream)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(ToText());
			stream.Write(bytes, 0, bytes.Length);
		}
	}
	public class MapiContactNamePropertySet
	{
		public string DisplayName { get; set; }
		public string DisplayNamePrefix { get; set; }
		public string GivenName { get; set; }
		public string MiddleName { get; set; }
		public string Surname { get; set; }
		public string Generation { get; set; }
	}

	public class MapiContactProfessionalPropertySet
	{
		public string CompanyName { get; set; }
		public string DepartmentName { get; set; }
		public string Title { get; set; }
		public string Assistant { get; set; }
	}

	public class MapiContactPhysicalAddress
	{
		public string Street { get; set; }
		public string City { get; set; }
		public string StateOrProvince { get; set; }
		public string PostalCode { get; set; }
		public string Country { get; set; }
	}

	public class MapiContactPhysicalAddressPropertySet
	{
		public MapiContactPhysicalAddress WorkAddress { get; } = new MapiContactPhysicalAddress();
		public MapiContactPhysicalAddress HomeAddress { get; } = new MapiContactPhysicalAddress();
	}

	public class MapiContactTelephonePropertySet
	{
		public string AssistantTelephoneNumber { get; set; }
		public string BusinessTelephoneNumber { get; set; }
		public string HomeTelephoneNumber { get; set; }
		public string MobileTelephoneNumber { get; set; }
		public string OtherTelephoneNumber { get; set; }
	}

	public class MapiContactElectronicAddress
	{
		public string EmailAddress { get; set; }
		public string FaxNumber { get; set; }
	}

	public class MapiContactElectronicAddressPropertySet
	{
		public MapiContactElectronicAddress BusinessFax { get; } = new MapiContactElectronicAddress();
		public MapiContactElectronicAddress Email1 { get; } = new MapiContactElectronicAddress();
		public MapiContactElectronicAddress Email2 { get; } = new MapiContactElectronicAddress();
		public MapiContactElectronicAddress Email3 { get; } = new MapiContactElectronicAddress();
	}

	public class MapiContactEventPropertySet
	{
		public DateTime Birthday { get; set; }
		public DateTime WeddingAnniversary { get; set; }
	}

	public class MapiContactPersonalInfoPropertySet
	{
		public string[] Children { get; set; } = new string[0];
		public string Gender { get; set; }
		public string Notes { get; set; }
		public string SpouseName { get; set; }
	}

	public class MapiContactOtherPropertySet
	{
		public string UserField1 { get; set; }
		public string UserField2 { get; set; }
		public string UserField3 { get; set; }
		public string UserField4 { get; set; }
	}

	public class MapiContact : MapiMessageItemBase
	{
		public MapiContactNamePropertySet NameInfo { get; } = new MapiContactNamePropertySet();
		public MapiContactProfessionalPropertySet ProfessionalInfo { get; } = new MapiContactProfessionalPropertySet();
		public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; } = new MapiContactPhysicalAddressPropertySet();
		public MapiContactTelephonePropertySet Telephones { get; } = new MapiContactTelephonePropertySet();
		public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; } = new MapiContactElectronicAddressPropertySet();
		public MapiContactEventPropertySet Events { get; } = new MapiContactEventPropertySet();
		public MapiContactPersonalInfoPropertySet PersonalInfo { get; } = new MapiContactPersonalInfoPropertySet();
		public MapiContactOtherPropertySet OtherFields { get; } = new MapiContactOtherPropertySet();
		public string[] Categories { get; set; } = new string[0];

		public void Save(string fileName, ContactSaveFormat format)
		{
			using (FileStream stream = File.Create(fileName)) Save(stream, format);
		}

		public void Save(Stream stream, ContactSaveFormat format) { SaveText(stream); }

		internal override string ToText()
		{
			var text = new StringBuilder();
			AddLine(text, "BEGIN:VCARD");
			AddLine(text, "VERSION:3.0");
			AddLine(text, "FN:" + Escape(NameInfo.DisplayName ?? string.Join(" ", new[] { NameInfo.GivenName, NameInfo.Surname }.Where(n => !string.IsNullOrEmpty(n)))));
			AddLine(text, "N:" + string.Join(";", new[] { NameInfo.Surname, NameInfo.GivenName, NameInfo.MiddleName, NameInfo.DisplayNamePrefix, NameInfo.Generation }.Select(Escape)));
			var lines = new List<(string, string)>
			{
				("ORG:", ProfessionalInfo.CompanyName == null && ProfessionalInfo.DepartmentName == null ? null : Escape(ProfessionalInfo.CompanyName) + ";" + Escape(ProfessionalInfo.DepartmentName)),
				("TITLE:", Escape(ProfessionalInfo.Title)),
				("TEL;TYPE=WORK,VOICE:", Escape(Telephones.BusinessTelephoneNumber)),
				("TEL;TYPE=HOME,VOICE:", Escape(Telephones.HomeTelephoneNumber)),
				("TEL;TYPE=CELL:", Escape(Telephones.MobileTelephoneNumber)),
				("TEL;TYPE=WORK,FAX:", Escape(ElectronicAddresses.BusinessFax.FaxNumber)),
				("ADR;TYPE=WORK:", Address(PhysicalAddresses.WorkAddress)),
				("ADR;TYPE=HOME:", Address(PhysicalAddresses.HomeAddress)),
				("EMAIL;TYPE=INTERNET:", Escape(ElectronicAddresses.Email1.EmailAddress)),
				("EMAIL;TYPE=INTERNET:", Escape(ElectronicAddresses.Email2.EmailAddress)),
				("EMAIL;TYPE=INTERNET:", Escape(ElectronicAddresses.Email3.EmailAddress)),
				("NOTE:", Escape(PersonalInfo.Notes))
			};
			foreach (var line in lines.Where(l => !string.IsNullOrEmpty(l.Item2))) AddLine(text, line.Item1 + line.Item2);
			AddLine(text, "END:VCARD");
			return text.ToString();
		}

		static string Address(MapiContactPhysicalAddress a)
		{
			string[] parts = { a.Street, a.City, a.StateOrProvince, a.PostalCode, a.Country };
			return parts.All(string.IsNullOrEmpty) ? null : ";;" + string.Join(";", parts.Select(Escape));
		}
	}

	public class MapiCalendar : MapiMessageItemBase
	{
		public string Uid { get; set; } = Guid.NewGuid().ToString();
		public string Body { get; set; }
		public string Subject { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public bool IsAllDay { get; set; }
		public bool ReminderSet { get; set; }
		public string ReminderFileParameter { get; set; }
		public string Billing { get; set; }
		public string[] Categories { get; set; } = new string[0];
		public string Location { get; set; }
		public string Mileage { get; set; }

		public void Save(string fileName, AppointmentSaveFormat format)
		{
			using (FileStream stream = File.Create(fileName)) Save(stream, format);
		}

		public void Save(Stream stream, AppointmentSaveFormat format) { SaveText(stream); }

		internal override string ToText()
		{
			var text = new StringBuilder();
			AddLine(text, "BEGIN:VCALENDAR");
			AddLine(text, "VERSION:2.0");
			// A fixed PRODID of this stub, not the one Aspose.Email writes.
			AddLine(text, "PRODID:-//Aspose.Email replacement//EN");
			AddLine(text, "BEGIN:VEVENT");
			AddLine(text, "UID:" + Escape(Uid));
			AddLine(text, "DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
			AddLine(text, IsAllDay ? "DTSTART;VALUE=DATE:" + StartDate.ToString("yyyyMMdd") : "DTSTART:" + StartDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
			AddLine(text, IsAllDay ? "DTEND;VALUE=DATE:" + EndDate.ToString("yyyyMMdd") : "DTEND:" + EndDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
			AddLine(text, "SUMMARY:" + Escape(Subject));
			if (!string.IsNullOrEmpty(Location)) AddLine(text, "LOCATION:" + Escape(Location));
			if (!string.IsNullOrEmpty(Body)) AddLine(text, "DESCRIPTION:" + Escape(Body));
			AddLine(text, "END:VEVENT");
			AddLine(text, "END:VCALENDAR");
			return text.ToString();
		}
	}
}
