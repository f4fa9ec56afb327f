/*
 * Two small mutable holders for status text. One pairs a message with the colour it is shown in,
 * and the other carries a single main message with no colour.
 */
using System;
using System.Drawing;

namespace RennoRen
{
    class StatusElement
    {
        private String m_message;
        private Color m_color;

        public StatusElement(String message, Color color)
        {
            m_message = message;
            m_color = color;
        }
        /// <summary>
        /// Both fields stay settable after construction, so one instance can be reused for
        /// successive updates.
        /// </summary>
        public void setMessage(String message)
        {
            m_message = message;
        }

        public void setColor(Color color)
        {
            m_color = color;
        }

        public String getMessage()
        {
            return m_message;
        }

        public Color getColor()
        {
            return m_color;
        }

    }

    class MainStatusElement
    {
        private String m_mainMessage;

        public MainStatusElement(String message)
        {
            m_mainMessage = message;
        }

        public void setMainMessage(String message)
        {
            m_mainMessage = message;
        }

        public String getMainMessage()
        {
            return m_mainMessage;
        }
    }
}
