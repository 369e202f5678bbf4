/*
 * Small string helpers: a price grouped by thousands, a hex MD5 of text plus a suffix, the current
 * time in seconds, and URL escaping.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace Mimenia.SDK.Tools {
	public static class StringUtils {
		/// <summary>
		/// Splits the number into millions, thousands and units, and zero-pads a lower group only
		/// when a higher group exists. So 1234567 gives "1 234 567", 5007 gives "5 007" and 42
		/// gives "42".
		/// </summary>
		public static string formatPrice(int pPrice) {
			int firstStepPart = pPrice / 1000000;
			pPrice -= firstStepPart * 1000000;

			int secondStepPart = pPrice / 1000;
			pPrice -= secondStepPart * 1000;

			if (firstStepPart > 0) {
				return firstStepPart + " " + string.Format("{0:D3}", secondStepPart) + " " + string.Format("{0:D3}", pPrice);
			}

			if (secondStepPart > 0) {
				return secondStepPart + " " + string.Format("{0:D3}", pPrice);
			}

			return pPrice.ToString();
		}

		public static string Md5Sum(string strToEncrypt, string pSole) {
			UTF8Encoding ue = new UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt + pSole);

			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(bytes);

			// Convert the hash bytes to a string (base 16)
			string hashString = string.Empty;

			// Each byte becomes two lowercase hex digits, so the 16 MD5 bytes give 32 characters.
			for (int i = 0; i < hashBytes.Length; i++) {
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}

			return hashString.PadLeft(32, '0');
		}

		public static string time {
			get {
				// Ticks are 100 ns units, so dividing by ten million gives whole seconds of local
				// time.
				return (DateTime.Now.Ticks / 10000000).ToString();
			}
		}

		public static string EscapeURL(string url) {
			return WWW.EscapeURL(url).Replace("+", "%20");
		}
	}
}
