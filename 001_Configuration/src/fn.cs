namespace Configuration
{
    internal static class fn
    {
        /// <summary>
        /// True for 1 to maxLength characters, each a lower-case letter, a digit, '-' or '_'.
        /// </summary>
        public static bool on(string id, int maxLength)
        {
            if (string.IsNullOrEmpty(id) || id.Length > maxLength)
                return false;
            foreach (char c in id)
                if (!((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_'))
                    return false;
            return true;
        }
    }
}
