/*
 * Holds the licence data kept by licencing and classifies it for a given moment.
 */
namespace Esir.Core.Licencing
{
    using Esir.Api;

    public class EsirLicenceInfo
    {
        /// <summary>
        /// Checks run in order: no key is Unassigned, past the active date is Expired, past the
        /// valid date but not the active date is ValidAndExpiring, and anything else is Valid. Once
        /// a key is set, both dates must be set too, because the Value reads assume it.
        /// </summary>
        public EsirLicenceState GetState(DateTime currentTime)
        {
            if (String.IsNullOrEmpty(this.LicenceKey))
            {
                return EsirLicenceState.Unassigned;
            }

            if (currentTime > LicenceActiveUntil!.Value)
            {
                return EsirLicenceState.Expired;
            }

            if (currentTime > LicenceValidUntil!.Value)
            {
                return EsirLicenceState.ValidAndExpiring;
            }

            return EsirLicenceState.Valid;
        }

        public string? LicenceKey { get; set; }

        public string? LicenceSerialNumber { get; set; }
        public string? LicenceDeviceId { get; set; }

        public DateTime? LicenceActiveUntil { get; set; }

        public DateTime? LicenceValidUntil { get; set; }

        public string? ServerSignature { get; set; }
    }
}
