/*
 * Stand-in for the proxy manager, another program that this machine lacks: a plain window, titled
 * Proxy Manager with the X11 class AutoIt v3 GUI, holding eight buttons in tab order with the first
 * focused. A pressed button appends its label to proxymanager.log in the working folder, so that a
 * run shows which control the job's keystrokes reached. It manages no proxies.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ProxyManager
{
    public class ProxyManagerForm : Form
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new ProxyManagerForm());
        }

        public ProxyManagerForm()
        {
            Text = "Proxy Manager";
            ClientSize = new Size(140, 250);
            for (int number = 1; number <= 8; number++)
            {
                var button = new Button { Text = "Button " + number, TabIndex = number - 1, Location = new Point(10, number * 30 - 25), Width = 120 };
                button.Click += (sender, e) => File.AppendAllText("proxymanager.log", ((Button)sender).Text + Environment.NewLine);
                Controls.Add(button);
            }
            ActiveControl = Controls[0];
        }

        // Mono's Windows Forms sets no WM_CLASS, so it is set here on the top-level X11 window, the
        // parent of the form's handle.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XQueryTree(display, Handle, out _, out IntPtr parent, out IntPtr children, out _);
            XFree(children);
            var hint = new XClassHint { Name = "AutoIt v3 GUI", Class = "AutoIt v3 GUI" };
            XSetClassHint(display, parent, ref hint);
            XCloseDisplay(display);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XClassHint
        {
            [MarshalAs(UnmanagedType.LPStr)] public string Name;
            [MarshalAs(UnmanagedType.LPStr)] public string Class;
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11")]
        private static extern int XSetClassHint(IntPtr display, IntPtr window, ref XClassHint hint);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
