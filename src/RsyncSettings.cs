/*
 * Loads and saves the download settings from the rsync section of a settings file and stores the
 * password as base64 of machine-scope DPAPI output. Load prefers PasswordEnc and falls back to a
 * plain Password element, so a plain-text password is written encrypted on the next Save. Secret
 * does the encryption, and two small classes carry a sync outcome and a progress report.
 */
using System;
using System.Text;
using System.Xml.Linq;

namespace DalviZo
{
    /// <summary>
    /// Parametri za preuzimanje s NAS-a, iz settings.xml (sekcija „rsync").
    /// Zaporka se u settings.xml sprema kroz DPAPI.
    /// </summary>
    public sealed class RsyncSettings
    {
        public const string DefaultServer = "update.izbornik.example";
        public const string DefaultBase = "--contimeout=10 --exclude=*.filepart --copy-links --times --omit-dir-times --recursive --inplace --compress --verbose --stats --human-readable --info=progress2";
        public const string DefaultExtra = "--no-p --no-g --chmod=ugo=rwX";

        public string User, Password, Server, Module, BaseParams, AppParams, ExtraParams;
        public bool Icacls;

        public static RsyncSettings Load(string file)
        {
            // A file without an rsync section makes Load return null; the local V is only called
            // after that check.
            XElement e = Xml.LoadTolerant(file).Root?.Element("rsync");
            string V(string n) { return ((string)e.Element(n) ?? "").Trim(); }
            if (e == null) return null;
            string enc = V("PasswordEnc");
            // IcaclsPermissions counts only when it reads TRUE in any case, which matches what
            // Save writes.
            return new RsyncSettings
            {
                User = V("UserName"),
                Password = enc.Length > 0 ? Secret.Unprotect(enc) : V("Password"),
                Server = V("Server"),
                Module = V("Module"),
                BaseParams = V("RsyncBaseParameters"),
                AppParams = V("RsyncCalistaParameters"),
                ExtraParams = V("RsyncExtraParameters"),
                Icacls = V("IcaclsPermissions").Equals("TRUE", StringComparison.OrdinalIgnoreCase)
            };
        }

        public void Save(string file)
        {
            // Writes every field in a fixed order, and a null Password is stored as an encrypted
            // empty string.
            new XDocument(
                new XDeclaration("1.0", "utf-8", "no"),
                new XElement("Configuration",
                    new XElement("rsync",
                        new XElement("FormVersion", "0"),
                        new XElement("UserName", User),
                        new XElement("PasswordEnc", Secret.Protect(Password ?? "")),
                        new XElement("Server", Server),
                        new XElement("Module", Module),
                        new XElement("RsyncExtraParameters", ExtraParams),
                        new XElement("IcaclsPermissions", Icacls ? "TRUE" : "FALSE"),
                        new XElement("RsyncBaseParameters", BaseParams),
                        new XElement("RsyncCalistaParameters", AppParams)
                    )
                )
            ).Save(file);
        }

        /// <summary>Preporučene postavke; ponaša se i kao „Vrati na preporuku".</summary>
        public static RsyncSettings NewDefault(string module, string user, string password, string server = DefaultServer)
        {
            // AppParams is the base set plus --update.
            return new RsyncSettings
            {
                Server = server,
                Module = module,
                User = user,
                Password = password,
                BaseParams = DefaultBase,
                AppParams = DefaultBase + " --update",
                ExtraParams = DefaultExtra,
                Icacls = true
            };
        }
    }

    /// <summary>
    /// Zaporka u settings.xml ne smije biti čisti tekst.
    /// DPAPI uz LocalMachine i dodatnu entropiju.
    /// </summary>
    internal static class Secret
    {
        /// <summary>
        /// The same entropy bytes must be used to protect and to unprotect.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

        public static string Protect(string plain)
        {
            // LocalMachine scope lets any account on this computer decrypt the value, but another
            // computer cannot.
            return Convert.ToBase64String(
                System.Security.Cryptography.ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), Entropy,
                    System.Security.Cryptography.DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Bad base64 or data encrypted on another computer is logged and becomes an empty password
        /// instead of an exception.
        /// </summary>
        public static string Unprotect(string b64)
        {
            try
            {
                return Encoding.UTF8.GetString(
                    System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(b64), Entropy,
                        System.Security.Cryptography.DataProtectionScope.LocalMachine));
            }
            catch (Exception ex)
            {
                Log.Write("Zaporka u settings.xml se ne može dešifrirati na ovom računalu: " + ex.Message);
                return "";
            }
        }
    }

    public sealed class SyncResult
    {
        public bool Success, Cancelled;
        public string Message;
    }

    /// <summary>
    /// Jedan izvještaj napretka preuzimanja.
    /// </summary>
    public sealed class RsyncProgress
    {
        /// <summary>
        /// Null when a report carries no percentage.
        /// </summary>
        public int? Percent;
        public string Detail;
    }
}
