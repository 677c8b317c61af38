using System.Collections.Generic;

namespace Configuration
{
    /// <summary>
    /// Route action: a remote command over SSH as User with a key file or the agent.
    /// </summary>
    internal sealed class LabelTarget : FieldTask
    {
        public string User;

        public string KeyPath;

        public int Interval;

        public bool UseAgent;

        public string Severity;

        public string iy => User;

        public string jc => KeyPath;

        public string iz { get => Severity; set => Severity = value; }

        public int jb => Interval;

        internal override TaskKind Type => TaskKind.Remote;

        protected override FieldTask CreateEmpty() => new LabelTarget();

        protected override Dictionary<string, object> Fields() => new Dictionary<string, object>
        {
            [nameof(User)] = User, [nameof(KeyPath)] = KeyPath, [nameof(Interval)] = Interval,
            [nameof(UseAgent)] = UseAgent, [nameof(Severity)] = Severity
        };

        protected override void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(User): User = value; break;
                case nameof(KeyPath): KeyPath = value; break;
                case nameof(Interval): Interval = int.TryParse(value, out int i) ? i : 0; break;
                case nameof(UseAgent): UseAgent = bool.TryParse(value, out bool b) && b; break;
                case nameof(Severity): Severity = value; break;
            }
        }
    }
}
