using System;

using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
    /// <summary>
    /// An exception that is thrown by the Engine when OpenMP is used 
    /// to perform concurrent operations within multiple application domains
    /// within a single process
    /// </summary>
    [Serializable()]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        #region constructors
        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected OpenMPWithMultipleAppdomainsException (SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary> 
        /// Create an OpenMPWithMultipleAppdomainsException with no message
        /// </summary>
        public OpenMPWithMultipleAppdomainsException () : base() { }
        #endregion
    }
}
