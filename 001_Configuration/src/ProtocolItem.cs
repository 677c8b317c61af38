using System.ComponentModel;

namespace Configuration
{
    /// <summary>
    /// One protocol of the main window's protocol list: its name and whether its protection is on.
    /// </summary>
    public sealed class ProtocolItem : INotifyPropertyChanged
    {
        private bool enabled;

        public ProtocolItem(Protocol type, string name)
        {
            Type = type;
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Protocol Type { get; }

        public string Name { get; }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
            }
        }

        public override string ToString() => Name;
    }
}
