/*
 * Exception type that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace Project {
    public class AssignerFunctionException : Exception {
        public AssignerFunctionException( string message, Exception innerException ) : base( message, innerException ) {
        }

        public AssignerFunctionException( string message ) : base( message ) {
        }
    }
}
