using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration {
    /// <summary>
    /// Base class for tasks.
    /// </summary>
    public abstract class AutomationTask : StatefulBase {
        public object Context2;

        internal AuthSettings Options;

        internal abstract TaskKind Type { get; }

        protected abstract string SerializeTaskDetails();

        protected abstract AutomationTask DeserializeTask(string xml);

        protected abstract void ToHRDictInternal(Dictionary<string, object> dict, bool flag = true);

        protected abstract void FromHRDictInternal(Dictionary<string, object> dict);

        /// <summary>
        /// Each known kind gets a fresh instance of its class; any other value, TaskKind.Unknown
        /// included, throws ValidationException. A new kind also needs entries in TaskTypeKeys and
        /// TaskDisplayNames, or ToDictionary fails to look it up.
        /// </summary>
        public static AutomationTask Create(TaskKind kind) => kind switch { TaskKind.Email => (AutomationTask)new EmailTask(),
                                                TaskKind.CredentialLog => (AutomationTask)new CredentialLogEntry(),
                                                TaskKind.Command => (AutomationTask)new CommandTask(),
                                                TaskKind.AccountLog => (AutomationTask)new AccountLogEntry(),
                                                TaskKind.Execution => (AutomationTask)new ExecutionTask(),
                                                _ => throw new ValidationException(EventCode.EventCode26),
                                              }
;

        public string ToXml() {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(StringDecoder.Decode(6116), (object)StringDecoder.Decode(6142));
            builder.AppendFormat(StringDecoder.Decode(6095), (object)StringDecoder.Decode(6110), (object)(int)Type);
            builder.AppendFormat(StringDecoder.Decode(6095), (object)StringDecoder.Decode(6123), (object)(int)State);
            if (Context != null) {
                // Context's own XML is escaped so it sits as plain text inside one element.
                // FromXml reads it back through InnerText and Payload.FromXml.
                builder.AppendFormat(StringDecoder.Decode(6095), (object)StringDecoder.Decode(6027), (object)SecurityElement.Escape(Context.ToXml()));
            }

            builder.Append(SerializeTaskDetails());
            builder.Append(Options?.ToXml());
            builder.AppendFormat(StringDecoder.Decode(6041), (object)StringDecoder.Decode(6142));
            return builder.ToString();
        }

        public static AutomationTask FromXml(string xml, object context = null) {
            XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            // The type element is required; without it, reading InnerText throws. The instance
            // from Create is only used to call DeserializeTask, which builds a new task from the
            // whole document.
            AutomationTask task = Create((TaskKind)int.Parse(root[StringDecoder.Decode(6032)].InnerText)).DeserializeTask(xml);
            // State and Context are optional. When absent, the task keeps the values
            // DeserializeTask gave it.
            if (root[StringDecoder.Decode(5933)] != null) {
                task.State = (ExportFormat)int.Parse(root[StringDecoder.Decode(5933)].InnerText);
            }

            if (root[StringDecoder.Decode(5835)] != null) {
                task.Context = Payload.FromXml(root[StringDecoder.Decode(5835)].InnerText);
            }

            task.Context2 = context;
            task.Options = AuthSettings.FromXml(root[StringDecoder.Decode(4712)]);
            return task;
        }

        public Dictionary<string, object> ToDictionary(bool flag = false) {
            // The kind is stored by its text key from TaskTypeKeys, so saved dictionaries do not
            // depend on enum numbers.
            Dictionary<string, object> dict = new Dictionary<string, object>() { [StringDecoder.Decode(4707)] = (object)TaskTypeKeys.Instance[Type] };
            ToHRDictInternal(dict, flag);
            return dict;
        }

        public static AutomationTask FromDictionary(Dictionary<string, object> dict) {
            // A dictionary with no type entry is rejected with the same error as an unknown kind.
            // All other keys are left to the subclass.
            if (dict.TryGetValue(StringDecoder.Decode(4708), out object typeKey)) {
                AutomationTask task = Create(TaskTypeKeys.Instance[typeKey as string]);
                task.FromHRDictInternal(dict);
                return task;
            } else
                throw new ValidationException(EventCode.EventCode26);
        }

        public string ToJson(bool flag) {
            return IndentedFormatter.ToIndentedString<object>(ToDictionary(flag), 0, false, StringDecoder.Decode(4735), null, false);
        }

        /// <summary>
        /// Only the length survives: "abc" becomes "***". Null and empty both give an empty string.
        /// </summary>
        protected string Mask(string value) => string.IsNullOrEmpty(value) ? string.Empty : new string('*', value.Length);
    }
}
