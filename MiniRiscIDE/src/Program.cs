/*
 * Starts the WinForms application on an STA thread and runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace MiniRisc_IDE
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
