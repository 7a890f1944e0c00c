using System;
using System.Windows.Forms;

namespace All_Mail_Backup_V2
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // No licence can be activated in this code, so the program runs as the demo.
            global_var.license_demo = true;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
