/*
 * Shared settings of the converter: numeric codes of the export targets, product names, the config
 * file name and its key, the default mail hosts and the appearance mode. The msgType and
 * MailServerType numbers never overlap, so one int can carry either kind of target and a single
 * switch can test both, as SaveMailMessage does.
 */
using System;

namespace MacMBoxExport
{
	/// <summary>
	/// Its values equal the MailServerType codes 10, 11, 12 and 15.
	/// </summary>
	public enum IMAPExportType
	{
		Gmail = 10,
		Outlook = 11,
		Yahoo = 12,
		Office365 = 15
	}

	public static class Constants
	{
		/// <summary>
		/// Codes 10 to 12, 14 to 16, 19 and 20 are not used here because MailServerType holds them,
		/// so new values must avoid them.
		/// </summary>
		public enum msgType
		{
			PST = 0,
			MSG = 1,
			EML = 2,
			EMLX = 3,
			MBOX = 4,
			HTML = 5,
			MHTML = 6,
			CSV = 7,
			VCARD = 8,
			ICALENDER = 9,
			PDF = 13,
			DOC = 17,
			TXT = 18
		}

		public enum MailServerType
		{
			GSUITE = 10,
			OUTLOOK = 11,
			YANDEX = 12,
			THUNDERBIRD = 14,
			OFFICE365 = 15,
			IMAP = 16,
			HOTMAIL = 19,
			EXCHANGE = 20
		}

		public const string PRODUCTROOTDIR = "TalsaTix";
		public const string PRODUCTNAMEDIR = "OLM Converter";
		public const string PRODUCTNAMEFORIMAGE1 = "TalsaTix OLM Converter";
		public const string PRODUCTNAMEDEMO = "TalsaTix OLM Converter (Trial Edition)";
		public const string STANDARD_PRODUCTNAME = "TalsaTix OLM Converter Standard";
		public const string PRO_PRODUCTNAME = "TalsaTix OLM Converter Pro";
		public const string CONFIGFILE = "Config.plist";

		// The config file is written with SECURITY_KEY and read with ENC_DEC_KEY: one key.
		public const string ENC_DEC_KEY = "TalsaTix-OLM-Converter-Config";
		public const string SECURITY_KEY = ENC_DEC_KEY;
		public const int HASHCODE1 = 0x2B;
		public const int HASHCODE2 = 0x4D;

		public const string HELPURL = "https://www.talsatix.com/olm-converter/help";
		public const string SUPPORTURL = "https://www.talsatix.com/support";
		public const string BUYURL = "https://www.talsatix.com/olm-converter/buy";

		public const string TAB3_TB_HELP_TEXT = "Thunderbird profile not found. Install Thunderbird and run it once, or choose a destination folder.";

		// Mail hosts; each can be pointed elsewhere by an environment variable of the same name.
		public static readonly string GMAIL_HOST = Environment.GetEnvironmentVariable("GMAIL_HOST") ?? "imap.gmail.com";
		public static readonly string YAHOO_HOST = Environment.GetEnvironmentVariable("YAHOO_HOST") ?? "imap.mail.yahoo.com";
		public static readonly string OUTLOOK_HOST = Environment.GetEnvironmentVariable("OUTLOOK_HOST") ?? "outlook.office365.com";
		/// <summary>
		/// Domain suffixes, each kept with its leading @.
		/// </summary>
		public const string GMAIL_DOMAIN = "@gmail.com";
		public const string YAHOO_DOMAIN = "@yahoo.com";
		public const string OUTLOOK_DOMAIN = "@outlook.com";

		// Appearance: 1 light, 2 dark.
		public static int iBKModeG = 1;
	}
}
