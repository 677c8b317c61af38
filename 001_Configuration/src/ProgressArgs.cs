using System;

namespace Configuration { sealed class ProgressArgs : EventArgs {
        public AutomationTask Task;

        /// <summary>
        /// The task is parsed when the args are built, so malformed XML throws here, not in a
        /// handler.
        /// </summary>
        public ProgressArgs(string xml) {
            Task = AutomationTask.FromXml(xml);
        }
    }
}
