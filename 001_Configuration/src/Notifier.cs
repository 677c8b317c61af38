/*
 * Passes a message unchanged to MessageHub.SendNotice, with nothing added.
 */
namespace Configuration
{
    static class Notifier
    {
        public static void Notify(string message)
        {
            MessageHub.SendNotice(message);
        }
    }
}
