/*
 * Starts the Windows Forms application with visual styles and runs MainForm's message loop until
 * that form closes.
 */
using System;
using System.Windows.Forms;

namespace Obbelix.Device.PulsarEthernet
{
    static class Program
    {
        /// <summary>Главная точка входа для приложения.</summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
