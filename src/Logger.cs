/*
 * Configures log4net from the application configuration at run time and exposes one shared logger.
 * initLogger takes the log4net section and writes a per-user log path into each appender file
 * setting. Only after that edit does it pass the XML to the calling assembly's repository, so
 * initLogger has to run before any output is expected in the file. setLogLevel later changes the
 * threshold of the shared logger.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Config;
using System.Xml;
using System.Xml.XPath;
using System.Configuration;
using System.Reflection;
using log4net.Appender;
using log4net.Repository;
using log4net.Repository.Hierarchy;

public static class Logger
{
    /// <summary>
    /// The logger is named after this class, so setLogLevel changes the level of this logger alone.
    /// </summary>
    static readonly ILog m_sLogger = LogManager.GetLogger(typeof(Logger));
    public static ILog log { get { return m_sLogger; } }

    // Вывод системных сообщений в файл
    public static void initLogger()
    {
        // Expands to the user's roaming application data folder plus BrineVel\log.txt.
        String m_sDefaultLogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BrineVel\\log.txt";
        ILoggerRepository rep = LogManager.GetRepository(Assembly.GetCallingAssembly());
        XmlElement log4netxml = ConfigurationManager.GetSection("log4net") as XmlElement;
        XPathNavigator log4netxPath = log4netxml.CreateNavigator();
        // Each file value is used as a format string: a value of "{0}" becomes the full log path,
        // and a value with no placeholder stays unchanged.
        XPathNodeIterator selection = log4netxPath.Select("appender/file");
        foreach (XPathNavigator item in selection)
        {
            item.MoveToAttribute("value", String.Empty);
            item.SetValue(String.Format(item.Value, m_sDefaultLogPath));
        }
        (rep as log4net.Repository.IXmlRepositoryConfigurator).Configure(log4netxml);
    }

    public const String OFF_LOG_LEVEL = "OFF";
    public const String DEBUG_LOG_LEVEL = "DEBUG";
    public const String INFO_LOG_LEVEL = "INFO";
    public const String WARN_LOG_LEVEL = "WARN";
    public const String ERROR_LOG_LEVEL = "ERROR";
    public const String FATAL_LOG_LEVEL = "FATAL";    

    public static void setLogLevel(Level level)
    {
        ((log4net.Repository.Hierarchy.Logger)m_sLogger.Logger).Level = level;  // Log4Net v.1.2.10.0
    }
}
