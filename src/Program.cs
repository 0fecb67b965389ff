/*
 * Runs frm_Update as the first window, on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Substation_Simulator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frm_Update());
        }
    }
}
