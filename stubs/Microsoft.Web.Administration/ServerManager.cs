// Stand-in for IIS's management API (Microsoft.Web.Administration), which no registry serves and
// which needs IIS. It works on an applicationHost.config file in IIS's own format, whose path the
// environment variable IIS_APPLICATIONHOST_CONFIG gives. Only the members that the installer calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class ServerManager : IDisposable
    {
        private readonly string path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG");
        private XDocument document;

        private XDocument Document => document ?? (document = XDocument.Load(path));

        public IEnumerable<Site> Sites =>
            Document.Root.Element("system.applicationHost").Element("sites").Elements("site").Select(e => new Site(e)).ToList();

        public Configuration GetApplicationHostConfiguration() => new Configuration(Document.Root);

        public void CommitChanges() => document?.Save(path);

        public void Dispose()
        {
        }
    }

    public class Site
    {
        private readonly XElement element;

        internal Site(XElement element)
        {
            this.element = element;
        }

        public string Name => (string)element.Attribute("name");

        public BindingCollection Bindings => new BindingCollection(element.Element("bindings") ?? Add(element, "bindings"));

        /// <summary>
        /// Only sets serverAutoStart in the file and always returns Started; the public Site.Start
        /// starts the site in IIS and reports its state.
        /// </summary>
        public ObjectState Start()
        {
            element.SetAttributeValue("serverAutoStart", "true");
            return ObjectState.Started;
        }

        /// <summary>
        /// Likewise only writes serverAutoStart as false, where the public Site.Stop stops the
        /// running site.
        /// </summary>
        public void Stop() => element.SetAttributeValue("serverAutoStart", "false");

        internal static XElement Add(XElement parent, string name)
        {
            XElement child = new XElement(name);
            parent.Add(child);
            return child;
        }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly XElement element;

        internal BindingCollection(XElement element)
        {
            this.element = element;
        }

        public Binding CreateElement() => new Binding(new XElement("binding"));

        public void Add(Binding binding) => element.Add(binding.Element);

        public void Remove(Binding binding) => binding.Element.Remove();

        public IEnumerator<Binding> GetEnumerator() => element.Elements("binding").Select(e => new Binding(e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Binding
    {
        internal readonly XElement Element;

        internal Binding(XElement element)
        {
            Element = element;
        }

        public string Protocol
        {
            get => (string)Element.Attribute("protocol");
            set => Element.SetAttributeValue("protocol", value);
        }

        /// <summary>"address:port:host", where the address "*" stands for any address.</summary>
        public string BindingInformation
        {
            get => (string)Element.Attribute("bindingInformation");
            set => Element.SetAttributeValue("bindingInformation", value);
        }

        /// <summary>Null where the binding information is not of the http form.</summary>
        public IPEndPoint EndPoint
        {
            get
            {
                string information = BindingInformation ?? string.Empty;
                int hostColon = information.LastIndexOf(':');
                int portColon = hostColon > 0 ? information.LastIndexOf(':', hostColon - 1) : -1;
                string address = portColon < 0 ? null : information.Substring(0, portColon).Trim('[', ']');
                IPAddress ip = address == "*" ? IPAddress.Any : null;
                if (portColon < 0 || !int.TryParse(information.Substring(portColon + 1, hostColon - portColon - 1), out int port)
                    || (ip == null && !IPAddress.TryParse(address, out ip)))
                {
                    return null;
                }
                return new IPEndPoint(ip, port);
            }
        }

        /// <summary>Kept in the file as hex; null when the binding has no certificate.</summary>
        public byte[] CertificateHash
        {
            get
            {
                string hex = (string)Element.Attribute("certificateHash");
                return string.IsNullOrEmpty(hex) ? null : Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            set => Element.SetAttributeValue("certificateHash", value == null ? null : BitConverter.ToString(value).Replace("-", string.Empty));
        }

        public string CertificateStoreName
        {
            get => (string)Element.Attribute("certificateStoreName");
            set => Element.SetAttributeValue("certificateStoreName", value);
        }
    }

    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>The section under &lt;location path="locationPath"&gt;, made where it is missing.</summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement element = root.Elements("location").FirstOrDefault(e => (string)e.Attribute("path") == locationPath);
            if (element == null)
            {
                element = Site.Add(root, "location");
                element.SetAttributeValue("path", locationPath);
            }
            foreach (string name in sectionPath.Split('/'))
            {
                element = element.Element(name) ?? Site.Add(element, name);
            }
            return new ConfigurationSection(element);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement element;

        internal ConfigurationSection(XElement element)
        {
            this.element = element;
        }

        public object this[string attributeName]
        {
            set => element.SetAttributeValue(attributeName, value);
        }
    }
}
