/*
 * Starts a WPF application on an STA thread and shows the main window.
 */
using System;
using System.Windows;

namespace ElreNix.UI
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
