/*
 * Runs the tel.search.ch, Klicktel, TwixTel and LDAP lookups through one shared assertion: the
 * exact number, a number that differs in its last two digits, and a number that is not in the
 * directory. The web lookups keep their own URLs but reach a local DirectoryServer set as the
 * process-wide default proxy. The LDAP tests start a slapd filled from Data/directory.ldif for
 * each test instance. The rule tests write ContactLookupPatterns and the TwixTel path to the user
 * key and delete them afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DirectoryService;
using Microsoft.Win32;
using Xunit;

namespace RalbeTo.Tests
{
    /// <summary>
    /// Each directory source through its own class, against a real server or a stand-in that
    /// holds Data/directory.txt: Hans Muster at +41441234567.
    /// </summary>
    public static class DirectoryAssert
    {
        public static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static void FindsExactCutAndMiss(ContactLookup objLookup, string strDataSource)
        {
            Address objExact = objLookup.Search("+41441234567", 0);
            Assert.True(objExact.IsFound);
            // Quality 0 marks the exact match.
            Assert.Equal(0, objExact.Quality);
            Assert.Contains("Muster", objExact.GetFullAddress);
            Assert.Equal(strDataSource, objExact.DataSource);
            Assert.Equal("+41441234567", objExact.SearchString);

            // +41441234599 differs from the stored +41441234567 in its last two digits. It is
            // found with a cut of 2, and Quality reports those 2 digits.
            Address objCut = objLookup.Search("+41441234599", 2);
            Assert.True(objCut.IsFound);
            Assert.Equal(2, objCut.Quality);
            Assert.Contains("Muster", objCut.GetFullAddress);

            Assert.False(objLookup.Search("+41229999999", 1).IsFound);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so slapd can bind
            // it.
            TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
            objListener.Start();
            int intPort = ((IPEndPoint)objListener.LocalEndpoint).Port;
            objListener.Stop();
            return intPort;
        }
    }

    /// <summary>
    /// tel.search.ch and Klicktel keep their URLs; the HTTP stand-in is their proxy.
    /// </summary>
    public class WebDirectoryTests : IDisposable
    {
        private readonly DirectoryServer objServer = new DirectoryServer(Path.Combine(DirectoryAssert.DataFolder, "directory.txt"));
        /// <summary>
        /// DefaultWebProxy is global to the process, so Dispose restores the old proxy before
        /// stopping the server.
        /// </summary>
        private readonly IWebProxy objOldProxy = WebRequest.DefaultWebProxy;

        public WebDirectoryTests()
        {
            objServer.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + objServer.Port + "/");
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = objOldProxy;
            objServer.Dispose();
        }

        [Fact]
        public void TelSearchFindsExactCutAndMiss()
        {
            DirectoryAssert.FindsExactCutAndMiss(new ContactLookupWeb("KEY"), "tel.search.ch");
        }

        [Fact]
        public void KlicktelFindsExactCutAndMiss()
        {
            DirectoryAssert.FindsExactCutAndMiss(new ContactLookupKlicktel("KEY"), "klicktel.de");
        }
    }

    public class TwixTelTests
    {
        [Fact]
        public void TwixTelFindsExactCutAndMiss()
        {
            DirectoryAssert.FindsExactCutAndMiss(new ContactLookupTwixtel(DirectoryAssert.DataFolder), "TwixTel");
        }
    }

    /// <summary>
    /// The configured rules as lookups run them, through TwixTel's stand-in.
    /// </summary>
    public class ContactLookupRuleTests : IDisposable
    {
        private readonly Configuration config = new Configuration();

        public void Dispose()
        {
            using (RegistryKey objKey = Registry.CurrentUser.OpenSubKey(config.ContactLookupPatterns.RegistryBaseHKCU.Substring("HKEY_CURRENT_USER\\".Length), true))
            {
                objKey.DeleteValue("ContactLookupPatterns", false);
                objKey.DeleteValue("ContactLookupTwixTelPath", false);
            }
        }

        [Fact]
        public void MatchingRuleRewritesTheNumberAndCutsByItsOwnOrTheGlobalDigits()
        {
            config.ContactLookupTwixTelPath.Value = DirectoryAssert.DataFolder;
            // The rule format is source, pattern, then optionally digits and a replacement, with
            // quotes around parts that hold colons. Both rule tests use source 4 with only the
            // TwixTel path set. The +49 rule is for another source and never matches.
            config.ContactLookupPatterns.Value = new[] { "1:^\\+49", "4:\"^0(\\d+)$\":0:\"+41$1\"", "4:^\\+41" };

            // "044 123 45 67" fits ^0(\d+)$ only after its spaces are gone. The capture 441234567
            // with "+41$1" gives +41441234567.
            Address objRewritten = ContactLookup.Search(config, "044 123 45 67");
            Assert.True(objRewritten.IsFound);
            Assert.Equal("+41441234567", objRewritten.SearchString);

            // This number fits only the ^\+41 rule, which gives no digits, so the global digit
            // count allows the cut of 2.
            Address objCut = ContactLookup.Search(config, "+41441234599");
            Assert.True(objCut.IsFound);
            Assert.Equal(2, objCut.Quality);

            Assert.False(ContactLookup.Search(config, "+41229999999").IsFound);
        }

        [Fact]
        public void RuleWithATrailingSeparatorCutsByTheGlobalDigits()
        {
            config.ContactLookupTwixTelPath.Value = DirectoryAssert.DataFolder;
            // The empty digits field after the trailing colon falls back to the global digits,
            // just as a missing field does.
            config.ContactLookupPatterns.Value = new[] { "4:^\\+41:" };

            Address objCut = ContactLookup.Search(config, "+41441234599");
            Assert.True(objCut.IsFound);
            Assert.Equal(2, objCut.Quality);
        }
    }

    /// <summary>
    /// Debian's slapd with the directory of Data/directory.ldif, on a loopback port.
    /// </summary>
    public class LdapTests : IDisposable
    {
        private readonly string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly int intPort = DirectoryAssert.FreePort();
        private readonly Process objSlapd;

        public LdapTests()
        {
            Directory.CreateDirectory(Path.Combine(strFolder, "db"));
            string strConf = Path.Combine(strFolder, "slapd.conf");
            // The @DIR@ placeholder in the template is replaced by the temp folder, so the
            // database goes to the db folder made for this instance.
            File.WriteAllText(strConf, File.ReadAllText(Path.Combine(DirectoryAssert.DataFolder, "slapd.conf")).Replace("@DIR@", strFolder));

            // slapadd loads the LDIF into the database before slapd starts, and must exit with 0.
            using (Process objAdd = Process.Start("/usr/sbin/slapadd", "-f " + strConf + " -l " + Path.Combine(DirectoryAssert.DataFolder, "directory.ldif")))
            {
                objAdd.WaitForExit();
                Assert.Equal(0, objAdd.ExitCode);
            }
            // With -d 0 slapd stays in the foreground, so the Process handle is the server and
            // Kill stops it. -h makes it listen only on the chosen loopback port.
            objSlapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-d 0 -f " + strConf + " -h ldap://127.0.0.1:" + intPort + "/") { UseShellExecute = false });

            // Polls up to 100 times, 100 ms apart, and returns as soon as a TCP connection to the
            // port succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", intPort)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // slapd is stopped and awaited before the folder with its database is deleted.
            objSlapd.Kill();
            objSlapd.WaitForExit();
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void LdapFindsExactCutAndMiss()
        {
            // The search filter is the ContactLookupLDAPFilter value read through a fresh
            // Configuration.
            ContactLookupLDAP objLookup = new ContactLookupLDAP("127.0.0.1", intPort, "dc=example,dc=com", string.Empty, string.Empty, new Configuration().ContactLookupLDAPFilter.Value);

            DirectoryAssert.FindsExactCutAndMiss(objLookup, "LDAP");
        }
    }
}
