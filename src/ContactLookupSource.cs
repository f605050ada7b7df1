using System;
using System.Text.RegularExpressions;
using System.Windows;

using System.DirectoryServices;
using System.Web;

// ReSharper disable once CheckNamespace
namespace RalbeTo
{
    /// <summary>
    /// One editable lookup rule; Order sets its position when saved.
    /// </summary>
    public class ContactLookupSource
    {
        public int Order { get; set; }
        public string RegExp { get; set; }

        /// <summary>
        /// Default "$0" keeps the whole regex match unchanged when the rule is applied.
        /// </summary>
        private string replace = "$0";
        public string Replace
        {
            set
            {
                replace = value;
            }
            get
            {
                return this.replace;
            }
        }
        public ContactLookup.DatasourceType Source { get; set; }
        public int CutDigits { get; set; }

        /// <summary>
        /// Parses one pattern string "source:regex[:cutDigits[:replace]]"; without a third part, or
        /// with an empty one, the global cut-digits setting is used. Shared by the lookup and the
        /// datasource dialog.
        /// </summary>
        public static ContactLookupSource Parse(string strPattern, Configuration config)
        {
            // Splits on colons outside double quotes, so a quoted regex may contain colons.
            string[] strRegexArray = Regex.Split(strPattern, @"\:(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)");

            for (int i = 0; i <= strRegexArray.Length - 1; i++)
            {
                // A quoted part loses its first and last character; an empty part stays empty.
                if (strRegexArray[i].StartsWith("\""))
                {
                    strRegexArray[i] = strRegexArray[i].Substring(1, strRegexArray[i].Length - 2);
                }
            }

            ContactLookupSource objSource = new ContactLookupSource();
            objSource.Source = (ContactLookup.DatasourceType)Convert.ToInt32(strRegexArray[0]);
            objSource.RegExp = strRegexArray[1];

            // Cut off
            if (strRegexArray.Length < 3 || strRegexArray[2].Length == 0)
            {
                objSource.CutDigits = config.ContactLookupCutDigits.Value;
            }
            else
            {
                objSource.CutDigits = Convert.ToInt32(strRegexArray[2]);
            }

            if (strRegexArray.Length > 3)
            {
                objSource.Replace = strRegexArray[3];
            }

            return objSource;
        }
    }

    public class ContactLookupSourceEnum
    {
        public ContactLookup.DatasourceType Key { get; set; }
        public string Value { get; set; }
    }
}
