/*
 * Immutable result of one board page: header, the page's lines, an optional hint and footer (null
 * when absent), and the zero-based page index and page count as BoardText.BuildPage computed them.
 */
using System.Collections.Generic;

namespace RentaVex.Core
{
    public sealed class BoardPage
    {
        public BoardPage(string header, string hint, IReadOnlyList<string> lines, string footer, int pageIndex, int pageCount)
        {
            Header = header;
            Hint = hint;
            Lines = lines;
            Footer = footer;
            PageIndex = pageIndex;
            PageCount = pageCount;
        }

        public string Header { get; }
        public string Hint { get; }
        public IReadOnlyList<string> Lines { get; }
        public string Footer { get; }
        public int PageIndex { get; }
        public int PageCount { get; }
    }
}
