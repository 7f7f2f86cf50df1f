/*
 * Represents an on-screen rectangle (X, Y, Width, Height) and acts on it only through simulated
 * mouse and keyboard input. Each click-based action first moves the pointer to the rectangle's
 * centre plus two adjustable offsets via MoveMouseToDesiredPoint, then asks the input simulator to
 * click. If the move fails, it returns false without clicking. Text entry and field clearing build
 * on that click and add key presses, stopping at the first step that fails. Tree and identity
 * queries have no underlying UI tree to consult, so they return fixed empty values, and the parent
 * window is only stored and handed back.
 */
using AutomationClassLibrary.Enums;
using AutomationClassLibrary.Interfaces;

namespace AutomationClassLibrary.Elements.Image
{
    public partial class ImageElement : IElement, IDisposable
    {

        #region injected services

        private readonly ILogger _logger;
        private readonly IInputSimulator _inputSimulator;
        /// <summary>
        /// Only handed back by GetParentWindow; the click position is computed from this element's
        /// own rectangle alone.
        /// </summary>
        private readonly IElement _parentWindow;

        #endregion

        #region public fields

        public string XPath { get; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Pixel shifts added to the rectangle's centre before the pointer moves.
        /// UpdateCenterPosOffset can change them at any time, so clicks aim wherever the latest
        /// values point.
        /// </summary>
        public int HorizontalCenterPosOffset { get; private set; }
        public int VerticalCenterPosOffset { get; private set; }
        #endregion

        #region constructor

        public ImageElement(int x, int y, int width, int height, int horizontalCenterPosOffset, int verticalCenterPosOffset,
            ILogger logger, IInputSimulator inputSimulator, IElement parentWindow, ElementType elementType = ElementType.Regular)
        {
            // An image element has no tree path, so XPath stays empty and ToString prints it
            // blank.
            XPath = "";
            X = x;
            Y = y;
            Width = width;
            Height = height;
            HorizontalCenterPosOffset = horizontalCenterPosOffset;
            VerticalCenterPosOffset = verticalCenterPosOffset;

            AutomationFramework = AutomationFramework.Image;
            ElementType = elementType;
            _logger = logger;
            _inputSimulator = inputSimulator;
            _parentWindow = parentWindow;
        }

        #endregion

        /// <summary>
        /// The tree and identity queries below have nothing to look up for a bare rectangle, so
        /// each returns a fixed placeholder: no children, no parent, process id -1 and empty
        /// strings.
        /// </summary>
        public Task<List<IElement>> GetChildren()
        {
            return Task.FromResult(new List<IElement>());
        }

        public Task<IElement?> GetParent()
        {
            return Task.FromResult<IElement?>(null);
        }

        public Task<int> GetProcessId()
        {
            return Task.FromResult(-1);
        }

        public Task<string> GetAutomationId()
        {
            return Task.FromResult("");
        }

        public Task<string> GetXPath()
        {
            return Task.FromResult("");
        }

        public Task<string> GetControlType()
        {
            return Task.FromResult("");
        }

        #region Mouse and keyboard control


        /// <summary>
        /// Clicks only when the pointer move reports success; a failed move returns false with no
        /// button pressed. GlobalRightClick and DoubleLeftClick follow the same move-then-act
        /// order.
        /// </summary>
        public async Task<bool> GlobalLeftClick()
        {
            var moveMouseResult = await MoveMouseToDesiredPoint();
            if (moveMouseResult)
                return await _inputSimulator.LeftButtonClick();

            return false;
        }

        public async Task<bool> GlobalRightClick()
        {
            bool moveMouseResult = await MoveMouseToDesiredPoint();

            if (moveMouseResult)
                return await _inputSimulator.RightButtonClick();

            return false;
        }

        public async Task<bool> DoubleLeftClick()
        {
            var moveMouseResult = await MoveMouseToDesiredPoint();

            if (moveMouseResult)
                return await _inputSimulator.LeftButtonDoubleClick();

            return false;
        }
        /// <summary>
        /// There is no way to set an image's contents directly, so insertion falls back to clicking
        /// and typing through TypeText.
        /// </summary>
        public async Task<bool> InsertText(string text)
        {
            return await TypeText(text);
        }

        public async Task<bool> LeftClick() => await GlobalLeftClick();
        public async Task<bool> RightClick() => await GlobalRightClick();

        public Task<bool> TryGetClassName(out string className)
        {
            className = "Image";

            return Task.FromResult(true);
        }

        public Task<bool> TryGetFrameworkId(out string frameworkId)
        {
            frameworkId = "Image";

            return Task.FromResult(true);
        }

        public Task<bool> TryGetName(out string name)
        {
            name = GetText().Result;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded, so a failed click means no keys are
        /// sent and the method returns false.
        /// </summary>
        public async Task<bool> TypeText(string text)
        {
            var leftClickResult = await LeftClick(); // This places the cursor at the desired text field

            if (leftClickResult)
                leftClickResult = await _inputSimulator.KeyPress(VirtualKeyCode.END); // Makes sure the cursor is at the end of the text box.

            if (leftClickResult)
                return await _inputSimulator.TypeText(text);

            return false;
        }

        #endregion

        #region misc

        private async Task<bool> MoveMouseToDesiredPoint()
        {
            var point = GetImageCentreCoords();

            // Example: X=100, Width=50 and a horizontal offset of 10 give a centre x of 125 and a
            // pointer x of 135.
            return await _inputSimulator.MoveMouseTo(point.x + HorizontalCenterPosOffset, point.y + VerticalCenterPosOffset);

        }
        private (double x, double y) GetImageCentreCoords()
        {
            try
            {
                // The sum is divided in integer arithmetic before it becomes a double, so an odd
                // total is truncated: X=10, Width=5 gives (10+10+5)/2 = 12, not 12.5.
                double x = (this.X + this.X + this.Width) / 2;
                double y = (this.Y + this.Y + this.Height) / 2;

                return (x, y);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.ToString());
                return (0, 0);
            }
        }

        #endregion

        /// <summary>
        /// A plain rectangle has no window handle, so the zero pointer is returned.
        /// </summary>
        public Task<IntPtr> GetHandle() => Task.FromResult(IntPtr.Zero);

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

        public Task<IElement?> GetParentWindow()
        {
            return Task.FromResult<IElement?>(_parentWindow);
        }

        /// <summary>
        /// Clicks into the field, selects everything with Ctrl+A and deletes it. The chain stops
        /// and returns false at the first step that fails.
        /// </summary>
        public async Task<bool> ClearTextField()
        {
            var isSuccess = await GlobalLeftClick(); // This places the cursor at the desired text field

            if (isSuccess)
                isSuccess = await _inputSimulator.PressKeys(new List<VirtualKeyCode> { VirtualKeyCode.CONTROL }, VirtualKeyCode.VK_A);

            if (isSuccess)
                isSuccess = await _inputSimulator.KeyPress(VirtualKeyCode.DELETE);

            return isSuccess;
        }

        /// <summary>
        /// Only affects later clicks and typing, because the offsets are read each time the pointer
        /// is moved.
        /// </summary>
        public void UpdateCenterPosOffset(int x, int y)
        {
            HorizontalCenterPosOffset = x;
            VerticalCenterPosOffset = y;
        }

        public override string ToString()
        {
            return $"XPath: {XPath}; X: {X}; Y: {Y}; Width: {Width}; Height: {Height}; AutomationFramework: {AutomationFramework}; ElementType: {ElementType}.";
        }

        #region dispose pattern

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public AutomationFramework AutomationFramework { get; set; }
        public ElementType ElementType { get; set; }
    }
}
