/*
 * Looks up the holder of a phone number through Klicktel's reverse-search web API and returns the
 * first match as an Address. Each attempt URL-encodes the API key and the number into a GET
 * request, copies the response into a memory stream and builds an Address from it.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

namespace RalbeTo
{
    class ContactLookupKlicktel : ContactLookup
    {
        private string APIKey;

        public ContactLookupKlicktel()
        {
        }

        public ContactLookupKlicktel(string APIKey)
            : this()
        {
            this.APIKey = APIKey;
        }

        /// <summary>
        /// Reverse search through Klicktel's open API, shortening the number by one digit per
        /// attempt up to cutDigits; Quality is the number of digits removed.
        /// </summary>
        public override Address Search(string strTelNumber)
        {
            // Returned unchanged, with no data, when no attempt matches.
            Address resultAddress = new Address();

            try
            {
                // With cutDigits 2 and the number 0301234567, the attempts are 0301234567,
                // 030123456 and 03012345; cutting more digits than the number has throws.
                for (int loop = 0; loop <= cutDigits; loop++)
                {
                    string strSearchTelephoneNumber = strTelNumber.Substring(0, strTelNumber.Length - loop);
                    string strQuery = "http://openapi.klicktel.de/searchapi/invers?key=" + HttpUtility.UrlEncode(APIKey) + "&number=" + HttpUtility.UrlEncode(strSearchTelephoneNumber);

                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(strQuery);
                    // GetResponse throws for failed requests, so any network or HTTP error ends
                    // the whole search and the empty Address is returned.
                    using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                    using (Stream objResponseStream = objResponse.GetResponseStream())
                    {
                        MemoryStream objJSON = new MemoryStream();
                        objResponseStream.CopyTo(objJSON);

                        Address objAddress = new Address(objJSON);
                        Logger.Log("Klicktel: " + strSearchTelephoneNumber + " found: " + objAddress.IsFound);
                        if (objAddress.IsFound)
                        {
                            resultAddress = objAddress;
                            resultAddress.Quality = loop;
                            resultAddress.DataSource = "klicktel.de";
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("ContactLookupKlicktel: Exception: " + ex.ToString());
            }

            return resultAddress;
        }
    }
}
