/*
 * Checks that a byte buffer, or a file on disk, carries a valid RSA PKCS#1 v1.5 signature over its
 * SHA-256 hash, using a public key rebuilt from two base64 constants. VerifyFile reads the file
 * and its signature text, decodes the signature and passes both to Verify. Sha256Hex separately
 * formats a digest as lowercase hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SolraVex
{
    // Offline signature checker for the Revit bridge add-in. Each bridge DLL ships
    // with a base64 RSA/SHA-256 signature next to it (".sig"); only the PUBLIC key
    // lives here, so a compromised update server cannot serve a fake hotfix.
    internal static class UpdateSignature
    {
        private const string Modulus = "lkdHN+cV9ZKGo7XGQ9B0G+XKLmPzWS42yAF7qhlGj7dfTGDUO0dEfJJKCBlSmVRwAd8igUTD1PkctDU8ep2skfvJzLm0tt9wwGsQM3oPoVnlOWeVG+HcsP+Vr4f30e09fdzURWkBC1sUqG/V6MLvJ15I4PP3P+tR6RzTDNpdpoXefvXrjMAAco5Qcs/1j5RVitzdAKAoi25e2yP36DO9w/TzK3LQiZh2U2kRVx5LAsFfbUG3C5LF5/ZAu19RuYLOf9EJWU9iS4cRuZnXTL8g4HIzRGYlsm+sGysOLY7boNNiGy0umHdH/nbCTXW8XxOez4PJ9vN/v6grGQtj5j5ABDsUxn5AdH5MfvyrBm8kmR4mTkFW8/6/y2xCZTzKzNt9tc546N0NQAH5Tz7w8jCcWS8ODPxxa6eV+Z3VdPfCYak5wP0vR46aGRLIGuirpLmHo1ztka6pYSDbVCpCdYIxrQr65+cru6wdeBJxgEVFPlk7vtnYG9D8XQAA/cvt1Cx7";
        private const string Exponent = "AQAB";

        /// <summary>
        /// Null or empty input returns false before any key work. A malformed key, a bad signature
        /// or a mismatch also ends as false through the catch.
        /// </summary>
        public static bool Verify(byte[] data, byte[] signature)
        {
            if (data == null || signature == null || data.Length == 0 || signature.Length == 0)
                return false;
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    // The key is rebuilt on every call, so calls share no RSA state.
                    rsa.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(Modulus),
                        Exponent = Convert.FromBase64String(Exponent)
                    });
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch { return false; }
        }

        public static bool VerifyFile(string dllPath)
        {
            try
            {
                string sigPath = dllPath + ".sig";
                // Both files must exist, so a DLL without its signature file counts as unverified.
                if (!File.Exists(dllPath) || !File.Exists(sigPath)) return false;
                // Trim removes trailing newlines in the signature text, which would otherwise make
                // the base64 decode throw and the check return false.
                return Verify(File.ReadAllBytes(dllPath), Convert.FromBase64String(File.ReadAllText(sigPath).Trim()));
            }
            catch { return false; }
        }

        public static string Sha256Hex(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(data);
                StringBuilder b = new StringBuilder(hash.Length * 2);
                // "x2" gives two lowercase hex digits per byte, so a 32-byte hash becomes a
                // 64-character string.
                foreach (byte h in hash) b.Append(h.ToString("x2"));
                return b.ToString();
            }
        }
    }
}
