using System;
using System.Net.Mail;

namespace Configuration
{
    internal static class EmailValidation
    {
        /// <summary>
        /// True when every comma-separated item is a mail address; an empty list is not valid.
        /// </summary>
        public static bool IsValidEmailList(string text)
        {
            string[] items = (text ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 0)
                return false;
            foreach (string item in items)
            {
                try
                {
                    new MailAddress(item.Trim());
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
