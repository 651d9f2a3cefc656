using System;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    /// <summary>
    /// The start of the library editor: one main window holding the library pane.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainWindow());
        }
    }
}
