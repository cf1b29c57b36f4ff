// Stand-in for ConfigurationSection of Microsoft.Web.Administration (not served by NuGet): only the
// attribute indexer for sslFlags, which EngineViewModel reads, giving the number IIS means by the
// flag names in the file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// One configuration section as it applies to a location.
    /// </summary>
    public sealed class ConfigurationSection
    {
        private static readonly Dictionary<string, int> mSslFlags = new Dictionary<string, int>
        {
            { "None", 0 }, { "Ssl", 8 }, { "SslNegotiateCert", 32 }, { "SslRequireCert", 64 }, { "Ssl128", 256 }
        };

        private readonly XElement[] mElements;

        internal ConfigurationSection(XElement[] elements)
        {
            this.mElements = elements;
        }

        /// <summary>
        /// The flags attribute's value as an int, from the first element (location first) that sets
        /// it; "Ssl,SslNegotiateCert" gives 40. Unset, it is the schema default None (0).
        /// </summary>
        public object this[string attributeName]
        {
            get
            {
                string lValue = this.mElements.Where(e => e != null).Select(e => (string)e.Attribute(attributeName)).FirstOrDefault(v => v != null) ?? "None";
                return lValue.Split(',').Sum(f => mSslFlags[f.Trim()]);
            }
        }
    }
}
