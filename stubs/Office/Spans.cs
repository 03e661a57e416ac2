// Part of the stand-in Office: the live spans of a text, as Word's ranges and PowerPoint's text
// ranges are live. A span moves with edits before it and grows with text inserted into it;
// a span ending where text is inserted does not take it in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfficeStandIn
{
    public class Span
    {
        internal int start, end;
        internal bool open;   // takes in text inserted at its end, as a whole text does
    }

    internal class Spans
    {
        private readonly List<WeakReference> live = new List<WeakReference>();

        internal void Track(Span span)
        {
            if (live.Count > 256) live.RemoveAll(w => !w.IsAlive);
            live.Add(new WeakReference(span));
        }

        // [s, e) was replaced by n characters.
        internal void Replaced(int s, int e, int n)
        {
            int delta = n - (e - s);
            foreach (WeakReference w in live)
            {
                Span r = w.Target as Span;
                if (r == null) continue;
                int start = r.start <= s ? r.start : (r.start >= e ? r.start + delta : s);
                int end = r.end < s || r.end == s && !r.open ? r.end : (r.end >= e ? r.end + delta : s + n);
                r.start = start;
                r.end = Math.Max(start, end);
            }
        }
    }

    internal static class Formats
    {
        // The value that all the formats agree on, else the application's word for mixed.
        internal static V Agreed<T, V>(IList<T> formats, Func<T, V> slot, V mixed)
        {
            List<V> values = formats.Select(slot).Distinct().ToList();
            return values.Count == 1 ? values[0] : mixed;
        }
    }
}
