/*
 * Describes a queued notification that sends one plain-text mail through a stored entry chosen by
 * ItemId, and converts itself to and from an XML fragment and a name-to-value dictionary. Do
 * builds the message, finds the matching entry among those loaded from EntryStore and hands the
 * message to it. The five public fields are the whole task state that every conversion reads or
 * fills.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Security;

using Newtonsoft.Json;

internal sealed class SendMailTask : BackgroundTask {
    public string ItemId;

    // settings of the mail
    public string SenderAddress; // from
    public string RecipientAddress; // to
    public string Subject; // subject
    public string Body; // body

    protected override string Description {
        get {
            return StringTable.Get(25950);
        }
    }

    /// <summary>
    /// The message is built before the lookup, so FormatText runs on subject and body even when the
    /// entry is missing and the task fails.
    /// </summary>
    protected override void Do() {
        MailMessage mailMessage = new MailMessage {
            From = new MailAddress(SenderAddress, StringTable.Get(25987)),
            Subject = FormatText(Subject),
            IsBodyHtml = false,
            Body = FormatText(Body)
        };

        // If several loaded entries share the ItemId, the first one wins; when none match, the
        // task ends with an EntryNotFound error carrying the id.
        CacheEntry3 value = EntryStore.LoadEntries().Where(a => a.ItemId == ItemId).FirstOrDefault();
        if (value == null) {
            throw new StoreException(ErrorCode.EntryNotFound, ItemId);
        }
        mailMessage.To.Add(RecipientAddress);
        value.SendMail(mailMessage);
    }

    internal override TaskCategory Kind {
        get {
            return TaskCategory.Notification;
        }
    }

    protected override string SerializeTaskDetails() {
        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.AppendFormat(StringTable.Get(26036), StringTable.Get(26043), ItemId);
        // SecurityElement.Escape replaces XML special characters such as < and & so free text
        // cannot break the element structure that DeserializeTask reads back.
        stringBuilder.AppendFormat(StringTable.Get(26036), StringTable.Get(26076), SecurityElement.Escape(SenderAddress));
        stringBuilder.AppendFormat(StringTable.Get(26036), StringTable.Get(26085), SecurityElement.Escape(RecipientAddress));
        stringBuilder.AppendFormat(StringTable.Get(26036), StringTable.Get(26090), SecurityElement.Escape(Subject));
        stringBuilder.AppendFormat(StringTable.Get(26036), StringTable.Get(25115), SecurityElement.Escape(Body));

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Each field comes from a named child element; a missing child makes the indexer return null
    /// and the InnerText read throw, so partial XML is not accepted.
    /// </summary>
    protected override BackgroundTask DeserializeTask(string serializedTask) {
        var xmlDocument = SafeXmlDocument.FromXml(serializedTask);
        var documentElement = xmlDocument.DocumentElement;

        return new SendMailTask {
            ItemId = documentElement[StringTable.Get(25149)].InnerText,
            SenderAddress = documentElement[StringTable.Get(25131)].InnerText,
            RecipientAddress = documentElement[StringTable.Get(25176)].InnerText,
            Subject = documentElement[StringTable.Get(25165)].InnerText,
            Body = documentElement[StringTable.Get(25202)].InnerText
        };
    }

    protected override void ToHRDictInternal(Dictionary<string, object> dict, bool concise = true) {
        dict[StringTable.Get(25191)] = ItemId;
        dict[StringTable.Get(24581)] = SenderAddress;
        dict[StringTable.Get(24701)] = Body;
        dict[StringTable.Get(24775)] = Subject;
        dict[StringTable.Get(24783)] = RecipientAddress;
    }

    /// <summary>
    /// Only keys found in the dictionary overwrite a field, so absent keys leave the current values
    /// unchanged.
    /// </summary>
    protected override void FromHRDictInternal(Dictionary<string, object> dict) {
        object obj;
        if (dict.TryGetValue(StringTable.Get(24817), out obj)) {
            ItemId = obj.ToString();
        }
        object obj2;
        if (dict.TryGetValue(StringTable.Get(24805), out obj2)) {
            SenderAddress = obj2.ToString();
        }
        object obj3;
        if (dict.TryGetValue(StringTable.Get(24802), out obj3)) {
            RecipientAddress = obj3.ToString();
        }
        object obj4;
        if (dict.TryGetValue(StringTable.Get(24813), out obj4)) {
            Subject = obj4.ToString();
        }
        object obj5;
        if (dict.TryGetValue(StringTable.Get(24853), out obj5)) {
            Body = obj5.ToString();
        }
    }
}
