using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// Which parts of a screenshot the company's blur rules hide: windows whose process matches an
    /// application rule or whose browser address matches a domain rule, minus the windows on top of
    /// them.
    /// </summary>
    public static class BlurRules
    {
        /// <summary>
        /// A rule names the process ("chrome" or "chrome.exe") or its file description ("Google
        /// Chrome"), in any case.
        /// </summary>
        public static bool MatchesApplication(ProcessInfoWithLocation window, IEnumerable<ApiScreenshotBlurRule> rules)
        {
            return rules != null && rules.Any(r => IsSame(r?.Rule, window.Name) || IsSame(r?.Rule, window.FileDescription));
        }

        /// <summary>
        /// A rule names a host ("example.com"); it matches that host and its subdomains, with or
        /// without the scheme in the address.
        /// </summary>
        public static bool MatchesDomain(string url, IEnumerable<ApiScreenshotBlurRule> rules)
        {
            var host = GetHost(url);
            if (string.IsNullOrEmpty(host) || rules == null)
            {
                return false;
            }

            return rules.Select(r => GetHost(r?.Rule)).Where(r => !string.IsNullOrEmpty(r))
                .Any(r => host == r || host.EndsWith("." + r, StringComparison.Ordinal));
        }

        /// <summary>
        /// Screen rectangles to blur. Each matching window is cut by every non-popup window above it
        /// (lower ZIndex); a window fully covered leaves nothing.
        /// </summary>
        public static List<Rectangle> GetBlurRectangles(IReadOnlyCollection<ProcessInfoForSmartBlur> windows, SettingsInfoModel settings)
        {
            var result = new List<Rectangle>();
            var rectangles = windows.Select(w => new { Window = w, Rect = ToRectangle(w) }).ToList();

            foreach (var item in rectangles)
            {
                var window = item.Window;
                if (!MatchesApplication(window, settings.ApplicationBlurList) && !MatchesDomain(window.FullUrl, settings.DomainBlurList))
                {
                    continue;
                }

                var parts = new List<RectangleWithZIndex> { item.Rect };
                foreach (var onTop in rectangles.Where(x => !x.Window.IsPopup && x.Rect.IntersectsWithOnTop(item.Rect)))
                {
                    parts = parts.SelectMany(p => p.IntersectsWith(onTop.Rect)
                            ? p.SplitByOthers(new[] { onTop.Rect })
                            : new List<RectangleWithZIndex> { p })
                        .ToList();
                }

                result.AddRange(parts.Select(p => new Rectangle(p.X, p.Y, p.Width, p.Height)));
            }

            return result;
        }

        /// <summary>
        /// The parts of screen rectangles that fall on one screen, moved to that screen's image
        /// (origin at the screen's corner) and scaled to its pixels.
        /// </summary>
        public static List<Rectangle> ToScreenImage(IEnumerable<Rectangle> rectangles, Rectangle screenBounds, float scaleX, float scaleY)
        {
            return rectangles
                .Select(r => Rectangle.Intersect(r, screenBounds))
                .Where(r => r.Width > 0 && r.Height > 0)
                .Select(r => r.OffsetX(-screenBounds.X).OffsetY(-screenBounds.Y).Scale(scaleX, scaleY))
                .ToList();
        }

        private static RectangleWithZIndex ToRectangle(ProcessInfoWithLocation w)
        {
            return new RectangleWithZIndex(w.WinRect.Left, w.WinRect.Top,
                w.WinRect.Right - w.WinRect.Left, w.WinRect.Bottom - w.WinRect.Top, w.ZIndex, w.Name);
        }

        private static bool IsSame(string rule, string value)
        {
            if (string.IsNullOrWhiteSpace(rule) || string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            rule = rule.Trim();
            if (rule.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                rule = rule.Substring(0, rule.Length - 4);
            }

            return string.Equals(rule, value.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string GetHost(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }

            address = address.Trim();
            if (!address.Contains("://"))
            {
                address = "http://" + address;
            }

            if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                return null;
            }

            var host = uri.Host.ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }
    }
}
