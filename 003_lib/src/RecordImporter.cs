/*
 * Reads a JSON, XML or CSV file into an array of records, turning each entry into a string-keyed
 * dictionary that the subclass's CreateRecord converts. For each format one method splits the
 * content into entries and another builds a dictionary per entry, recursing into nested JSON
 * objects and multi-child XML elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal abstract class RecordImporter<TRecord> : CommandBase3
{
    public override string Name => ResourceStrings.Lookup(1149);

    protected override string Description => ResourceStrings.Lookup(1138);

    protected override HelpOption[] Options => new HelpOption[]
    {
        new HelpOption(ResourceStrings.Lookup(1121), ResourceStrings.Lookup(1208) + FormatList),
        new HelpOption(ResourceStrings.Lookup(1271), ResourceStrings.Lookup(1260))
        {
            DefaultValue = ResourceStrings.Lookup(1224)
        }
    };

    protected abstract TRecord CreateRecord(Dictionary<string, object> values);

    protected TRecord[] ReadFile(string path, FilterKind format)
    {
        string content = File.ReadAllText(path);

        if (FilterKind.Json == format)
        {
            return Json(content);
        }

        if (FilterKind.Xml == format)
        {
            return Xml(content);
        }

        if (FilterKind.Csv == format)
        {
            return Csv(content);
        }

        // An unknown format still reads the file but yields no records.
        return new TRecord[0];
    }

    private TRecord[] Json(string content)
    {
        // The inner Json call resolves to the dictionary overload, which converts nested objects
        // before CreateRecord sees them.
        return JsonConvert.DeserializeObject<Dictionary<string, object>[]>(content).Select(item => CreateRecord(Json(item))).ToArray();
    }

    private TRecord[] Xml(string content)
    {
        return SafeXmlDocument.Parse(content).RootNodes.Select(node => CreateRecord(Xml(node))).ToArray();
    }

    private TRecord[] Csv(string content)
    {
        string[][] rows = CsvText.ParseCsvRows(content);

        if (false == rows.Any())
        {
            return new TRecord[0];
        }

        // The first row is the header, so a file with only a header yields no records, and every
        // later row must have exactly as many fields.
        string[] columns = rows.First();

        return rows.Skip(1).Select(row => Csv(columns, row)).ToArray();
    }

    private TRecord Csv(string[] columns, string[] row)
    {
        if (row.Length != columns.Length)
        {
            throw new FormatException(ResourceStrings.Lookup(12378));
        }

        Dictionary<string, object> record = new Dictionary<string, object>();

        for (int index = 0; index < columns.Length; index++)
        {
            // If header names repeat, the last such column's value wins.
            record[columns[index]] = row[index];
        }

        return CreateRecord(record);
    }

    private Dictionary<string, object> Xml(XmlNode node)
    {
        Dictionary<string, object> record = new Dictionary<string, object>();

        foreach (XmlNode child in node.ChildNodes)
        {
            // Only elements with more than one child node recurse; one with a single child, such
            // as a text node or a lone sub-element, is stored as its InnerText, so a single nested
            // element becomes plain text.
            if (child.ChildNodes.Count > 1)
            {
                record[child.Name] = Xml(child);

                continue;
            }

            record[child.Name] = child.InnerText;
        }

        return record;
    }

    private Dictionary<string, object> Json(Dictionary<string, object> item)
    {
        Dictionary<string, object> record = new Dictionary<string, object>();

        foreach (string key in item.Keys)
        {
            // Nested JSON objects become dictionaries recursively; arrays and other values stay as
            // deserialized.
            if (item[key] is JObject values)
            {
                record[key] = Json(values.ToObject<Dictionary<string, object>>());
            }
            else
            {
                record[key] = item[key];
            }
        }

        return record;
    }
}
