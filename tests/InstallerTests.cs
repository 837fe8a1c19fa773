/*
 * Runs Ixdalin.Mvs.Installer.exe as a child process and checks its exit code, its console output
 * and the applicationHost.config it edits. Each test works on its own copy of that file, named
 * through IIS_APPLICATIONHOST_CONFIG for the ServerManager stub, and reads it back with LINQ to
 * XML to see serverAutoStart, bindings and sslFlags. The static constructor puts mvs.cer into the
 * machine's My store once, so /CERT can find it by subject name.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Xunit;

namespace SetupToolkit.Tests
{
    public class InstallerTests
    {
        private const string Installer = "Ixdalin.Mvs.Installer.exe";
        /// <summary>
        /// Thumbprint is upper-case hex, the same form the stub's BitConverter-based
        /// CertificateHash writes, so the two compare as strings.
        /// </summary>
        private static readonly X509Certificate2 Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mvs.cer"));
        private readonly string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        static InstallerTests()
        {
            // The certificate subject is CN=mvs.example.test, as `certmgr -add -c -m My mvs.cer` adds it.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
            store.Close();
        }

        public InstallerTests()
        {
            // A fresh GUID-named copy per test keeps one test's edits out of the next.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config"), config);
        }

        private (int Code, string Output) Run(string args) => Child.Run(Installer, args, "IIS_APPLICATIONHOST_CONFIG=" + config);

        private XElement Site(string name) =>
            XDocument.Load(config).Descendants("site").Single(site => (string)site.Attribute("name") == name);

        /// <summary>
        /// Null when the site has no binding of that protocol.
        /// </summary>
        private string Binding(string site, string protocol, string attribute) =>
            Site(site).Descendants("binding").Where(b => (string)b.Attribute("protocol") == protocol).Select(b => (string)b.Attribute(attribute)).SingleOrDefault();

        /// <summary>
        /// Reads sslFlags on the access element inside &lt;location path=...&gt; under
        /// &lt;configuration&gt;, where the stub's GetSection puts sections.
        /// </summary>
        private string SslFlags(string location) =>
            XDocument.Load(config).Elements("configuration").Elements("location").Where(l => (string)l.Attribute("path") == location)
                .Descendants("access").Select(a => (string)a.Attribute("sslFlags")).SingleOrDefault();

        [Fact]
        public void NoArgumentPrintsHelpAndAnUnknownSwitchStopsBeforeAnythingRuns()
        {
            var none = Child.Run(Installer, string.Empty);
            Assert.Equal(1, none.Code);
            Assert.StartsWith("Ixdalin MVS Installer", none.Output);
            Assert.Contains("/HTTPSONLY", none.Output);

            // /STOP comes first, yet Default Web Site stays started: all switches are checked
            // before any runs.
            var unknown = Run("/STOP /BOGUS");
            Assert.Equal(2, unknown.Code);
            Assert.Contains("/START site", unknown.Output);
            Assert.Equal("true", (string)Site("Default Web Site").Attribute("serverAutoStart"));
        }

        [Theory]
        [InlineData("/I", " install", true)]
        [InlineData("/U", " uninstall", false)]
        public void EachChildInstallerIsReportedOnTheConsoleAndInTheEventLog(string option, string verb, bool counted)
        {
            string events = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            // MONO_EVENTLOG_TYPE=local:folder makes Mono write the event log under that folder,
            // one file per entry as counted below.
            var result = Child.Run(Installer, option, "MONO_EVENTLOG_TYPE=local:" + events);

            Assert.Equal(0, result.Code);
            string[] lines = result.Output.Split('\n').Where(line => line.Contains(verb)).ToArray();
            Assert.Equal(19, lines.Length);
            Assert.Contains(lines, line => line.Contains("MVS Camera Input"));
            Assert.Contains(lines, line => line.Contains("Ixdalin.ExtDiagnostics"));
            // With /I the 19th line starts with the "[19/19]" counter; with /U it does not.
            Assert.Equal(counted, lines[18].StartsWith("[19/19] MVS Mobile Camera"));
            string[] entries = Directory.GetFiles(Path.Combine(events, "Application"), "*.log");
            Assert.Equal(19, entries.Length);
            Assert.All(entries, entry => Assert.Contains("Source: MVS", File.ReadAllText(entry)));
        }

        [Fact]
        public void CertificateIsBoundInEachBindingCase()
        {
            // With no https binding, one is made on *:443: with the certificate, /HTTPSONLY drops
            // http, and the site's access gets sslFlags Ssl.
            var created = Run("/SITE \"Default Web Site\" /CERT mvs.example.test /HTTPSONLY");
            Assert.Contains("No https binding found", created.Output);
            Assert.Equal("*:443:", Binding("Default Web Site", "https", "bindingInformation"));
            Assert.Equal(Certificate.Thumbprint, Binding("Default Web Site", "https", "certificateHash"));
            Assert.Null(Binding("Default Web Site", "http", "bindingInformation"));
            Assert.Equal("Ssl", SslFlags("Default Web Site"));

            // "mvs" finds site MVS whatever the case; its https binding lacks a certificate and
            // gets one, and without /HTTPSONLY the http binding stays.
            var filled = Run("/SITE mvs /CERT mvs.example.test /STORE my");
            Assert.Contains("has no certificate", filled.Output);
            Assert.Equal(Certificate.Thumbprint, Binding("MVS", "https", "certificateHash"));
            Assert.Equal("my", Binding("MVS", "https", "certificateStoreName"));
            Assert.Equal("*:8080:", Binding("MVS", "http", "bindingInformation"));
            Assert.Equal("Ssl", SslFlags("mvs"));

            // A certificate already there is kept with its store name; /HTTPSONLY still removes
            // http.
            var kept = Run("/SITE MVS /CERT mvs.example.test /HTTPSONLY");
            Assert.Contains("already has a certificate", kept.Output);
            Assert.Equal("my", Binding("MVS", "https", "certificateStoreName"));
            Assert.Null(Binding("MVS", "http", "bindingInformation"));
        }

        [Fact]
        public void BindingFailuresAreReportedAndLeaveTheSitesAlone()
        {
            string before = File.ReadAllText(config);

            Assert.Contains("Site 'Nope' not found", Run("/SITE Nope /CERT mvs.example.test").Output);
            Assert.Contains("'CN=unknown.test' not found", Run("/SITE MVS /CERT unknown.test").Output);
            string invalid = Run("/SITE MVS /CERT mvs.example.test /STORE Bogus").Output;
            Assert.Contains("'Bogus' is not a valid certificate store name", invalid);
            Assert.Contains("'CN=mvs.example.test' not found in the LocalMachine store 'Bogus'", invalid);

            // The file must be unchanged, byte for byte, after all three failures.
            Assert.Equal(before, File.ReadAllText(config));
        }

        [Fact]
        public void StopStopsTheSitesOnWebPortsAndStartStartsTheNamedOne()
        {
            var stop = Run("/STOP");
            Assert.Contains("Site 'MVS' stopped.", stop.Output);
            Assert.Equal("false", (string)Site("Default Web Site").Attribute("serverAutoStart"));
            Assert.Equal("false", (string)Site("MVS").Attribute("serverAutoStart"));
            // Only sites on web ports stop; Intranet stays started.
            Assert.Equal("true", (string)Site("Intranet").Attribute("serverAutoStart"));

            // Site names match without regard to case, and /START touches only the named site.
            Run("/START mvs");
            Assert.Equal("true", (string)Site("MVS").Attribute("serverAutoStart"));
            Assert.Equal("false", (string)Site("Default Web Site").Attribute("serverAutoStart"));
        }

        [Fact]
        public void WaitWaitsForEnter()
        {
            using (var process = Child.Start(Installer, "/WAIT"))
            {
                // Still running after two seconds shows it waits; one line on stdin then lets it
                // exit.
                Assert.False(process.WaitForExit(2000));
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(10000));
                Assert.Contains("Press Enter", process.StandardOutput.ReadToEnd());
            }
        }
    }
}
