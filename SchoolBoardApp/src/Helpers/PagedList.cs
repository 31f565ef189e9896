/*
 * Runs a query twice, once to count all rows and once to fetch one page, and keeps that page as a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SchoolBoardApp.Helpers
{
    /// <summary>
    /// One page of a query's results with what a pager needs.
    /// </summary>
    public class PagedList<T> : List<T>
    {
        public int PageIndex { get; private set; }
        public int TotalPages { get; private set; }
        public bool HasPreviousPage => PageIndex > 1;
        public bool HasNextPage => PageIndex < TotalPages;

        private PagedList(List<T> items, int count, int pageIndex, int pageSize)
        {
            PageIndex = pageIndex;
            // Rounded up: 23 items at 10 per page give 3 pages. No items give 0 pages, so
            // HasNextPage is false on page 1.
            TotalPages = (int)Math.Ceiling(count / (double)pageSize);
            AddRange(items);
        }

        public static PagedList<T> Create(IQueryable<T> source, int pageIndex, int pageSize)
        {
            var count = source.Count();
            // Page numbers start at 1, so page 3 of size 10 skips 20 rows. The index is not
            // checked against TotalPages.
            var items = source.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
            return new PagedList<T>(items, count, pageIndex, pageSize);
        }
    }
}
