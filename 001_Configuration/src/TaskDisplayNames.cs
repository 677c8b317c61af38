using System;
using System.Collections.Generic;

namespace Configuration {
    /// <summary>
    /// Maps each task kind to the name shown for it. TaskKind.Unknown is handed to the base
    /// alongside the map.
    /// </summary>
    sealed class TaskDisplayNames : DatePicker<TaskKind> {
        /// <summary>
        /// Lazy's default mode builds the single instance thread-safely on first access.
        /// </summary>
        static readonly Lazy<TaskDisplayNames> instance = new Lazy<TaskDisplayNames>(() => new TaskDisplayNames());
        internal static TaskDisplayNames Instance {
            get {
                return instance.Value;
            }
        }

        TaskDisplayNames() : base(new Dictionary<TaskKind, string>() {
            { TaskKind.Email, StringDecoder.Decode(6029) },
            { TaskKind.CredentialLog, StringDecoder.Decode(6061) },
            { TaskKind.Command, StringDecoder.Decode(6076) },
            { TaskKind.AccountLog, StringDecoder.Decode(5964) },
            { TaskKind.Execution, StringDecoder.Decode(6015) }
        }, TaskKind.Unknown, null) {
        }
    }
}
