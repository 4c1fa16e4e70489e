/*
 * Turns on visual styles, then runs frmNFe; the application ends when that window closes.
 */
using System;
using System.Windows.Forms;

namespace NF_e
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmNFe());
        }
    }
}
