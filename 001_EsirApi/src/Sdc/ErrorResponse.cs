/*
 * Holds an error message with its per-property details.
 */
namespace Esir.Api.Sdc
{
    public class ErrorResponse
    {
        public string Message { get; set; }
        public ErrorDetail[] ModelState { get; set; }
    }
}
