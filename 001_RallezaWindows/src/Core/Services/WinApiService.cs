using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// user32 (and one iphlpapi) wrappers: the single-instance commands, window activation and
    /// flashing, and what the tracking engine reads about input, windows and UDP endpoints.
    /// Windows only.
    /// </summary>
    public static class WinApiService
    {
        public const int WM_COPYDATA = 0x004A;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int HT_CAPTION = 0x2;

        private const int GWL_STYLE = -16;
        private const uint WS_POPUP = 0x80000000;
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;
        private const int AF_INET = 2;
        private const int UDP_TABLE_OWNER_PID = 1;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int InternalGetWindowText(IntPtr hWnd, StringBuilder pString, int cchMaxCount);

        /// <summary>
        /// Lets msg through the UIPI filter of hWnd. SetLastError is on: callers read
        /// Marshal.GetLastWin32Error on failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint msg, ChangeWindowMessageFilterExAction action, ref ChangeFilter changeInfo);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out WindowRect lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumThreadWindows(int dwThreadId, EnumWindowsProc lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FlashWindowInfo pwfi);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetLastInputInfo(ref LastInputInfo plii);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetExtendedUdpTable(IntPtr pUdpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, int reserved);

        /// <summary>
        /// Whether the process runs elevated.
        /// </summary>
        public static bool IsRunAsAdministrator()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The top-level windows of every thread of the process, hidden ones included.
        /// </summary>
        public static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int processId)
        {
            var handles = new List<IntPtr>();

            using var process = Process.GetProcessById(processId);
            foreach (ProcessThread thread in process.Threads)
            {
                EnumThreadWindows(thread.Id, (hWnd, lParam) =>
                {
                    handles.Add(hWnd);
                    return true;
                }, IntPtr.Zero);
            }

            return handles;
        }

        /// <summary>
        /// Flashes the window's caption and taskbar button until it comes to the foreground.
        /// </summary>
        public static void FlashWindow(IntPtr hWnd) => Flash(hWnd, FLASHW_ALL | FLASHW_TIMERNOFG);

        public static void StopFlashingWindow(IntPtr hWnd) => Flash(hWnd, FLASHW_STOP);

        /// <summary>
        /// Time since the last keyboard or mouse input in any session window. The tick counts are
        /// 32-bit and wrap after 49.7 days, so the difference is taken unsigned.
        /// </summary>
        public static TimeSpan GetIdleTime()
        {
            var info = new LastInputInfo { Size = (uint)Marshal.SizeOf(typeof(LastInputInfo)) };
            if (!GetLastInputInfo(ref info))
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.Time));
        }

        public static int GetWindowProcessId(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out var processId);
            return (int)processId;
        }

        /// <summary>
        /// InternalGetWindowText sends no message, so reading the title of one of this program's own
        /// windows never waits for the UI thread (the engine samples under its lock).
        /// </summary>
        public static string GetWindowTitle(IntPtr hWnd)
        {
            var sb = new StringBuilder(512);
            InternalGetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// The visible top-level windows from the top of the Z order down (ZIndex 0 is topmost),
        /// with their process name and file description. A process that can't be read (ended,
        /// or elevated) leaves its window out, or its description null.
        /// </summary>
        public static List<ProcessInfoWithLocation> GetVisibleWindows()
        {
            var windows = new List<ProcessInfoWithLocation>();
            var processes = new Dictionary<int, Tuple<string, string>>();

            try
            {
                EnumWindows((hWnd, lParam) =>
                {
                    if (!IsWindowVisible(hWnd) || !GetWindowRect(hWnd, out var rect))
                    {
                        return true;
                    }

                    var processId = GetWindowProcessId(hWnd);
                    if (!processes.TryGetValue(processId, out var process))
                    {
                        process = GetProcessNames(processId);
                        processes[processId] = process;
                    }

                    if (process != null)
                    {
                        var isPopup = ((uint)GetWindowLong(hWnd, GWL_STYLE) & WS_POPUP) != 0;
                        windows.Add(new ProcessInfoWithLocation(hWnd, process.Item1, process.Item2, rect, windows.Count, isPopup));
                    }

                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to enumerate visible windows");
            }

            return windows;
        }

        /// <summary>
        /// The IPv4 UDP endpoints and their owning processes; empty on failure. Process is null
        /// when the owner has ended.
        /// </summary>
        public static List<UdpTableItem> GetUdpTable()
        {
            var items = new List<UdpTableItem>();
            var size = 0;
            var table = IntPtr.Zero;

            try
            {
                // The first call only reports the size the table needs.
                var result = GetExtendedUdpTable(IntPtr.Zero, ref size, true, AF_INET, UDP_TABLE_OWNER_PID, 0);
                if (result != ERROR_INSUFFICIENT_BUFFER)
                {
                    return items;
                }

                table = Marshal.AllocHGlobal(size);
                if (GetExtendedUdpTable(table, ref size, true, AF_INET, UDP_TABLE_OWNER_PID, 0) != 0)
                {
                    return items;
                }

                // MIB_UDPTABLE_OWNER_PID: a DWORD count, then rows of address, port, owning pid.
                var count = Marshal.ReadInt32(table);
                var rowSize = Marshal.SizeOf(typeof(UdpRowOwnerPid));
                var rowPtr = IntPtr.Add(table, 4);
                for (var i = 0; i < count; i++, rowPtr = IntPtr.Add(rowPtr, rowSize))
                {
                    var row = (UdpRowOwnerPid)Marshal.PtrToStructure(rowPtr, typeof(UdpRowOwnerPid));
                    items.Add(new UdpTableItem
                    {
                        IP = new IPAddress(row.LocalAddr),
                        // The port is in network byte order in the low two bytes.
                        Port = (int)(((row.LocalPort & 0xFF) << 8) | ((row.LocalPort >> 8) & 0xFF)),
                        Process = GetProcess((int)row.OwningPid),
                        IpV4 = true
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read the UDP table");
            }
            finally
            {
                if (table != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(table);
                }
            }

            return items;
        }

        private static void Flash(IntPtr hWnd, uint flags)
        {
            var info = new FlashWindowInfo
            {
                Size = (uint)Marshal.SizeOf(typeof(FlashWindowInfo)),
                Hwnd = hWnd,
                Flags = flags,
                Count = uint.MaxValue,
                Timeout = 0
            };
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Process name and main module description; null when the process can't be found. The
        /// description is null when the module can't be read.
        /// </summary>
        private static Tuple<string, string> GetProcessNames(int processId)
        {
            using var process = GetProcess(processId);
            if (process == null)
            {
                return null;
            }

            string description = null;
            try
            {
                description = process.MainModule?.FileVersionInfo.FileDescription;
            }
            catch
            {
                // Elevated and system processes deny access to their modules.
            }

            return Tuple.Create(process.ProcessName, description);
        }

        private static Process GetProcess(int processId)
        {
            try
            {
                return Process.GetProcessById(processId);
            }
            catch
            {
                return null;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FlashWindowInfo
        {
            public uint Size;
            public IntPtr Hwnd;
            public uint Flags;
            public uint Count;
            public uint Timeout;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint Size;
            public uint Time;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct UdpRowOwnerPid
        {
            public uint LocalAddr;
            public uint LocalPort;
            public uint OwningPid;
        }
    }

    /// <summary>
    /// COPYDATASTRUCT, the WM_COPYDATA payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyData
    {
        public IntPtr DwData;
        public IntPtr CbData;
        public IntPtr LpData;
    }

    /// <summary>
    /// CHANGEFILTERSTRUCT; Size must be set before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChangeFilter
    {
        public uint Size;
        public MessageFilterInfo Info;
    }

    public enum MessageFilterInfo : uint
    {
        None = 0,
        AlreadyAllowed = 1,
        AlreadyDisAllowed = 2,
        AllowedHigher = 3
    }

    public enum ChangeWindowMessageFilterExAction : uint
    {
        Reset = 0,
        Allow = 1,
        DisAllow = 2
    }
}
