using System.Collections.Generic;

namespace Configuration
{
    /// <summary>
    /// Route action: a request to a web address, optionally with a user name and password.
    /// </summary>
    internal sealed class CredentialLogEntry : FieldTask
    {
        public string Address;

        public bool UseCredentials;

        public string Username;

        public string Password;

        public string Message;

        public string iv => Address;

        public bool iw => UseCredentials;

        public string ix { get => Message; set => Message = value; }

        internal override TaskKind Type => TaskKind.Account;

        protected override FieldTask CreateEmpty() => new CredentialLogEntry();

        protected override Dictionary<string, object> Fields() => new Dictionary<string, object>
        {
            [nameof(Address)] = Address, [nameof(UseCredentials)] = UseCredentials, [nameof(Username)] = Username,
            [nameof(Password)] = Password, [nameof(Message)] = Message
        };

        protected override void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(Address): Address = value; break;
                case nameof(UseCredentials): UseCredentials = bool.TryParse(value, out bool b) && b; break;
                case nameof(Username): Username = value; break;
                case nameof(Password): Password = value; break;
                case nameof(Message): Message = value; break;
            }
        }
    }
}
