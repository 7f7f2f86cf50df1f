/*
 * Drives a Microsoft Edge instance through Selenium's EdgeDriver. OpenAsync creates the driver and
 * can navigate to a URL, SelectTab switches between window handles by index, and CloseBrowser or
 * Dispose quits the driver. Every operation catches its exceptions and logs them through the
 * injected logger, so callers see failures only in the log. _driver is null until OpenAsync
 * succeeds and again after CloseBrowser or Dispose.
 */
using AutomationClassLibrary.Interfaces;
using OpenQA.Selenium;
using OpenQA.Selenium.Edge;

namespace AutomationClassLibrary.Automation.Web;

public class EdgeWebBrowser : IWebBrowser
{
    public string StudioObjectId { get; set; } = "";
    
    private IWebDriver _driver;
    private bool disposedValue;
    private readonly ILogger _logger;

    public EdgeWebBrowser(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task. Each call builds a new driver and
    /// stores it in _driver. If creating the driver fails, _driver keeps its earlier value and the
    /// error is only logged.
    /// </summary>
    public Task OpenAsync(string url = "")
    {
        try
        {
            EdgeOptions options = new();
            // Removing the enable-automation switch and turning off the automation extension stop
            // Chromium from showing its "controlled by automated test software" bar.
            options.AddExcludedArgument("enable-automation");
            options.AddAdditionalOption("useAutomationExtension", false);
            options.AddArguments("--disable-notifications", "disable-infobars", "--disable-popup-blocking", "--start-maximized");

            EdgeDriverService driverService = EdgeDriverService.CreateDefaultService();
            // Keeps the driver service's console window from appearing next to the browser.
            driverService.HideCommandPromptWindow = true;

            _driver = new EdgeDriver(driverService, options);

            // A null, empty or whitespace URL opens the browser without navigating anywhere.
            if (!string.IsNullOrWhiteSpace(url))
                _driver.Navigate().GoToUrl(url);
        }
        catch (Exception ex)
        {
            _logger.Error($"Error in EdgeWebBrowser.OpenAsync: {ex}");
        }

        return Task.CompletedTask;
    }

    public void SelectTab(int tabIndex)
    {
        try
        {
            if (_driver == null)
            {
                _logger.Error("SelectTab called but Edge browser is not initialized.");
                return;
            }

            var handles = _driver.WindowHandles;
            // Indexes follow the order of WindowHandles. With 3 tabs, 0 to 2 are valid, and an
            // index of 3 or -1 is logged and ignored.
            if (tabIndex < 0 || tabIndex >= handles.Count)
            {
                _logger.Error($"SelectTab index {tabIndex} is out of range. Total tabs: {handles.Count}");
                return;
            }

            _driver.SwitchTo().Window(handles[tabIndex]);
        }
        catch (Exception ex)
        {
            _logger.Error($"Error in EdgeWebBrowser.SelectTab: {ex}");
        }
    }

    public void CloseBrowser()
    {
        try
        {
            _driver?.Quit();
            // Clearing the field makes a later Dispose skip Quit, and makes SelectTab report that
            // the browser is not initialized.
            _driver = null;
            _logger.Info("Edge browser closed successfully.");
        }
        catch (Exception ex)
        {
            _logger.Error($"Error while closing Edge browser: {ex}");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                try
                {
                    _driver?.Quit();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error during Edge driver quit: {ex}");
                }
                finally
                {
                    // Runs in finally, so the driver is released and cleared even when Quit threw.
                    _driver?.Dispose();
                    _driver = null;
                }
            }

            // The flag makes every call after the first do nothing.
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
