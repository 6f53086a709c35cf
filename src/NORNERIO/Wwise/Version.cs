/*
 * Compile-time version constants. VersionName joins Major, Minor and SubMinor as v2017.2.4 and
 * adds an underscore and Nickname only when Nickname is non-empty. AssemblyVersion is a separate
 * literal, so changing the numeric constants does not update it.
 */
namespace NORNERIO.Wwise
{
    public static class Version
    {
        public const int Major = 2017;
        public const int Minor = 2;
        public const int SubMinor = 4;
        public const int Build = 6590;

        public const string Nickname = "";

        public static string VersionName
        {
            get { return "v" + Major + "." + Minor + "." + SubMinor + (Nickname.Length == 0 ? "" : "_") + Nickname; }
        }

        public const string AssemblyVersion = "2017.2.4.6590";

        public const string CopyrightNotice = "© 2006-2017. Talvovik Inc. All rights reserved.";
    }
}
