/*
 * Runs a Clock form on the thread's message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace Clock
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Clock());
        }
    }
}
