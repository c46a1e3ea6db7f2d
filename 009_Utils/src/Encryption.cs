using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
	/// <summary>
	///     Encryption of settings, caches and the protocol's time-limited tokens.
	///     Encrypt gives Base64 of IV + AES-256-CBC cipher text + HMAC-SHA256 of both, so a changed
	///     text fails to decrypt. A time-limited token is Encrypt(expiryTicks + "^" + Encrypt(value)),
	///     expiry in UTC ticks.
	/// </summary>
	public static class Encryption
	{
		public const int DEFAULT_TOKEN_LIFETIME_IN_SECONDS = 60;
		private const string PASS_PHRASE = "Ids2Client.Protocol.Encryption";

		private static readonly byte[] CipherKey = Derive("cipher");
		private static readonly byte[] MacKey = Derive("mac");

		private static byte[] Derive(string purpose)
		{
			using (var Sha = SHA256.Create())
				return Sha.ComputeHash(Encoding.UTF8.GetBytes(PASS_PHRASE + ":" + purpose));
		}

		public static string Encrypt(string text)
		{
			using (var Aes = System.Security.Cryptography.Aes.Create())
			{
				Aes.Key = CipherKey;
				Aes.GenerateIV();
				byte[] Plain = Encoding.UTF8.GetBytes(text ?? "");
				byte[] Cipher;
				using (var Encryptor = Aes.CreateEncryptor())
					Cipher = Encryptor.TransformFinalBlock(Plain, 0, Plain.Length);
				byte[] Body = Aes.IV.Concat(Cipher).ToArray();
				using (var Mac = new HMACSHA256(MacKey))
					return Convert.ToBase64String(Body.Concat(Mac.ComputeHash(Body)).ToArray());
			}
		}

		/// <summary>
		///     Value is "" and Ok false when the text is not one that Encrypt made or was changed.
		/// </summary>
		public static (string Value, bool Ok) DecryptDetailed(string text)
		{
			try
			{
				byte[] Data = Convert.FromBase64String(text ?? "");
				const int IV_LENGTH = 16, MAC_LENGTH = 32;
				if (Data.Length < IV_LENGTH + MAC_LENGTH + 16)
					return ("", false);
				byte[] Body = Data.Take(Data.Length - MAC_LENGTH).ToArray();
				byte[] Hash;
				using (var Mac = new HMACSHA256(MacKey))
					Hash = Mac.ComputeHash(Body);
				if (!Hash.SequenceEqual(Data.Skip(Body.Length)))
					return ("", false);
				using (var Aes = System.Security.Cryptography.Aes.Create())
				{
					Aes.Key = CipherKey;
					Aes.IV = Body.Take(IV_LENGTH).ToArray();
					using (var Decryptor = Aes.CreateDecryptor())
						return (Encoding.UTF8.GetString(Decryptor.TransformFinalBlock(Body, IV_LENGTH, Body.Length - IV_LENGTH)), true);
				}
			}
			catch
			{
				return ("", false);
			}
		}

		public static string Decrypt(string text) => DecryptDetailed(text).Value;

		public static string ToTimeLimitedToken(this string value, int seconds = default)
		{
			long Expiry = DateTime.UtcNow.AddSeconds(seconds > 0 ? seconds : DEFAULT_TOKEN_LIFETIME_IN_SECONDS).Ticks;
			return Encrypt(Expiry + "^" + Encrypt(value));
		}

		/// <summary>
		///     Ok is false, and Value "", once the token has expired or when it was changed.
		/// </summary>
		public static (string Value, bool Ok) FromTimeLimitedToken(this string token)
		{
			(string Decrypted, bool Ok) = DecryptDetailed(token);
			int Index = Decrypted.IndexOf('^');
			if (!Ok || Index < 0 || !long.TryParse(Decrypted.Substring(0, Index), out long Expiry) || Expiry < DateTime.UtcNow.Ticks)
				return ("", false);
			return DecryptDetailed(Decrypted.Substring(Index + 1));
		}
	}
}
