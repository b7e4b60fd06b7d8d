/*
 * Defines the argument struct and delegate signature for hotkey notifications that carry an
 * integer identifier.
 */
namespace APPButton_CSharp
{
    public struct HotKeyEventArgs
    {
        public int identifer;
    }

    public delegate void HotkeyDelegate(object sender, HotKeyEventArgs e);
}
