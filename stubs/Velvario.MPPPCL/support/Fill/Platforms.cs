// Stand-in for Velvario.MPPPCL's support.Fill: the platforms the fill handle knows.
namespace Velvario.MPPPCL.support.Fill
{
    /// <summary>
    /// The platforms, numbered as AlveTra.Platform; the fill handle is drawn on the desktop (WinForms) only.
    /// </summary>
    public enum Platforms
    {
        WinForms, IOS, Android, WindowsPhone, OSX
    }
}
