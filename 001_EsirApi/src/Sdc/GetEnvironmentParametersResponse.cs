/*
 * Holds organization, location, server and endpoint settings returned for an environment.
 */
namespace Esir.Api.Sdc
{
    public class GetEnvironmentParametersResponse
    {
        public string OrganizationName { get; set; }
        public string ServerTimeZone { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public Endpoint Endpoints { get; set; }
        public string EnvironmentName { get; set; }
        public string Logo { get; set; }
        public string NTPServer { get; set; }
        public string[] SupportedLanguages { get; set; }
    }

    /// <summary>
    /// Holds the base addresses of the related services.
    /// </summary>
    public class Endpoint
    {
        public string TaxpayerAdminPortal { get; set; }
        public string TaxCoreApi { get; set; }
        public string VSDC { get; set; }
        public string Root { get; set; }
    }
}
