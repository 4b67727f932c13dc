/*
 * Reports validation failures as an EsirException built from one message or from a list of them.
 */
using System;
using System.Collections.Generic;

namespace Esir.Core.Exceptions
{
    public class EsirValidationException : EsirException
    {
        public EsirValidationException(string message) : base(message)
        {

        }

        /// <summary>
        /// Joins the list with Environment.NewLine, so each message ends up on its own line.
        /// </summary>
        public EsirValidationException(List<string> messages) : base(String.Join(Environment.NewLine, messages))
        {

        }
    }
}
