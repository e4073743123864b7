namespace DorlaRixBackend.Portable
{
    /// <summary>
    /// One storage drive of this device; space values are longs so large drives do not overflow.
    /// </summary>
    public class DiskDrive
    {
        public DiskDrive() {}

        /// <summary>
        /// Gets or sets the drive name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the drive total space.
        /// </summary>
        public long TotalSpace { get; set; }

        /// <summary>
        /// Gets or sets the drive free space.
        /// </summary>
        public long FreeSpace { get; set; }
    }
}
