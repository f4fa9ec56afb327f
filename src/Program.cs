using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using BrineVel.Properties;
using RennoRen;

namespace BrineVel
{
    static class Program
    {
        /// <summary>
        /// Точка входа приложения
        /// </summary>
        [STAThread]
        static void Main()
        {
            initLog();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Журнал: файл из секции log4net, уровень из настройки LogLevel
        /// </summary>
        internal static void initLog()
        {
            Logger.initLogger();
            Logger.setLogLevel(LogManager.GetRepository(Assembly.GetExecutingAssembly()).LevelMap[Settings.Default.LogLevel]);
        }
    }
}
