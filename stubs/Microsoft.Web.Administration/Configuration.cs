// Stand-in for Configuration of Microsoft.Web.Administration (not served by NuGet): one loaded
// applicationHost.config, with only GetSection(path, location), which EngineViewModel calls.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// A loaded IIS configuration file.
    /// </summary>
    public sealed class Configuration
    {
        private readonly XDocument mDocument;

        internal Configuration(XDocument document)
        {
            this.mDocument = document;
        }

        /// <summary>
        /// The section at sectionPath (for example "system.webServer/security/access") as it applies
        /// to locationPath: a &lt;location path="…"&gt; for that path wins over the global section.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement lRoot = this.mDocument.Root;
            XElement lLocation = lRoot.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            return new ConfigurationSection(new[] { Find(lLocation, sectionPath), Find(lRoot, sectionPath) });
        }

        private static XElement Find(XElement parent, string sectionPath)
        {
            foreach (string lName in sectionPath.Split('/'))
            {
                parent = parent == null ? null : parent.Element(lName);
            }
            return parent;
        }
    }
}
