/*
 * Sets up log4net's basic console logging and visual styles, then runs MainForm on an STA thread
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace solritra.legacy.troller.config
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
