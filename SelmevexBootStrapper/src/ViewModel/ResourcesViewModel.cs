using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using Selmevex.BootStrapper.Common;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Created to work around limitations between data-binding and resources that we need within xaml DataTemplates.
    /// </summary>
    public class ResourcesViewModel
    {
        /// <summary>
        /// Primary License Document for the bootstrapper.
        /// </summary>
        public FlowDocument LicenseDoc
        {
            get
            {
                // https://stackoverflow.com/a/29154152
                const string resourceFileName = "Selmevex.BootStrapper.Resources.CoreLicenseAgreement.rtf";
                // The name must match the embedded resource's manifest name (default namespace
                // plus folder path) or no stream is returned.
                var licenseStream = typeof(ResourcesViewModel).Assembly.GetManifestResourceStream(resourceFileName);
                // A new document is built on every get, so each binding gets its own instance.
                var doc = new FlowDocument();
                var range = new TextRange(doc.ContentStart, doc.ContentEnd);
                // Loading into a range spanning the empty document replaces its whole content with
                // the RTF.
                using (licenseStream)
                {
                    range.Load(licenseStream, DataFormats.Rtf);
                }
                return doc;
            }
        }

        public ResourcesViewModel()
        {
            this.DesignHeight = 300;
            this.DesignWidth = 300;
        }

        public double DesignHeight { get; set; }
        public double DesignWidth { get; set; }
    }
}
