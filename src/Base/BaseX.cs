using System;

namespace Base
{
    /// <summary>
    /// Converts between long and a positional number system whose digits are the characters of
    /// CharMap. A digit's value is its index in CharMap, and the base is CharMap.Length.
    /// </summary>
    class BaseX
    {
        /// <summary>
        /// Speichert die Zeichen des neuen Zahlensystems
        /// </summary>
        public string CharMap = string.Empty;


        public BaseX()
        {
            // keine Vorgaben
        }


        public BaseX(string charMap)
        {
            // wenn benutzerdefinierter Zeichensatz 
            // zum Konvertieren verwendet werden soll
            CharMap = charMap;
        }


        public string ToBaseX(long value)
        {
            // gibt das Ergebnis der Konvertierung zurück
            string result = string.Empty;

            if (value < CharMap.Length)
            {
                return DigitToChar(Convert.ToInt32(value)).ToString();
            }
            else
            {
                // Higher digits come from the recursion, and the lowest digit is appended. With
                // CharMap "0123456789ABCDEF", 255 gives "F" + "F" = "FF". An empty CharMap makes
                // this divide by zero.
                return ToBaseX(value / CharMap.Length) +
                    DigitToChar(Convert.ToInt32(value % CharMap.Length)).ToString();
            }
        }


        public string ToBaseX(long value, int stellen)
        {
            string erg;

            erg = this.ToBaseX(value);

            // Padding always uses the character '0', whatever CharMap holds at index 0.
            return erg.PadLeft(stellen, '0');
        }


        public long FromBaseX(string value)
        {
            // gibt long zurück
            long result = 0;

            // The rightmost character has weight 1, and each step left multiplies by the base.
            // "FF" in hexadecimal is 15*16 + 15 = 255.
            for (int i = value.Length - 1; i >= 0; i--)
            {
                result = result + Convert.ToInt64(
                    CharMap.IndexOf(value.Substring(i, 1)) *
                    Math.Pow(CharMap.Length, value.Length - i - 1));
            }
            return result;
        }


        private char DigitToChar(int digit)
        {
            // gibt das entsprechende Zeichen für die Ziffer aus digits zurück
            char result = ' ';

            result = Convert.ToChar(CharMap.Substring(digit, 1));

            return result;
        }


        private int CharToDigit(char value)
        {
            // konvertiert ein Zeichen in eine Ziffer
            int result = 0;

            // Returns -1 when the character is not in CharMap.
            result = CharMap.IndexOf(value);

            return result;
        }

    }
}
