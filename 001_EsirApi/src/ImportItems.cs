/*
 * Wraps an optional array of EsirItem objects as one payload.
 */
using Esir.Api.Sdc;

namespace Esir.Api
{
    public class ImportItems
    {
        public EsirItem[]? Items { get; set; }
    }
}
