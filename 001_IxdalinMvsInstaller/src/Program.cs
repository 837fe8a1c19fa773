/*
 * Runs optional setup steps on the local machine from command-line switches: it runs or reverses
 * the child installers of MVSInstaller, binds a certificate to an IIS site, stops sites on web
 * ports and starts one named site. Main first parses every switch into local flags and only then
 * acts, always in the same order: install or uninstall, certificate setup, stop, start. Install
 * and Uninstall report each child installer to the console and to the Application event log under
 * the source "MVS". SetupCertificate uses FindCertificate to turn a subject name into a
 * certificate hash from the LocalMachine store. Each IIS step catches and prints its own
 * exceptions, so once the arguments parse the run goes on and returns 0.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.Mvs.Installer
{
    internal class Program
    {
        /// <summary>
        /// Switches are matched case-insensitively through ToUpperInvariant. It returns 1 when no
        /// arguments are given and 2 at the first unknown switch, after printing help. Because
        /// parsing finishes before any step runs, a bad switch anywhere means no step runs at all.
        /// </summary>
        private static int Main(string[] args)
        {
            Console.WriteLine(Properties.Resources.Title);
            if (args.Length == 0)
            {
                Console.WriteLine(Properties.Resources.InstallerHelp);
                return 1;
            }

            // Null means neither /I nor /U was given. If both appear, the last one wins.
            bool? installOrUninstall = null;
            bool startSite = false;
            bool stopSite = false;
            string certificateName = null;
            // The default "MY" is later parsed case-insensitively into StoreName, so it maps to
            // StoreName.My.
            string storeName = "MY";
            string siteName = null;
            string prodSite = null;
            bool waitForKey = false;
            bool httpsOnly = false;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToUpperInvariant() == "/I")
                {
                    installOrUninstall = true;
                }
                else if (args[i].ToUpperInvariant() == "/U")
                {
                    installOrUninstall = false;
                }
                else if (args[i].ToUpperInvariant() == "/HTTPSONLY")
                {
                    httpsOnly = true;
                }
                else if (args[i].ToUpperInvariant() == "/STOP")
                {
                    stopSite = true;
                }
                else if (args[i].ToUpperInvariant() == "/START")
                {
                    startSite = true;
                    // The site name after /START is optional. If /START is the last argument,
                    // prodSite stays null, no site name equals null, and StartSites starts
                    // nothing.
                    if (i + 1 < args.Length)
                    {
                        // The pre-increment consumes the value so the loop does not read it as a
                        // switch. The next argument is taken even if it looks like a switch:
                        // "/START /WAIT" makes "/WAIT" the site name.
                        prodSite = args[++i];
                    }
                }
                else if (args[i].ToUpperInvariant() == "/CERT")
                {
                    // A /CERT with nothing after it is ignored and leaves the earlier value.
                    // /STORE and /SITE below behave the same way.
                    if (i + 1 < args.Length)
                    {
                        certificateName = args[++i];
                    }
                }
                else if (args[i].ToUpperInvariant() == "/STORE")
                {
                    if (i + 1 < args.Length)
                    {
                        storeName = args[++i];
                    }
                }
                else if (args[i].ToUpperInvariant() == "/SITE")
                {
                    if (i + 1 < args.Length)
                    {
                        siteName = args[++i];
                    }
                }
                else if (args[i].ToUpperInvariant() == "/WAIT")
                {
                    waitForKey = true;
                }
                else
                {
                    Console.WriteLine(Properties.Resources.InstallerHelp);
                    return 2;
                }
            }

            if (installOrUninstall != null)
            {
                if (installOrUninstall.Value)
                {
                    Install();
                }
                else
                {
                    Uninstall();
                }
            }

            // storeName already has a default, so /SITE and /CERT together are enough to trigger
            // the certificate step.
            if (!string.IsNullOrEmpty(siteName) && !string.IsNullOrEmpty(certificateName) && !string.IsNullOrEmpty(storeName))
            {
                SetupCertificate(siteName, certificateName, storeName, httpsOnly);
            }

            // Stopping runs before starting, so "/STOP /START name" stops every site on port 80 or
            // 443 and then starts only the named one.
            if (stopSite)
            {
                StopSites();
            }

            if (startSite)
            {
                StartSites(prodSite);
            }

            Console.WriteLine(Properties.Resources.Finished);

            if (waitForKey)
            {
                Console.WriteLine(Properties.Resources.PressEnter);
                Console.ReadLine();
            }

            return 0;
        }

        /// <summary>
        /// Runs Install on each child of MVSInstaller in collection order. Each child is reported
        /// with its elapsed seconds, and one child failing does not stop the others.
        /// </summary>
        private static void Install()
        {
            // The source is registered before the EventLog below is opened, so that WriteEntry has
            // a registered source to write under.
            if (!EventLog.SourceExists("MVS"))
            {
                EventLog.CreateEventSource("MVS", "Application");
            }

            EventLog eventLog = new EventLog("Application", ".", "MVS");

            MVSInstaller mvsInstaller = new MVSInstaller();

            // The parent gets a context here, but every child below is given its own context and
            // its own log file named after it.
            mvsInstaller.Context = new InstallContext(@"MVSCustomInstallion.log", new string[] { "/i" });

            int total = mvsInstaller.Installers.Count;
            int counter = 1;

            Stopwatch watch = new Stopwatch();

            foreach (System.Configuration.Install.Installer installer in mvsInstaller.Installers)
            {
                // The counter starts at 1, so the third of five installers prints 3 and 5.
                Console.Write(string.Format(Properties.Resources.Progress, counter++, total));
                // ToString is the fallback name. Performance counter installers are named by their
                // category and event log installers by their log. The name appears in the log file
                // name and in every message.
                string name = installer.ToString();
                PerformanceCounterInstaller perfCounter = installer as PerformanceCounterInstaller;
                if (perfCounter != null)
                {
                    name = perfCounter.CategoryName;
                }
                EventLogInstaller eventLogInstaller = installer as EventLogInstaller;
                if (eventLogInstaller != null)
                {
                    name = eventLogInstaller.Log;
                }

                // One stopwatch is shared by all children. The Reset after each child zeroes it,
                // so every elapsed time covers only that child.
                watch.Start();
                try
                {
                    // Each child gets a fresh, empty state table. Nothing saved during install is
                    // kept for a later rollback or uninstall.
                    Hashtable state = new Hashtable();
                    installer.Context = new InstallContext(string.Format(@"MVSInstall {0}.log", name), new string[] { "/i" });
                    installer.Install(state);
                    watch.Stop();
                    string msgOk = string.Format(Properties.Resources.InstallSucceeded, name, watch.Elapsed.TotalSeconds);
                    Console.WriteLine(msgOk);
                    eventLog.WriteEntry(msgOk, EventLogEntryType.Information);
                }
                catch (Exception e)
                {
                    // The failure is logged as an Error entry and the loop goes on. Rollback is
                    // not called, so children that already succeeded stay installed.
                    watch.Stop();
                    string msgNok = string.Format(Properties.Resources.InstallFailed, name, watch.Elapsed.TotalSeconds, e.Message);
                    Console.WriteLine(msgNok);
                    eventLog.WriteEntry(msgNok, EventLogEntryType.Error);
                }
                watch.Reset();
            }

            eventLog.Close();
        }

        /// <summary>
        /// Mirrors Install with "/u" and without the progress line. Children are uninstalled in the
        /// same order they are installed, not reversed.
        /// </summary>
        private static void Uninstall()
        {
            if (!EventLog.SourceExists("MVS"))
            {
                EventLog.CreateEventSource("MVS", "Application");
            }

            EventLog eventLog = new EventLog("Application", ".", "MVS");

            MVSInstaller mvsInstaller = new MVSInstaller();

            mvsInstaller.Context = new InstallContext(@"MVSCustomInstallion.log", new string[] { "/u" });

            Stopwatch watch = new Stopwatch();

            foreach (System.Configuration.Install.Installer installer in mvsInstaller.Installers)
            {
                string name = installer.ToString();
                PerformanceCounterInstaller perfCounter = installer as PerformanceCounterInstaller;
                if (perfCounter != null)
                {
                    name = perfCounter.CategoryName;
                }
                EventLogInstaller eventLogInstaller = installer as EventLogInstaller;
                if (eventLogInstaller != null)
                {
                    name = eventLogInstaller.Log;
                }

                watch.Start();
                try
                {
                    Hashtable state = new Hashtable();
                    installer.Context = new InstallContext(string.Format(@"MVSInstall {0}.log", name), new string[] { "/u" });
                    installer.Uninstall(state);
                    watch.Stop();
                    string msgOk = string.Format(Properties.Resources.UninstallSucceeded, name, watch.Elapsed.TotalSeconds);
                    Console.WriteLine(msgOk);
                    eventLog.WriteEntry(msgOk, EventLogEntryType.Information);
                }
                catch (Exception e)
                {
                    watch.Stop();
                    string msgNok = string.Format(Properties.Resources.UninstallFailed, name, watch.Elapsed.TotalSeconds, e.Message);
                    Console.WriteLine(msgNok);
                    eventLog.WriteEntry(msgNok, EventLogEntryType.Error);
                }
                watch.Reset();
            }

            eventLog.Close();
        }

        /// <summary>
        /// Stops every site that has at least one binding on port 80 or 443, whatever its protocol.
        /// The break after the first matching binding stops each site at most once, even when Stop
        /// throws. The returned 0 is never read.
        /// </summary>
        private static int StopSites()
        {
            using (ServerManager manager = new ServerManager())
            {
                try
                {
                    foreach (Site site in manager.Sites)
                    {
                        if (site.Bindings != null)
                        {
                            foreach (var binding in site.Bindings)
                            {
                                // Bindings without an endpoint are skipped, since there is no port
                                // to check.
                                if (binding.EndPoint != null)
                                {
                                    if (binding.EndPoint.Port == 80 || binding.EndPoint.Port == 443)
                                    {
                                        try
                                        {
                                            site.Stop();
                                            Console.WriteLine(string.Format(Properties.Resources.SiteStopped, site.Name));
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format(Properties.Resources.SiteStoppedFailed, site.Name, ex.Message));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stop acts on the running site directly. CommitChanges writes any pending
                    // configuration edits, and an error there is printed by the outer catch.
                    manager.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts every site whose name equals siteName case-insensitively and prints the state
        /// Start returns. A failure on one site is printed and the loop continues.
        /// </summary>
        private static int StartSites(string siteName)
        {
            using (ServerManager manager = new ServerManager())
            {
                try
                {
                    foreach (Site site in manager.Sites)
                    {
                        if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                ObjectState state = site.Start();
                                Console.WriteLine(string.Format(Properties.Resources.SiteStarted, site.Name, state));
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(string.Format(Properties.Resources.SiteStartFailed, site.Name, ex.Message));
                            }
                        }
                    }
                    manager.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the site and its first https and first http bindings, then takes one of three
        /// paths. With no https binding, it adds one on port 443 with the certificate. With an
        /// https binding that has no hash, it gives that binding the certificate. With an https
        /// binding that already has a hash, it keeps it. In every path, httpsOnly removes the first
        /// http binding. Afterwards it sets the site's sslFlags to "Ssl".
        /// </summary>
        private static int SetupCertificate(string siteName, string certificateName, string storeName, bool httpsOnly)
        {
            using (ServerManager manager = new ServerManager())
            {
                try
                {
                    Site bdgSite = null;
                    foreach (Site site in manager.Sites)
                    {
                        if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                        {
                            bdgSite = site;
                            break;
                        }
                    }

                    if (bdgSite == null)
                    {
                        Console.WriteLine(string.Format(Properties.Resources.SiteNotFound, siteName, certificateName, storeName));
                        return 0;
                    }

                    Binding httpBinding = null;
                    Binding httpsBinding = null;

                    // Only the first binding of each protocol is kept. Any further http or https
                    // bindings are never changed or removed.
                    foreach (Binding binding in bdgSite.Bindings)
                    {
                        if (binding.Protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
                        {
                            if (httpsBinding == null)
                            {
                                httpsBinding = binding;
                            }
                        }
                        else if (binding.Protocol.Equals("http", StringComparison.OrdinalIgnoreCase))
                        {
                            if (httpBinding == null)
                            {
                                httpBinding = binding;
                            }
                        }
                    }

                    // A null result means an invalid store name or no matching subject. The return
                    // inside the try leaves the whole method, so the sslFlags step below is
                    // skipped too, just as it is when the site is missing.
                    byte[] certId = FindCertificate(certificateName, storeName);
                    if (certId == null)
                    {
                        Console.WriteLine(string.Format(Properties.Resources.CertificateNotFound, certificateName, storeName));
                        return 0;
                    }

                    if (httpsBinding == null)
                    {
                        Console.WriteLine(Properties.Resources.NoHttpsBindingFound);
                        httpsBinding = bdgSite.Bindings.CreateElement();
                        httpsBinding.Protocol = "https";
                        httpsBinding.CertificateHash = certId;
                        httpsBinding.CertificateStoreName = storeName;
                        // "*:443:" listens on all addresses, port 443, with no host name.
                        httpsBinding.BindingInformation = "*:443:";
                        bdgSite.Bindings.Add(httpsBinding);
                        if (httpBinding != null && httpsOnly)
                        {
                            bdgSite.Bindings.Remove(httpBinding);
                        }
                        manager.CommitChanges();
                    }
                    else if (httpsBinding.CertificateHash == null)
                    {
                        // Only the hash and store are filled in. The binding's address and port
                        // stay as they were.
                        Console.WriteLine(Properties.Resources.BindingWithoutCertificate);
                        httpsBinding.CertificateHash = certId;
                        httpsBinding.CertificateStoreName = storeName;
                        if (httpBinding != null && httpsOnly)
                        {
                            bdgSite.Bindings.Remove(httpBinding);
                        }
                        manager.CommitChanges();
                    }
                    else
                    {
                        // The existing hash is kept even if it differs from the requested
                        // certificate. Only the http binding removal can still happen here.
                        Console.WriteLine(Properties.Resources.BindingWithCertificate);
                        if (httpBinding != null && httpsOnly)
                        {
                            bdgSite.Bindings.Remove(httpBinding);
                            manager.CommitChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                // This runs even if the binding step above threw, because that exception was
                // caught and printed. Setting sslFlags to "Ssl" makes the site require SSL.
                try
                {
                    Console.WriteLine(Properties.Resources.SetupSsl);

                    var config = manager.GetApplicationHostConfiguration();
                    // The location path is siteName exactly as typed on the command line, not the
                    // matched site's stored name.
                    var section = config.GetSection("system.webServer/security/access", siteName);
                    section["sslFlags"] = @"Ssl";
                    manager.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the hash from GetCertHash of the first LocalMachine certificate whose subject
        /// name contains "CN=" plus the given name, or null when none matches. The match is a
        /// substring test, so a request for "web" also matches "CN=webserver".
        /// </summary>
        private static byte[] FindCertificate(string certificateName, string storeName)
        {
            // The initial value is always overwritten by TryParse, which ignores case, so "my" and
            // "MY" both give StoreName.My.
            StoreName store = StoreName.Root;
            if (!Enum.TryParse<StoreName>(storeName, true, out store))
            {
                Console.WriteLine(string.Format(Properties.Resources.InvalidStore, storeName));
                return null;
            }

            X509Certificate2 foundCertificate = null;
            X509Store x509store = new X509Store(store, StoreLocation.LocalMachine);
            x509store.Open(OpenFlags.ReadOnly);
            // The "CN=" prefix limits the match to the common-name part of the distinguished name,
            // at the point where that name starts.
            certificateName = string.Format("CN={0}", certificateName);
            X509Certificate2Enumerator enumerator = x509store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 current = enumerator.Current;
                if (current.SubjectName.Name.Contains(certificateName))
                {
                    foundCertificate = current;
                    break;
                }
            }
            // The store is closed before the hash is taken. This works because the certificate
            // object was already copied out of the enumerator.
            x509store.Close();

            if (foundCertificate != null)
            {
                return foundCertificate.GetCertHash();
            }

            return null;
        }
    }
}
