/*
 * Starts the dock form on a single-threaded apartment thread and sends unhandled exceptions from
 * its UI thread to a message box that shows only the exception's message.
 */
using System;
using System.Windows.Forms;
using Dock.Properties;
using System.Threading;


namespace Dock
{
    /// <summary>
    /// Exception with no message or data of its own.
    /// </summary>
    public class DockItemCollectionFullException : Exception
    {
        public DockItemCollectionFullException()
            : base()
        {

        }
    }


    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered before Run so that exceptions in form handlers are reported through this
            // handler rather than the default error dialog.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormDock());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
            MessageBox.Show(e.Exception.Message);
        }
    }
}
