// Stand-in for the game's native Android plug-in (the Java side of NativeTools): the device's IMEI,
// the package that installed the game, and the store licence check. No store or phone is here: the
// ids are what a caller set, and the licence check always refuses.
namespace Mimenia.Native
{
    public static class NativeBridge
    {
        public static string Imei = string.Empty;

        public static string InstallerPackage = string.Empty;

        public static bool CheckLicence()
        {
            return false;
        }
    }
}
