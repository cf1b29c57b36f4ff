/*
 * A single XAML converter that turns a parameter name into display text, a visibility or a flag
 * taken from the machine licence singleton, and ignores the bound value. Convert switches on the
 * parameter's string form and reads MachineLicenseInfo.Instance and its product factory on every
 * call; an unknown or missing parameter gives null. The static helpers hold the shared rules.
 * DoesAppHasValidLicense treats licence server mode as licensed when a licence file exists, and
 * other modes as licensed when every critical bit is set. GetAddonList maps feature bits to add-in
 * names, and GetTrialDisplayString yields text only in trial mode. ProvideValue lets XAML use the
 * class as a markup extension that always returns one shared instance, and conversion back is
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Selmevex.Core.License
{
    public class MachineInfoConverter : MarkupExtension, IValueConverter
    {

        /// <summary>
        /// Created lazily by ProvideValue. The converter keeps no state of its own, so one instance
        /// serves every binding.
        /// </summary>
        private static MachineInfoConverter mSingleInstance;

        static List<string> GetAddonList(int bit)
        {
            var lAddons = new List<string>();

            // Only the 0x80 bit is tested, so a Bit of 0x81 gives a one-item list and 0x01 gives
            // an empty one.
            if ((bit & 0x80) > 0)
            {
                lAddons.Add(LicenseMsg.MBEWorksAddinName);
            }
            
            return lAddons;
        }

        public static bool DoesAppHasValidLicense()
        {
            ProductFactory lFactory = MachineLicenseInfo.Instance.ProductFactory;
            if (lFactory.ApplicationMode == Selmevex.Core.License.ApplicationMode.RlmLicenseServer)
            {
                return lFactory.DoesLicenseFileExist;
            }
            // Every critical bit must be present: with CriticalBits 0x06, a Bit of 0x07 passes but
            // 0x04 fails.
            return (MachineLicenseInfo.Instance.Bit & lFactory.CriticalBits) == lFactory.CriticalBits;
            
        }
        static string GetTrialDisplayString(MachineLicenseInfo mInfo)
        {
            if (mInfo.TrialMode)
            {
                // For example, 12 remaining days gives "[Trial Mode 12 days remaining]".
                return string.Format("[Trial Mode {0} days remaining]", mInfo.RemainingDays);
            }
            // string.Format renders this null as empty, so outside trial mode the window title
            // ends in a space after the version.
            return null;
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var lMachineInfo = MachineLicenseInfo.Instance;
            var lProductFactory = lMachineInfo.ProductFactory;
            // A missing parameter becomes an empty string, which matches no case and falls through
            // to null.
            string s = (parameter != null) ? parameter.ToString() : "";
            switch (s)
            {
                case "ComputerId":
                    return ComputerIdEncoder.Encode(lMachineInfo.MachineHash, lMachineInfo.MacAddress, lMachineInfo.Dongle, lMachineInfo.VMType);
                    
                case "ComputerIdPrompt":
                    return (lMachineInfo.HasDetectedDongle) ? "Your dongle id:" : "Your computer id:";
                case "WindowTitle":
                    return string.Format("{0} {1} {2}", lProductFactory.ProductEditionName, lMachineInfo.Version, GetTrialDisplayString(lMachineInfo));
                case "FLSConnectivityVisibility":
                    {
                        return lProductFactory.CanConnectToFloatingLicenseServer ? Visibility.Visible : Visibility.Collapsed;

                    }
                case "DongleMessageVisibility":
                    {
                        return lMachineInfo.HasDetectedDongle ? Visibility.Visible : Visibility.Collapsed;
                    }
                
                case "ActivationCodeFormType":
                    return lProductFactory.ActivationCodeFormType;
                case "FlsConnection":
                    // The message appears only when the product can use a floating server and a
                    // host is configured; otherwise null leaves it blank.
                    return (lMachineInfo.ProductFactory.CanConnectToFloatingLicenseServer && !string.IsNullOrEmpty(lMachineInfo.FloatingLicenseHost)) ? string.Format(LicenseMsg.FlsConnectionMsgOnAboutPage, lMachineInfo.FloatingLicenseHost, lMachineInfo.FloatingLicensePort) : null;
                case "AddonsVisibility":

                    // Builds the same list AddonsList returns and counts it, so the visibility and
                    // the list always agree.
                    return ((GetAddonList(lMachineInfo.Bit).Count > 0) ? Visibility.Visible : Visibility.Collapsed);
                case "AddonsList":
                    return GetAddonList(lMachineInfo.Bit);
                case "FLSManagementVisibility":
                    {
                       // In licence server mode DoesAppHasValidLicense checks only for the licence
                       // file, so this is visible exactly in that mode with a licence file
                       // present.
                       if ((lProductFactory.ApplicationMode == Selmevex.Core.License.ApplicationMode.RlmLicenseServer) && DoesAppHasValidLicense())
                       {
                           return Visibility.Visible;
                       }
                       return Visibility.Collapsed;                    
                    }

                // The checks run in order and the first match decides. Trial mode, a missing
                // licence file or a configured floating connection block deactivation. Past those,
                // licence server mode allows it, and other modes need every critical bit.
                case "CanLicenseBeDeactivated":
                    {
                        if (lMachineInfo.TrialMode)
                        {
                            return false;
                        }
                        if (!lProductFactory.DoesLicenseFileExist)
                        {
                            return false;
                        }
                        if (lProductFactory.CanConnectToFloatingLicenseServer && !string.IsNullOrEmpty(lMachineInfo.FloatingLicenseHost))
                        {
                            return false;
                        }
                        if (lProductFactory.ApplicationMode == Selmevex.Core.License.ApplicationMode.RlmLicenseServer)
                        {
                            return true;
                        }
                        else
                        {
                            return (lMachineInfo.Bit & lProductFactory.CriticalBits) == lProductFactory.CriticalBits;
                        }
                    }
                case "AppEdition":
                    return string.Format("{0} {1}", lProductFactory.ProductEditionName, lMachineInfo.Version);
                case "ChangeLicenseMessage":
                    if (DoesAppHasValidLicense())
                    {
                        return string.Format(LicenseMsg.ChangeLicenseForProduct, lProductFactory.ProductEditionName);
                    }
                    else
                    {
                        return string.Format(LicenseMsg.NoValidLicenseWhatYouWantQuestion, lProductFactory.ProductEditionName);
                    }
                case "TrialInfo":
                    return GetTrialDisplayString(lMachineInfo);
                case "CopyRight":
                    {
                        var appCopyrightAttributes =
                            lMachineInfo.GetType().Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                        if (appCopyrightAttributes.Length > 0)
                        {
                            var appCopyright = (System.Reflection.AssemblyCopyrightAttribute)appCopyrightAttributes[0];
                            return appCopyright.Copyright;
                        }
                        return null;                   
                    }
            }
            return null;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Display-only, so bindings that use this converter must be one-way.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return mSingleInstance ?? (mSingleInstance = new MachineInfoConverter());
        }
    }
}
