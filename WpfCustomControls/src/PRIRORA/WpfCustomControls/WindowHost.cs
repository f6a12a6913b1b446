using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Shows another window (the guest, given by its native handle) inside a WPF layout: the guest
    /// is made a child of this host's own native window and kept at the host's size. A guest set
    /// before the host has its handle is taken in once the handle is built.
    /// </summary>
    public class WindowHost : HwndHost
    {
        private const int GWL_STYLE = -16;
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_THICKFRAME = 0x00040000;

        private IntPtr m_hostHandle;
        private Window m_topLevelWindow;

        /// <summary>
        /// The handle of the window shown in this host, IntPtr.Zero when none.
        /// </summary>
        public IntPtr GuestWindowHandle { get; private set; }

        /// <summary>
        /// The window this host sits in; setting it takes in a guest that was set before the
        /// host's own handle existed.
        /// </summary>
        public Window TopLevelWindow
        {
            get { return m_topLevelWindow; }
            set
            {
                m_topLevelWindow = value;
                AttachGuest();
            }
        }

        /// <summary>
        /// Shows the given window in this host, in place of the one shown before (which is let go
        /// to stand alone again); IntPtr.Zero empties the host.
        /// </summary>
        public void SetGuestWindow(IntPtr handle)
        {
            if (handle == GuestWindowHandle)
            {
                return;
            }
            DetachGuest();
            GuestWindowHandle = handle;
            AttachGuest();
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            m_hostHandle = CreateWindowEx(0, "static", string.Empty, WS_CHILD | WS_VISIBLE, 0, 0,
                (int)Math.Max(1, ActualWidth), (int)Math.Max(1, ActualHeight), hwndParent.Handle,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            AttachGuest();
            return new HandleRef(this, m_hostHandle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DetachGuest();
            DestroyWindow(hwnd.Handle);
            m_hostHandle = IntPtr.Zero;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            FitGuest();
        }

        private void AttachGuest()
        {
            if (m_hostHandle == IntPtr.Zero || GuestWindowHandle == IntPtr.Zero)
            {
                return;
            }
            int style = GetWindowLong(GuestWindowHandle, GWL_STYLE);
            style = (style & ~(WS_POPUP | WS_CAPTION | WS_THICKFRAME)) | WS_CHILD | WS_VISIBLE;
            SetWindowLong(GuestWindowHandle, GWL_STYLE, style);
            SetParent(GuestWindowHandle, m_hostHandle);
            FitGuest();
        }

        private void DetachGuest()
        {
            if (m_hostHandle == IntPtr.Zero || GuestWindowHandle == IntPtr.Zero)
            {
                return;
            }
            SetParent(GuestWindowHandle, IntPtr.Zero);
            int style = GetWindowLong(GuestWindowHandle, GWL_STYLE);
            SetWindowLong(GuestWindowHandle, GWL_STYLE, (style & ~WS_CHILD) | WS_POPUP);
        }

        private void FitGuest()
        {
            if (m_hostHandle == IntPtr.Zero || GuestWindowHandle == IntPtr.Zero)
            {
                return;
            }
            MoveWindow(GuestWindowHandle, 0, 0, (int)ActualWidth, (int)ActualHeight, true);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr child, IntPtr newParent);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newLong);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);
    }
}
