/*
 * Exception raised while json classes are generated from a json string. It can carry the CodeDom
 * CompilerResults of a failed compile, which the CompilerResults property exposes. Every
 * constructor except the one that takes results leaves it null, and so does deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Ease.Helpers.Json
{
    /// <summary>
    /// Exception thrown when json classes are being generated from a json string.
    /// </summary>
    [Serializable]
    public class GeneratorException : Exception
    {
        private System.CodeDom.Compiler.CompilerResults _results;

        public GeneratorException() : base()
        {
        }

        public GeneratorException(string message) : base(message)
        {
        }

        protected GeneratorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public GeneratorException(string message, System.CodeDom.Compiler.CompilerResults results) : base(message)
        {
            _results = results;
        }

        public GeneratorException(string message, Exception inner) : base(message, inner)
        {
        }

        public System.CodeDom.Compiler.CompilerResults CompilerResults => _results;
    }
}
