/*
 * Lists the display modes an icon can be drawn in.
 */
namespace CommonServersLib
{
    public enum IconMode
    {
        Normal,
        Grayscale,
        OverlayErrorSign
    }
}
