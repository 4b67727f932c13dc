/*
 * Holds the text printed before and after an invoice.
 */
namespace Esir.Api
{
    public class TextAfterBefore
    {
        public string TextAfter { get; set; }
        public string TextBefore { get; set; }
    }
}
