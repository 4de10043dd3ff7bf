/*
 * Immutable snapshot of a window: its handle, name, file description, rectangle, z-index and popup
 * flag. Every property is get-only, so the values come only from the constructor.
 */
using System;
using Ralleza.Windows.Core.Services;

namespace Ralleza.Windows.Models {
  public class ProcessInfoWithLocation {
    public ProcessInfoWithLocation(IntPtr handle, string name, string fileDescription, WindowRect winRect, int zIndex, bool isPopup) {
      Handle = handle;
      Name = name;
      FileDescription = fileDescription;
      WinRect = winRect;
      ZIndex = zIndex;
      IsPopup = isPopup;
    }

    public IntPtr Handle { get; }
    public string Name { get; }
    public string FileDescription { get; }
    public WindowRect WinRect { get; }
    public int ZIndex { get; }
    public bool IsPopup { get; }
  }
}
