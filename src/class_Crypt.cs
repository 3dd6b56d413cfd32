using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Windows;

namespace VeldeFen
{
    /// <summary>
    /// Ver- und Entschlüsselung von Passwörtern oder Strings mittels .Net CLR-Library. 
    /// </summary>
    internal class class_Crypt
    {
        // Verschlüsselung von Strings größerer Mengen

        // Diese Methode hilft für die Verschlüsselung
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            // Datenstream für Verschlüsselungsfunktion erstellen
            MemoryStream ms = new MemoryStream();
            // Rijndael.Create defaults to 128-bit blocks, CBC mode and PKCS7 padding. With the
            // 32-byte key this is AES-256.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Verschlüsselungsfunktion hier aus der CLR-Library von Microsoft übernommen
            // http://msdn.microsoft.com/de-de/library/system.security.cryptography.rijndael.aspx
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Close writes the final padded block. ms.ToArray must come after it, or the last
            // block is missing.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }
        // Diese Methode implementiert die Verschlüsselung für Strings mit einem Passwort
        public static string EncryptString(string clearText, string Password)
        {
            // String muss in Bytearray konvertiert werden,achtet immer darauf, das es auch von den Bytes her verarbeitbar ist -> Streamlesen geht nämlich nur mit Bytes!
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            // 2 PW mit zufälligem Salt je Verschlüsselung (PBKDF2) erstellen -> in 32 Byte und 16 Byte nach AES
            byte[] salt = new byte[16];
            // The salt is fresh for every call, so the same text and password give a different
            // result each time. Unicode means UTF-16 with two bytes per character, and
            // DecryptString must decode with the same encoding.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            // The iteration count, the hash and the order of GetBytes (32 key bytes, then 16 IV
            // bytes) must match DecryptString exactly. The output is Base64 of the 16-byte salt
            // plus the ciphertext. Example: 5 characters are 10 bytes, padded to 16; with the salt
            // that makes 32 bytes, or 44 Base64 characters.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password, salt, 100000, HashAlgorithmName.SHA256);
            // verschlüsselung mit obiger Methode aufrufen
            byte[] encryptedData = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            // Das Salt steht vor den verschlüsselten Daten, DecryptString liest es dort
            return Convert.ToBase64String(salt.Concat(encryptedData).ToArray());
        }
        

        // Entschlüsselung von Strings größerer Mengen

        // Diese Methode ist die Hilfsmethode für den Entschlüsselungsprozess
        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Datenstream für Entschlüsselungsfunktion erstellen
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Entschlüsselungsfunktion hier aus der CLR-Library von Microsoft übernommen
            // http://msdn.microsoft.com/de-de/library/system.security.cryptography.rijndael.aspx
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
        // Diese Methode ist das "Interface" für die Entschlüsselung von grösseren Passwortstrings, 
        // diese brauchen immernoch ein Hauptpasswort.
        public static string DecryptString(string cipherText, string Password)
        {
            // Invalid Base64 throws FormatException. A wrong password or altered data usually
            // fails the padding check at cs.Close with CryptographicException. Neither is caught
            // in this class.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            // 2 PasswortDerivate werden 32 und 16 Bytes lang mit dem Salt (die ersten 16 Bytes) + Password bestimmt
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password, cipherBytes.Take(16).ToArray(), 100000, HashAlgorithmName.SHA256);
            // Hier die Methode aus der obenstehenden DecryptString aufrufen
            byte[] decryptedData = DecryptString(cipherBytes.Skip(16).ToArray(), pdb.GetBytes(32), pdb.GetBytes(16));
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }
    }
    
}
