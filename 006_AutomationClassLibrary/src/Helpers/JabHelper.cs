/*
 * Exposes native entry points of the 64-bit Windows Access Bridge DLL through P/Invoke, each
 * wrapped by a public static method with a PascalCase name that passes its arguments straight
 * through. The context calls take a Java VM id and an accessible-context pointer, as returned by
 * GetAccessibleContextFromHWND for a window handle. With these they walk to children and parents,
 * fill caller-supplied unmanaged buffers, set text or run actions. WindowsRun exposes the bridge's
 * initialization entry point. Two structs give sequential, fixed-size layouts for marshalling text
 * items and element properties.
 */
using System.Runtime.InteropServices;

namespace AutomationClassLibrary.Helpers;

/// <summary>
/// Provides methods for interacting with the Java Access Bridge (JAB) via DLL imports. 
/// Includes functionality for managing windows, Accessible Contexts, and various other JAB operations.
/// </summary>
public static class JabHelper
{
    /// <summary>
    /// Resolved through the normal native DLL search on the first call; a 64-bit library can load
    /// only into a 64-bit process.
    /// </summary>
    public const string WinAccessBridgeDll = "WindowsAccessBridge-64.dll";

    /// <summary>
    /// Every import uses Cdecl, CharSet.Auto (Unicode on Windows) and SetLastError, so
    /// Marshal.GetLastWin32Error can read the native error code right after a call.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern void Windows_run();

    /// <summary>
    /// Returns an int rather than bool; a nonzero value means the bridge reports the handle as a
    /// Java window.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern int isJavaWindow(IntPtr hwnd);

    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern void releaseJavaObject(int vmID, IntPtr javaObject);

    /// <summary>
    /// The text is explicitly marshalled as a UTF-16 LPWStr, independent of the CharSet setting.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern void setTextContents(int vmID, IntPtr ac, [MarshalAs(UnmanagedType.LPWStr)] string text);

    /// <summary>
    /// The bool return is marshalled as a 4-byte Win32 BOOL by default; vmID and ac are valid only
    /// when it returns true.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern bool getAccessibleContextFromHWND(IntPtr hwnd, out int vmID, out IntPtr ac);

    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern IntPtr getAccessibleChildFromContext(int vmID, IntPtr ac, int index);

    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern IntPtr getAccessibleParentFromContext(int vmID, IntPtr ac);

    /// <summary>
    /// acInfo is a raw pointer: the caller must allocate an unmanaged buffer big enough for the
    /// native info structure, then read it back and free it afterwards.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern bool getAccessibleContextInfo(int vmID, IntPtr accessibleContext, IntPtr acInfo);

    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern bool getAccessibleTextItems(int vmID, IntPtr AccessibleContext, IntPtr textItems, int index);

    /// <summary>
    /// failure is passed by reference so the native side can write a failure value back into the
    /// caller's variable.
    /// </summary>
    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern bool doAccessibleActions(int vmID, IntPtr AccessibleContext, IntPtr actionsToDo, ref int failure);

    [DllImport(WinAccessBridgeDll, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl, ThrowOnUnmappableChar = true)]
    private static extern bool getAccessibleContextAt(long vmID, IntPtr AccessibleContext, int x, int y, out IntPtr ac);

    /// <summary>
    /// With CharSet.Auto, each ByValTStr field becomes an inline UTF-16 array of SizeConst
    /// characters that includes the terminator, so Word holds at most 255 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct AccessibleTextItemsInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
        public string Letter;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Word;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Sentence;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct JavaElementProperties
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Description;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Role;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string RoleInEnglish;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string States;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string StatesInEnglish;
        /// <summary>
        /// Sequential layout places these ints directly after the inline string buffers, so field
        /// order and sizes must match the native structure exactly.
        /// </summary>
        public int IndexInParent;
        public int ChildrenCount;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        /// <summary>
        /// Each bool field marshals as a 4-byte BOOL by default, not a single byte.
        /// </summary>
        public bool AccessibleComponent;
        public bool AccessibleAction;
        public bool AccessibleSelection;
        public bool AccessibleText;
        public bool AccessibleInterfaces;
    }

    /// <summary>
    /// None of the wrappers checks results, so returned pointers may be zero and callers must test
    /// them and the bool results themselves.
    /// </summary>
    public static void WindowsRun() => Windows_run();
    public static int IsJavaWindow(IntPtr hwnd) => isJavaWindow(hwnd);
    public static void ReleaseJavaObject(int vmID, IntPtr javaObject) => releaseJavaObject(vmID, javaObject);
    /// <summary>
    /// The MarshalAs attribute on this managed wrapper's parameter has no effect; the marshalling
    /// that applies is the one declared on the extern.
    /// </summary>
    public static void SetTextContents(int vmID, IntPtr ac, [MarshalAs(UnmanagedType.LPWStr)] string text) => setTextContents(vmID, ac, text);
    public static bool GetAccessibleContextFromHWND(IntPtr hwnd, out int vmID, out IntPtr ac) => getAccessibleContextFromHWND(hwnd, out vmID, out ac);
    public static IntPtr GetAccessibleChildFromContext(int vmID, IntPtr ac, int index) => getAccessibleChildFromContext(vmID, ac, index);
    public static IntPtr GetAccessibleParentFromContext(int vmID, IntPtr ac) => getAccessibleParentFromContext(vmID, ac);
    public static bool GetAccessibleContextInfo(int vmID, IntPtr accessibleContext, IntPtr acInfo) => getAccessibleContextInfo(vmID, accessibleContext, acInfo);
    public static bool GetAccessibleTextItems(int vmID, IntPtr AccessibleContext, IntPtr textItems, int index) => getAccessibleTextItems(vmID, AccessibleContext, textItems, index);
    public static bool DoAccessibleActions(int vmID, IntPtr AccessibleContext, IntPtr actionsToDo, ref int failure) => doAccessibleActions(vmID, AccessibleContext, actionsToDo, ref failure);
    /// <summary>
    /// vmID is taken as a long here and passed straight to the import, which declares the same
    /// type.
    /// </summary>
    public static bool GetAccessibleContextAt(long vmID, IntPtr AccessibleContext, int x, int y, out IntPtr ac) => getAccessibleContextAt(vmID, AccessibleContext, x, y, out ac);
}
