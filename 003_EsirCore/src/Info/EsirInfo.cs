/*
 * Holds the software version and its revision, which EsirLicencingService joins as
 * "version.revision" in licence requests.
 */
namespace Esir.Core.Info
{
    public class EsirInfo
    {
        public EsirInfo(string softwareVersion, string softwareVersionRevision)
        {
            SoftwareVersion = softwareVersion;
            SoftwareVersionRevision = softwareVersionRevision;
        }
        /// <summary>
        /// SoftwareVersion can only be set by the constructor, while SoftwareVersionRevision
        /// remains publicly settable.
        /// </summary>
        public string SoftwareVersion { get; private set; }
        public string SoftwareVersionRevision { get; set; }
    }
}
