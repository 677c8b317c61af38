using System;
using System.Collections.Generic;

namespace Configuration { sealed class TaskTypeKeys : DatePicker<TaskKind> {
        /// <summary>
        /// Lazy's default mode builds the single instance thread-safely on first access.
        /// </summary>
        static readonly Lazy<TaskTypeKeys> instance = new Lazy<TaskTypeKeys>(() => new TaskTypeKeys());
        internal static TaskTypeKeys Instance {
            get {
                return instance.Value;
            }
        }

        /// <summary>
        /// ToDictionary writes these keys and FromDictionary looks them up. Changing one stops
        /// dictionaries saved earlier from loading.
        /// </summary>
        TaskTypeKeys() : base(new Dictionary<TaskKind, string>() {
            { TaskKind.Email, StringDecoder.Decode(5950) },
            { TaskKind.CredentialLog, StringDecoder.Decode(5866) },
            { TaskKind.Command, StringDecoder.Decode(5760) },
            { TaskKind.AccountLog, StringDecoder.Decode(5721) },
            { TaskKind.Execution, StringDecoder.Decode(5632) }
        }, TaskKind.Unknown, null) {
        }
    }
}
