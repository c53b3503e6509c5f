/*
 * Entry point: turns on visual styles, then runs the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace winVEXOSUtil
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMiniMainForm());
        }
    }
}
