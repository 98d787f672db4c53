/*
 * Exposes the Win32 DestroyIcon function for freeing native icon handles.
 */
using System;
using System.Runtime.InteropServices;


namespace Lansara.Windows.Forms.ColdStorage
{
    public class User32
    {
        /// <summary>
        /// Win32 returns nonzero on success and zero on failure.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
