using System.Collections.Generic;

namespace Configuration
{
    /// <summary>
    /// Route action: a call to the Windows service with a stored token.
    /// </summary>
    internal sealed class AccountLogEntry : FieldTask
    {
        public string Token;

        public string iu => Token;

        internal override TaskKind Type => TaskKind.Service;

        protected override FieldTask CreateEmpty() => new AccountLogEntry();

        protected override Dictionary<string, object> Fields() => new Dictionary<string, object> { [nameof(Token)] = Token };

        protected override void Set(string key, string value)
        {
            if (key == nameof(Token))
                Token = value;
        }
    }
}
