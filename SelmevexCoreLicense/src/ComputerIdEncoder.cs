namespace Selmevex.Core.License
{
    /// <summary>
    /// Makes the id a user quotes to get a licence file.
    /// </summary>
    public static class ComputerIdEncoder
    {
        /// <summary>
        /// The dongle id when a dongle is found, else the computer id: machine hash, MAC address and
        /// VM type joined by dashes.
        /// </summary>
        public static string Encode(string machineHash, string macAddress, string dongle, string vmType)
        {
            if (!string.IsNullOrEmpty(dongle))
            {
                return dongle;
            }
            return string.Join("-", machineHash, macAddress, vmType);
        }
    }
}
