/*
 * Looks a phone number up in an LDAP directory and turns the first matching entry's attributes
 * into an Address. The constructors chain so each one sets only what it adds: first server, base
 * DN and credentials, then the port (default 389), the search filter, or both. Search binds to the
 * base DN and runs the filter with the number escaped. If nothing matches, it retries with
 * trailing digits dropped, up to cutDigits of them. Attribute names decide which Address field
 * they fill, and business-side attributes mark the result as an organisation.
 */
using System;
using System.Text;
using System.DirectoryServices;

namespace RalbeTo
{
    class ContactLookupLDAP : ContactLookup
    {
        /// <summary>
        /// A null or empty user means an anonymous bind in Search, and the password is then not
        /// used.
        /// </summary>
        string pLDAPServer, pLDAPBaseDN, pLDAPUser, pLDAPPassword;
        int pLDAPServerPort = 389;
        /// <summary>
        /// Composite format string: every {0} becomes the escaped number. By default an entry
        /// matches if telephoneNumber, Mobile, ipPhone or homephone contains the number anywhere. A
        /// custom filter must use {0} the same way.
        /// </summary>
        string pLDAPFilter = "(|(telephoneNumber=*{0}*)(Mobile=*{0}*)(ipPhone=*{0}*)(homephone=*{0}*))";

        public ContactLookupLDAP() : base()
        {
        }

        public ContactLookupLDAP(string strLDAPServer, string strLDAPBaseDN, string strLDAPUser, string strLDAPPassword)
            : this()
        {
            pLDAPServer = strLDAPServer;
            pLDAPBaseDN = strLDAPBaseDN;
            pLDAPUser = strLDAPUser;
            pLDAPPassword = strLDAPPassword;
        }

        public ContactLookupLDAP(string strLDAPServer, int intLDAPServerPort, string strLDAPBaseDN, string strLDAPUser, string strLDAPPassword)
            : this(strLDAPServer, strLDAPBaseDN, strLDAPUser, strLDAPPassword)
        {
            pLDAPServerPort = intLDAPServerPort;
        }

        public ContactLookupLDAP(string strLDAPServer, string strLDAPBaseDN, string strLDAPUser, string strLDAPPassword, string strLDAPFilter)
            : this(strLDAPServer, strLDAPBaseDN, strLDAPUser, strLDAPPassword)
        {
            pLDAPFilter = strLDAPFilter;
        }

        public ContactLookupLDAP(string strLDAPServer, int intLDAPServerPort, string strLDAPBaseDN, string strLDAPUser, string strLDAPPassword, string strLDAPFilter)
            : this(strLDAPServer, intLDAPServerPort, strLDAPBaseDN, strLDAPUser, strLDAPPassword)
        {
            pLDAPFilter = strLDAPFilter;
        }

        public override Address Search(string strPhoneNumber)
        {
            // Returned whether or not anything matched; only a hit sets IsFound and the other
            // fields.
            Address adrFound = new Address();

            try
            {
                int intCutIndex = 0, intFound = 0;
                string strPath, strFoundValue;
                DirectorySearcher dsLDAP;
                ResultPropertyCollection pCollection;

                string strPhoneNumberCut = strPhoneNumber;

                strPath = "LDAP://" + pLDAPServer + ":" + pLDAPServerPort + "/" + pLDAPBaseDN;
                Logger.Log("LDAP Connection path: " + strPath);

                // Without a user name, the entry is opened with no credentials. With one, the bind
                // is secure, signed and sealed, so the password never crosses in clear text.
                using (DirectoryEntry deLDAP = string.IsNullOrEmpty(pLDAPUser) ? new DirectoryEntry(strPath)
                    { AuthenticationType = AuthenticationTypes.None } : 
                    new DirectoryEntry(strPath, pLDAPUser, pLDAPPassword, AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing))
                {
                    dsLDAP = new DirectorySearcher(deLDAP);
                    // Subtree scope searches the base DN and everything below it.
                    dsLDAP.SearchScope = SearchScope.Subtree;

                    // Each pass drops intCutIndex trailing characters. With cutDigits 2, the
                    // number 0301234 tries 0301234, then 030123, then 03012, stopping at the first
                    // hit. A number shorter than the cut makes Substring throw, which ends the
                    // search in the outer catch.
                    while (intCutIndex <= cutDigits && intFound == 0)
                    {
                        strPhoneNumberCut = strPhoneNumber.Substring(0, strPhoneNumber.Length - intCutIndex);
                        dsLDAP.Filter = string.Format(pLDAPFilter, EscapeLdapFilterValue(strPhoneNumberCut));
                        // FindOne takes only the first matching entry, so when several entries
                        // match, the directory decides which one fills the Address.
                        SearchResult pResult = dsLDAP.FindOne();

                        if (pResult != null)
                        {
                            strFoundValue = "";
                            intFound = 1;

                            adrFound.IsFound = true;
                            adrFound.DataSource = "LDAP";
                            // Quality records how many digits were dropped, 0 for a match on the
                            // full number.
                            adrFound.Quality = intCutIndex;
                            // Starts as Person. Any of company, l, postalcode, streetaddress or
                            // telephonenumber below switches it to Organisation, while homephone
                            // and the private* attributes leave it.
                            adrFound.Typ = Address.AddressType.Person;

                            pCollection = pResult.Properties;

                            foreach (String strEntry in pCollection.PropertyNames)
                            {
                                // For a multi-valued attribute each value overwrites the one
                                // before, so the last value wins.
                                foreach (Object pMemberValue in pCollection[strEntry])
                                {
                                    // Binary values are decoded as UTF-8 text; every other value
                                    // uses ToString.
                                    if (pMemberValue.GetType().ToString() == "System.Byte[]")
                                    {
                                        strFoundValue = ByteArrayToString((byte[])pMemberValue);
                                    }
                                    else
                                    {
                                        strFoundValue = pMemberValue.ToString();
                                    }

                                    // Every attribute and value is logged, including ones the
                                    // switch ignores.
                                    Logger.Log("LDAP Result: " + strEntry + "=" + strFoundValue);
                                    // Names are compared in lower case, so matching ignores case;
                                    // attributes not listed are skipped.
                                    switch (strEntry.ToLower())
                                    {
                                        case "sn":
                                            adrFound.Name = strFoundValue;
                                            break;
                                        case "givenname":
                                            adrFound.Firstname = strFoundValue;
                                            break;
                                        case "company":
                                            adrFound.Typ = Address.AddressType.Organisation;
                                            adrFound.Organisation = strFoundValue;
                                            break;
                                        case "l":
                                            adrFound.Typ = Address.AddressType.Organisation;
                                            adrFound.City = strFoundValue;
                                            break;
                                        case "privateaddresscity":
                                            adrFound.City = strFoundValue;
                                            break;
                                        case "postalcode":
                                            adrFound.Typ = Address.AddressType.Organisation;
                                            adrFound.ZIP = strFoundValue;
                                            break;
                                        case "privateaddresspostalcode":
                                            adrFound.ZIP = strFoundValue;
                                            break;
                                        case "streetaddress":
                                            adrFound.Typ = Address.AddressType.Organisation;
                                            adrFound.Adresse = strFoundValue.Trim();
                                            break;
                                        case "privateaddressstreet":
                                            adrFound.Adresse = strFoundValue.Trim();
                                            break;
                                        case "c":
                                        case "privateaddresscountry":
                                            adrFound.Country = strFoundValue;
                                            break;
                                        case "telephonenumber":
                                            adrFound.Typ = Address.AddressType.Organisation;
                                            adrFound.TelephoneNumber = strFoundValue;
                                            break;
                                        case "homephone":
                                            adrFound.TelephoneNumber = strFoundValue;
                                            break;
                                        case "mobile":
                                            adrFound.MobileNumber = strFoundValue;
                                            break;
                                        case "othertelephone":
                                            adrFound.OtherNumber = strFoundValue;
                                            break;
                                        case "databasename":
                                            // Appends, so DataSource reads "LDAP" followed by a
                                            // space and the database name.
                                            adrFound.DataSource = adrFound.DataSource + " " + strFoundValue;
                                            break;
                                    }
                                }
                            }
                        }

                        intCutIndex++;
                    }
                }

                // An organisation hit without a company attribute uses the surname as the
                // organisation name and clears Name. For example, sn=Sales with a telephoneNumber
                // gives Organisation Sales and an empty Name.
                if (adrFound.Typ == Address.AddressType.Organisation && string.IsNullOrEmpty(adrFound.Organisation))
                {
                    adrFound.Organisation = adrFound.Name;
                    adrFound.Name = string.Empty;
                }
            }
            catch (Exception ex) { Logger.Log("ContactLookupLDAP: Exception: " + ex.ToString()); }

            return adrFound;
        }

        /// <summary>
        /// Escapes the characters that have special meaning in LDAP search filters as a backslash
        /// and two hex digits, so the number cannot change the filter's structure. For example,
        /// 12*3 becomes 12\2a3. Null or empty input is returned as it is.
        /// </summary>
        private string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// ASCII encoding; characters outside ASCII become '?'.
        /// </summary>
        private byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// UTF-8 decoding; invalid byte sequences become replacement characters instead of
        /// throwing.
        /// </summary>
        private string ByteArrayToString(byte[] arr)
        {
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            return enc.GetString(arr);
        }
    }
}
