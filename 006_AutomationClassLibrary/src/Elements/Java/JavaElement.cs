/*
 * Wraps one node of a Java accessibility tree, identified by a VM id and a native context handle.
 * At construction it takes a single snapshot of the node's name, role, states, child count and
 * bounds through JabHelper. GetParent and GetChildren build fresh JavaElement instances from
 * handles returned by the bridge; each takes its own snapshot and shares the same input simulator,
 * parent window and logger. XPath is built by walking up through those parents and indexing each
 * node among siblings of the same role by matching bounds. Mouse actions aim at the centre of the
 * cached bounds, while InsertText writes text through the bridge without simulating keys.
 */
using AutomationClassLibrary.Enums;
using AutomationClassLibrary.Helpers;
using AutomationClassLibrary.Interfaces;
using static AutomationClassLibrary.Helpers.JabHelper;

namespace AutomationClassLibrary.Elements.Java
{
    public partial class JavaElement : IElement, IDisposable
    {

        #region private fields

        /// <summary>
        /// Passed together with the handle to every JabHelper call; GetProcessId returns it
        /// directly.
        /// </summary>
        private int _vmID;
        private nint _javaElementHandle;
        private string? _name;
        private string? _description;
        private string? _role;
        private string? _roleInEnglish;
        private string? _states;
        private string? _statesInEnglish;
        /// <summary>
        /// Upper bound for the loop in GetChildren. It is read once at construction, so a later
        /// change in the live child count is not seen by this instance.
        /// </summary>
        private int? _childrenCount;
        private string? _xPath;
        private bool? _accessibleText;


        #endregion

        #region public fields

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Taken from the property snapshot. GetXPathRecursively stops climbing when it reaches a
        /// node whose value is -1.
        /// </summary>
        public readonly int? IndexInParent;

        /// <summary>
        /// While the cached _xPath is null or empty, each read computes the path again by blocking
        /// on GetXPath.
        /// </summary>
        public string XPath
        {
            get
            {
                return string.IsNullOrEmpty(_xPath)
                ? GetXPath().Result
                : _xPath;

            }
        }

        #endregion

        #region injected services

        private IInputSimulator _inputSimulator { get; init; }
        private IElement _parentWindow { get; init; }

        #endregion

        public JavaElement(int vmID, nint javaElementPtr, IInputSimulator inputSimulator, IElement parentWindow, ILogger logger, ElementType elementType = ElementType.Regular)
        {
            _logger = logger;
            _vmID = vmID;
            _javaElementHandle = javaElementPtr;

            // The null-conditional reads tolerate a null snapshot, but the Value accesses for X,
            // Y, Width and Height throw if it is null. Construction therefore fails for a handle
            // that yields no properties.
            var properties = GetJavaElementProperties(_javaElementHandle);

            (_name, _description, _role, _roleInEnglish, _states, _statesInEnglish, IndexInParent, _childrenCount, X, Y, Width, Height, _accessibleText)
                = (properties?.Name, properties?.Description, properties?.Role, properties?.RoleInEnglish, properties?.States,
                properties?.StatesInEnglish, properties?.IndexInParent, properties?.ChildrenCount, properties!.Value.X, properties!.Value.Y,
                properties!.Value.Width, properties!.Value.Height, properties?.AccessibleText);

            _inputSimulator = inputSimulator;
            _parentWindow = parentWindow;
            AutomationFramework = AutomationFramework.Java;
            ElementType = elementType;
        }

        public async Task<bool> LeftClick() => await GlobalLeftClick();
        public async Task<bool> RightClick() => await GlobalRightClick();

        public async Task<bool> GlobalLeftClick()
        {
            var isMoveMouseSuccess = await MoveMouseToElemCentre();

            if (isMoveMouseSuccess)
                return await _inputSimulator.LeftButtonClick();

            return false;
        }

        public async Task<bool> GlobalRightClick()
        {
            var isMoveMouseSuccess = await MoveMouseToElemCentre();

            if (isMoveMouseSuccess)
                return await _inputSimulator.RightButtonClick();

            return false;
        }

        public async Task<bool> DoubleLeftClick()
        {
            var isMoveMouseSuccess = await MoveMouseToElemCentre();

            if (isMoveMouseSuccess)
                return await _inputSimulator.LeftButtonDoubleClick();

            return false;

        }

        /// <summary>
        /// Sets the text through the accessibility bridge instead of simulated typing, so no click
        /// or focus change is needed. Any exception is logged and turned into false.
        /// </summary>
        public Task<bool> InsertText(string text)
        {
            try
            {
                SetTextContents(_vmID, _javaElementHandle, text);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Simulated alternative to InsertText: click, press End so the typed text lands after
        /// existing content, then type. Each step runs only if the previous one succeeded.
        /// </summary>
        public async Task<bool> TypeText(string text)
        {
            var isSuccess = await GlobalLeftClick();

            if (isSuccess)
                isSuccess = await _inputSimulator.KeyPress(VirtualKeyCode.END);

            if (isSuccess)
                isSuccess = await _inputSimulator.TypeText(text);

            return isSuccess;
        }

        /// <summary>
        /// Prefers the sentence from the accessible text info and falls back to the cached name
        /// when that sentence is null or empty. An exception from the bridge yields an empty
        /// string.
        /// </summary>
        public Task<string> GetText()
        {
            try
            {
                var textItems = JabHelper.GetAccessibleTextInfo(_vmID, _javaElementHandle);

                return Task.FromResult(string.IsNullOrEmpty(textItems.Sentence) ? _name! : textItems.Sentence);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return Task.FromResult("");
            }
        }

        public Task<string> GetXPath()
        {
            try
            {
                return GetXPathRecursively("", this);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return Task.FromResult("");
            }
        }

        /// <summary>
        /// Builds the path bottom-up, prepending one segment per level. Example: a 'push button'
        /// that is the second same-role child of a panel whose IndexInParent is -1 first becomes
        /// 'push button[1]/'. When the walk reaches the panel, it returns 'push button[1]'.
        /// </summary>
        private Task<string> GetXPathRecursively(string currentXPath, JavaElement currentElement)
        {
            var parentElementAt = (JavaElement?)currentElement.GetParent().Result;

            // GetParent yields null only when building the parent throws, so this ends the walk at
            // a node whose parent cannot be read.
            if (parentElementAt is null)
                return Task.FromResult(currentXPath.TrimEnd('/'));

            var controlType = currentElement.GetControlType().Result;

            var elemsWithSimilarType = parentElementAt.GetChildren().Result.Where(sibling => sibling.GetControlType().Result == controlType)
                .Select(sibling => (JavaElement)sibling).ToList();

            // A node whose IndexInParent is -1 ends the walk without adding its own segment.
            if (currentElement.IndexInParent == -1)
                return Task.FromResult(currentXPath.TrimEnd('/'));

            // Siblings are matched by identical bounds rather than by reference, because each
            // GetChildren call creates new instances. If none match, FindIndex gives -1 and the
            // segment reads '[-1]'. Two same-role siblings with equal bounds both get the first
            // matching index.
            var indexAt = elemsWithSimilarType.FindIndex(x => x.X == currentElement.X && x.Y == currentElement.Y
                && x.Height == currentElement.Height && x.Width == currentElement.Width);

            currentXPath = controlType + "[" + indexAt + "]" + "/" + currentXPath;

            return GetXPathRecursively(currentXPath, parentElementAt);
        }

        public Task<string> GetControlType()
        {
            return Task.FromResult(_role ?? "");
        }

        public Task<bool> TryGetClassName(out string className)
        {
            className = "SunAwt";

            return Task.FromResult(true);
        }

        public Task<bool> TryGetFrameworkId(out string frameworkId)
        {
            frameworkId = "";

            return Task.FromResult(true);
        }

        /// <summary>
        /// Each call asks the bridge for the parent handle and builds a new element with its own
        /// snapshot, sharing this element's simulator, parent window and logger. Errors are logged
        /// and give null.
        /// </summary>
        public Task<IElement?> GetParent()
        {
            IElement? parentElement = null;

            try
            {
                var parentHandle = GetAccessibleParentFromContext(_vmID, _javaElementHandle);
                parentElement = new JavaElement(_vmID, parentHandle, _inputSimulator, _parentWindow, _logger, ElementType.Regular);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            return Task.FromResult(parentElement);
        }

        /// <summary>
        /// Returns the children that are visible and of a known role.
        /// </summary>
        public Task<List<IElement>> GetChildren()
        {
            var children = new List<IElement>();
            try
            {
                // When _childrenCount is null, the comparison is false and the loop does not run,
                // giving an empty list.
                for (int childIndex = 0; childIndex < _childrenCount; childIndex++)
                {
                    var childHandle = GetAccessibleChildFromContext(_vmID, _javaElementHandle, childIndex);
                    var childElement = new JavaElement(_vmID, childHandle, _inputSimulator, _parentWindow, _logger, ElementType.Regular);

                    // A child whose _statesInEnglish is null makes Contains throw. The catch logs
                    // it and returns the children collected before that index, skipping the rest.
                    if (childElement._roleInEnglish == "unknown" || !childElement._statesInEnglish!.Contains("visible"))
                        continue;

                    children.Add(childElement);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            return Task.FromResult(children);
        }

        /// <summary>
        /// Reports false when the cached name is null or empty, although the out value is still
        /// set.
        /// </summary>
        public Task<bool> TryGetName(out string name)
        {
            name = _name!;
            return Task.FromResult(!string.IsNullOrEmpty(name));
        }

        public Task<int> GetProcessId()
        {
            return Task.FromResult(_vmID);
        }

        public Task<string> GetAutomationId()
        {
            return Task.FromResult("");

        }

        public Task<nint> GetHandle() => Task.FromResult(_javaElementHandle);

        // Misc
        private async Task<bool> MoveMouseToElemCentre()
        {
            // No offset is added here, so the pointer goes to the exact centre of the bounds
            // cached at construction, even if the component has moved since then.
            var point = GetElemAbsCentreCoords();

            return await _inputSimulator.MoveMouseTo(point.x, point.y);
        }

        private (double x, double y) GetElemAbsCentreCoords()
        {
            try
            {
                // The division happens in integers before widening: X=10, Width=5 gives 12.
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
        /// Same click, Ctrl+A, Delete chain as the image element, returning false at the first step
        /// that fails.
        /// </summary>
        public async Task<bool> ClearTextField()
        {
            var isSuccess = await GlobalLeftClick();

            if (isSuccess)
                isSuccess = await _inputSimulator.PressKeys(new List<VirtualKeyCode> { VirtualKeyCode.CONTROL }, VirtualKeyCode.VK_A);

            if (isSuccess)
                isSuccess = await _inputSimulator.KeyPress(VirtualKeyCode.DELETE);

            return isSuccess;
        }
        /// <summary>
        /// Requires both 'showing' and 'visible' in the cached states; a null state string gives
        /// false instead of throwing. Contains matches substrings, so any state name containing
        /// these words also counts.
        /// </summary>
        public bool IsShowing()
        {
            return _statesInEnglish is not null && _statesInEnglish.Contains("showing")
                && _statesInEnglish.Contains("visible");
        }

        #region overrides

        public override string ToString()
        {
            return $"States: {_statesInEnglish}; X: {X}; Y: {Y}; Width: {Width}; Height: {Height}";
        }


        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~JavaElement()
        {
            Dispose(disposing: false);
        }

        #endregion

        #region dispose pattern

        private bool disposedValue;
        private AutomationClassLibrary.Interfaces.ILogger _logger;


        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public AutomationFramework AutomationFramework { get; set; }
        public ElementType ElementType { get; set; }
    }
}
