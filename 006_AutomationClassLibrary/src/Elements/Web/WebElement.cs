/*
 * Represents one element of a web page, identified by an XPath and an on-screen rectangle, behind
 * the IElement interface. Page-level actions (clear, click, double click, focus, insert text) are
 * serialized into a JSON action message carrying the XPath, the action name, a timeout of 30 and
 * an optional value. That message is logged and then sent through the WebCommunicator. The
 * "global" clicks and TypeText instead drive the real mouse and keyboard through the input
 * simulator, starting at the rectangle's centre and stopping at the first step that returns false.
 * A parent window is held only after SetParentWindow has been called.
 */
using AutomationClassLibrary.DTOs;
using AutomationClassLibrary.Enums;
using AutomationClassLibrary.Automation.Web;
using AutomationClassLibrary.Interfaces;
using System.Text.Json;

namespace AutomationClassLibrary.Elements.Web;

public class WebElement : IElement
{
    private readonly ILogger _logger;
    private readonly IInputSimulator _inputSimulator;
    /// <summary>
    /// Not readonly and not set by the constructor: it stays null until SetParentWindow runs, so
    /// GetParentWindow returns null before that call.
    /// </summary>
    private IElement _parentWindow;
    private readonly WebCommunicator _webCommunicator;

    /// <summary>
    /// Copied into every action message so the receiving side can locate the element in the page.
    /// </summary>
    public string XPath { get; private set; }
    /// <summary>
    /// X, Y, Width and Height form the screen rectangle; they are read only when computing the
    /// centre for the mouse-driven actions.
    /// </summary>
    public int X { get; private set; }
    public int Y { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }
    public AutomationFramework AutomationFramework { get; set; }
    public ElementType ElementType { get; set; }

    /// <summary>
    /// The framework is fixed to WebDocument and the type to Regular here, but both have public
    /// setters and can be changed afterwards.
    /// </summary>
    public WebElement(string xPath, int x, int y, int width, int height, ILogger logger, IInputSimulator inputSimulator, WebCommunicator webCommunicator)
    {
        XPath = xPath;
        X = x;
        Y = y;
        Width = width;
        Height = height;
        _logger = logger;
        _inputSimulator = inputSimulator;
        AutomationFramework = AutomationFramework.WebDocument;
        ElementType = ElementType.Regular;
        _webCommunicator = webCommunicator;
    }

    // IElement Methods
    public async Task<bool> ClearTextField()
    {
        // The message is built once and that same string is both logged and sent, so the log shows
        // the exact payload.
        string actionMessageStr = CreateActionMessage(action: "clearText");
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        // Returns true once the send completes; no reply is read here, and an exception from the
        // send propagates to the caller.
        return true;
    }

    public async Task<bool> DoubleLeftClick()
    {
        string actionMessageStr = CreateActionMessage(action: "doubleClick");
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        return true;
    }
    public async Task<bool> Focus()
    {
        string actionMessageStr = CreateActionMessage(action: "focus");
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        return true;
    }

    public Task<string> GetAutomationId()
    {
        return Task.FromResult("55");
    }

    public Task<List<IElement>> GetChildren()
    {
        throw new NotImplementedException();
    }

    public Task<string> GetControlType()
    {
        throw new NotImplementedException();
    }

    public Task<IntPtr> GetHandle()
    {
        throw new NotImplementedException();
    }

    public Task<IElement> GetParent()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the parent window element.
    /// </summary>
    /// <returns>
    /// Task representing parent window.
    /// </returns>
    public Task<IElement> GetParentWindow()
    {
        return Task.FromResult(_parentWindow);
    }

    /// <summary>
    /// Set internally the parent window for this Web element instance.
    /// </summary>
    /// <param name="parentWindow">The element which is the element's parent window.</param>
    /// <returns>
    /// Task representing the completion.
    /// </returns>
    public Task SetParentWindow(IElement parentWindow)
    {
        _parentWindow = parentWindow;
        return Task.CompletedTask;
    }

    public Task<int> GetProcessId()
    {
        return Task.FromResult(55);
    }

    public Task<string> GetText()
    {
        return Task.FromResult(string.Empty);
    }

    public Task<string> GetXPath()
    {
        return Task.FromResult(XPath);
    }

    public async Task<bool> GlobalLeftClick()
    {
        // The click is attempted only if the mouse move succeeded, so false means either the move
        // or the click failed.
        bool mouseMoved = await MoveMouseToElemCentre();
        if (mouseMoved)
            mouseMoved = await _inputSimulator.LeftButtonClick();
        return mouseMoved;
    }

    public async Task<bool> GlobalRightClick()
    {
        bool mouseMoved = await MoveMouseToElemCentre();
        if (mouseMoved)
            mouseMoved = await _inputSimulator.RightButtonClick();
        return mouseMoved;
    }

    public async Task<bool> InsertText(string text)
    {
        // The text goes into the message's Value field; every other action leaves Value null.
        string actionMessageStr = CreateActionMessage(action: "insertText", value: text);
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        return true;
    }

    public Task<bool> KeyDown(VirtualKeyCode key)
    {
        throw new NotImplementedException();
    }

    public Task<bool> KeyUp(VirtualKeyCode key)
    {
        throw new NotImplementedException();
    }

    public async Task<bool> LeftClick()
    {
        string actionMessageStr = CreateActionMessage(action: "leftClick");
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        return true;
    }

    public Task<bool> PressKeys(string pressedKeys)
    {
        throw new NotImplementedException();
    }

    public async Task<bool> RightClick()
    {
        string actionMessageStr = CreateActionMessage(action: "rightClick");
        _logger.Info(actionMessageStr);
        await _webCommunicator.SendMessageAsync(actionMessageStr);
        return true;
    }

    public Task<bool> TryGetClassName(out string className)
    {
        className = "";
        return Task.FromResult(true);
    }

    public Task<bool> TryGetFrameworkId(out string frameworkId)
    {
        throw new NotImplementedException();
    }

    public Task<bool> TryGetName(out string name)
    {
        name = "";
        return Task.FromResult(true);
    }

    public async Task<bool> TypeText(string text)
    {
        // The element is clicked at its centre to take focus, END moves the caret to the end so
        // the text is appended rather than inserted mid-field, and then the text is typed; each
        // step runs only if the previous one returned true.
        bool isTextTypedCorrectly = await GlobalLeftClick();

        if (isTextTypedCorrectly)
        {
            isTextTypedCorrectly = await _inputSimulator.KeyPress(VirtualKeyCode.END);
        }

        if (isTextTypedCorrectly)
        {
            isTextTypedCorrectly = await _inputSimulator.TypeText(text);
        }

        return isTextTypedCorrectly;
    }

    public override string ToString()
    {
        return $"XPath: {XPath}; X: {X}; Y: {Y}; Width: {Width}; Height: {Height}; AutomationFramework: {AutomationFramework}; ElementType: {ElementType}.";
    }

    // internal methods

    private async Task<bool> MoveMouseToElemCentre()
    {
        (double x, double y) = GetElemAbsCentreCoords();
        return await _inputSimulator.MoveMouseTo(x, y);
    }

    /// <summary>
    /// Returns the absolute coordinates of the centre of the element.
    /// </summary>
    private (double, double) GetElemAbsCentreCoords()
    {
        try
        {
            // Computed in int arithmetic before widening to double, so odd sums are truncated: X =
            // 10, Width = 5 gives (10 + 10 + 5) / 2 = 12, not 12.5.
            double centreX = (X + X + Width) / 2;
            double centreY = (Y + Y + Height) / 2;
            return (centreX, centreY);
        }
        catch (Exception exc)
        {
            _logger.Debug(exc.ToString());
            // On an exception the error is logged at debug level and (0, 0) is returned, so the
            // mouse would be sent to the screen origin.
            return (0, 0);
        }
    }

    private string CreateActionMessage(string action, string value = null)
    {
        // Every action uses the same Timeout of 30; only Value differs between actions.
        var actionMessage = new ActionMessageDTO
        {
            XPath = this.XPath,
            Action = action,
            Timeout = 30,
            Value = value
        };
        // Property names in the JSON follow ActionMessageDTO's members under the serializer's
        // default settings.
        return JsonSerializer.Serialize(actionMessage);
    }

    #region IDisposable

    private bool disposedValue;
    /// <summary>
    /// disposedValue makes repeated calls harmless; no resources are released here.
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
        // Tells the garbage collector not to run a finalizer for this instance once Dispose has
        // been called.
        GC.SuppressFinalize(this);
    }
    #endregion
}
