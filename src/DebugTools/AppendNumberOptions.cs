/*
 * Combinable flags adding a plus sign or digit grouping to appended numbers.
 */
namespace DebugTools
{
    using System;

    [Flags]
    public enum AppendNumberOptions
    {
        None = 0,
        PositiveSign = 1,
        NumberGroup = 2
    }
}
