using System;

namespace CopySync.Models
{
    public class ClipboardItem
    {
        public string Text { get; set; } = "";
        public string Device { get; set; } = "";
        /// <summary>
        /// Set on each copy and orders the history; pinning changes only Modified.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public bool IsPinned { get; set; }
        public DateTime Modified { get; set; } // Last copy, pin or unpin; the newer side wins a merge
    }
}
