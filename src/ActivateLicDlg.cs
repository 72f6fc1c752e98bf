/*
 * Runs the license activation dialog. When Apply is clicked it checks that the email and key
 * fields are not empty. It then builds expected keys from the email with two hash codes and
 * compares them with the entered key. On a match it writes an encrypted config file that records
 * the license type. ViewWillAppear sets the config path fields that ActivateLic and the
 * config-file helpers read. On success the dialog shows an alert, raises HideActButton and
 * dismisses itself through Presentor, so the presenting controller must set Presentor first.
 */
using System;
using System.Text;
using Foundation;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using System.Security.Cryptography;
using System.IO;

namespace MacMBoxExport
{
	[Register("ActivateLicDlg")]
    public class ActivateLicDlg : NSViewController
    {
        /// <summary>
        /// Backing field for Presentor, which ActivateLic and OKButtonClick use to dismiss the
        /// dialog; if it is null, both throw NullReferenceException.
        /// </summary>
        private NSViewController _presentor;
        /// <summary>
        /// Home folder path, set in ViewWillAppear.
        /// </summary>
        string strConfigBasePath;
		/// <summary>
		/// Config directory, home/PRODUCTROOTDIR/PRODUCTNAMEDIR; it stays null until ViewWillAppear
		/// sets it.
		/// </summary>
		string CONFIGFILEPATH;
		/// <summary>
		/// Full path of the live config file, CONFIGFILEPATH/CONFIGFILE; ActivateLic also derives
		/// the ".bkp" backup name from it.
		/// </summary>
		string CONFIGFILENAMEWITHPATH;

		/// <summary>
		/// Raised only after a successful activation, with this dialog as sender and
		/// EventArgs.Empty.
		/// </summary>
		public EventHandler HideActButton;
		//strongly typed view accessor
		public NSViewController Presentor
        {
            get
            {
                return this._presentor;
            }
            set
            {
                this._presentor = value;
            }
        }

        // Called when created from unmanaged code
        public ActivateLicDlg(IntPtr handle) : base(handle)
        {
        }

        public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			try
			{
				ProdNameLabelText.StringValue = Constants.PRODUCTNAMEFORIMAGE1;

				// When Constants.iBKModeG is 2 the product label is drawn white; any other value
				// keeps the label's own color.
				if (Constants.iBKModeG == 2)
				{
					ProdNameLabelText.TextColor = NSColor.White;
				}

				// This runs before the path setup, so an exception here skips the three
				// assignments below and leaves the path fields null.
				View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
				strConfigBasePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				// For example, with home /Users/u this gives
				// /Users/u/<PRODUCTROOTDIR>/<PRODUCTNAMEDIR>; the trailing empty string adds
				// nothing.
				CONFIGFILEPATH =  strConfigBasePath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR+"";
				CONFIGFILENAMEWITHPATH = CONFIGFILEPATH+"/"+Constants.CONFIGFILE;
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.ViewWillAppear");
			}
		}

		internal void RaiseHideActButton()
		{
			if (HideActButton != null)
				HideActButton(this, EventArgs.Empty);
		}
		#region Class functions
		/// <summary>
		/// Hashes the bytes with MD5 and returns 32 uppercase hex characters (16 bytes, two digits
		/// each). On any exception it logs and returns "", which GetEncryptedEmail treats as
		/// failure.
		/// </summary>
		public string GetMD5Hash(byte[] byteInput)
		{
			try
			{
				byte[] binaryData;

				using (MD5CryptoServiceProvider encryptor = new MD5CryptoServiceProvider())
				{
					binaryData = encryptor.ComputeHash(byteInput);
				}

				StringBuilder binaryString = new StringBuilder();
				for (int i = 0; i < binaryData.Length; i++)
				{
					// "X2" writes every byte as exactly two uppercase digits, for example 0x0A as
					// "0A", so the length is always 32.
					binaryString.Append(binaryData[i].ToString("X2"));
				}
				return binaryString.ToString();
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.GetHashByte");
				return "";
			}
		}

		/// <summary>
		/// Same output format as the byte overload, but the input is encoded as ASCII first, so any
		/// non-ASCII character is hashed as '?'.
		/// </summary>
		public string GetMD5Hash(string strInput)
		{
			try
			{
				byte[] binaryData;

				using (MD5CryptoServiceProvider encryptor = new MD5CryptoServiceProvider())
				{
					byte[] clear = Encoding.ASCII.GetBytes(strInput);
					binaryData = encryptor.ComputeHash(clear);
				}

				StringBuilder binaryString = new StringBuilder();
				for (int i = 0; i < binaryData.Length; i++)
				{
					binaryString.Append(binaryData[i].ToString("X2"));
				}
				return binaryString.ToString();
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.GetHashStr");
				return "";
			}
		}	

		/// <summary>
		/// Builds the expected license key for an email. Each UTF-16 character is XORed with the
		/// hash code, the result is UTF-8 encoded, and its MD5 hex string is returned. For example,
		/// 'a' (0x61) XOR 0x03 gives 'b' (0x62). A null email throws from Length, which
		/// ApplyButtonClick catches.
		/// </summary>
		public string GetEncryptedEmail(string strEmailAdd,int iHashCode)
		{
			// The cast keeps only the low 16 bits of iHashCode, which then XOR each character.
			char CHASHCODE = (char)iHashCode;
			string strRetStr;
			int iLength = strEmailAdd.Length;
			char[] chBuffer = new char[iLength];
			for (int i = 0; i < iLength; i++)
			{
				chBuffer[i] = (Char)(strEmailAdd[i] ^ CHASHCODE);
			}

			byte[] byteXorInput = Encoding.UTF8.GetBytes(chBuffer);

			strRetStr = GetMD5Hash(byteXorInput);
			// An empty result happens only when hashing threw. The "" returned after the alert can
			// never equal a key, because ApplyButtonClick rejects empty keys.
			if (strRetStr.Length <= 0)
			{
				var alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					MessageText = "ErrorCode003: Error in product activation.",
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
				};
				alert.RunModal();
				return "";
			}
			return strRetStr;
		}

		/// <summary>
		/// Creates the config file directly when none exists. Otherwise it first writes a temporary
		/// "Config1.plist" and replaces the current config only after that write succeeds, keeping
		/// the old file as ".bkp".
		/// </summary>
		public void ActivateLic(int iLicType)//std lic =2,pro lic=3
		{
			if (!File.Exists(@CONFIGFILENAMEWITHPATH))
			{
				// A return value of 1 means CreateNewConfigFileWithLicKey has already shown its
				// error alert, so the method returns without the success message.
				if (CreateNewConfigFileWithLicKey(Constants.CONFIGFILE, iLicType) == 1)
				{
					return;
				}
			}
			else
			{
				if (CreateNewConfigFileWithLicKey("Config1.plist", iLicType) == 0)
				{
					try
					{
						// The old backup is removed first because File.Move throws when the
						// destination already exists.
						if (File.Exists(CONFIGFILENAMEWITHPATH+".bkp"))
						{
							File.Delete(CONFIGFILENAMEWITHPATH+".bkp");
						}
					}
					catch (Exception e)
					{
						string str = String.Format("{0} exception caught", e);
						Log.WriteErrorLog(" " + str + " in ActivateLicDlg.Apply");
						return;
					}

					// This move is not inside a try, so an exception here propagates to
					// ApplyButtonClick, which only logs it.
					File.Move(@CONFIGFILENAMEWITHPATH, CONFIGFILENAMEWITHPATH + ".bkp");
					// Normally the move has just freed this path, so the temporary file is renamed
					// into place. If the path still exists, the else branch deletes it and writes
					// a fresh config directly.
					if (!File.Exists(CONFIGFILENAMEWITHPATH))
					{
						File.Move(@CONFIGFILEPATH+ "/Config1.plist", CONFIGFILENAMEWITHPATH);
					}
					else
					{
						try
						{
							File.Delete(CONFIGFILENAMEWITHPATH);
						}
						catch (Exception e)
						{
							string str = String.Format("{0} exception caught", e);
							var alert = new NSAlert()
							{
								AlertStyle = NSAlertStyle.Warning,
								MessageText = "ErrorCode011: Error in product activation.",
                                Icon = NSImage.ImageNamed(NSImageName.Caution)
							};
							alert.RunModal();
							return;
						}
						if (CreateNewConfigFileWithLicKey(Constants.CONFIGFILE, iLicType) != 0)
						{
							var alert = new NSAlert()
							{
								AlertStyle = NSAlertStyle.Warning,
								MessageText = "ErrorCode007: Error in product activation.",
                                Icon = NSImage.ImageNamed(NSImageName.Caution)
							};
							alert.RunModal();
							return;
						}
					}
				}
			}

			// Reached on every path that did not return early: it confirms activation, notifies
			// HideActButton subscribers, then dismisses the dialog.
			var alert1 = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Informational,
				MessageText = "Success",
				Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
				InformativeText = "Your product activation is successful."
			};
			alert1.RunModal();
			//activated
			RaiseHideActButton();
			Presentor.DismissViewController(this);
		}

		/// <summary>
		/// Writes a config file in two steps: CreateConfigFile writes a fresh header line, then
		/// AddEntryInToConfigFile appends the license line. For example, iLicType 3 leaves the
		/// encrypted header followed by the encrypted "PType:3". Returns 0 on success and 1 on
		/// failure, showing an alert or logging the exception.
		/// </summary>
		public int CreateNewConfigFileWithLicKey(string strFile, int iLicType)
		{
			try
			{
				if (CreateConfigFile(strFile) == 1)
				{
					var alert3 = new NSAlert()
					{
						AlertStyle = NSAlertStyle.Warning,
						MessageText = "ErrorCode005: Error in product activation.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
					};
					alert3.RunModal();
					return 1;
				}
				String pType = "";
				// Any iLicType other than 1, 2 or 3 leaves pType empty. Security.Encrypt then
				// throws on the empty text, so AddEntryInToConfigFile returns 1 and ErrorCode006
				// is shown.
				if (iLicType == 1)
				{
					pType = "PType:1";
				}
				if (iLicType == 2)
				{
					pType = "PType:2";
				}
				else if (iLicType == 3)
				{
					pType = "PType:3";
				}

				if (AddEntryInToConfigFile(strFile, pType) == 1)
				{
					var alert3 = new NSAlert()
					{
						AlertStyle = NSAlertStyle.Warning,
						MessageText = "ErrorCode006: Error in product activation.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
					};
					alert3.RunModal();
					return 1;
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.CreateNewConfigFileWithLicKey");
				return 1;
			}
			return 0;
		}


		#region ConfigFile
		/// <summary>
		/// Creates the config directory if it is missing, then writes strFileName with a single
		/// encrypted header line built from PRODUCTNAMEDIR. Returns 0 on success and 1 after
		/// logging an exception.
		/// </summary>
		public int CreateConfigFile(string strFileName)
		{
			try
			{
				if (!Directory.Exists(CONFIGFILEPATH))
				{
					Directory.CreateDirectory(CONFIGFILEPATH);
				}
				// FileMode.Create truncates an existing file, so any earlier entries in it are
				// lost.
				System.IO.FileStream oGIFile = new System.IO.FileStream(@CONFIGFILEPATH + "/"+ strFileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(oGIFile);

				String strEncryptedStr;
				strEncryptedStr = Security.Encrypt(Constants.PRODUCTNAMEDIR+" config File", Constants.ENC_DEC_KEY);
				objWriter.WriteLine(strEncryptedStr);
				objWriter.Close();
				oGIFile.Close();
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.CConfig");
				return 1;
			}
			return 0;
		}

		public int AddEntryInToConfigFile(string strFileName, string strData)
		{
			try
			{
				// FileMode.Append creates the file if it is missing and adds one line. Every line
				// is encrypted on its own, with its own IV, in the form base64cipher;base64iv.
				System.IO.FileStream oGIFile = new System.IO.FileStream(@CONFIGFILEPATH + "/" + strFileName, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(oGIFile);

				String strEncryptedStr;
				strEncryptedStr = Security.Encrypt(strData, Constants.ENC_DEC_KEY);
				objWriter.WriteLine(strEncryptedStr);
				objWriter.Close();
				oGIFile.Close();
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.AConfig");
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Decrypts the file line by line and returns the text that follows the first line
		/// containing strDataToRead. For example, "PType:" matched against "PType:3" returns "3".
		/// Returns "" when no line matches, and "1" after an alert when the file cannot be opened
		/// or a line fails to decrypt.
		/// </summary>
		public string ReadEntryFromConfigFile(string strFileName, string strDataToRead)
		{
			string strRet = "";
			try
			{
				System.IO.StreamReader objReader = new System.IO.StreamReader(new System.IO.FileStream(CONFIGFILEPATH + "/" + strFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read));

				string sLine = "";
				while ((sLine = objReader.ReadLine()) != null)
				{
					string strData = Security.Decrypt(sLine, Constants.ENC_DEC_KEY);
					if (strData.Contains(strDataToRead))
					{
						strRet = strData.Substring(strDataToRead.Length);
						break;
					}
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.RConfig");
				var alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					Icon = NSImage.ImageNamed(NSImageName.Caution),
					MessageText = "Product config file is missing. " + str,
				};
				alert.RunModal();
				strRet = "1";
			}

			return strRet;
		}
		#endregion
		#endregion

		[Outlet]
		NSTextField EmailText { get; set; }

		[Outlet]
		NSTextField LicText { get; set; }

		[Outlet]
		NSTextField ProdNameLabelText { get; set; }

		/// <summary>
		/// Tries the entered key against the key derived with HASHCODE1 (license type 2), then
		/// against the one from HASHCODE2 (type 3). Each mismatch is logged, and a single alert is
		/// shown only if both fail.
		/// </summary>
		[Action("ApplyButtonClick:")]
		void ApplyButtonClick(NSObject sender)
		{
			try
			{
				string strEmail = EmailText.StringValue;
				if (strEmail.Length <= 0)
				{
					var alert = new NSAlert()
					{
						AlertStyle = NSAlertStyle.Warning,
						Icon = NSImage.ImageNamed(NSImageName.Caution),
						MessageText = "Email id is missing. Please enter Email id."
					};
					alert.RunModal();
					return;
				}
				string strLicKey = LicText.StringValue;
				if (strLicKey.Length <= 0)
				{
					var alert = new NSAlert()
					{
						AlertStyle = NSAlertStyle.Warning,
						Icon = NSImage.ImageNamed(NSImageName.Caution),
						MessageText = "License key is missing. Please enter License key."
					};
					alert.RunModal();
					return;
				}
				// The generated key is uppercase hex, so uppercasing the input lets a key typed in
				// lowercase still match.
				string strLicKeyUpper = strLicKey.ToUpper();
				string strGeneratedKey = GetEncryptedEmail(strEmail, Constants.HASHCODE1);
				if (strGeneratedKey == strLicKeyUpper)
				{
					ActivateLic(2);
				}
				else
				{
					Log.WriteErrorLog("Std key does not match.");
					strGeneratedKey = GetEncryptedEmail(strEmail, Constants.HASHCODE2);
					if (strGeneratedKey == strLicKeyUpper)
					{
						ActivateLic(3);
					}
					else
					{
						Log.WriteErrorLog("Pro key does not match.");
						var alert = new NSAlert()
						{
							AlertStyle = NSAlertStyle.Warning,
							Icon = NSImage.ImageNamed(NSImageName.Caution),
							MessageText = "Wrong Email id or License key. Please enter the correct details."
						};
						alert.RunModal();
					}
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in ActivateLicDlg.Apply1");
			}
		}

		/// <summary>
		/// Closes the dialog without activating.
		/// </summary>
		[Action("OKButtonClick:")]
		void OKButtonClick(NSObject sender)
		{
			Presentor.DismissViewController(this);
		}

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so calling this twice does nothing the
		/// second time.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (EmailText != null)
			{
				EmailText.Dispose();
				EmailText = null;
			}

			if (LicText != null)
			{
				LicText.Dispose();
				LicText = null;
			}

			if (ProdNameLabelText != null)
			{
				ProdNameLabelText.Dispose();
				ProdNameLabelText = null;
			}
		}
	}
}
