using System.Windows.Forms;

namespace Ralleza.Windows
{
    /// <summary>
    /// WinForms message boxes. The owner overloads take a window that implements IWin32Window
    /// (MainWindow does), so the box stays in front of it.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(IWin32Window owner, string text)
        {
            return MessageBox.Show(owner, text);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, text, caption, buttons);
        }
    }
}
