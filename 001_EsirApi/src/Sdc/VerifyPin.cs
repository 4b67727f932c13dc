/*
 * Requires a PIN of exactly four digits, such as "0123". "123" and "12345" fail validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Esir.Api.Sdc
{
    public class VerifyPin
    {
        [Required]
        [RegularExpression("^[0-9]{4}$")]
        public string VPIN { get; set; }
    }
}
