// Prints the JSON of two action messages: one with a value, one without (its "value" is left out).
using System;
using System.Text.Json;
using AutomationClassLibrary.DTOs;

Console.WriteLine(JsonSerializer.Serialize(new ActionMessageDTO { XPath = "/Window/Edit[1]", Action = "SetText", Value = "hello" }));
Console.WriteLine(JsonSerializer.Serialize(new ActionMessageDTO { XPath = "/Window/Button[2]", Action = "Click", Timeout = 10 }));
