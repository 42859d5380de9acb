/*
 * Checks that UpdateList changes a list in place to match a new sequence, in its order, and keeps
 * the matched original items. On a SmartObservableCollection the whole update must raise a single
 * Reset notice.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Dazzle;
using Xunit;

namespace Tests.Core
{
    public class ListUtilsTests
    {
        [Fact]
        public void UpdateListMergesInPlaceInOrderWithOneNotice()
        {
            var list = new SmartObservableCollection<string> { "a", "c", "d" };
            var notices = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => notices.Add(e.Action);

            // Merging a, c, d with a, b, c inserts b after a, keeps c and removes d. This must
            // raise one Reset notice, not separate add and remove notices.
            ListUtils.UpdateList(list, new[] { "a", "b", "c" }, ListUtils.MatchString, ListUtils.MisMatchAll<string>(), ListUtils.MergeOrig<string>(), StringComparer.Ordinal);

            Assert.Equal(new[] { "a", "b", "c" }, list);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(notices));
        }

        [Fact]
        public void UpdateListMergesTheLastOriginalAfterAnInsert()
        {
            var list = new List<string> { "a", "c" };
            var merged = new List<string>();

            // The merge callback records each matched item and returns the original, so the list
            // keeps its own entries. Both a and c must reach it, including c after b has been
            // inserted in front of it.
            ListUtils.UpdateList(list, new[] { "a", "b", "c" }, ListUtils.MatchString, ListUtils.MisMatchAll<string>(), (orig, obj) => { merged.Add(obj); return orig; }, StringComparer.Ordinal);

            Assert.Equal(new[] { "a", "b", "c" }, list);
            Assert.Equal(new[] { "a", "c" }, merged);
        }
    }
}
