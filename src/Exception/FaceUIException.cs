/*
 * Exception type that carries only a message, passed to System.Exception.
 */
using System;

namespace FaceParty.Exception
{
    public class FaceUIException : System.Exception
    {

        public FaceUIException(string message)
            : base(message)
        {
        }
    }
}
