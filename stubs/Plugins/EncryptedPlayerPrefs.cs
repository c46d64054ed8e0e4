// Stand-in for the EncryptedPlayerPrefs plug-in, written for this project: the PlayerPrefs calls the
// scripts make, each value stored AES-encrypted (and each key hashed) in PlayerPrefs, so it persists
// in PlayerPrefs' file. A value that does not decrypt reads as missing.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Values sit under the hex MD5 of their key, as Base64 of a random IV followed by the AES-CBC
/// ciphertext. Read gives null when the key is absent or decryption fails, so HasKey is false and
/// the getters return their default.
/// </summary>
public static class EncryptedPlayerPrefs
{
	static readonly byte[] secret = SHA256.HashData(Encoding.UTF8.GetBytes("EncryptedPlayerPrefs stand-in"));

	static string Hashed(string key)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(key)));
	}

	static string Encrypt(string value)
	{
		using (Aes aes = Aes.Create()) {
			aes.Key = secret;
			byte[] data = Encoding.UTF8.GetBytes(value);
			byte[] cipher = aes.EncryptCbc(data, aes.IV);
			byte[] all = new byte[aes.IV.Length + cipher.Length];
			aes.IV.CopyTo(all, 0);
			cipher.CopyTo(all, aes.IV.Length);
			return Convert.ToBase64String(all);
		}
	}

	static string Decrypt(string stored)
	{
		try {
			byte[] all = Convert.FromBase64String(stored);
			using (Aes aes = Aes.Create()) {
				aes.Key = secret;
				byte[] iv = new byte[16];
				Array.Copy(all, iv, 16);
				return Encoding.UTF8.GetString(aes.DecryptCbc(new ReadOnlySpan<byte>(all, 16, all.Length - 16), iv));
			}
		} catch (Exception) {
			return null;
		}
	}

	static string Read(string key)
	{
		string hashed = Hashed(key);
		return PlayerPrefs.HasKey(hashed) ? Decrypt(PlayerPrefs.GetString(hashed, "")) : null;
	}

	public static bool HasKey(string key)
	{
		return Read(key) != null;
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(Hashed(key));
	}

	public static string GetString(string key)
	{
		return GetString(key, "");
	}

	public static string GetString(string key, string defaultValue)
	{
		return Read(key) ?? defaultValue;
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(Hashed(key), Encrypt(value));
	}

	public static int GetInt(string key, int defaultValue)
	{
		int value;
		return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetInt(string key, int value)
	{
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public static float GetFloat(string key, float defaultValue)
	{
		float value;
		return float.TryParse(Read(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetFloat(string key, float value)
	{
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}
}
