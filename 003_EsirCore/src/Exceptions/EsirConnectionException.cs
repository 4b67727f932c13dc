/*
 * Signals a connection failure as an EsirException that carries only a message.
 */
namespace Esir.Core.Exceptions
{
    public class EsirConnectionException : EsirException
    {
        public EsirConnectionException(string message) : base(message)
        {
        }
    }
}
