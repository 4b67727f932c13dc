/*
 * Error payload pairing an optional ErrorMessage with an integer StatusCode.
 */
namespace Esir.Api
{
    public class ErrorResponseModel
    {
        public string? ErrorMessage { get; set; }

        public int StatusCode { get; set; }
    }
}
