using Mimenia.Native;
using UnityEngine;

namespace Mimenia.SDK.Tools {
	/// <summary>
	/// The device's native services: quitting, opening links, its ids and the licence check.
	/// </summary>
	public static class NativeTools {
		/// <summary>
		/// True only when the store confirms the game's licence.
		/// </summary>
		public static bool isLegal {
			get { return NativeBridge.CheckLicence(); }
		}

		public static string IMEI {
			get { return NativeBridge.Imei; }
		}

		/// <summary>
		/// The package of the store that installed the game.
		/// </summary>
		public static string InstallerId {
			get { return NativeBridge.InstallerPackage; }
		}

		public static void QuitApplication() {
			Application.Quit();
		}

		public static void OpenURL(string _url) {
			Application.OpenURL(_url);
		}
	}
}
