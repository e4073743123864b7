/*
 * Values are mostly strings, even numeric ones such as screen size and memory. Collections cover
 * network interfaces, disk drives and software entries, and the app version is given both as text
 * and as an integer.
 */
using System;
using System.Collections.Generic;

namespace DorlaRixBackend.Portable
{
    /// <summary>
    /// Interface for platform related information useful in creating network information requests
    /// </summary>
    public interface IPlatformInformation
    {
        string OSName { get; }
        string OSVersion { get; }
        string Model { get; }
        string Manufacturer { get; }
        string ScreenWidth { get; }
        string ScreenHeight { get; }
        string Processor { get; }
        string Memory { get; }
        string Video { get; }
        /// <summary>
        /// Enclosure is an integer code rather than a name.
        /// </summary>
        int Enclosure { get; }
        string UserName { get; }
        string Storage { get; }
        string ScreenName { get; }
        string OperatorName { get; }
        float BatteryLevel { get; }
        string TelephoneNumber { get; }
        string DeviceID { get; }
        IEnumerable<NetworkInterfaceDevice> NetworkInterfaces { get; }
        IEnumerable<DiskDrive> DiskDrives { get; }
        /// <summary>
        /// Each software entry is an unnamed pair of strings.
        /// </summary>
        IEnumerable<Tuple<string, string>> Software { get; }
        string AppDisplayVersion { get; }
        /// <summary>
        /// AppVersion is an integer, while AppDisplayVersion holds the readable form.
        /// </summary>
        int AppVersion { get; }
        string ICCID { get; }
    }
}
