/*
 * Looks a number up with the tel.search.ch web API. Search sends one request per attempt, first
 * with the full number and then with one more trailing digit cut each time, up to cutDigits times.
 * It asks for at most one result and adds the API key when one is set. A 200 response is parsed as
 * XML, and its totalResults count decides whether an Address is built from the document, with
 * Quality set to the digits cut. Any exception is logged and ends the search with the address as
 * it stands.
 */
using System;
using System.DirectoryServices;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;
using System.Web;

namespace RalbeTo
{
    internal class ContactLookupWeb : ContactLookup
    {
        // Gets or sets the API-Key for tel.search.ch-Webservice
        private string pAPIKey = null;

        public ContactLookupWeb()
        {
        }

        public ContactLookupWeb(string APIKey) : this()
        {
            this.pAPIKey = APIKey;
        }

        public override Address Search(string strTelNumber)
        {
            HttpWebRequest objRequest = null;
            HttpWebResponse objResponse = null;
            string strQuery = null;
            string strResult = String.Empty;

            Address objAddress = new Address();

            try
            {
                int hits = 0;
                int loop = 0;
                string strSearchTelephoneNumber = strTelNumber;

                // With cutDigits 3 and "0441234567", this queries up to "0441234". If cutDigits
                // exceeds the number's length, Substring throws and the catch returns the address
                // unfound.
                for (loop = 0; loop <= cutDigits; loop++)
                {
                    //Der zu suchende Wert wird forschreitend um jeweils eine Stelle gekürzt.
                    strSearchTelephoneNumber = strTelNumber.Substring(0, strTelNumber.Length - loop);

                    //Neue Anfrage definieren
                    strQuery = "http://tel.search.ch/api/?was=" + HttpUtility.UrlEncode(strSearchTelephoneNumber) + "&maxnum=1";

                    //Falls APIKey angegeben wird des im Querystring angeheftet
                    if (!String.IsNullOrEmpty(this.pAPIKey))
                    {
                        strQuery = strQuery + "&key=" + this.pAPIKey;
                    }

                    objRequest = (HttpWebRequest)WebRequest.Create(strQuery);
                    // GetResponse throws a WebException for HTTP error codes. Such replies end the
                    // search in the catch and never reach the status check below.
                    objResponse = (HttpWebResponse)objRequest.GetResponse();

                    // Result lesen
                    Stream myResponseStream = objResponse.GetResponseStream();
                    // The body is always decoded as UTF-8, whatever charset the response declares.
                    StreamReader reader = new StreamReader(myResponseStream, System.Text.Encoding.UTF8);
                    strResult = reader.ReadToEnd();
                    Logger.Log(strResult);

                    if (objResponse.StatusCode == HttpStatusCode.OK)
                    {
                        //Result dekonstruieren
                        XmlDocument objXML = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // named in the reply.
                        objXML.XmlResolver = null;
                        objXML.LoadXml(strResult);

                        //Anzahl Resultate abfragen
                        hits = Int32.Parse(objXML.GetElementsByTagName("openSearch:totalResults").Item(0).InnerText);
                        Logger.Log("Durchgang :" + loop + " Anzahl:" + hits);
                        //Wenn Eintrag vorhanden auslesen
                        if (hits > 0){
                            objAddress = new Address(objXML);
                            objAddress.Quality = loop;
                            objAddress.DataSource = "tel.search.ch";
                        }
                    }

                    // Each attempt's response is closed before the next request. The finally block
                    // closes the last one again, which has no further effect.
                    objResponse.Close();
                    reader.Close();

                    // Close loop when we found someone
                    if (hits > 0) break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("ContactLookupWeb: Exception: " + ex.ToString());
            }
            finally
            {
                // Closes the response and its stream also when reading or parsing threw.
                if (objResponse != null) objResponse.Close();
            }

            return objAddress;
        }

    }

}
