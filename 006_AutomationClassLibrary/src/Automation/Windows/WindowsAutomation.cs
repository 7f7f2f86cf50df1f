/*
 * Finds UI elements on the Windows desktop through a FlaUI AutomationBase and wraps them as
 * FlaUI_Element objects. For a screen point it climbs to the element directly under the desktop or
 * taskbar and works out which UI framework the element belongs to. It can then descend to the
 * smallest descendant whose bounds contain the point, and the top-level element becomes the
 * returned element's parent window. It also finds top-level windows by name, starts processes, and
 * disposes the AutomationBase it was given.
 */
using AutomationClassLibrary.Elements;
using AutomationClassLibrary.Enums;
using AutomationClassLibrary.Interfaces;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Capturing;
using System.Diagnostics;
using System.Drawing;
using AutomationClassLibrary.Elements.FlaUI;
using Process = System.Diagnostics.Process;

namespace AutomationClassLibrary.Automation.Windows
{
    public partial class WindowsAutomation : IAutomation
    {
        private bool disposedValue;

        private readonly AutomationBase _automation;
        private readonly ILogger _logger;
        private IInputSimulator _inputSimulator;
        /// <summary>
        /// Keys are lowercase substrings matched against the lowercased class name of a top-level
        /// element. For example, "SunAwtFrame" becomes "sunawtframe", which contains "sunawt" and
        /// maps to Java.
        /// </summary>
        private readonly Dictionary<string, AutomationFramework> _classNameFrameworkDict;
        
        public WindowsAutomation(AutomationBase automation, ILogger logger, IInputSimulator inputSimulator)
        {
            _automation = automation;
            _logger = logger;
            _inputSimulator = inputSimulator;
            _classNameFrameworkDict = new Dictionary<string, AutomationFramework>
            {
                { "sunawt", AutomationFramework.Java },
                { "sap", AutomationFramework.SAP },
                { "afx:", AutomationFramework.SAP },
                { "custom container class", AutomationFramework.SAP },
                { "chrome", AutomationFramework.Web }
            };
        }
        
        /// <summary>
        /// Returns null only when nothing is found at the point. A SearchType other than Deep or
        /// Recursive returns the element directly under the point without descending.
        /// </summary>
        public IElement? GetElementFromPoint(Point point, SearchType searchType)
        {
            AutomationElement element = _automation.FromPoint(point);

            if (element == null)
                return null;

            // get topmost element
            AutomationElement topmostElement = GetTopmostElement(element, out ElementType elementType);
            // The framework is worked out from the element originally under the point, before any
            // search replaces it with a smaller descendant.
            AutomationFramework framework = GetAutomationFramework(element, topmostElement);

            if (topmostElement != null)
            {
                // get smallest element in point
                if (searchType.Equals(SearchType.Deep))
                {
                    // Loads every descendant at once and keeps those whose bounds are supported
                    // and contain the point, then picks the smallest area. A 100x20 button (2000)
                    // and a 40x20 label inside it (800) both containing the point give the label;
                    // on a tie MinBy keeps the first one.
                    AutomationElement? smallestElementInPoint = topmostElement
                        .FindAllDescendants()
                        .Where(d => d.Properties.BoundingRectangle.IsSupported && d.BoundingRectangle.Contains(point))
                        .MinBy(d => d.BoundingRectangle.Width * d.BoundingRectangle.Height);

                    if (smallestElementInPoint != null)
                        element = smallestElementInPoint;
                }
                else if (searchType.Equals(SearchType.Recursive))
                {
                    // Searches level by level instead of loading all descendants. See the helper
                    // below for which branches it skips.
                    AutomationElement? smallestElementInPoint = GetSmallestMatchingDescendantRecursively(topmostElement, point, null);
            
                    if (smallestElementInPoint != null)
                        element = smallestElementInPoint;
                }
            }
            
            // The topmost element is wrapped with type Window and no parent of its own. It is null
            // only when the taskbar lookup finds no window.
            IElement parentElement = topmostElement != null
                ? new FlaUI_Element(topmostElement, null, framework, _logger, _inputSimulator, ElementType.Window)
                : null;
            
            // The element type comes from the climb (Window, TaskBar or None), not the Regular
            // default, even when a smaller descendant was chosen.
            return new FlaUI_Element(element, parentElement, framework, _logger, _inputSimulator, elementType);
        }

        /// <summary>
        /// Depth-first search that carries the smallest element found so far. A child counts if its
        /// bounds contain the point or its bounds are unsupported. A child replaces the best only
        /// when its area is strictly smaller, and the recursion goes down only into children that
        /// became the best or have unsupported bounds. An exception at any depth is logged, and
        /// that level returns null.
        /// </summary>
        private AutomationElement? GetSmallestMatchingDescendantRecursively(AutomationElement element, Point point, AutomationElement? smallestElement)
        {
            try
            {
                // check in element contains point
                IEnumerable<AutomationElement> elements = element.FindAllChildren().Where(c =>
                    c.BoundingRectangle.Contains(point) || !c.Properties.BoundingRectangle.IsSupported);

                foreach (AutomationElement child in elements)
                {
                    if (child.Properties.BoundingRectangle.IsSupported)
                    {
                        if (smallestElement != null)
                        {
                            // With a best of 50x50 (2500), a 40x40 child (1600) replaces it. A
                            // 50x50 child hits continue, which also skips searching its own
                            // children.
                            if (child.BoundingRectangle.Width * child.BoundingRectangle.Height >= smallestElement.BoundingRectangle.Width * smallestElement.BoundingRectangle.Height)
                                continue;
                        }

                        smallestElement = child;
                    }

                    // recursively check child elements
                    smallestElement = GetSmallestMatchingDescendantRecursively(child, point, smallestElement);
                }

                return smallestElement;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Wraps the match with framework FlaUI and type Window, whatever the window's real
        /// framework is.
        /// </summary>
        public IElement? FindWindowByName(string name)
        {
            AutomationElement automationElement = FindWindowAutomationElementByName(name);

            if (automationElement == null)
            {
                return null;
            }

            return new FlaUI_Element(automationElement, null, AutomationFramework.FlaUI, _logger, _inputSimulator, ElementType.Window);
        }
        
        private AutomationElement? FindWindowAutomationElementByName(string name)
        {
            try
            {
                foreach (AutomationElement desktopChild in _automation.GetDesktop().FindAllChildren())
                {
                    // Only direct children of the desktop are checked, and the first whose Name
                    // contains the text wins. The string.Contains used here is case-sensitive, and
                    // windows with no name or an empty name are skipped.
                    if (desktopChild.Properties.Name.IsSupported &&
                        !string.IsNullOrEmpty(desktopChild.Name) &&
                        desktopChild.Name.Contains(name))
                    {
                        return desktopChild;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return null;
            }
        }
        
        /// <summary>
        /// The checks run in priority order: web document, browser, Java by the element's own class
        /// name, and finally the class-name table applied to the top-level element.
        /// </summary>
        private AutomationFramework GetAutomationFramework(AutomationElement element, AutomationElement topmostElement)
        {
            // Check if Element is Document
            if (element.Properties.FrameworkId.IsSupported)
            {
                // This check ignores case and only returns WebDocument when the element or one of
                // its ancestors is a Document control. Otherwise control falls through to the
                // case-sensitive browser check below.
                if (element.Properties.FrameworkId.ToString().ToLower().Contains("chrome")
                    || element.Properties.FrameworkId.ToString().ToLower().Contains("gecko"))
                {
                    if (IsDescendentOfDocument(element))
                        return AutomationFramework.WebDocument;
                }
            }
            
            // Check if Chrome or Firefox Browser
            if (element.Properties.FrameworkId.IsSupported)
            {
                if (element.Properties.FrameworkId.ToString().Contains("Chrome_WidgetWin_1") ||
                    element.Properties.FrameworkId.ToString().Contains("Gecko"))
                    return AutomationFramework.Web;
            }

            // Check if Java UI
            if (element.Properties.ClassName.IsSupported)
            {
                if (element.ClassName.Contains("SunAwt"))
                    return AutomationFramework.Java;
            }

            // With no top-level element, or one whose class name is unsupported, the table cannot
            // be used.
            if (topmostElement == null || !topmostElement.Properties.ClassName.IsSupported)
                return AutomationFramework.Unsupported;

            return FindAutomationFrameworkInDict(topmostElement.ClassName);
        }

        /// <summary>
        /// Walks the Parent chain up to the root. Because &amp;&amp; binds tighter than ||, it
        /// returns true as soon as any element on the way, starting with the element itself, has a
        /// control type whose text contains "Document".
        /// </summary>
        private bool IsDescendentOfDocument(AutomationElement element)
        {
            if (element == null)
                return false;
            return element.Properties.ControlType.IsSupported && element.Properties.ControlType.ToString().Contains("Document") || IsDescendentOfDocument(element.Parent);
        }
        
        private AutomationFramework FindAutomationFrameworkInDict(string elementClassName)
        {
            // The "" default marks "no key matched". For example, "Afx:00400000" lowercases to
            // "afx:00400000", contains "afx:", and maps to SAP; "Notepad" matches no key and maps
            // to FlaUI.
            string? key = _classNameFrameworkDict.Keys.FirstOrDefault(key => elementClassName.ToLower().Contains(key), "");

            if (key == "")
                return AutomationFramework.FlaUI;

            return _classNameFrameworkDict[key];
        }
        
        /// <summary>
        /// For a taskbar element, the first part of its name before " - " is used as an application
        /// name. A name of "Report.txt - Editor" gives "Report.txt".
        /// </summary>
        private AutomationElement? GetTopmostElement(AutomationElement element, out ElementType elementType)
        {
            _logger.Debug($"GetTopmostElement 1 Element: {element}");
            var parent = GetTopmostElementRecursively(element, out elementType);
            _logger.Debug($"GetTopmostElement 2 ParentElement: {parent}");
            // if it is a taskbar, return window by PID
            if (elementType == ElementType.TaskBar && element.Properties.Name.IsSupported)
            {
                string[] titleArr = element.Name.Split(" - ");
                string appName = titleArr.Length != 0 ? titleArr[0] : element.Name;
                // GetWindowByPID is tried first, and the search by name runs only when it returns
                // null. Both can fail, making the result null.
                return GetWindowByPID(element) ?? FindWindowAutomationElementByName(appName);
            }
            
            return parent;
        }

        /// <summary>
        /// Climbs to the element whose parent is the desktop (class "#32769") or the taskbar (class
        /// "Shell_TrayWnd") and returns that element, not the parent. A parent lacking Name or
        /// FrameworkId support is passed over without checking its class. If the root is reached
        /// with no match, the root is returned with type None.
        /// </summary>
        private AutomationElement GetTopmostElementRecursively(AutomationElement element, out ElementType elementType)
        {
            // Set before any return so the out parameter is assigned on every path.
            elementType = ElementType.None;
            var parent = element.Parent;

            if (parent == null)
                return element;

            if (!parent.Properties.Name.IsSupported || !parent.Properties.FrameworkId.IsSupported)
            {
                return GetTopmostElementRecursively(parent, out elementType);
            }

            var className = parent.Properties.ClassName.IsSupported ? parent.ClassName : "";
            
            // Windows, Windows Shell (StartMenu, others?)
            var isWindows = className.Equals("#32769");

            // Regular taskbar
            var isTaskbar = className.Equals("Shell_TrayWnd");

            if (isWindows || isTaskbar)
            {
                elementType = isTaskbar ? ElementType.TaskBar : ElementType.Window;
                return element;
            }

            return GetTopmostElementRecursively(parent, out elementType);
        }

        private IntPtr GetWindowHandleByJavaPID(string automationId)
        {
            // Removes "*PID" and reads the rest as hexadecimal, so "*PID1A2C" gives 0x1A2C = 6700.
            // Text that is not hexadecimal returns IntPtr.Zero. GetProcessById throws when no
            // process has that id.
            if (!int.TryParse(automationId.Replace("*PID", ""), System.Globalization.NumberStyles.HexNumber, null, out var targetPid))
            {
                return IntPtr.Zero;
            }

            using Process proc = Process.GetProcessById(targetPid);
            return proc.MainWindowHandle;
        }

        private IntPtr GetWindowHandleByProcessName(string automationId)
        {
            // automationId is treated as a path, so "C:\Tools\app.exe" gives the process name
            // "app".
            string targetProcName = Path.GetFileNameWithoutExtension(automationId);

            if (string.IsNullOrEmpty(targetProcName))
                return IntPtr.Zero;

            _logger.Debug("GetWindowByPID 1: " + targetProcName);

            using Process proc = Process.GetProcessesByName(targetProcName)
                .FirstOrDefault(p => p.MainWindowTitle != "");

            return proc?.MainWindowHandle ?? IntPtr.Zero;
        }

        public void OpenApplication(string exePath, string exeArguments, bool maximizeWindow = false)
        {
            // UseShellExecute lets exePath be anything the shell can open, not just an executable.
            ProcessStartInfo ps = new ProcessStartInfo(exePath)
            {
                Arguments = exeArguments,
                UseShellExecute = true
            };

            ps.WindowStyle = maximizeWindow ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal;

            // The Process object is released at once; the started program keeps running.
            using (Process.Start(ps))
            {
            }
        }
        
        /// <summary>
        /// Does the same cleanup as the synchronous Dispose and finishes synchronously.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            GC.SuppressFinalize(this);
            await ValueTask.CompletedTask;
        }

        /// <summary>
        /// Disposes the AutomationBase passed to the constructor, so the caller must not use it
        /// afterwards. Later calls do nothing because of the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _automation?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        
    }
}
