using System;
using System.Security.Cryptography;
using System.Text;

namespace ProfilePersistence {

	/// <summary>
	/// Encrypts the profile text with AES under the key below. The output is Base64 of a fresh IV
	/// followed by the cipher text, so it never starts with "&lt;?xml" and reads as encrypted.
	/// </summary>
	public class Encryptor {

		private static readonly byte[] Key = new byte[] {
			0xA6, 0xA6, 0x5C, 0x11, 0x4C, 0x73, 0x2B, 0xD2, 0x38, 0x77, 0x89, 0x2A, 0xAA, 0xC6, 0xB5, 0xF3,
			0xA5, 0x5F, 0x3D, 0x69, 0xB6, 0x39, 0x9E, 0xB9, 0xD3, 0xCA, 0xC9, 0x7F, 0x55, 0xAF, 0x45, 0x17
		};

		public Encryptor() { }

		public string Encrypt(string iText) {

			using (Aes aes = Aes.Create()) {

				aes.Key = Key;
				aes.GenerateIV();

				byte[] textBytes = Encoding.UTF8.GetBytes(iText);
				byte[] cipherBytes = aes.EncryptCbc(textBytes, aes.IV);

				byte[] fileBytes = new byte[aes.IV.Length + cipherBytes.Length];
				Array.Copy(aes.IV, fileBytes, aes.IV.Length);
				Array.Copy(cipherBytes, 0, fileBytes, aes.IV.Length, cipherBytes.Length);

				return Convert.ToBase64String(fileBytes);
			}
		}

		/// <summary>
		/// False, with outText null, when the text is not Base64, too short, or fails to decrypt.
		/// </summary>
		public bool Decrypt(string iText, out string outText) {

			outText = null;

			try {

				byte[] fileBytes = Convert.FromBase64String(iText);

				using (Aes aes = Aes.Create()) {

					int ivLength = aes.BlockSize / 8;

					if (fileBytes.Length <= ivLength) {
						return false;
					}

					aes.Key = Key;

					byte[] iv = new byte[ivLength];
					Array.Copy(fileBytes, iv, ivLength);

					byte[] textBytes = aes.DecryptCbc(new ReadOnlySpan<byte>(fileBytes, ivLength, fileBytes.Length - ivLength), iv);

					outText = new UTF8Encoding(false, true).GetString(textBytes);
					return true;
				}
			}
			catch (FormatException) {

				return false;
			}
			catch (CryptographicException) {

				return false;
			}
			catch (ArgumentException) {

				return false;
			}
		}
	}
}
