/*
 * Carries one page of items and its paging counts; PageCount is fixed at construction and ignores
 * later changes to TotalCount or PageSize.
 */
using System;
using System.Collections.Generic;

namespace Ralleza.Windows.Models {
  public class PagedList<T> {
    public int TotalCount { get; set; }
    public int PageSize { get; set; }
    public int PageCount { get; set; }
    public int CurrentPage { get; set; }
    public List<T> Items { get; set; } = new List<T>();

    public PagedList(IEnumerable<T> items, int total, int pageNum, int pageSize) {
      TotalCount = total;
      CurrentPage = pageNum;
      PageSize = pageSize;
      // Rounds up: total 25 with pageSize 10 gives 3; a pageSize of 0 or less gives 0 rather than
      // dividing by zero.
      PageCount = pageSize > 0 ? (int)Math.Ceiling(total / (double)pageSize) : 0;
      Items.AddRange(items);
    }

    /// <summary>
    /// A fresh empty instance is built on each access, with every count at zero.
    /// </summary>
    public static PagedList<T> Empty => new PagedList<T>(new List<T>(), 0, 0, 0);
  }
}
