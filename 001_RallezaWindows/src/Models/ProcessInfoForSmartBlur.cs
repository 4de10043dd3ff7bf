/*
 * Extends the window snapshot of ProcessInfoWithLocation with a browser type and full URL; both
 * added properties are get-only, so every value comes from the constructor.
 */
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using System;

namespace Ralleza.Windows.Models {
  public class ProcessInfoForSmartBlur : ProcessInfoWithLocation {
    public ProcessInfoForSmartBlur(IntPtr handle, string name, string fileDescription, WindowRect winRect, int zIndex, bool isPopup, BrowserType browserType, string fullUrl) :
      base(handle, name, fileDescription, winRect, zIndex, isPopup) {
      BrowserType = browserType;
      FullUrl = fullUrl;
    }

    public BrowserType BrowserType { get; }
    public string FullUrl { get; }
  }
}
