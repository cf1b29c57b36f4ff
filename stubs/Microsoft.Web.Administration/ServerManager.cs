// Stand-in for ServerManager of Microsoft.Web.Administration (IIS's configuration API), which NuGet
// does not serve. Only what EngineViewModel.CopyExistingConfiguration calls: it reads a real
// applicationHost.config whose path the appSettings key "ApplicationHostConfig" gives (relative to
// the program's folder), or the Windows one when the key is unset.
using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Opens the IIS server configuration.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        /// <summary>
        /// Loads applicationHost.config as it is on disk now.
        /// </summary>
        public Configuration GetApplicationHostConfiguration()
        {
            string lPath = ConfigurationManager.AppSettings["ApplicationHostConfig"]
                ?? Environment.ExpandEnvironmentVariables(@"%windir%\System32\inetsrv\config\applicationHost.config");
            return new Configuration(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lPath)));
        }

        /// <summary>
        /// Nothing is held open; the file is read whole by GetApplicationHostConfiguration.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
