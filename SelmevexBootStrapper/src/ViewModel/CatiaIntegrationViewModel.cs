namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Defines data model between the CATIA Integration installer UI and the installation engine.
    /// It keeps no licence of its own and launches nothing at exit.
    /// </summary>
    public class CatiaIntegrationViewModel : ProductViewModel
    {
        public override string Name
        {
            get { return "Selmevex CATIA Integration"; }
        }

        public override bool IsCriticalPackage(string packageId)
        {
            return packageId.StartsWith("CatiaIntegration");
        }
    }
}
