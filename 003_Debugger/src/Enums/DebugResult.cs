/*
 * Three possible results: Cancel, Continue and StepInto.
 */
namespace Debugger.Enums
{
    public enum DebugResult
    {
        Cancel,
        Continue,
        StepInto,
    }
}
