/*
 * Wraps a list of EsirItem objects with a RemoveUnusedItems flag.
 */
using System.Collections.Generic;

namespace Esir.Api
{
    public class ExternalEsirItems
    {
        public bool RemoveUnusedItems { get; set; }

        public List<EsirItem>? EsirItems { get; set; }
    }
}
