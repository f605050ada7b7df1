/*
 * Exports an Address to a vCard file in the temp folder, checks the N, ADR, ORG and TEL lines in
 * the text, and then parses that text back into a second Address to check that name, street,
 * postcode and organisation survive the round trip.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace RalbeTo.Tests
{
    public class AddressTests
    {
        [Fact]
        public void VCardExportWritesNameAddressAndNumbersAndReadsThemBack()
        {
            Address objAddress = new Address("Muster", "Bahnhofstrasse 1", "8001", "Zürich")
            {
                Firstname = "Hans",
                Organisation = "Muster AG",
                TelephoneNumber = "+41441234567",
                MobileNumber = "+41791234567"
            };
            // A GUID-based file name keeps runs from sharing a file; the finally block deletes it
            // even when an assertion fails.
            string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".vcf");
            try
            {
                objAddress.ExportVCard(strFile);

                // The file is read with Encoding.Default, so the "Zürich" check only passes if the
                // export writes the same encoding.
                string strVCard = File.ReadAllText(strFile, Encoding.Default);
                Assert.Contains("N:Muster;Hans", strVCard);
                // The vCard ADR fields run post office box, extended address, street, locality,
                // region, postal code, country, so the empty region falls between Zürich and 8001.
                Assert.Contains("ADR;HOME;PREF:;;Bahnhofstrasse 1;Zürich;;8001;", strVCard);
                Assert.Contains("ORG:Muster AG", strVCard);
                Assert.Contains("TEL;HOME;VOICE:+41441234567", strVCard);
                Assert.Contains("TEL;CELL;VOICE:+41791234567", strVCard);

                // AppendLine ends lines with CRLF on Windows, as vCard does; Mono writes LF.
                Address objRead = new Address(strVCard.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                // Fullname puts the first name before the surname: "Hans" and "Muster" give "Hans
                // Muster".
                Assert.Equal("Hans Muster", objRead.Fullname);
                Assert.Equal("Bahnhofstrasse 1", objRead.Adresse);
                Assert.Equal("8001", objRead.ZIP);
                Assert.Equal("Muster AG", objRead.Organisation);
            }
            finally
            {
                File.Delete(strFile);
            }
        }
    }
}
