/*
 * A list of items copied from a sequence, carrying a key set at construction and changeable only
 * by subclasses.
 */
using System.Collections.Generic;

namespace VideoTrimmer.Helpers
{
    public class KeyedList<TKey, TItem> : List<TItem>
    {
        public TKey Key
        {
            get;
            protected set;
        }

        public KeyedList(TKey key, IEnumerable<TItem> items)
            : base(items)
        {
            Key = key;
        }
    }
}
