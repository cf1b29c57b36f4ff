// Stand-in part of the Burn engine (see Burn.cs): the command that starts a bundle's BA as Burn's managed
// host does. It reads BootstrapperCore.config in the BA's folder, loads the assembly that its host element
// names, gives the BA this engine and the Command, and calls OnStartup, which runs the BA's Run() on an STA
// thread of its own. It ends with the exit code the BA quits with.
//   BurnEngine.exe <BA folder> <bundle name> <bundle version> <install|uninstall|modify|repair|layout> [passive]
//                  [<package id>=<Absent|Cached|Present>...] [-- <the bundle's own arguments>...]
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnEngine
{
    /// <summary>
    /// The host's start.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the BA in the given folder for the bundle and chain the other arguments give.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("BurnEngine.exe <BA folder> <bundle name> <bundle version> <install|uninstall|modify|repair|layout> [passive] [<package id>=<state>...] [-- <bundle arguments>...]");
                return 1;
            }
            bool lPassive = args.Length > 4 && args[4] == "passive";
            int lNext = lPassive ? 5 : 4;
            List<BurnPackage> lPackages = new List<BurnPackage>();
            for (; lNext < args.Length && args[lNext] != "--"; lNext++)
            {
                string[] lPackage = args[lNext].Split('=');
                lPackages.Add(new BurnPackage(lPackage[0], (PackageState)Enum.Parse(typeof(PackageState), lPackage[1], true)));
            }
            // Burn hands the BA its own command line as one string; an argument with spaces is quoted.
            string lCommandLine = lNext + 1 < args.Length ? string.Join(" ", args.Skip(lNext + 1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)) : null;
            Burn lBurn = new Burn(args[1], new Version(args[2]), (LaunchAction)Enum.Parse(typeof(LaunchAction), args[3], true),
                lPassive ? Display.Passive : Display.Full, ResumeType.None, lCommandLine) { LogWriter = Console.Out };
            lBurn.Packages.AddRange(lPackages);
            string lFolder = Path.GetFullPath(args[0]);
            ExeConfigurationFileMap lConfigFile = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(lFolder, "BootstrapperCore.config") };
            HostSection lHost = (HostSection)ConfigurationManager.OpenMappedExeConfiguration(lConfigFile, ConfigurationUserLevel.None).GetSection("wix.bootstrapper/host");
            IBootstrapperApplication lBA = lBurn.Load(Assembly.LoadFrom(Path.Combine(lFolder, lHost.AssemblyName + ".dll")));
            lBA.OnStartup();
            return lBurn.WaitForQuit();
        }
    }
}
