/*
 * Collects the text ranges of a shape, recursing into grouped items and reading every table cell;
 * any exception ends the walk, and the ranges gathered so far are returned.
 */
using System.Collections.Generic;

namespace AdlamOffice
{
    public partial class PowerPointFeatures
    {
        private static IEnumerable<object> ShapeText(dynamic sh)
        {
            var list = new List<object>();
            try
            {
                if ((int)sh.Type == 6)
                {
                    // Recursion flattens nested groups, so ranges come out in group item order.
                    foreach (var g in sh.GroupItems) list.AddRange(ShapeText(g));
                }
                else if ((int)sh.HasTable == msoTrue)
                {
                    dynamic t = sh.Table;
                    // Rows and columns are 1-based; a 2x3 table yields six ranges, with row 1
                    // first.
                    for (int r = 1; r <= (int)t.Rows.Count; r++)
                        for (int c = 1; c <= (int)t.Columns.Count; c++)
                            list.Add(t.Cell(r, c).Shape.TextFrame2.TextRange);
                }
                else if ((int)sh.HasTextFrame == msoTrue)
                {
                    list.Add(sh.TextFrame2.TextRange);
                }
            }
            catch { }
            return list;
        }
    }
}
