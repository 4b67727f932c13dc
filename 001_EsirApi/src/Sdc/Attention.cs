/*
 * Holds a single string field, ATT.
 */
namespace Esir.Api.Sdc
{
    public class Attention
    {
        public string ATT { get; set; }
    }
}
