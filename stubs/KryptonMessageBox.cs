// Stand-in for the Krypton toolkit's message box (ComponentFactory.Krypton.Toolkit, outside code): hands on to
// System.Windows.Forms.MessageBox.

namespace ComponentFactory.Krypton.Toolkit
{
  public static class KryptonMessageBox
  {
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);

    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(text, caption, buttons, icon, defaultButton);
  }
}
