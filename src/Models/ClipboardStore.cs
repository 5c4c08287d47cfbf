/*
 * Holds the clipboard history behind one lock so the history window and SyncManager can share it.
 * Items are matched by Text alone, so each text appears once. Copies and pins come in through
 * AddItem and TogglePin, and Merge folds in another device's list. ToJson hands the result back
 * for upload. Each change ends in Normalize, which restores the order and the size limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CopySync.Models
{
    public class ClipboardStore
    {
        private readonly int _maxItems;
        private readonly object _lock = new object();
        private List<ClipboardItem> _items = new List<ClipboardItem>();

        public ClipboardStore(int maxItems)
        {
            _maxItems = maxItems;
        }

        public List<ClipboardItem> GetItems()
        {
            // Returns a copy of the list, but the items in it are the store's own objects.
            lock (_lock) return _items.ToList();
        }

        public void AddItem(string text, string device)
        {
            lock (_lock)
            {
                // The same text is one item, moved to the top
                var item = _items.FirstOrDefault(i => i.Text == text) ?? new ClipboardItem { Text = text };
                _items.Remove(item);
                item.Device = device;
                // A re-copied text gets a fresh Modified, so it wins a later Merge against an
                // older remote copy of the same text.
                item.Timestamp = item.Modified = DateTime.Now;
                _items.Insert(0, item);
                Normalize();
            }
        }

        public void TogglePin(ClipboardItem item)
        {
            lock (_lock)
            {
                item = _items.FirstOrDefault(i => i.Text == item.Text) ?? item; // A sync may have replaced the shown item
                item.IsPinned = !item.IsPinned;
                item.Modified = DateTime.Now;
                Normalize();
            }
        }

        public byte[] ToJson()
        {
            lock (_lock) return JsonSerializer.SerializeToUtf8Bytes(_items);
        }

        public void Merge(byte[] json)
        {
            // Parsed outside the lock, so malformed JSON throws here and leaves the store
            // unchanged; a JSON null counts as an empty list.
            var remoteItems = JsonSerializer.Deserialize<List<ClipboardItem>>(json) ?? new List<ClipboardItem>();
            lock (_lock)
            {
                foreach (var remote in remoteItems)
                {
                    int index = _items.FindIndex(i => i.Text == remote.Text);
                    if (index < 0) _items.Add(remote);
                    else if (remote.Modified > _items[index].Modified) _items[index] = remote;
                }
                Normalize();
            }
        }

        // Pinned first, then newest; above the limit the oldest unpinned items go
        private void Normalize()
        {
            _items = _items.OrderByDescending(i => i.IsPinned).ThenByDescending(i => i.Timestamp).ToList();
            // Sorting puts the oldest unpinned items last, so walking back from the end drops them
            // first and stops once the count is within the limit. Pinned items are never removed,
            // so with more pinned items than the limit the list stays over it and holds only
            // pinned items.
            for (int i = _items.Count - 1; i >= 0 && _items.Count > _maxItems; i--)
            {
                if (!_items[i].IsPinned) _items.RemoveAt(i);
            }
        }
    }
}
