/*
 * Starts the application by running the main logger form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace DbwLogger
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
