/*
 * Reverse lookup from a phone number to an address through interchangeable sources. The static
 * Search removes spaces from the number and walks the configured rules in order. For each rule
 * whose pattern matches, it builds the matching source from configuration settings, rewrites the
 * number with the rule's replacement and lets the source search. It stops at the first found
 * address. The native-library source shown here tries the number and then versions shortened by
 * one trailing digit at a time. It records how many digits were cut as Quality and maps fixed
 * result fields to the address.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;

namespace RalbeTo
{
    /// <summary>
    /// Base for lookup sources. Subclasses implement the one-argument Search. The two-argument
    /// overload first sets how many digits may be cut, then stamps the searched number on the
    /// result.
    /// </summary>
    public abstract class ContactLookup
    {
        // Datasource enumeration
        public enum DatasourceType
        {
            /// <summary>
            /// These numbers are what the first part of a stored rule string holds, so changing
            /// them changes the meaning of saved rules.
            /// </summary>
            TelSearchCH = 1,
            LDAP = 2,
            KlicktelDE = 3,
            TwixTel = 4
        }

        /// <summary>
        /// Starts at 3 and is replaced on every call through the two-argument Search.
        /// </summary>
        public int cutDigits = 3;

        public Address Search(string strTelNumber, int intCutDigits)
        {
            this.cutDigits = intCutDigits;
            Address objAddress = Search(strTelNumber);
            // SearchString is the number after the rule's replacement, not the text the caller
            // passed to the static Search.
            objAddress.SearchString = strTelNumber;
            return objAddress;
        }

        public abstract Address Search(string strTelNumber);

        /// <summary>
        /// Tries each configured rule in order; the first matching rule whose source finds an
        /// address wins. Rules read "source:regex[:cutDigits[:replace]]"; a null entry is skipped.
        /// </summary>
        public static Address Search(Configuration config, string strNumber)
        {
            // Returned as is when no rule matches, so callers must check IsFound rather than test
            // for null.
            Address objAddress = new Address(); // Save data here
            ContactLookup cl = null;            // Lookup object
            string strSearchString = strNumber; // Prepared SearchString

            // Run through the regex definitions
            strSearchString = strSearchString.Replace(" ", "");

            foreach ( var ContactLookupPattern in config.ContactLookupPatterns.Value )
            {
                // Configuration's default list ends with a null entry.
                if (ContactLookupPattern == null) continue;

                // A malformed rule, such as a non-numeric source or one without a colon, throws
                // here. That ends the whole lookup instead of skipping the rule.
                ContactLookupSource objSource = ContactLookupSource.Parse(ContactLookupPattern, config);

                // if datasource-pattern matches
                // build lookup class and search
                Regex regex = new Regex(objSource.RegExp);
                if (regex.IsMatch(strSearchString))
                {
                    // Create object
                    switch (objSource.Source)
                    {
                        case ContactLookup.DatasourceType.TelSearchCH:
                            // Each matching rule builds a new source object, with its settings
                            // read from the configuration at this moment.
                            cl = new ContactLookupWeb(config.ContactLookupTelsearchAPIKey.Value);
                            break;
                        case ContactLookup.DatasourceType.KlicktelDE:
                            cl = new ContactLookupKlicktel(config.ContactLookupKlicktelAPIKey.Value);
                            break;
                        case ContactLookup.DatasourceType.LDAP:
                            cl = new ContactLookupLDAP(config.ContactLookupLDAPServer.Value, config.ContactLookupLDAPServerPort.Value, config.ContactLookupLDAPBaseDN.Value, config.ContactLookupLDAPUser.Value, config.ContactLookupLDAPPassword.Value, config.ContactLookupLDAPFilter.Value);
                            break;
                        case ContactLookup.DatasourceType.TwixTel:
                            cl = new ContactLookupTwixtel(config.ContactLookupTwixTelPath.Value);
                            break;
                    }
                    // With the rule 1:"\+41(\d+)":3:"0$1", the number "+41 44 123 45 67" becomes
                    // "+41441234567" and then "0441234567". The default replacement "$0" leaves
                    // the number unchanged.
                    string strSearchStringPattern = regex.Replace(strSearchString, objSource.Replace);
                    objAddress = cl.Search(strSearchStringPattern, objSource.CutDigits);
                    // If this source finds nothing, later matching rules still get a chance. If
                    // none finds anything, the last attempt's unfound address is returned.
                    if (objAddress.IsFound) break;
                }
            }

            return objAddress;
        }
    };

    /// <summary>
    /// Source backed by a native phone-directory library called through P/Invoke. The engine is
    /// started and stopped inside each Search call.
    /// </summary>
    internal class ContactLookupTwixtel : ContactLookup
    {
        /// <summary>
        /// The DLL is loaded on the first call. If it cannot be found, that call throws
        /// DllNotFoundException, which Search's catch logs before returning an unfound address.
        /// </summary>
        [DllImport("twxapi32.dll")]
        private static extern bool TwixInitializeEngine(string strPath);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixUnInitializeEngine();

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetSearchFirstName(string strFirstName);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetSearchName(string strName);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetSearchZipCity(string strZipCity);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetSearchPhone(string strPhoneNumber);

        [DllImport("twxapi32.dll")]
        private static extern Int32 TwixSearch();

        [DllImport("twxapi32.dll")]
        private static extern bool TwixGetSearchResult(Int32 intID);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixClearSearchEntries();

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetShowMessages(bool bolShowMessage);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetSearchOnlyInName(bool bolSearchOnlyInNames);

        [DllImport("twxapi32.dll")]
        private static extern Int32 TwixGetFollowCount();

        [DllImport("twxapi32.dll")]
        private static extern bool TwixSetParentWindow(Int32 intHandle);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixGetMainEntry(Int32 intID, ref string strBuffer, ref Int32 intBuffer);

        [DllImport("twxapi32.dll")]
        private static extern bool TwixGetFollowEntry(Int32 intFollowNo, Int32 intIDFollowEntry, ref string strBuffer, ref Int32 intBuffer);

        /// <summary>
        /// Path handed to the engine on startup. It stays empty when the parameterless constructor
        /// is used.
        /// </summary>
        private string pPath = String.Empty;

        public ContactLookupTwixtel()
        {

        }

        public ContactLookupTwixtel(string strPath) : this()
        {
            this.pPath = strPath;
        }

        public override Address Search(string strTelNumber)
        {
            Address objAddress = new Address();

            try
            {
                Int32 bufferChars = 255;
                string strBuffer = String.Empty;

                // Parameters
                bool bolResult = false;
                int intSearchResultCount = 0;
                int i = 0;
                string strSearchTelephoneNumber = String.Empty;
                string strResult = String.Empty;

                int  intResultSetEntryCount = 49; // Max. 49 available results (Min 17)
                // One extra slot because fields are stored from index 1 to 49, so slot 0 stays
                // unused.
                string[] strResultSetEntries = new string[intResultSetEntryCount + 1]; 

                // Overall logging
                Logger.Log("Search TwixTel for: " + strTelNumber);

                // Init Twixtel
                bolResult = TwixInitializeEngine(pPath);
                // The result of starting the engine is only logged. The search runs even if it
                // returned false.
                Logger.Log("Connection to TwixTel " + pPath + ": " + bolResult.ToString());

                // With cutDigits 3 and "0441234567" this tries "0441234567", "044123456",
                // "04412345", "0441234"; at least one digit is always kept.
                for (i = 0; i <= cutDigits && i < strTelNumber.Length; i++)
                {
                    strSearchTelephoneNumber = strTelNumber.Substring(0, strTelNumber.Length - i);

                    // Before each search
                    bolResult = TwixClearSearchEntries();
                    bolResult = TwixSetSearchOnlyInName(false);

                    // Search reverse
                    bolResult = TwixSetSearchPhone(strSearchTelephoneNumber);
                    bolResult = TwixSetShowMessages(false);
                    intSearchResultCount = TwixSearch();
                    Logger.Log("Loop: " + i + " Found: " + intSearchResultCount);

                    if (intSearchResultCount > 0)
                    {
                        // Loads the first hit. If it cannot be loaded, the loop ends unfound and
                        // Quality keeps this pass's count.
                        bolResult = TwixGetSearchResult(1);

                        if (!bolResult) break;

                        // Reads fields 1 to 49 of that single hit into the matching array slots.
                        for (int ii = 1; ii <= intResultSetEntryCount; ii++)
                        {
                            // The buffer is refilled with 255 spaces each pass because the call
                            // shrinks bufferChars to the entry's length.
                            bufferChars = 255;
                            strBuffer = "".PadLeft(bufferChars);
                            bolResult = TwixGetMainEntry(ii, ref strBuffer, ref bufferChars);

                            // Math.Min keeps the cut within the buffer if the returned length
                            // exceeds it.
                            strResult = strBuffer.Substring(0, Math.Min(bufferChars, strBuffer.Length));

                            strResultSetEntries[ii] = strResult.Trim();
                        }
                        // Found only once the entries have been read.
                        objAddress.IsFound = true;
                        break;
                    }
                }

                // Close Twixtel connection
                bolResult = TwixUnInitializeEngine();

                // Quality is the number of digits removed; if nothing was found it ends at
                // cutDigits + 1, or at the number's length if that is smaller.
                objAddress.Quality = i;
                objAddress.DataSource = "TwixTel";
                // When nothing was found, every slot is null. Name, Firstname, ZIP and City then
                // become null, while Adresse and TelephoneNumber become empty strings, because
                // null concatenates as empty.
                objAddress.Name = strResultSetEntries[2];
                objAddress.Firstname = strResultSetEntries[4];
                objAddress.Adresse = (strResultSetEntries[11] + " " + strResultSetEntries[12]).Trim();
                objAddress.ZIP = strResultSetEntries[17];
                objAddress.City = strResultSetEntries[18];
                objAddress.TelephoneNumber = strResultSetEntries[23] + strResultSetEntries[24];
             

            }
            catch (Exception ex)
            {
                // The address is returned in whatever state it had reached when the exception
                // occurred.
                Logger.Log("ContactLookupTwixTel: Exception: " + ex.ToString());
            }

            return objAddress;
        }

    }
}
