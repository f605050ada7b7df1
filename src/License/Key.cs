using System;
using System.Text;
using System.Security.Cryptography;

namespace RalbeTo.License
{
    /// <summary>
    /// Builds and checks 25-character keys over pCharMap. A key carries program ID, date, license
    /// text CRC32 and a CRC8, all shifted by one offset and scattered over fixed positions; the
    /// other positions are random.
    /// </summary>
    internal class Key
    {
        private uint pCRC32;
        private Random random;
        /// <summary>
        /// Gibt das Gültigkeitsdatum des geöffneten Lizenzschlüssels zurück
        /// </summary>
        public DateTime ValidUntil
        {
            get
            {
                return pValidUntil;
            }
        }

        /// <summary>
        /// Generate and IsValid use fixed positions up to 24, so the length cannot change without
        /// changing both.
        /// </summary>
        private int pLength = 25;
        private int pBlockLenght = 5;
        private char pBlockSeparator = '-';
        private string pLicenseKey = string.Empty;
        /// <summary>
        /// 33 symbols. It is the digit set for BaseX and the alphabet for Encrypt and Decrypt, so
        /// changing it invalidates every existing key.
        /// </summary>
        private string pCharMap = "0123456789ABCDEFGHJKLMPQRSTUVWXYZ";
        /// <summary>
        /// Stands in positions 7 and 11 while the CRC8 is computed, in both Generate and IsValid;
        /// existing keys only validate while it keeps this value.
        /// </summary>
        private byte pCRC8 = 0xCB; // Prüfsumme über den Lizenzschlüssel
        private DateTime pValidUntil = DateTime.Today;
        private int pProgramID = 2048; // ID des Programmes

        /// <summary>
        /// Erstellt bzw. öffnet einen Lizenzschlüssel
        /// </summary>
        /// <param name="ProgramID">Programm ID</param>
        /// <param name="ValidUntil">Gültigkeitsdatum</param>
        /// <param name="LicenseText">Lizenztext für den Schlüssel</param>
        public Key(int ProgramID, DateTime ValidUntil, string[] LicenseText)
        {
            // Lines are lowercased and joined without separators, so case and line breaks do not
            // matter: {"Foo","Bar"} and {"fooba","r"} give the same CRC32. In IsValid, ValidUntil
            // is the earliest accepted key date; in Generate it is the date written into the key.
            Checksum.Crc32 crc32 = new Checksum.Crc32();
            string strLicenseText = string.Empty;

            // Einzelnen Zeilen des Lizenztextes zusammenfügen
            foreach (string strLine in LicenseText)
            {
                strLicenseText += strLine.ToLower();
            }

            // CRC32 berechnen
            byte[] bytLicenseText = System.Text.Encoding.Default.GetBytes(strLicenseText);
            byte[] sCRC32 = crc32.ComputeHash(bytLicenseText);
            // Reversing on little-endian hosts makes ToUInt32 read the hash bytes most significant
            // first on every platform.
            if (BitConverter.IsLittleEndian) Array.Reverse(sCRC32);
            uint intCRC32 = BitConverter.ToUInt32(sCRC32, 0);

            // Schlüssel öffnen
            pProgramID = ProgramID;
            pValidUntil = ValidUntil;
            pCRC32 = intCRC32;

            random = new Random();
        }

        /// <summary>
        /// Erstellt einen Lizenzschlüssel
        /// </summary>
        /// <returns>Lizenzschlüssel</returns>
        public string Generate()
        {
            // Position 10 keeps its random char, and its index in pCharMap is the offset, so
            // IsValid can recover it. Every symbol is one byte in Encoding.Default, so array
            // indices equal key positions.
            pLicenseKey = string.Empty;

            // Überall Zufallszeichen füllen
            byte[] Random = new byte[pLength];
            for (int i = 0; i <= pLength - 1; i++)
            {
                Random[i] = (byte)RandomChar();
            }

            // Datum in eine Zahl konvertieren
            int Datum = (int)pValidUntil.ToOADate();

            // Prüfsumme als Verschlüsselungscode verwenden
            int Key = pCharMap.IndexOf((char)Random[10]);

            // Variablen für verschlüsselte Bytes
            byte[] chrProgramID = new byte[0], chrValidFrom = new byte[0], chrCRC = new byte[0], chrCRC8 = new byte[0];

            // Klasse Basis36 initialisieren
            Base.BaseX bX = new Base.BaseX(pCharMap);

            // Verschlüsseln und Bytes erstellen
            chrCRC = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(pCRC32, 7), Key));
            // The date is the whole-day OLE Automation value. Digit counts fit their values: 33^7
            // is above 2^32 for the CRC32, 33^4 = 1,185,921 covers the date, and 33^2 = 1,089
            // covers a byte.
            chrValidFrom = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(Datum, 4), Key));
            chrProgramID = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(pProgramID, 3), Key));
            chrCRC8 = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(pCRC8, 2), Key));

            // Zeichen generieren
            Random[1] = chrProgramID[2];
            // Layout: program ID at 13, 22, 1; date at 5, 4, 19, 14; CRC32 at 16, 17, 24, 21, 6,
            // 9, 3; CRC8 at 7, 11. IsValid reads them back in this order.
            Random[3] = chrCRC[6];
            Random[4] = chrValidFrom[1];
            Random[5] = chrValidFrom[0];
            Random[6] = chrCRC[4];
            Random[7] = chrCRC8[0];
            Random[9] = chrCRC[5];
            Random[11] = chrCRC8[1];
            Random[13] = chrProgramID[0];
            Random[14] = chrValidFrom[3];
            Random[16] = chrCRC[0];
            Random[17] = chrCRC[1];
            Random[19] = chrValidFrom[2];
            Random[21] = chrCRC[3];
            Random[22] = chrProgramID[1];
            Random[24] = chrCRC[2];

            // CRC8 berechnen
            byte crc8 = Checksum.Crc8.ComputeChecksum(Random);
            // The CRC8 was computed with the constant pCRC8 in positions 7 and 11; only now is it
            // replaced by the real checksum.
            chrCRC8 = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(crc8, 2), Key));

            // Prüfsumme eintragen
            Random[7] = chrCRC8[0];
            Random[11] = chrCRC8[1];

            // Lizenzkey erstellen
            pLicenseKey = System.Text.Encoding.Default.GetString(Random);

            // Schlüssel zurückgeben
            return pLicenseKey;
        }

        /// <summary>
        /// Gibt den Lizenzschlüssel im Blockformat zurück (Teilt den Schlüssel in Blöcke auf)
        /// </summary>
        /// <returns>Lizenzschlüssel in Blöcken</returns>
        public string ToBlocks()
        {
            // A separator follows every fifth char except the last, so 25 chars become 5 blocks of
            // 5 with 4 hyphens. Before Generate the key is empty and so is the result.
            string BlockKey = string.Empty;
            for (int i = 1; i <= pLicenseKey.Length; i++)
            {
                BlockKey += pLicenseKey.Substring(i - 1, 1);
                if (i % pBlockLenght == 0 && i < pLicenseKey.Length)
                {
                    BlockKey += pBlockSeparator;
                }
            }

            return BlockKey;
        }

        /// <summary>
        /// Prüft ob der Schlüssel gültig ist
        /// </summary>
        /// <param name="strLicenseKey">Lizenzschlüssel</param>
        /// <returns>Gültigkeit</returns>
        public bool IsValid(string strLicenseKey)
        {
            // Hyphens are removed, so block and plain forms both validate. A key shorter than 25
            // chars throws in Substring and ends up as false through the catch.
            try
            {
                // Trennzeichen entfernen
                strLicenseKey = strLicenseKey.Replace("-", "");
                // Schlüssel ver- und entschlüsseln
                int Key = pCharMap.IndexOf(strLicenseKey[10]);
                Base.BaseX bX = new Base.BaseX(pCharMap);

                // Prüfsumme entschlüsseln
                string strCRC8 = string.Empty;
                strCRC8 += strLicenseKey.Substring(7, 1);
                strCRC8 += strLicenseKey.Substring(11, 1);
                strCRC8 = Decrypt(strCRC8, Key);
                byte CRC8 = (byte)bX.FromBaseX(strCRC8);

                // Originale Prüfsumme
                byte[] bytCRC8 = System.Text.Encoding.Default.GetBytes(Encrypt(bX.ToBaseX(pCRC8, 2), Key));
                // Rebuilds the state Generate hashed: the constant in positions 7 and 11,
                // everything else as given.
                byte[] TH = System.Text.Encoding.Default.GetBytes(strLicenseKey);

                // CRC8 aus Originaltext herstellen
                TH[7] = bytCRC8[0];
                TH[11] = bytCRC8[1];
                byte crc8 = Checksum.Crc8.ComputeChecksum(TH);

                if (CRC8 != crc8)
                {
                    return false;
                }

                // ProgramID entschlüsseln
                string strProgramID = string.Empty;
                strProgramID += strLicenseKey.Substring(13, 1);
                strProgramID += strLicenseKey.Substring(22, 1);
                strProgramID += strLicenseKey.Substring(1, 1);
                strProgramID = Decrypt(strProgramID, Key);
                // Passes when the key's ID is at least pProgramID and both fall in the same block
                // of 2048; with pProgramID 2048, IDs 2048 to 4095 pass.
                int ProgramID = (int)bX.FromBaseX(strProgramID);

                // Prüfen ob der KEy für dieses Programm bestimmt ist
                if (ProgramID < pProgramID || (int)Math.Floor(ProgramID / 2048.0) * 2048 != (int)Math.Floor(pProgramID / 2048.0) * 2048)
                {
                    return false;
                }

                // Datum entschlüsseln
                string ValidFrom = string.Empty;
                ValidFrom += strLicenseKey.Substring(5, 1);
                ValidFrom += strLicenseKey.Substring(4, 1);
                ValidFrom += strLicenseKey.Substring(19, 1);
                ValidFrom += strLicenseKey.Substring(14, 1);
                ValidFrom = Decrypt(ValidFrom, Key);
                // Keys dated before pValidUntil are rejected; a key dated that very day passes.
                long longValidFrom = bX.FromBaseX(ValidFrom);

                // Datum umwandeln
                DateTime dtmValidFrom = DateTime.FromOADate(longValidFrom);

                // Prüfen ob der Key noch gültig ist
                if (dtmValidFrom < pValidUntil)
                {
                    return false;
                }

                // CRC32 entschlüsseln
                string strCRC = string.Empty;
                strCRC += strLicenseKey.Substring(16, 2);
                strCRC += strLicenseKey.Substring(24, 1);
                strCRC += strLicenseKey.Substring(21, 1);
                strCRC += strLicenseKey.Substring(6, 1);
                strCRC += strLicenseKey.Substring(9, 1);
                strCRC += strLicenseKey.Substring(3, 1);
                strCRC = Decrypt(strCRC, Key);
                // Only a key built from the same lowercased license text matches pCRC32.
                long CRC = bX.FromBaseX(strCRC);

                // Prüfen ob der Lizenztext normal ist
                if (CRC != pCRC32)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verschlüsselt einen Text
        /// </summary>
        /// <param name="Plaintext">Klartext</param>
        /// <param name="Salt">Salt</param>
        /// <returns>Verschlüsselter Text</returns>
        private string Encrypt(string Plaintext, int Salt)
        {
            // Shifts each symbol Salt places forward in pCharMap modulo 33; with Salt 5, '0'
            // becomes '5' and 'Z' (index 32) becomes '4' ((32 + 5) % 33 = 4).
            string Crypted = string.Empty;
            for (int i = 0; i < Plaintext.Length; i++)
            {
                // Zeichen aus dem List holem
                int Index = pCharMap.IndexOf(Plaintext.Substring(i, 1));
                Index = (Index + Salt) % pCharMap.Length;
                // Verschlüsseltes Zeichen anhängen
                Crypted += pCharMap[Index];
            }

            return Crypted;
        }

        /// <summary>
        /// Entschlüsseln einen Text
        /// </summary>
        /// <param name="Cryptedtext">Verschlüsselter Text</param>
        /// <param name="Salt">Salt</param>
        /// <returns>Verschlüsselter Text</returns>
        private string Decrypt(string Cryptedtext, int Salt)
        {
            // Inverse of Encrypt. Adding the length first keeps the operand non-negative for Salt
            // up to 33, because C# % keeps the sign of the dividend: '4' with Salt 5 gives (33 + 4
            // - 5) % 33 = 32, 'Z'.
            string strDecrypted = string.Empty;
            for (int i = 0; i < Cryptedtext.Length; i++)
            {
                // Zeichen aus dem List holem
                int Index = pCharMap.IndexOf(Cryptedtext.Substring(i, 1));
                Index = (pCharMap.Length + Index - Salt) % pCharMap.Length;
                // Zeichen anhängen
                strDecrypted += pCharMap[Index];
            }

            return strDecrypted;
        }

        /// <summary>
        /// Zufallszeichen
        /// </summary>
        /// <returns>Zufälliges Zeichen aus dem Zeichensatz</returns>
        private char RandomChar()
        {
            // The upper bound is exclusive, so indices 0 to 32 are all possible.
            int Index = random.Next(0, pCharMap.Length);
            return pCharMap[Index];
        }
    }
}
