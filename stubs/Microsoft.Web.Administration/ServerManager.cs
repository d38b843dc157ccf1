/*
 * Stand-in for IIS's configuration library (Microsoft.Web.Administration), which no registry here
 * serves and whose server does not run on these machines. It holds only the members that
 * MWAMethods calls. The server's configuration is an XML file in the shape of applicationHost.config:
 * its path is the environment variable MWA_APPLICATIONHOST_CONFIG, or applicationHost.config in the
 * working directory when that is unset. A new ServerManager reads the file (a missing file reads as
 * an empty configuration), edits stay in memory, and CommitChanges writes them back. OpenRemote
 * opens the same file, since the stand-in has no other machines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode { Integrated, Classic }

    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser }

    public class ServerManager
    {
        private readonly string _path;
        private readonly XDocument _document;

        public ServerManager()
        {
            _path = Environment.GetEnvironmentVariable("MWA_APPLICATIONHOST_CONFIG") ?? "applicationHost.config";
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
        }

        public static ServerManager OpenRemote(string serverName)
        {
            return new ServerManager();
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(ConfigurationElement.Descend(_document.Root, "system.applicationHost/sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(ConfigurationElement.Descend(_document.Root, "system.applicationHost/applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_document.Root);
        }

        public void CommitChanges()
        {
            _document.Save(_path);
        }
    }

    public class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        /// <summary>
        /// The section under &lt;location path="locationPath"&gt;, made when it is not there yet.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement location = _root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", locationPath));
                _root.Add(location);
            }
            return new ConfigurationSection(ConfigurationElement.Descend(location, sectionPath));
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement Element;

        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        public object this[string attributeName]
        {
            set { SetAttributeValue(attributeName, value); }
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value is bool ? value.ToString().ToLower()
                : value is byte[] ? BitConverter.ToString((byte[])value).Replace("-", "") : value);
        }

        public ConfigurationElement GetChildElement(string elementName)
        {
            return new ConfigurationElement(Descend(Element, elementName));
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }

        /// <summary>
        /// Follows the '/'-separated path of child elements, making each one that is missing.
        /// </summary>
        internal static XElement Descend(XElement element, string path)
        {
            foreach (string name in path.Split('/'))
            {
                XElement child = element.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    element.Add(child);
                }
                element = child;
            }
            return element;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element) { }
    }

    public class ConfigurationElementCollection
    {
        private readonly XElement _parent;

        internal ConfigurationElementCollection(XElement parent)
        {
            _parent = parent;
        }

        public ConfigurationElement CreateElement()
        {
            return new ConfigurationElement(new XElement("add"));
        }

        public void Add(ConfigurationElement element)
        {
            _parent.Add(element.Element);
        }
    }

    /// <summary>
    /// The elements of one kind under a parent element, each wrapped as T and found by one
    /// attribute; the indexer returns null for an unknown key.
    /// </summary>
    public abstract class ElementCollection<T> : IEnumerable<T> where T : ConfigurationElement
    {
        internal readonly XElement Parent;
        private readonly string _elementName;
        private readonly string _keyName;
        private readonly Func<XElement, T> _wrap;

        internal ElementCollection(XElement parent, string elementName, string keyName, Func<XElement, T> wrap)
        {
            Parent = parent;
            _elementName = elementName;
            _keyName = keyName;
            _wrap = wrap;
        }

        public T this[string key]
        {
            get { return this.FirstOrDefault(e => (string)e.Element.Attribute(_keyName) == key); }
        }

        /// <summary>
        /// Removes the element with the location-scoped sections of its path and the paths below it.
        /// </summary>
        public void Remove(T element)
        {
            string location = LocationPath(element);
            if (location != null)
                element.Element.Document.Root.Elements("location").Where(l => ((string)l.Attribute("path") + "/").StartsWith(location + "/")).Remove();
            element.Element.Remove();
        }

        internal virtual string LocationPath(T element)
        {
            return null;
        }

        internal T Add(XElement element)
        {
            Parent.Add(element);
            return _wrap(element);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Parent.Elements(_elementName).Select(_wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site", "name", e => new Site(e)) { }

        internal override string LocationPath(Site site)
        {
            return site.Name;
        }

        public Site Add(string name, string physicalPath, int port)
        {
            return Add(name, "http", "*:" + port + ":", physicalPath);
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            Site site = Add(new XElement("site", new XAttribute("name", name)));
            site.Applications.Add("/", physicalPath);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            return site;
        }

        public Site Add(string name, string bindingInformation, string physicalPath, byte[] certificateHash)
        {
            Site site = Add(name, "https", bindingInformation, physicalPath);
            site.Bindings.First().SetAttributeValue("certificateHash", certificateHash);
            return site;
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element) { }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        public bool ServerAutoStart
        {
            set { SetAttributeValue("serverAutoStart", value); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Descend(Element, "bindings")); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }
    }

    public class BindingCollection : ElementCollection<Binding>
    {
        internal BindingCollection(XElement bindings) : base(bindings, "binding", "bindingInformation", e => new Binding(e)) { }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            return Add(new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation)));
        }

        public Binding CreateElement()
        {
            return new Binding(new XElement("binding"));
        }

        public Binding Add(Binding binding)
        {
            return Add(binding.Element);
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element) { }
    }

    public class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", "path", e => new Application(e)) { }

        internal override string LocationPath(Application application)
        {
            return (string)Parent.Attribute("name") + (string)application.Element.Attribute("path");
        }

        public Application Add(string path, string physicalPath)
        {
            return Add(new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element) { }

        public string ApplicationPoolName
        {
            set { SetAttributeValue("applicationPool", value); }
        }
    }

    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add", "name", e => new ApplicationPool(e)) { }

        public ApplicationPool Add(string name)
        {
            return Add(new XElement("add", new XAttribute("name", name)));
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element) { }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        public string ManagedRuntimeVersion
        {
            set { SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            set { SetAttributeValue("managedPipelineMode", value); }
        }

        public bool AutoStart
        {
            set { SetAttributeValue("autoStart", value); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Descend(Element, "processModel")); }
        }
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element) { }

        public ProcessModelIdentityType IdentityType
        {
            set { SetAttributeValue("identityType", value); }
        }

        public string UserName
        {
            set { SetAttributeValue("userName", value); }
        }

        public string Password
        {
            set { SetAttributeValue("password", value); }
        }
    }
}
