/*
 * Turns an array of records into JSON, XML or CSV text and writes it to a file, with subclasses
 * supplying CreateRecordMap to turn each record into named values. Serialize picks the serializer
 * by format, and each serializer calls CreateRecordMap once per record, with CSV calling it once
 * more for the header. Nested dictionaries become nested XML elements, while CSV writes each
 * value's ToString.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

internal abstract class RecordExporter<TRecord> : CommandBase3
{
    public override string Name => ResourceStrings.Lookup(12402);

    protected override string Description => ResourceStrings.Lookup(12393);

    protected override HelpOption[] Options => new HelpOption[]
    {
        new HelpOption(ResourceStrings.Lookup(12467), ResourceStrings.Lookup(12458) + FormatList),
        new HelpOption(ResourceStrings.Lookup(12418), ResourceStrings.Lookup(12543))
    };

    protected abstract Dictionary<string, object> CreateRecordMap(TRecord record);

    protected void WriteFile(string path, FilterKind format, TRecord[] records)
    {
        File.WriteAllText(path, Serialize(format, records));
    }

    protected string Serialize(FilterKind format, TRecord[] records)
    {
        if (FilterKind.Json == format)
        {
            return Json(records);
        }

        if (FilterKind.Xml == format)
        {
            return Xml(records);
        }

        if (FilterKind.Csv == format)
        {
            return Csv(records);
        }

        // An unknown format produces empty text, so WriteFile then writes an empty file.
        return string.Empty;
    }

    private string Json(TRecord[] records)
    {
        return JsonConvert.SerializeObject(records.Select(record => CreateRecordMap(record)), Newtonsoft.Json.Formatting.Indented);
    }

    private string Xml(TRecord[] records)
    {
        XmlDocument document = new XmlDocument();

        document.AppendChild(document.CreateXmlDeclaration(ResourceStrings.Lookup(12497), ResourceStrings.Lookup(15896), null));

        // The root element is appended after the declaration, which makes it DocumentElement, the
        // parent of every record element below.
        document.AppendChild(document.CreateElement(ResourceStrings.Lookup(12505)));

        foreach (TRecord record in records)
        {
            XmlElement element = document.CreateElement(ResourceStrings.Lookup(15894));

            Add(document, element, CreateRecordMap(record));

            document.DocumentElement.AppendChild(element);
        }

        return Format(document);
    }

    private void Add(XmlDocument document, XmlElement element, Dictionary<string, object> record)
    {
        foreach (string node in record.Keys)
        {
            // Keys are used directly as element names, so CreateElement throws for a key that is
            // not a valid XML name.
            XmlElement children = document.CreateElement(node);

            // A nested dictionary recurses into the child element; any other value becomes its
            // text, with null written as empty.
            if (record[node] is Dictionary<string, object> value)
            {
                Add(document, children, value);
            }
            else
            {
                children.InnerText = record[node]?.ToString() ?? string.Empty;
            }

            element.AppendChild(children);
        }
    }

    private string Format(XmlDocument document)
    {
        StringBuilder builder = new StringBuilder();

        XmlWriterSettings settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = ResourceStrings.Lookup(16025),
            NewLineChars = ResourceStrings.Lookup(16020),
            NewLineHandling = NewLineHandling.Replace
        };

        // Disposing the writer flushes it, so the builder is read only after the using block.
        using (XmlWriter writer = XmlWriter.Create(builder, settings))
        {
            document.WriteTo(writer);
        }

        return builder.ToString();
    }

    private string Csv(TRecord[] records)
    {
        if (CollectionExtensions.IsNullOrEmpty(records))
        {
            return string.Empty;
        }

        List<string> collection = new List<string>();

        // Header names come from the first record's keys, and each row writes its own map's values
        // in order without comparing them to the header, so columns line up only if every map has
        // the same keys in the same order.
        collection.Add(string.Join(ResourceStrings.Lookup(16102), CreateRecordMap(records.First()).Keys.Select(key => CsvText.EscapeCsvField(key))));

        for (int index = 0; index < records.Length; index++)
        {
            collection.Add(string.Join(ResourceStrings.Lookup(16102), CreateRecordMap(records[index]).Values.Select(value => CsvText.EscapeCsvField(value))));
        }

        return string.Join(ResourceStrings.Lookup(16295), collection);
    }
}
