/*
 * Derives a hardware-based device identifier as an uppercase hex MD5 hash of disk identity
 * strings. On Windows it walks WMI associations from the root of the running executable's path to
 * its logical disk, partition and physical drive, and collects the drive model, drive serial and
 * volume serial number. On Linux it asks the kernel for the identity of /dev/sda via ioctl. When
 * that yields nothing, it shells out to lsblk for the serial of the disk holding the executable's
 * directory. Other platforms get NotSupportedException.
 */
namespace Esir.Core.Licencing
{
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using Esir.Core.Licencing;

    public class EsirDeviceIdService : IEsirDeviceIdService
    {
        public string GetDeviceId()
        {
            var model = "";
            var serialNumber = "";
            var volumeSerialNumber = "";

            // The executable's path anchors the lookup, so the id follows the disk the program
            // runs from.
            var filename = Process.GetCurrentProcess().MainModule!.FileName!;
            var rootDirectory = "";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Uppercased because GetLogicalDiskObject compares it with an uppercased Name from
                // WMI.
                rootDirectory = Path.GetPathRoot(filename)!.ToUpperInvariant();

                // Each lookup feeds the next, from logical disk to partition to physical drive,
                // and the three objects are disposed in reverse order.
                using (var logicalDisk = GetLogicalDiskObject(rootDirectory))
                {
                    using (var diskPartition = GetDiskPartitionObject(logicalDisk))
                    {
                        using (var diskDrive = GetDiskDriveObject(diskPartition))
                        {
                            serialNumber = (string)diskDrive.GetPropertyValue("SerialNumber");
                            model = (string)diskDrive.GetPropertyValue("Model");
                            volumeSerialNumber = (string)logicalDisk.GetPropertyValue("VolumeSerialNumber");
                        }
                    }
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Opened read-only and non-blocking; a failed open is detected through IsInvalid
                // below rather than by an exception.
                var systemDevice = UnsafeNativeMethods.Open("/dev/sda", UnixConsts.O_RDONLY | UnixConsts.O_NONBLOCK, 0);
                try
                {
                    if (!systemDevice.IsInvalid)
                    {
                        var data = new HdDriveId();
                        // A return of -1 means the identity request failed, which leaves the
                        // serial empty.
                        var ret = UnsafeNativeMethods.Ioctl(systemDevice, UnixConsts.HDIO_GET_IDENTITY, ref data);
                        if (ret != -1)
                        {
                            volumeSerialNumber = data.serial_no;
                        }
                    }

                    // Falls back to lsblk when the device could not be opened or reported no
                    // serial.
                    if (systemDevice.IsInvalid || String.IsNullOrEmpty(volumeSerialNumber))
                    {
                        rootDirectory = Path.GetDirectoryName(filename)!;
                        volumeSerialNumber = GetLinuxDiskSerialNumber(rootDirectory);
                    }

                }
                finally
                {
                    // Closed in finally so the handle is released even if the fallback throws.
                    systemDevice.Close();
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            // The id is refused only when every source came back empty, since then there is
            // nothing to hash.
            if (string.IsNullOrEmpty(model)
                && string.IsNullOrEmpty(serialNumber)
                && string.IsNullOrEmpty(volumeSerialNumber))
            {
                throw new NotSupportedException("Could not resolve Device Id! File: " + filename + " Path: " + rootDirectory);
            }

            // Model and drive serial take precedence, and the volume serial is hashed only when
            // both are empty. On Linux model and serial are never set, so the volume string is
            // always the input there. For example, model "X" with an empty serial hashes "MODEL:
            // X, SN: ".
            string data2 = $"VOLUME: {volumeSerialNumber}";
            if (!string.IsNullOrEmpty(model)
                || !string.IsNullOrEmpty(serialNumber))
            {
                data2 = $"MODEL: {model}, SN: {serialNumber}";
            }

            // MD5 yields 16 bytes. BitConverter renders them as dash-separated hex pairs, and
            // removing the dashes leaves a 32-character string.
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(data2)))
                .Replace("-", "")
                .ToUpperInvariant();
        }

        /// <summary>
        /// Returns null off Linux. Otherwise it returns the trimmed standard output of the shell
        /// pipeline with newlines removed, which is empty if the pipeline prints nothing.
        /// </summary>
        public static string? GetLinuxDiskSerialNumber(string filePath)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return null;
            }

            var output = "";
            var error = "";
            using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
            {
                proc.StartInfo.FileName = "/bin/bash";
                proc.StartInfo.ArgumentList.Add("-c");
                // The path arrives as positional argument $1 instead of being spliced into the
                // script text. df finds the device holding the path, lsblk -o pkname maps that
                // partition to its parent disk, and the outer lsblk prints the disk's serial.
                proc.StartInfo.ArgumentList.Add("lsblk --nodeps -no serial /dev/$(lsblk -ndo pkname $(df \"$1\" | grep '^/' | cut -d' ' -f1))");
                // This argument becomes $0 for the script, so the next one becomes $1.
                proc.StartInfo.ArgumentList.Add("bash");
                proc.StartInfo.ArgumentList.Add(filePath ?? string.Empty);
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.Start();
                output += proc.StandardOutput.ReadToEnd();
                error += proc.StandardError.ReadToEnd();
                proc.WaitForExit();
            }
            return output?.Trim()?.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// Opens each association's PartComponent and compares its uppercased Name with
        /// rootDirectory. On a match it returns the GroupComponent path as a new ManagementObject
        /// that the caller must dispose. Throws when nothing matches.
        /// </summary>
        private static ManagementObject GetLogicalDiskObject(string rootDirectory)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskRootDirectory"))
                {
                    using (var objects = searcher.Get())
                    {
                        foreach (var @object in objects)
                        {
                            using (var logicalDisk = new ManagementObject((string)@object.Properties["PartComponent"].Value))
                            {
                                if (((string)logicalDisk.GetPropertyValue("Name")).ToUpperInvariant() == rootDirectory)
                                {
                                    return new ManagementObject((string)@object.Properties["GroupComponent"].Value);
                                }
                            }
                        }

                        throw new Exception("Not found.");
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Selects the association whose Dependent object has the same DeviceID as the given
        /// logical disk, and returns that association's Antecedent as a new object. Throws when no
        /// entry matches.
        /// </summary>
        private static ManagementObject GetDiskPartitionObject(ManagementObject logicalDisk)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition"))
                {
                    using (var objects = searcher.Get())
                    {
                        foreach (var @object in objects)
                        {
                            using (var partition = new ManagementObject((string)@object.GetPropertyValue("Dependent")))
                            {
                                if ((string)partition.GetPropertyValue("DeviceID") == (string)logicalDisk.GetPropertyValue("DeviceID"))
                                {
                                    return new ManagementObject((string)@object.Properties["Antecedent"].Value);
                                }
                            }
                        }

                        throw new Exception("Not found.");
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Follows the same pattern keyed on Name: the association whose Dependent has the
        /// partition's Name yields its Antecedent as the drive object. Throws when none matches.
        /// </summary>
        private static ManagementObject GetDiskDriveObject(ManagementObject diskPartition)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDriveToDiskPartition"))
                {
                    using (var objects = searcher.Get())
                    {
                        foreach (var @object in objects)
                        {
                            using (var drive2partition = new ManagementObject((string)@object.GetPropertyValue("Dependent")))
                            {
                                if ((string)drive2partition.GetPropertyValue("Name") == (string)diskPartition.GetPropertyValue("Name"))
                                {
                                    return new ManagementObject((string)@object.Properties["Antecedent"].Value);
                                }
                            }
                        }

                        throw new Exception("Not found.");
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
