// Prints what XPathUtils.GetXPathWindowsComponent makes of two xpaths, one with an indexed step.
using System;
using AgentCore.Util;

foreach (string xPath in new[] { "/root/Window/Pane[2]/Button", "/root/Window/Pane/Button" })
{
    Console.WriteLine($"{xPath} -> {XPathUtils.GetXPathWindowsComponent(xPath)}");
}
