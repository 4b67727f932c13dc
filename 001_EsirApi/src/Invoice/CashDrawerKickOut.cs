/*
 * Declares an empty class with no members or behavior.
 */
using Esir.Api.Print;
using Esir.Api.Sdc;

namespace Esir.Api.Invoice
{
    public class CashDrawerKickOut
    {
    }
}
