/*
 * Holds one contact record (person or organisation, postal address, phone numbers) and fills it
 * from one of several sources, chosen by constructor overload: plain strings, vCard text, an XML
 * feed document, or a JSON stream decoded through the nested Klicktel data contract. Each parsing
 * constructor catches its own exceptions and logs them through Logger, so a failed parse gives a
 * partly filled object rather than a throw. IsFound tells callers whether usable data was taken.
 * GetFullAddress renders the record as multi-line text. ExportVCard writes it out as a vCard whose
 * ADR layout the vCard constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RalbeTo
{
  public class Address
  {
    /// <summary>
    /// Joins Firstname and Name with one space and trims, so a null or empty Firstname leaves just
    /// Name; after the parameterless constructor with no first name set this yields "unknown".
    /// </summary>
    public string Fullname
    {
      get
      {
        string strName = Firstname + " " + Name;
        strName = strName.Trim();
        return strName;
      }
    }
    /// <summary>
    /// Stays None unless the XML constructor reads a tel:type of Person or Organisation;
    /// CreateVCardString writes WORK only for Organisation and HOME otherwise.
    /// </summary>
    public AddressType Typ;
    public string Organisation;
    public string Firstname;
    public string Name;
    public string Adresse;
    public string ZIP;
    public string City;
    /// <summary>
    /// Filled only by the XML constructor from content elements; when set, GetFullAddress returns
    /// it as is instead of composing text from the separate fields.
    /// </summary>
    public string CompleteAddress;
    public string Country;
    public string TelephoneNumber;
    public string MobileNumber;
    public string OtherNumber;
    /// <summary>
    /// Label that GetFullAddress puts before OtherNumber, giving a line such as "Other: 123".
    /// </summary>
    public string OtherNumberType = "Other";
    public string DataSource;
    public bool NoPromo = false;
    /// <summary>
    /// Set true by the four-string constructor whatever its arguments, and by the parsers once a
    /// name, organisation or content has been read; stays false if parsing fails before that point.
    /// </summary>
    public bool IsFound = false;
    public int Quality = 0;
    public string SimilarNumber;
    public string SearchString;

    public string GetFullAddress
    {
      get
      {
        string strFullAddress = "";
        try
        {
          // Without a prebuilt text, each non-empty field adds its own line, except that ZIP and
          // City share one line separated by a space.
          if (String.IsNullOrEmpty(CompleteAddress))
          {
            strFullAddress = "";
            strFullAddress += String.IsNullOrEmpty(Organisation) ? "" : Organisation.Trim() + "\r\n";
            strFullAddress += String.IsNullOrEmpty(Fullname) ? "" : Fullname.Trim() + "\r\n";
            strFullAddress += String.IsNullOrEmpty(Adresse) ? "" : Adresse.Trim() + "\r\n";
            strFullAddress += String.IsNullOrEmpty(ZIP) ? "" : ZIP + " ";
            strFullAddress += String.IsNullOrEmpty(City) ? "" : City + "\r\n";
            strFullAddress += String.IsNullOrEmpty(Country) ? "" : Country + "\r\n";
            strFullAddress += String.IsNullOrEmpty(TelephoneNumber) ? "" : "Phone: " + TelephoneNumber + "\r\n";
            strFullAddress += String.IsNullOrEmpty(MobileNumber) ? "" : "Mobile: " + MobileNumber + "\r\n";
            strFullAddress += String.IsNullOrEmpty(OtherNumber) ? "" : OtherNumberType + ": " + OtherNumber + "\r\n";
            // Trim removes the line break after the last line added; with only ZIP "12345" set,
            // the text "12345 " trims to "12345".
            strFullAddress = strFullAddress.Trim();
          }
          else
          {
            // Returned unchanged, so the line break the XML constructor puts after every content
            // line, including the last, stays in the result.
            strFullAddress = CompleteAddress;
          }
        }
        catch (Exception ex)
        {
          Logger.Log(ex);
        }

        return strFullAddress;
      }
    }

    public enum AddressType:int
    {
      None,
      Person,
      Organisation
    }

    public Address()
    {
      // A placeholder name makes Fullname and GetFullAddress show something for an empty record.
      Name = "unknown";
      IsFound = false;
    }

    /// <summary>
    /// Copies the arguments without checking them.
    /// </summary>
    public Address(String name, String adresse, String plz, String ort)
    {
      try
      {
        Name = name;
        Adresse = adresse;
        ZIP = plz;
        City = ort;
        IsFound = true;
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
      }
    }

    /// <summary>
    /// Each property is located by its name; its value starts after the next colon and runs to the
    /// next CRLF, so the text must use CRLF line ends. When a property is absent, IndexOf returns
    /// -1 and the following IndexOf with start -1 throws; the catch then ends parsing and keeps the
    /// fields already set. Without an N property nothing is set and IsFound stays false.
    /// </summary>
    public Address(String vCard)
    {
      try
      {
        // A property without parameters, such as this class's own export writes, reads "N:".
        int pos = vCard.IndexOf("N;");
        if (pos < 0) pos = vCard.IndexOf("\nN:");
        pos = vCard.IndexOf(":", pos);
        string strWork = vCard.Substring(pos + 1, vCard.IndexOf("\r\n", pos) - (pos + 1));
        // N holds family name, then given name; a value without a semicolon makes splitValues[1]
        // throw after Name is already set.
        var splitValues = strWork.Trim().Split(new Char[] { ';' });
        Name = splitValues[0];
        Firstname = splitValues[1];
        IsFound = true;

        pos = vCard.IndexOf("ADR;");
        if (pos < 0) pos = vCard.IndexOf("ADR:");
        pos = vCard.IndexOf(":", pos);
        strWork = vCard.Substring(pos + 1, vCard.IndexOf("\r\n", pos) - (pos + 1));
        // ADR components count from zero, so index 2 is the street, 3 the city and 5 the postal
        // code, the same slots CreateVCardString writes; the country in slot 6 is not read back.
        splitValues = strWork.Trim().Split(new Char[] { ';' });
        Adresse = splitValues[2];
        City = splitValues[3];
        ZIP = splitValues[5];

        pos = vCard.IndexOf("ORG;");
        if (pos < 0) pos = vCard.IndexOf("ORG:");
        pos = vCard.IndexOf(":", pos);
        // Organisation takes the whole value after the colon, including any semicolons.
        Organisation = vCard.Substring(pos + 1, vCard.IndexOf("\r\n", pos) - (pos + 1)).Trim();
      }
      catch (Exception ex)
      {
        Logger.Log("Exception: " + ex.ToString());
      }
    }

    /// <summary>
    /// Reads every child element of every entry under feed. With several entries, single-value
    /// fields keep the last value read, while CompleteAddress collects the content of all of them.
    /// </summary>
    public Address(XmlDocument xmlDocument)
    {
      try
      {
        XmlNodeList nodeList;

        // XPath can only match elements in a default namespace through a prefix, so the root's
        // xmlns value is bound to the prefix NS for the query.
        if (xmlDocument.DocumentElement.Attributes["xmlns"] != null)
        {
          string ns = xmlDocument.DocumentElement.Attributes["xmlns"].Value;
          var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
          nsmgr.AddNamespace("NS", ns);
          nodeList = xmlDocument.SelectNodes("/NS:feed/NS:entry/*", nsmgr);
        }
        else
        {
          nodeList = xmlDocument.SelectNodes("/feed/entry/*");
        }

        // node.Name is the qualified name, so the cases below match only children written with the
        // literal prefix tel; other elements are skipped.
        foreach (XmlNode node in nodeList)
        {
          // Always get following elements
          switch (node.Name)
          {
            case "content":
              {
                // Splitting on CR and LF with empty entries removed drops blank lines. Each kept
                // line is trimmed and ended with CRLF. The first append works on a null
                // CompleteAddress because string concatenation treats null as empty.
                string[] strLines = node.InnerText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string strLine in strLines)
                {
                  CompleteAddress += strLine.Trim() + "\r\n";
                }
                IsFound = true;
                break;
              }
            case "tel:type":
              {
                if (node.InnerText == "Organisation")
                { Typ = AddressType.Organisation; }
                if (node.InnerText == "Person")
                { Typ = AddressType.Person; }
                break;
              }
            case "tel:org":
              {
                Organisation = node.InnerText;
                IsFound = true;
                break;
              }
            case "tel:name":
              {
                // Order matters: a name goes to Organisation only if a tel:type of Organisation
                // came earlier and no tel:org has already set one; otherwise it becomes Name.
                if (Typ == AddressType.Organisation && String.IsNullOrEmpty(Organisation))
                {
                  Organisation = node.InnerText;
                }
                else
                {
                  Name = node.InnerText;
                }
                IsFound = true;
                break;
              }
            case "tel:firstname":
              {
                Firstname = node.InnerText;
                break;
              }
            case "tel:street":
              {
                Adresse = node.InnerText;
                break;
              }
            case "tel:streetno":
              {
                // Appends to the street read before it; if tel:streetno comes first, Adresse
                // becomes the number alone and a later tel:street overwrites it.
                Adresse = Adresse + " " + node.InnerText;
                Adresse = Adresse.Trim();
                break;
              }
            case "tel:zip":
              {
                ZIP = node.InnerText;
                break;
              }
            case "tel:city":
              {
                City = node.InnerText;
                break;
              }
            case "tel:phone":
              {
                TelephoneNumber = node.InnerText;
                break;
              }
            case "tel:nopromo":
              {
                // Any value other than "*" resets NoPromo to false.
                NoPromo = false;
                if (node.InnerText == "*")
                {
                  NoPromo = true;
                }
                break;
              }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
      }
    }

    /// <summary>
    /// Rewinds the stream so a caller can pass it straight after writing into it, then takes only
    /// the first entry of the first result.
    /// </summary>
    public Address(MemoryStream objJSONstream)
    {
      try
      {
        objJSONstream.Position = 0;
        var s = new DataContractJsonSerializer(typeof(Klicktel));
        Klicktel objResult = (Klicktel)s.ReadObject(objJSONstream);

        // A missing results or entries list throws here and is caught, leaving IsFound false.
        if (objResult.response.results.Count > 0 && objResult.response.results[0].entries.Count > 0)
        {
          Klicktel.Entry objAddress = objResult.response.results[0].entries[0];
          IsFound = true;

          Firstname = objAddress.firstname;
          Name = objAddress.lastname;
          Organisation = objAddress.company;
          // Street and number are joined by a space and trimmed, so a missing number leaves no
          // trailing space.
          Adresse = (objAddress.location.street + " " + objAddress.location.streetnumber).Trim();
          ZIP = objAddress.location.zipcode;
          City = objAddress.location.city;
          // Country is kept only when it differs from "DE", so GetFullAddress adds no country line
          // for those addresses.
          if (objAddress.location.country != "DE")
          {
            Country = objAddress.location.country;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
      }
    }

    /// <summary>
    /// Creates or overwrites the file at FilePath, writes the vCard text in Encoding.Default,
    /// closes it, then passes the path to Process.Start; any failure, including the start, is only
    /// logged.
    /// </summary>
    public void ExportVCard(String FilePath)
    {
      try
      {
        FileStream fs = new FileStream(FilePath, FileMode.Create);
        StreamWriter vcfWriter = new StreamWriter(fs, Encoding.Default);
        vcfWriter.Write(CreateVCardString());
        vcfWriter.Close();
        fs.Close();
        System.Diagnostics.Process.Start(FilePath);
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
      }
    }

    /// <summary>
    /// Builds a vCard 2.1 text. AppendLine ends each line with Environment.NewLine, and the vCard
    /// constructor can read the result back only where that is CRLF. Empty properties are still
    /// written; a null Organisation gives the line "ORG:".
    /// </summary>
    private String CreateVCardString()
    {
      StringBuilder SB = new StringBuilder();
      String strAddressType = "HOME";
      if (Typ == AddressType.Organisation)
      {
        strAddressType = "WORK";
      }

      SB.AppendLine("BEGIN:VCARD");
      SB.AppendLine("VERSION:2.1");
      SB.AppendLine(("N:" + Name + ";" + Firstname).Trim());
      SB.AppendLine(("FN:" + Firstname + " " + Name).Trim());
      // ADR value layout: two empty leading components, then street, city, one empty component,
      // ZIP and country.
      SB.Append("ADR;" + strAddressType + ";PREF:;;");
      SB.Append(Adresse + ";");
      SB.Append(City + ";;");
      SB.Append(ZIP + ";");
      SB.AppendLine(Country);
      SB.AppendLine(("ORG:" + Organisation).Trim());
      SB.AppendLine(("TEL;" + strAddressType + ";VOICE:" + TelephoneNumber).Trim());
      SB.AppendLine(("TEL;CELL;VOICE:" + MobileNumber).Trim());
      SB.AppendLine(("TEL;VOICE:" + OtherNumber).Trim());
      SB.AppendLine("END:VCARD");

      return SB.ToString();
    }

    /// <summary>
    /// Data contract for the JSON lookup response. Member names must match the JSON keys exactly,
    /// and response, results, entries and location form the path the JSON constructor reads. The
    /// other members are decoded but not read in this class.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    internal class Klicktel
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      internal Response response { get; set; }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Response
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal List<Result> results { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Result
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string type { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int first { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int last { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int count { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int total { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal bool fused { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string mergeSource { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal List<Entry> entries { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Entry
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string type { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string subtype { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int mediaflag { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string entrytype { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string firstname { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string lastname { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string salutation { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string title { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string nobility { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string addition { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string displayname { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string company { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string prefix { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string suffix { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string bookable { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string marketing { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Location location { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal List<Url> urls { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal List<Email> emails { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal List<Phonenumber> phonenumbers { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Location
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string street { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string streetnumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string zipcode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string district { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string city { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string county { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string state { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string country { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Url
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string main { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string display { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string link { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Email
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string main { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string email { get; set; }
      }

      [System.Runtime.Serialization.DataContractAttribute()]
      internal class Phonenumber
      {
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string main { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string description { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string type { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string countrycode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string area { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string number { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string displayphone { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string pricing { get; set; }
      }
    }
  }
}
