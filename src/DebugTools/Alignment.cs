/*
 * Text placement flags: each combined value ORs one horizontal bit with one vertical bit, as
 * TopLeft 9 is Top 8 | Left 1.
 */
namespace DebugTools
{
    using System;

    [Flags]
    public enum Alignment
    {
        None = 0,
        Left = 1,
        Right = 2,
        HorizontalCenter = 4,
        Top = 8,
        Bottom = 0x10,
        VerticalCenter = 0x20,
        TopLeft = 9,
        TopRight = 10,
        TopCenter = 12,
        BottomLeft = 0x11,
        BottomRight = 0x12,
        BottomCenter = 20,
        CenterLeft = 0x21,
        CenterRight = 0x22,
        /// <summary>
        /// Center 0x24 is HorizontalCenter 4 | VerticalCenter 0x20.
        /// </summary>
        Center = 0x24
    }
}
