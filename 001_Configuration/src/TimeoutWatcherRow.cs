using System.ComponentModel;

namespace Configuration
{
    /// <summary>
    /// One row of the blocked-address grid: the block entry (dgc) and whether it sits in the
    /// paused category while GeoIP is in Allow mode. dgb refreshes the row after its address link
    /// was opened.
    /// </summary>
    internal sealed class TimeoutWatcher : INotifyPropertyChanged
    {
        public TimeoutWatcher(BlockEntry entry, bool paused)
        {
            dgc = entry;
            IsPaused = paused;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BlockEntry dgc { get; }

        public bool IsPaused { get; }

        public string IPAddress => dgc.Target.zx.ToString();

        public bool IsVisited => RecentItemStore.Contains(dgc.Target.zx);

        public void dgb()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisited)));
        }
    }
}
