using System;

namespace DorlaRixBackend.Portable
{
    /// <summary>
    ///     Defines a standard interface for all AlveNix alerts.
    /// </summary>
    public interface IAlert
    {
        /// <summary>
        ///     Gets a unique identifier for this alert.
        /// </summary>
        string Uid { get; }

        /// <summary>
        ///     Gets or sets whether or not this alert has been read.
        /// </summary>
        bool Read { get; set; }

        /// <summary>
        ///     Gets or sets whether or not this alert has been resolved.
        /// </summary>
        bool Resolved { get; set; }

        /// <summary>
        ///     Gets the unique identifier of this devices' owner.
        /// </summary>
        long DeviceId { get; }

        /// <summary>
        ///     Gets a description of the alert that was triggered.
        /// </summary>
        string MonitorDescription { get; }

        /// <summary>
        ///     Gets the date and time the alert was triggered.
        /// </summary>
        DateTime Triggered { get; }

        /// <summary>
        ///     Gets the description of the profile that contains the device.
        /// </summary>
        string ProfileName { get; }

        /// <summary>
        ///     Gets the name of the device.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        ///     Gets the description of the device.
        /// </summary>
        string DeviceDescription { get; }

        /// <summary>
        ///     Gets the name of the operating system of the device.
        /// </summary>
        string OperatingSystem { get; }

        /// <summary>
        ///     Gets the model of the device.
        /// </summary>
        string Model { get; }

        /// <summary>
        ///     Gets the last user logged in on the device.
        /// </summary>
        string LastUser { get; }

        /// <summary>
        ///     Gets whether or not the device has responded.
        /// </summary>
        bool Responded { get; }
    }
}
