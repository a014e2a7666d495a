/*
 * Starts the uploader with Frm_bootloader as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace FenbeRel
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Frm_bootloader());
        }
    }
}
