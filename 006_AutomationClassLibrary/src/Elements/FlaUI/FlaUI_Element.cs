/*
 * Wraps a FlaUI AutomationElement as an IElement, caching its size and screen position when
 * constructed. The "global" actions move the simulated mouse to the cached centre and act through
 * IInputSimulator. LeftClick, RightClick and InsertText act on the element directly through FlaUI,
 * with 200 ms pauses before and after. Property reads check FlaUI's IsSupported flag first and
 * return "", -1, zero or false instead of throwing. Parent and child wrappers reuse this element's
 * parent window, framework, logger and simulator.
 */
using AutomationClassLibrary.Enums;
using AutomationClassLibrary.Interfaces;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Capturing;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using System.Drawing;
using Point = System.Drawing.Point;

namespace AutomationClassLibrary.Elements.FlaUI
{
    public class FlaUI_Element : IElement
    {
        /// <summary>
        /// Filled by GetXPath; the XPath getter computes it on first use.
        /// </summary>
        private string _xPath;

        public string XPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_xPath)) return _xPath;
                // GetXPath returns an already completed task, so .Result does not block.
                return GetXPath().Result;
            }
        }

        public AutomationElement AutomationElement { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public AutomationFramework AutomationFramework { get; set; }
        public ElementType ElementType { get; set; }

        private bool disposedValue;
        private readonly ILogger _logger;
        private readonly IInputSimulator _inputSimulator;
        private readonly IElement _parentWindow;

        public FlaUI_Element(AutomationElement automationElement, IElement parentWindow, AutomationFramework automationFramework, ILogger logger, IInputSimulator inputSimulator, ElementType elementType = ElementType.Regular)
        {
            AutomationElement = automationElement;
            _parentWindow = parentWindow;
            AutomationFramework = automationFramework;
            _logger = logger;
            _inputSimulator = inputSimulator;
            ElementType = elementType;
            // Geometry is read only here. If the element later moves or is resized, clicks that
            // use the centre still aim at the old position.
            SetWidth().SetHeight().SetCoords();
        }

        private FlaUI_Element SetWidth()
        {
            // The fraction is dropped, so a width of 99.7 becomes 99.
            Width = (int)AutomationElement.ActualWidth;
            return this;
        }

        private FlaUI_Element SetHeight()
        {
            Height = (int)AutomationElement.ActualHeight;
            return this;
        }

        private FlaUI_Element SetCoords()
        {
            X = AutomationElement.BoundingRectangle.X;
            Y = AutomationElement.BoundingRectangle.Y;
            return this;
        }

        /// <summary>
        /// The click happens only after the mouse move succeeds. A failure in either step returns
        /// false.
        /// </summary>
        public async Task<bool> GlobalLeftClick()
        {
            bool result = await MoveMouseToElemCentre();
            if (result)
                result = await _inputSimulator.LeftButtonClick();
            return result;
        }
        
        public async Task<bool> GlobalRightClick()
        {
            bool result = await MoveMouseToElemCentre();
            if (result)
                result = await _inputSimulator.RightButtonClick();
            return result;
        }

        public async Task<bool> DoubleLeftClick()
        {
            bool result = await MoveMouseToElemCentre();
            if (result)
                result = await _inputSimulator.LeftButtonDoubleClick();
            return result;
        }

        public async Task<bool> InsertText(string text)
        {
            try
            {
                await Task.Delay(200);
                // Reads the current text and writes it back with the new text appended, so
                // existing content is kept. An element that cannot be treated as a text box
                // throws, which is logged and returns false.
                AutomationElement.AsTextBox().Text += text;
                await Task.Delay(200);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return false;
            }
        }
        
        public async Task<bool> LeftClick()
        {
            try
            {
                await Task.Delay(200);
                AutomationElement.Click(false);
                await Task.Delay(200);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return false;
            }
        }

        public async Task<bool> RightClick()
        {
            try
            {
                await Task.Delay(200);
                AutomationElement.RightClick(false);
                await Task.Delay(200);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// The click focuses the field and End moves the caret to the end, so the typed text is
        /// appended. It stops at the first step that fails.
        /// </summary>
        public async Task<bool> TypeText(string text)
        {
            bool result = await GlobalLeftClick();
            if (result)
                result = await _inputSimulator.KeyPress(VirtualKeyCode.END);
            if (result)
                result = await _inputSimulator.TypeText(text);
            return result;
        }
       
        public Task<string> GetText()
        {
            // Returns the Name property, or "" when it is unsupported; whether the name was found
            // is discarded.
            _ = TryGetName(out string name);
            return Task.FromResult(name);
        }

        public Task<string> GetXPath()
        {
            // FlaUI's Debug helper builds the path; splitting on '/' and keeping parts from index
            // 2 drops the first segment. "/Window/Pane/Button" splits into "", "Window", "Pane",
            // "Button" and becomes "/Pane/Button". A path with no '/' is kept as it is, and the
            // result is cached in _xPath.
            string xPath = Debug.GetXPathToElement(AutomationElement);
            string[] xPathParts = xPath.Split('/');
            _xPath = xPathParts.Length  > 1 ? "/" + string.Join("/", xPathParts[2..]) : xPath;
            return Task.FromResult(_xPath);
        }

        public Task<string> GetControlType()
        {
            return Task.FromResult(AutomationElement.Properties.ControlType.IsSupported
                ? AutomationElement.ControlType.ToString()
                : "");
        }
        
        public Task<bool> TryGetClassName(out string className)
        {
            className = "";
            if (AutomationElement == null || !AutomationElement.Properties.ClassName.IsSupported)
            {
                return Task.FromResult(false);
            }

            className = AutomationElement.ClassName;
            return Task.FromResult(true);
        }
        
        public Task<IElement> GetParent()
        {
            // Each call builds a new wrapper with the default Regular type, sharing this element's
            // parent window.
            return Task.FromResult((IElement)(AutomationElement != null && AutomationElement.Parent != null
                ? new FlaUI_Element(AutomationElement.Parent, _parentWindow, AutomationFramework, _logger, _inputSimulator)
                : null));
        }

        public Task<List<IElement>> GetChildren()
        {
            List<IElement> children = new();
            
            try
            {
                // If enumeration throws, the error is logged and the children collected so far are
                // returned.
                foreach (AutomationElement automationElement in this.AutomationElement.FindAllChildren())
                {
                    IElement childElem = new FlaUI_Element(automationElement, _parentWindow, AutomationFramework, _logger, _inputSimulator);
                    children.Add(childElem);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
            }
            
            return Task.FromResult(children);
        }
        
        public Task<bool> TryGetName(out string name)
        {
            name = "";
            if (AutomationElement == null || !AutomationElement.Properties.Name.IsSupported)
            {
                return Task.FromResult(false);
            }
            
            name = AutomationElement.Name;
            // A supported but empty name still returns false, with name set to "".
            return Task.FromResult(!string.IsNullOrEmpty(name));
        }
        
        public Task<bool> TryGetFrameworkId(out string frameworkId)
        {
            frameworkId = "";
            if (AutomationElement == null || !AutomationElement.Properties.FrameworkId.IsSupported)
            {
                return Task.FromResult(false);
            }
            
            frameworkId = AutomationElement.Properties.FrameworkId;
            return Task.FromResult(true);
        }
        
        public Task<int> GetProcessId()
        {
            // -1 means the process id is unsupported.
            return Task.FromResult(AutomationElement.Properties.ProcessId.IsSupported ? AutomationElement.Properties.ProcessId : -1);
        }
        
        public Task<string> GetAutomationId()
        {
            return Task.FromResult(AutomationElement.Properties.AutomationId.IsSupported ? AutomationElement.Properties.AutomationId : "");
        }
        
        private async Task<bool> MoveMouseToElemCentre()
        {
            var (elemCenterX, elemCenterY) = GetElemAbsCentreCoords();
            return await _inputSimulator.MoveMouseTo(elemCenterX, elemCenterY);
        }
        
        private (double, double) GetElemAbsCentreCoords()
        {
            try
            {
                // The sum is divided as integers before becoming a double. X=100, Width=50 gives
                // 250/2 = 125, and Width=51 gives 251/2 = 125 as well.
                double elemCenterX = (X + X + Width) / 2;
                double elemCenterY = (Y + Y + Height) / 2;
                return (elemCenterX, elemCenterY);
            }
            catch (Exception e)
            {
                _logger.Debug(e.ToString());
                return (0, 0);
            }
        }
        
        public Task<nint> GetHandle()
        {
            return Task.FromResult(AutomationElement.Properties.NativeWindowHandle.IsSupported ? (IntPtr)AutomationElement.Properties.NativeWindowHandle : IntPtr.Zero);
        }
        
        public async Task<bool> Focus()
        {
            try
            {
                // Window and TaskBar wrappers focus the parent window's element, not their own,
                // and then restore it to the normal state, which un-minimizes or un-maximizes it.
                // The cast needs _parentWindow to be a FlaUI_Element; a null parent throws, which
                // is caught and returned as false.
                if (ElementType == ElementType.Window || ElementType == ElementType.TaskBar)
                {
                    _logger.Debug($"FlaUI_Element Focus 1: {AutomationElement}");
                    Window window = ((FlaUI_Element)_parentWindow).AutomationElement.AsWindow();
                    window.Focus();
                    window.Patterns.Window.Pattern.SetWindowVisualState(global::FlaUI.Core.Definitions.WindowVisualState.Normal);
                }
                else
                {
                    AutomationElement.Focus();
                }

                await Task.Delay(200);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                return false;
            }
        }
                
        public async Task<bool> PressKeys(string pressedKeys)
        {
            return await _inputSimulator.PressKeys(pressedKeys);
        }
                
        public async Task<bool> KeyDown(VirtualKeyCode key)
        {
            return await _inputSimulator.KeyDown(key);
        }
                
        public async Task<bool> KeyUp(VirtualKeyCode key)
        {
            return await _inputSimulator.KeyUp(key);
        }
        
        public Task<IElement> GetParentWindow()
        {
            return Task.FromResult(_parentWindow);
        }
        
        /// <summary>
        /// Clicks the field, selects all with Ctrl+A, then deletes the selection, stopping at the
        /// first step that fails.
        /// </summary>
        public async Task<bool> ClearTextField()
        {
            bool result = await GlobalLeftClick();
            if (result)
                result = await _inputSimulator.PressKeys(new List<VirtualKeyCode> { VirtualKeyCode.CONTROL }, VirtualKeyCode.VK_A);
            if (result)
                result = await _inputSimulator.KeyPress(VirtualKeyCode.DELETE);
            return result;
        }

        public override string ToString()
        {
            // Reading XPath here computes and caches it if it has not been computed yet.
            return
                $"XPath: {XPath}; AutomationElement: {AutomationElement}; X: {X}; Y: {Y}; Width: {Width}; Height: " +
                $"{Height}; AutomationFramework: {AutomationFramework}; ElementType: {ElementType}.";
        }

        /// <summary>
        /// The wrapper holds no resources of its own, so disposing only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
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
