/*
 * Gathers configuration and credential helpers. MOSCAPath gives the working folder from
 * appsettings or, if that is unset, the parent of the current directory. The credential getters
 * read MOSCA_LCM_Web.ini beside the entry assembly. The secret values are hex-decoded and
 * RC4-decrypted twice with a fixed key, while the user names are read as plain text. EncryptS and
 * DecryptS form a matching pair: RC4 then hex encoding, and the reverse.
 */
using System;
using System.Linq;
using System.Web;

namespace MOSCA_LCM_Web
{
    static class Globals
    {
        public static string MOSCAPath()
        {
            // Read path from appsettings.json in startup.cs
            string mosca_folder = Startup.Configuration.GetSection("Paths:MOSCAFolder").Value;
            // An empty or missing setting falls back to the folder above the current directory, so
            // a current directory of C:\App\web gives C:\App.
            if (string.IsNullOrEmpty(mosca_folder))
                mosca_folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.Environment.CurrentDirectory, ".."));

            return mosca_folder;
        }

        public static string AdminPassword()
        {
            string decryptedResult;
            // The INI is looked up beside the entry assembly, not in MOSCAPath, so it travels with
            // the web binaries.
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            // Each layer is FromHexDump followed by RC4, so the first decryption must itself yield
            // a hex string; a missing INI entry reads as '' and comes back as ''.
            string encryptedResult = objIni.IniReadValue("Credentials", "AdminPass");
            decryptedResult = RC4(FromHexDump(encryptedResult), "RC4_KEY_PLACEHOLDER");    // Twice because of the second encryption with the known key
            decryptedResult = RC4(FromHexDump(decryptedResult), "RC4_KEY_PLACEHOLDER");
            return decryptedResult;
        }

        public static string UserPassword()
        {
            string decryptedResult;
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";            
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            string encryptedResult = objIni.IniReadValue("Credentials", "UserPass");
            decryptedResult = RC4(FromHexDump(encryptedResult), "RC4_KEY_PLACEHOLDER");    // Twice because of the second encryption with the known key
            decryptedResult = RC4(FromHexDump(decryptedResult), "RC4_KEY_PLACEHOLDER");
            return decryptedResult;
        }

        public static string CertPass()
        {
            string decryptedResult;
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            string encryptedResult = objIni.IniReadValue("Credentials", "CertificatePass");
            decryptedResult = RC4(FromHexDump(encryptedResult), "RC4_KEY_PLACEHOLDER");    // Twice because of the second encryption with the known key
            decryptedResult = RC4(FromHexDump(decryptedResult), "RC4_KEY_PLACEHOLDER");
            return decryptedResult;
        }

        public static string AdminUser()
        {
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            return objIni.IniReadValue("Credentials", "AdminUser");
        }

        public static string UserUser()
        {
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            return objIni.IniReadValue("Credentials", "UserUser");
        }

        public static string JWTKey()
        {
            string decryptedResult;
            string mosca_folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            IniFile objIni = new IniFile(mosca_folder + "MOSCA_LCM_Web.ini");
            string encryptedResult = objIni.IniReadValue("Credentials", "JWTKey");
            decryptedResult = RC4(FromHexDump(encryptedResult), "RC4_KEY_PLACEHOLDER");    // Twice because of the second encryption with the known key
            decryptedResult = RC4(FromHexDump(decryptedResult), "RC4_KEY_PLACEHOLDER");
            return decryptedResult;
        }

        // Key for the credentials in WriteSettings.ini: the host name
        public static string PL()
        {
            return System.Net.Dns.GetHostName();
        }

        public static bool EMCAPIEnabled()
        {
            // Only the exact text "1" enables this; a missing setting or any other value gives
            // false.
            return Startup.Configuration.GetSection("Security:EMCAPIEnabled").Value == "1";
        }

        /// <summary>
        /// DecryptS(EncryptS(p, k), k) returns p as long as every character of p is below 256.
        /// </summary>
        public static string EncryptS(string plain, string key)
        {
            return ToHexDump(RC4(plain, key));
        }

        public static string DecryptS(string cipher, string key)
        {
            return RC4(FromHexDump(cipher), key);
        }

        /// <summary>
        /// RC4 keystream: box starts as 0..255, the key schedule shuffles it, and then each input
        /// character is combined with the next keystream byte. The same call encrypts and decrypts
        /// because the combination is symmetric. Output characters stay below 256 only when the
        /// input characters do.
        /// </summary>
        public static string RC4(string input, string key)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            int x, y, j = 0;
            int[] box = new int[256];
            for (int i = 0; i < 256; i++)
            {
                box[i] = i;
            }
            for (int i = 0; i < 256; i++)
            {
                // The key is cycled by index, so a three-character key feeds key[0], key[1],
                // key[2], key[0] and so on into the 256 swaps, each character counting by its
                // UTF-16 value.
                j = (key[i % key.Length] + box[i] + j) % 256;
                x = box[i];
                box[i] = box[j];
                box[j] = x;
            }
            j = 0;
            y = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // y steps through the box positions and j accumulates, both wrapping at 256; the
                // swap happens before the keystream byte is picked.
                y = (y + 1) % 256;
                j = (box[y] + j) % 256;
                x = box[y];
                box[y] = box[j];
                box[j] = x;
                result.Append((char)CryptXor(input[i], box[(box[y] + box[j]) % 256]));
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns X1 unchanged when both values match and their XOR otherwise; RC4 uses it for
        /// every character, so decrypting applies the same rule.
        /// </summary>
        public static int CryptXor(int X1, int X2)
        {
            // Exclude xor between the same chars
            if (X1 == X2)
            {
                return X1;
            }
            else
            {
                return X1 ^ X2;
            }
        }

        public static string ToHexDump(string str)
        {
            System.Text.StringBuilder r = new System.Text.StringBuilder();
            foreach (char c in str)
            {
                // Each character becomes at least two uppercase hex digits, for example 'A' (65)
                // gives "41"; values above 255 produce more digits and would not read back
                // pairwise.
                r.Append(Convert.ToInt32(c).ToString("X2"));
            }
            return r.ToString();
        }

        public static string FromHexDump(string hexString)
        {
            System.Text.StringBuilder r = new System.Text.StringBuilder();

            // Reads two hex digits per character, so "4142" gives "AB"; a trailing odd digit is
            // ignored, and a non-hex pair throws FormatException.
            for (int i = 0; i < hexString.Length / 2; i++)
            {
                r.Append((char)Convert.ToInt32(hexString.Substring(i * 2, 2), 16));                
            }

            return r.ToString();
        }

    }
}
