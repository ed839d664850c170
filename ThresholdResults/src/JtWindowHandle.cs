using System;
using System.Windows.Forms;

namespace ThresholdResults
{
  /// <summary>
  /// Class wrapping a window handle
  /// </summary>
  public class JtWindowHandle : IWin32Window
  {
    /// <summary>
    /// Handle to the window to be wrapped
    /// </summary>
    IntPtr _hwnd;

    /// <summary>
    /// Lets a raw window handle act as the owner of WinForms dialogs, for example
    /// Form.ShowDialog(owner).
    /// </summary>
    public JtWindowHandle(IntPtr h)
    {
      _hwnd = h;
    }

    /// <summary>
    /// Handle to the window
    /// </summary>
    public IntPtr Handle
    {
      get
      {
        return _hwnd;
      }
    }
  }
}
