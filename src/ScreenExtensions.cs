/*
 * Extends Screen to read its DPI through Win32, by locating the monitor under a point inside the
 * screen and asking Shcore for that monitor's DPI of the requested kind.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PQA_PC;

public static class ScreenExtensions
{
	[Flags]
	public enum DpiType
	{
		Effective = 0,
		// ReSharper disable once UnusedMember.Global
		Angular = 1,
		// ReSharper disable once UnusedMember.Global
		Raw = 2
	}

	public static void GetDpi(this Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
	{
		// The point is moved one pixel in from the top-left corner so it falls inside this
		// screen's bounds.
		var pnt = new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
		var mon = MonitorFromPoint(pnt, 2/*MONITOR_DEFAULTTONEAREST*/);
		GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY);
	}

	[DllImport("User32.dll")]
	private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

	[DllImport("Shcore.dll")]
	private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);
}
