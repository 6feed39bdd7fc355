/*
 * Configures log4net from the application's configuration file, then runs a WPF application that
 * shows the update form.
 */
using System;
using System.Windows;
using log4net.Config;

namespace ElreNix.UpdaterNew
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            XmlConfigurator.Configure();
            new Application().Run(new UpdateForm());
        }
    }
}
