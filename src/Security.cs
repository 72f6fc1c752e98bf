using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace MacMBoxExport
{
	/// <summary>
	/// AES helpers for config lines. Encrypt returns "cipher;iv" with both parts in Base64. A fresh
	/// random IV on each call means the same text encrypts differently every time.
	/// </summary>
	public static class Security
	{
		//AES : Advanced Encryption Standard
		/// <summary>
		/// The cipher functions to encrypt the file data
		/// </summary>
		public static string Encrypt(this string clearValue, string encryptionKey)
		{
			byte[] clearBytes;

			using (Aes encryptor = Aes.Create())
			{
				encryptor.Key = CreateKey(encryptionKey);
				clearBytes = AesEncryptStringToBytes(clearValue, encryptor.Key, encryptor.IV);
				return Convert.ToBase64String(clearBytes) + ";" + Convert.ToBase64String(encryptor.IV); //Base64 String from the Binary Array
			}
		}

		/// <summary>
		/// Throws on empty text, so an empty entry can never be stored.
		/// </summary>
		public static byte[] AesEncryptStringToBytes(string plainText, byte[] key, byte[] iv)
		{
			if (plainText == null || plainText.Length <= 0)
				throw new ArgumentNullException("plainText");
			if (key == null || key.Length == 0)
				throw new ArgumentNullException("key");
			if (iv == null || iv.Length == 0)
				throw new ArgumentNullException("iv");

			byte[] encrypted;
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = key;
				aesAlg.IV = iv;
				// Create an encryptor to perform the stream transform.
				using (MemoryStream msEncrypt = new MemoryStream())
				{
					using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
					{
						using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
						{
							using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
							{
								swEncrypt.Write(plainText);
							}
						}
					}
					// ToArray must come after the writer chain is disposed, because closing the
					// CryptoStream writes the final padded block.
					encrypted = msEncrypt.ToArray();
				}
			}
			return encrypted;
		}

		/// <summary>
		/// Derives the key with PBKDF2 from the password, using the fixed Salt and 300 iterations.
		/// The default 32 bytes give an AES-256 key. Changing the salt or the iteration count makes
		/// existing config files unreadable.
		/// </summary>
		public static byte[] CreateKey(string password, int keyBytes = 32)
		{
			const int Iterations = 300;
			var keyGenerator = new Rfc2898DeriveBytes(password, Salt, Iterations);
			return keyGenerator.GetBytes(keyBytes);
		}

		/// <summary>
		/// Rfc2898DeriveBytes requires at least 8 salt bytes.
		/// </summary>
		static byte[] Salt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
		/// <summary>
		/// The function use for Decrypt the AES encryption
		/// </summary>
		public static string Decrypt(this string encryptedValue, string encryptionKey)
		{
			// Base64 never contains ';', so the first ';' separates the cipher text from the IV. A
			// value without ';' makes Substring throw.
			string AesSalt = encryptedValue.Substring(encryptedValue.IndexOf(';') + 1, encryptedValue.Length - encryptedValue.IndexOf(';') - 1);
			encryptedValue = encryptedValue.Substring(0, encryptedValue.IndexOf(';')); 
			return AesDecryptStringFromBytes(Convert.FromBase64String(encryptedValue), CreateKey(encryptionKey), Convert.FromBase64String(AesSalt));
		}

		public static string AesDecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
		{
			// Check arguments.
			if (cipherText == null || cipherText.Length == 0)
				throw new ArgumentNullException("cipherText");
			if (key == null || key.Length == 0)
			throw new ArgumentNullException("key");
			if (iv == null || iv.Length == 0)
			throw new ArgumentNullException("iv");

			// Declare the string used to hold the decrypted text.
			string plaintext = null;

			// Create an Aes object with the specified key and IV.
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = key;
				aesAlg.IV = iv;
				// Create a decrytor to perform the stream transform.
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				{
					using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
					{
						using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
						{
							using (StreamReader srDecrypt = new StreamReader(csDecrypt))

							// Read the decrypted bytes from the decrypting stream and place them in a string.
							plaintext = srDecrypt.ReadToEnd();
						}
					}
				}
			}

			return plaintext;
		}
	}
}
