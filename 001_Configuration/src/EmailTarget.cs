using System.Collections.Generic;

namespace Configuration
{
    /// <summary>
    /// Route action: an e-mail sent through one of the accounts (AccountName) to the recipients.
    /// </summary>
    internal sealed class EmailTarget : FieldTask
    {
        public string AccountName;

        public string Sender;

        public string Recipients;

        public string Subject;

        public string Message;

        public string jd => AccountName;

        public string jf => Sender;

        public string je => Recipients;

        public string jg { get => Subject; set => Subject = value; }

        public string ix { get => Message; set => Message = value; }

        internal override TaskKind Type => TaskKind.Email;

        protected override FieldTask CreateEmpty() => new EmailTarget();

        protected override Dictionary<string, object> Fields() => new Dictionary<string, object>
        {
            [nameof(AccountName)] = AccountName, [nameof(Sender)] = Sender, [nameof(Recipients)] = Recipients,
            [nameof(Subject)] = Subject, [nameof(Message)] = Message
        };

        protected override void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(AccountName): AccountName = value; break;
                case nameof(Sender): Sender = value; break;
                case nameof(Recipients): Recipients = value; break;
                case nameof(Subject): Subject = value; break;
                case nameof(Message): Message = value; break;
            }
        }
    }
}
