// Stand-in for the two web directories RalbeTo asks by number: tel.search.ch (an Atom feed)
// and Klicktel's open API (JSON). It searches its own data file and answers in each one's
// format. It serves HTTP on 127.0.0.1 and is reached as the HTTP proxy, so RalbeTo keeps the
// services' URLs. Data file: one entry a line, tab-separated: name, first name, organisation,
// street, zip, city, phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace DirectoryService
{
    public class DirectoryServer : IDisposable
    {
        private readonly List<string[]> lstEntries;
        private readonly TcpListener objListener;

        public DirectoryServer(string strDataFile)
        {
            lstEntries = File.ReadAllLines(strDataFile, Encoding.UTF8)
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('\t'))
                .ToList();
            objListener = new TcpListener(IPAddress.Loopback, 0);
        }

        public int Port { get { return ((IPEndPoint)objListener.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            using (DirectoryServer objServer = new DirectoryServer(args[0]))
            {
                objServer.Start();
                Console.WriteLine("http://127.0.0.1:" + objServer.Port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            objListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            objListener.Stop();
        }

        /// <summary>
        /// Entries whose phone number starts with the number asked for, spaces ignored.
        /// </summary>
        public List<string[]> Find(string strNumber)
        {
            strNumber = (strNumber ?? string.Empty).Replace(" ", "");
            if (strNumber.Length == 0) return new List<string[]>();
            return lstEntries.Where(e => e[6].Replace(" ", "").StartsWith(strNumber)).ToList();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient objClient;
                try
                {
                    objClient = objListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (objClient)
                {
                    try
                    {
                        Answer(objClient.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        }

        private void Answer(NetworkStream objStream)
        {
            StreamReader objReader = new StreamReader(objStream, Encoding.ASCII);
            string strRequestLine = objReader.ReadLine();
            string strHost = string.Empty;
            string strLine;
            while (!string.IsNullOrEmpty(strLine = objReader.ReadLine()))
            {
                if (strLine.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) strHost = strLine.Substring(5).Trim();
            }

            // A proxy request names the whole URL; a direct one only the path.
            string strTarget = strRequestLine.Split(' ')[1];
            Uri objUrl = strTarget.StartsWith("http") ? new Uri(strTarget) : new Uri("http://" + strHost + strTarget);
            var objQuery = HttpUtility.ParseQueryString(objUrl.Query);

            string strStatus = "200 OK", strType, strBody;
            if (objUrl.AbsolutePath.StartsWith("/searchapi/invers"))
            {
                strType = "application/json";
                strBody = KlicktelJson(Find(objQuery["number"]));
            }
            else if (objUrl.AbsolutePath.StartsWith("/api/"))
            {
                strType = "application/atom+xml";
                // Only was and maxnum are read here, and was only as a phone-number prefix. The
                // real tel.search.ch also takes wo, pos and an API key, and searches names and
                // addresses as well as numbers.
                strBody = TelSearchAtom(Find(objQuery["was"]).Take(Convert.ToInt32(objQuery["maxnum"] ?? "10")).ToList());
            }
            else
            {
                strStatus = "404 Not Found";
                strType = "text/plain";
                strBody = "not found";
            }

            byte[] bytBody = Encoding.UTF8.GetBytes(strBody);
            byte[] bytHead = Encoding.ASCII.GetBytes("HTTP/1.1 " + strStatus + "\r\nContent-Type: " + strType + "; charset=utf-8\r\nContent-Length: " + bytBody.Length + "\r\nConnection: close\r\n\r\n");
            objStream.Write(bytHead, 0, bytHead.Length);
            objStream.Write(bytBody, 0, bytBody.Length);
            objStream.Flush();
        }

        /// <summary>
        /// tel.search.ch's answer: an Atom feed with openSearch:totalResults and the tel:* fields.
        /// </summary>
        public static string TelSearchAtom(List<string[]> lstFound)
        {
            XNamespace atom = "http://www.w3.org/2005/Atom";
            XNamespace os = "http://a9.com/-/spec/opensearchrss/1.0/";
            XNamespace tel = "http://tel.search.ch/api/spec/result/1.0/";
            XElement objFeed = new XElement(atom + "feed",
                new XAttribute(XNamespace.Xmlns + "openSearch", os),
                new XAttribute(XNamespace.Xmlns + "tel", tel),
                new XElement(atom + "title", "tel.search.ch"),
                new XElement(os + "totalResults", lstFound.Count));
            foreach (string[] e in lstFound)
            {
                bool bolOrganisation = e[0].Length == 0;
                string strTitle = bolOrganisation ? e[2] : (e[0] + ", " + e[1]).TrimEnd(' ', ',');
                objFeed.Add(new XElement(atom + "entry",
                    new XElement(atom + "title", strTitle),
                    new XElement(atom + "content", strTitle + "\n" + e[3] + "\n" + e[4] + " " + e[5]),
                    new XElement(tel + "type", bolOrganisation ? "Organisation" : "Person"),
                    e[2].Length > 0 ? new XElement(tel + "org", e[2]) : null,
                    new XElement(tel + "name", bolOrganisation ? e[2] : e[0]),
                    e[1].Length > 0 ? new XElement(tel + "firstname", e[1]) : null,
                    new XElement(tel + "street", e[3]),
                    new XElement(tel + "zip", e[4]),
                    new XElement(tel + "city", e[5]),
                    new XElement(tel + "phone", e[6])));
            }
            return new XDocument(new XDeclaration("1.0", "utf-8", null), objFeed).ToString();
        }

        /// <summary>
        /// Klicktel's answer: response.results[0] with the total and the entries.
        /// </summary>
        public static string KlicktelJson(List<string[]> lstFound)
        {
            var lstResults = lstFound.Select(e => new Dictionary<string, object>
            {
                { "lastname", e[0] },
                { "firstname", e[1] },
                { "company", e[2] },
                { "location", new Dictionary<string, object>
                    {
                        { "street", e[3] },
                        { "streetnumber", string.Empty },
                        { "zipcode", e[4] },
                        { "city", e[5] },
                        { "country", "DE" }
                    }
                },
                { "phonenumbers", new[] { new Dictionary<string, object> { { "displayphone", e[6] } } } }
            }).ToList();
            var objAnswer = new Dictionary<string, object>
            {
                { "response", new Dictionary<string, object>
                    {
                        { "results", new[] { new Dictionary<string, object> { { "total", lstResults.Count }, { "count", lstResults.Count }, { "entries", lstResults } } } }
                    }
                }
            };
            return new JavaScriptSerializer().Serialize(objAnswer);
        }
    }
}
