/*
 * Pins the JSON written for ActionMessageDTO: camelCase names, a missing value left out, and
 * timeout 30 whenever Timeout is not set.
 */
using System.Text.Json;
using AutomationClassLibrary.DTOs;
using Xunit;

namespace Tests;

public class ActionMessageTests
{
    [Fact]
    public void JsonIsCamelCaseAndLeavesOutAMissingValue()
    {
        Assert.Equal("{\"xPath\":\"/Window/Edit[1]\",\"action\":\"SetText\",\"value\":\"hi\",\"timeout\":30}",
            JsonSerializer.Serialize(new ActionMessageDTO { XPath = "/Window/Edit[1]", Action = "SetText", Value = "hi" }));
        // Setting Timeout to 5 replaces the 30 that is written when it is left unset.
        Assert.Equal("{\"xPath\":\"/Window/Button\",\"action\":\"Click\",\"timeout\":5}",
            JsonSerializer.Serialize(new ActionMessageDTO { XPath = "/Window/Button", Action = "Click", Timeout = 5 }));
    }
}
