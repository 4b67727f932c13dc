/*
 * Pairs a property name with its error messages.
 */
namespace Esir.Api.Sdc
{
    public class ErrorDetail
    {
        /// <summary>
        /// The params array lets callers pass any number of messages. Passing none gives an empty
        /// array.
        /// </summary>
        public ErrorDetail(string property, params string[] errors)
        {
            Property = property;
            Errors = errors;
        }

        public string Property { get; set; }
        public string[] Errors { get; set; }
    }
}
