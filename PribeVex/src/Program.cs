/*
 * Runs FormMain's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace PribeVex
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
