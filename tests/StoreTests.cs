/*
 * Checks ClipboardStore's ordering, de-duplication and limit with a limit of 3. It also checks
 * Merge when fed a serialized list, as a downloaded history would be.
 */
using System;
using System.Linq;
using System.Text.Json;
using CopySync.Models;
using Xunit;

namespace CopySync.Tests
{
    public class StoreTests
    {
        [Fact]
        public void AddItemKeepsOneItemPerTextNewestFirstAndPinnedWithinTheLimit()
        {
            var store = new ClipboardStore(3);
            store.AddItem("a", "pc1");
            store.AddItem("b", "pc1");
            store.TogglePin(store.GetItems().Single(i => i.Text == "a"));
            store.AddItem("c", "pc1");
            store.AddItem("b", "pc2");
            store.AddItem("d", "pc1");

            // Trace with a limit of 3: a, b, then pinning a and adding c gives [a, c, b].
            // Re-copying b moves it up to [a, b, c] with device pc2. Adding d gives [a, d, b, c],
            // and Normalize drops c, the oldest unpinned item.
            Assert.Equal(new[] { "a", "d", "b" }, store.GetItems().Select(i => i.Text));
            Assert.Equal("pc2", store.GetItems()[2].Device);
        }

        [Fact]
        public void MergeAddsMissingItemsLetsTheNewerChangeWinAndKeepsTheLimit()
        {
            var store = new ClipboardStore(3);
            store.AddItem("pinned here", "pc1");
            store.TogglePin(store.GetItems()[0]);
            store.AddItem("pinned there", "pc1");
            var hourAgo = DateTime.Now.AddHours(-1);
            var remote = new[]
            {
                new ClipboardItem { Text = "pinned here", Device = "pc2", Timestamp = hourAgo, Modified = hourAgo },
                new ClipboardItem { Text = "pinned there", Device = "pc2", Timestamp = hourAgo, Modified = DateTime.Now.AddHours(1), IsPinned = true },
                new ClipboardItem { Text = "only there", Device = "pc2", Timestamp = DateTime.Now.AddMinutes(1), Modified = DateTime.Now },
                new ClipboardItem { Text = "oldest", Device = "pc2", Timestamp = hourAgo.AddHours(-1), Modified = hourAgo },
            };

            store.Merge(JsonSerializer.SerializeToUtf8Bytes(remote));

            var items = store.GetItems();
            // The local pin of "pinned here" is newer than the remote change, so it keeps pc1. The
            // remote "pinned there" is newer and replaces the local item, pin included. Of the
            // four items, "oldest" is the oldest unpinned one and goes to keep the limit of 3.
            Assert.Equal(new[] { "pinned here", "pinned there", "only there" }, items.Select(i => i.Text));
            Assert.Equal(new[] { true, true, false }, items.Select(i => i.IsPinned));
            Assert.Equal(new[] { "pc1", "pc2", "pc2" }, items.Select(i => i.Device));
        }
    }
}
