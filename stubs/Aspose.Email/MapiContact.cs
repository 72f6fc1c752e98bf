// Replacement for Aspose.Email's MapiContact and MapiCalendar (a paid product that cannot be had
// here): the fields the program reads.
using System;

namespace Aspose.Email.Mapi
{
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

	public class MapiContact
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
	}

	public class MapiCalendar
	{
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
	}
}
