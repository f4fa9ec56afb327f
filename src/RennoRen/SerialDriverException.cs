/*
 * Exception for serial driver failures that keeps its own message text and a flag telling whether
 * the failure came from driver initialisation.
 */
using System;

namespace RennoRen
{
    public class SerialDriverException : Exception
    {
        private string m_message;
        private Exception m_exception;
        private bool m_bInitDriver;
        
        public SerialDriverException()
        {

        }

        public SerialDriverException(string message)
        {
            m_message = message;
        }

        public SerialDriverException(string message, bool bInintDriver)
        {
            m_message = message;
            m_bInitDriver = bInintDriver;
        }

        public bool isInitDriverException()
        {
            return m_bInitDriver;
        }


        public SerialDriverException(Exception wrapped)
        {
            this.m_exception = wrapped;
        }

        /// <summary>
        /// Returns only the stored text, so instances made by the parameterless or wrapping
        /// constructors report a null message.
        /// </summary>
        public override string Message
        {
            get
            {
                return m_message;
            }
        }
    }
}
