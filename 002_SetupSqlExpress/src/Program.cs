using System;
using System.Windows.Forms;

namespace SetupSqlExpress
{
    static class Program
    {
        /// <summary>
        /// Starts the wizard. The first argument, when given, is the URL the installer is downloaded from.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            FormHolder holder = new FormHolder();
            if (args.Length > 0)
                holder.downloadForm.downloadurl = args[0];

            if (SQLExpressInstance.isExpressInstalled())
                Application.Run(holder.alreadyInstalledForm);
            else
                Application.Run(holder.introForm);
        }
    }
}
