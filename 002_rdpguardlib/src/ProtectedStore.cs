/*
 * Keeps a set of setting values in a DPAPI-encrypted side file for each of three known config
 * files, and links each config to its side file through a random id stored as attributes on the
 * config's root element. SaveProtectedStore serializes the bindings' values and encrypts them for
 * the current user, with the config file name as entropy. It writes the side file and checks that
 * it reads back through ImportEntries, and only then writes the config and removes older side
 * files. ImportEntries reverses this path through ReadBackup, and ErrorDescriber records how far a
 * load got so a failure can be reported by step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

static partial class ProtectedStore
{
    /// <summary>
    /// Taken by SaveProtectedStore and ResetStore so one cannot delete or replace side files while
    /// the other is writing them; being public, other code can take the same lock.
    /// </summary>
    public static readonly object SyncRoot = new object();

    /// <summary>
    /// ImportEntries treats this file's presence as a sign that a store should exist, even when the
    /// config has no store attributes.
    /// </summary>
    public static bool HasStoreFile => File.Exists(Path.Combine(SecureFileOps.ProtectedDirectory, StringTable.bj(54974)));

    /// <summary>
    /// ResetStore refuses to run unless this holds for every config; empty or malformed XML throws
    /// from LoadDocument.
    /// </summary>
    public static bool IsStoreFlagged(string xml)
    {
        return (LoadDocument(xml).DocumentElement.GetAttribute(StringTable.bj(54955)) == StringTable.bj(54977));
    }


    /// <summary>
    /// DeleteBackupIfUnused and ResetStore use this attribute as the side-file id.
    /// </summary>
    public static string GetStoredName(string xml)
    {
        return (LoadDocument(xml).DocumentElement.GetAttribute(StringTable.bj(54979)));
    }


    public static bool HasStoreAttributes(string xml)
    {
        var root = LoadDocument(xml).DocumentElement;

        return (root.HasAttribute(StringTable.bj(55038)) || (root.HasAttribute(StringTable.bj(55023))));
    }


    /// <summary>
    /// Has four outcomes. With no attributes and no store file, it returns and leaves the bindings
    /// untouched. Only the id attribute or the store file present throws ErrorCode.i. A flag with
    /// the wrong value or an unparseable id throws ErrorCode.j. Otherwise every binding receives
    /// its decrypted value.
    /// </summary>
    public static void ImportEntries(string fileName, string xml, SettingBinding[] bindings, ErrorDescriber describer = null)
    {
        // ReadBackup raises Stage further and nothing resets it, so an error thrown later here is
        // described with the last stage ReadBackup reached.
        if (describer != null)
            describer.Stage = 2;

        var root = LoadDocument(xml).DocumentElement;

        if ((root.HasAttribute(StringTable.bj(55066))) || (root.HasAttribute(StringTable.bj(55100))) || (HasStoreFile))
        {
            if (root.HasAttribute(StringTable.bj(55066)))
            {
                // Parsing and then formatting with the same format normalizes the id; for example,
                // upper-case hex digits come back lower case, so the side-file name has one
                // spelling.
                if ((root.GetAttribute(StringTable.bj(55066)) == StringTable.bj(51088)) && (Guid.TryParseExact(root.GetAttribute(StringTable.bj(55100)), StringTable.bj(51090), out var backupId)))
                {
                    var backupFile = GetBackupFileName(fileName, backupId.ToString(StringTable.bj(51090)));

                    if (describer != null)
                    {
                        describer.Headline = StringTable.bj(50213);
                        describer.Description = backupFile;
                    }

                    // Because the file name is the decryption entropy, a side file made for
                    // another config fails at stage 5 instead of loading.
                    var entries = ReadBackup(fileName, backupFile, describer);

                    // The entries must match the bindings one to one: same count, every key
                    // present, and no binding already holding a non-empty Argument. Three stored
                    // entries against two bindings throw ErrorCode.l even if both keys exist;
                    // Stage is still 6 then, which Describe uses.
                    if ((entries.Count != bindings.Length) || (bindings.Any(binding => !entries.ContainsKey(binding.Key) || !string.IsNullOrEmpty(binding.Argument))))
                    {
                        throw new StoreException(ErrorCode.l, Array.Empty<string>());
                    }

                    foreach (SettingBinding binding in bindings)
                    {
                        // Values are applied only after every check passed, so a failed import
                        // changes no binding.
                        binding.Apply(entries[binding.Key], null);
                    }

                    return;
                }
                else
                {
                    if (describer != null)
                    {
                        describer.Headline = (root.HasAttribute(StringTable.bj(55100))) ? StringTable.bj(50237) : StringTable.bj(51073);
                    }

                    throw new StoreException(ErrorCode.j, Array.Empty<string>());
                }
            }
            else
            {
                if (describer != null)
                {
                    describer.Headline = ((root.HasAttribute(StringTable.bj(55100))) ? StringTable.bj(55148) : StringTable.bj(55087));
                }

                throw new StoreException(ErrorCode.i, Array.Empty<string>());
            }
        }
        else
        {
            if (describer != null)
            {
                // With no attributes and no store file there is nothing to import; this is a
                // normal return.
                describer.Headline = StringTable.bj(51035);
            }

            return;
        }
    }


    /// <summary>
    /// Advances describer.Stage before each step (read, base64, decrypt, parse) so a failure points
    /// at the step that threw. Duplicate key attributes make ToDictionary throw ArgumentException.
    /// In strict mode, a child with the wrong name, an empty attribute or nested elements throws
    /// ErrorCode.j.
    /// </summary>
    static Dictionary<string, string> ReadBackup(string fileName, string backupFile, ErrorDescriber describer = null, bool strict = false)
    {
        if (describer != null)
            describer.Stage = 3;

        var text = SecureFileOps.ReadText(backupFile, true);

        if (describer != null)
            describer.Stage = 4;

        var encrypted = Convert.FromBase64String(text);

        if (describer != null)
            describer.Stage = 5;

        // Decryption throws CryptographicException under another user account or with a different
        // fileName than the one used to protect.
        var plain = ProtectedData.Unprotect(encrypted, Encoding.UTF8.GetBytes(fileName), DataProtectionScope.CurrentUser);

        try
        {
            if (describer != null)
                describer.Stage = 6;

            var root = LoadDocument(Encoding.UTF8.GetString(plain)).DocumentElement;

            // The decrypted root must have the expected name and record the fileName it was saved
            // for; otherwise ErrorCode.k is thrown.
            if ((root.Name != StringTable.bj(50474)) || (root.GetAttribute(StringTable.bj(46094)) != fileName))
            {
                throw new StoreException(ErrorCode.k, Array.Empty<string>());
            }

            var elements = root.ChildNodes.OfType<XmlElement>();

            if (strict)
            {
                if (elements.Any(element => (element.Name != StringTable.bj(42071)) || string.IsNullOrEmpty(element.GetAttribute(StringTable.bj(42078))) || element.ChildNodes.OfType<XmlElement>().Any()))
                {
                    throw new StoreException(ErrorCode.j, Array.Empty<string>());
                }
            }

            return elements.ToDictionary(element => element.GetAttribute(StringTable.bj(42052)), element => element.InnerText);
        }
        finally
        {
            // Zeroes the decrypted bytes whether parsing succeeded or threw.
            Array.Clear(plain, 0, plain.Length);
        }
    }


    /// <summary>
    /// The config is written only after its side file exists and has read back correctly. Returns
    /// the new id.
    /// </summary>
    public static string SaveProtectedStore(string fileName, Func<string> buildXml, SettingBinding[] bindings, bool cleanUpOnFailure = false)
    {
        lock (SyncRoot)
        {
            // Each binding becomes a child element with its key as an attribute and its Argument
            // as text, where null becomes empty.
            var backup = LoadDocument(StringTable.bj(46007));

            backup.DocumentElement.SetAttribute(StringTable.bj(46030), fileName);

            foreach (var binding in bindings)
            {
                var entry = backup.CreateElement(StringTable.bj(46068));

                entry.SetAttribute(StringTable.bj(46030), binding.Key);

                entry.InnerText = binding.Argument ?? string.Empty;
                backup.DocumentElement.AppendChild(entry);
            }

            // A fresh GUID per save gives each side file a distinct name, so older ones can be
            // told apart and removed.
            var backupId = Guid.NewGuid().ToString(StringTable.bj(46067));
            var plain = Encoding.UTF8.GetBytes(backup.OuterXml);
            byte[] encrypted;

            try
            {
                // The plaintext buffer is zeroed even if Protect throws.
                encrypted = ProtectedData.Protect(plain, Encoding.UTF8.GetBytes(fileName), DataProtectionScope.CurrentUser);
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }

            // This is true only between writing the side file and writing the config, and only if
            // cleanUpOnFailure was asked for.
            var cleanUp = false;

            try
            {
                foreach (var binding in bindings)
                {
                    // Clears every binding so buildXml runs while they hold no value; the finally
                    // block restores Argument and Rule.
                    binding.Apply(null, null);
                }

                var config = LoadDocument(buildXml());

                config.DocumentElement.SetAttribute(StringTable.bj(46077), StringTable.bj(45120));
                config.DocumentElement.SetAttribute(StringTable.bj(45122), backupId);

                SecureFileOps.WriteText(GetBackupFileName(fileName, backupId), Convert.ToBase64String(encrypted), true);

                cleanUp = cleanUpOnFailure;

                // Round-trip check: reads the new config back with throwaway bindings whose Apply
                // throws ErrorCode.m when a decrypted value differs from the original Argument
                // (null compares as empty). Any failure aborts before the config file is touched.
                ImportEntries(fileName, config.OuterXml, bindings.Select(binding => new SettingBinding(binding.Key, null, null, (value, rule) =>
                {
                    if (value != (binding.Argument ?? string.Empty))
                        throw new StoreException(ErrorCode.m, Array.Empty<string>());
                })).ToArray());

                // From here the config names the new side file, so the side file must survive
                // later failures.
                SecureFileOps.WriteText(fileName, config.OuterXml, false);
                cleanUp = false;

                try
                {
                    // Failing to remove older side files is only logged, because the save is
                    // already complete.
                    DeleteOtherBackups(fileName, backupId);
                }
                catch (Exception ex)
                {
                    Logger.j(StringTable.bj(45181) + ex);
                }

                return backupId;
            }
            catch when (cleanUp)
            {
                DeleteBackupIfUnused(fileName, backupId);

                throw;
            }
            finally
            {
                // Runs on success and failure alike.
                foreach (var binding in bindings)
                {
                    binding.Apply(binding.Argument, binding.Rule);
                }
            }
        }
    }


    /// <summary>
    /// Deletes the side file unless the current config names it. Any error, including a missing
    /// config, is swallowed and the file is kept.
    /// </summary>
    static void DeleteBackupIfUnused(string fileName, string backupId)
    {
        try
        {
            if (GetStoredName(SecureFileOps.ReadText(fileName, false)) != backupId)
                SecureFileOps.DeleteFile(GetBackupFileName(fileName, backupId), true);
        }
        catch
        {
        }
    }


    /// <summary>
    /// Wraps the id in a per-config prefix and a shared suffix. Any config name other than the
    /// three known ones throws ErrorCode.n.
    /// </summary>
    static string GetBackupFileName(string fileName, string backupId)
    {
        if (fileName == StringTable.bj(45228)) return StringTable.bj(45340) + backupId + StringTable.bj(45318);
        else if (fileName == StringTable.bj(45304)) return StringTable.bj(45315) + backupId + StringTable.bj(45318);
        else if (fileName == StringTable.bj(45281)) return StringTable.bj(45321) + backupId + StringTable.bj(45318);

        throw new StoreException(ErrorCode.n, Array.Empty<string>());
    }


    static void DeleteOtherBackups(string fileName, string backupId)
    {
        // The search pattern is built by passing a fixed table string in place of the id, so it
        // shares the prefix and suffix of real side-file names.
        foreach (var path in Directory.EnumerateFiles(SecureFileOps.ProtectedDirectory, GetBackupFileName(fileName, StringTable.bj(45369))))
        {
            var name = Path.GetFileName(path);

            if (name != GetBackupFileName(fileName, backupId))
                SecureFileOps.DeleteFile(name, true);
        }
    }


    public static void ResetStore()
    {
        lock (SyncRoot)
        {
            // ToArray reads and checks all three configs before anything is deleted; a config
            // without the flag throws ErrorCode.o while every file is still in place.
            var currentBackups = new[] { StringTable.bj(45426), StringTable.bj(45522), StringTable.bj(45531) }.Select(configFile =>
            {
                var text = SecureFileOps.ReadText(configFile, false);

                if (!IsStoreFlagged(text))
                    throw new StoreException(ErrorCode.o, Array.Empty<string>());

                return GetBackupFileName(configFile, GetStoredName(text));
            }).ToArray();

            var obsoleteFiles = new[] { StringTable.bj(47513), StringTable.bj(47550), StringTable.bj(47571) };

            for (var index = 0; index < obsoleteFiles.Length; index++)
            {
                SecureFileOps.DeleteFile(obsoleteFiles[index], false);
            }

            foreach (var path in Directory.EnumerateFiles(SecureFileOps.ProtectedDirectory, StringTable.bj(47552)))
            {
                var name = Path.GetFileName(path);

                // A matching file survives only if its name equals one of the three side-file
                // names computed above.
                if (!currentBackups.Contains(name))
                    SecureFileOps.DeleteFile(name, true);
            }

            SecureFileOps.WriteText(StringTable.bj(47566), StringTable.bj(47611), true);
        }
    }


    /// <summary>
    /// With DTDs prohibited and no resolver, a document containing a DTD throws XmlException and
    /// nothing external is loaded. Input over 4,194,304 characters (4 × 1024 × 1024) also throws.
    /// </summary>
    static XmlDocument LoadDocument(string xml)
    {
        var doc = new XmlDocument()
        {
            XmlResolver = null
        };

        using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 4194304 }))
        {
            doc.Load(reader);
        }

        return doc;
    }


    #region Nested type: ErrorDescriber

    /// <summary>
    /// Stage is set by ImportEntries and ReadBackup, Headline and Description by ImportEntries.
    /// Describe combines the stage with the exception type.
    /// </summary>
    public sealed class ErrorDescriber
    {
        public int Stage;

        public string Headline = StringTable.bj(42019);
        public string Description = StringTable.bj(42019);

        public string Describe(Exception error)
        {
            bool notFound, denied;

            // Native codes 2 and 3 are the Win32 file-not-found and path-not-found errors, and 5
            // is access denied. Denied is tested first, so it wins when both flags hold.
            notFound = (error is FileNotFoundException) || (error is DirectoryNotFoundException) || ((error is Win32Exception missingError) && (missingError.NativeErrorCode == 2 || missingError.NativeErrorCode == 3));

            denied = (error is UnauthorizedAccessException) || ((error is Win32Exception accessError) && (accessError.NativeErrorCode == 5));


            // Stage 3 is reading the side file, 4 is base64 decoding, 5 is decryption and 6 is
            // parsing and checks.
            switch (Stage)
            {
                default:
                    {
                        return (StringTable.bj(41998));
                    }
                case 0:
                    {
                        return (denied) ? StringTable.bj(47589) : ((notFound) ? StringTable.bj(42532) : StringTable.bj(42502));
                    }
                case 1:
                    {
                        return (StringTable.bj(42591));
                    }
                case 2:
                    {
                        return (StringTable.bj(42620));
                    }
                case 3:
                    {
                        return (denied) ? StringTable.bj(42651) : ((notFound) ? StringTable.bj(42742) : StringTable.bj(42705));
                    }
                case 4:
                    {
                        return (StringTable.bj(42728));
                    }
                case 5:
                    {
                        return (StringTable.bj(42869));
                    }
                case 6:
                    {
                        // ErrorCode.k (wrong root or fileName) and ErrorCode.l (entries not
                        // matching the bindings) get their own messages. Other stage-6 errors,
                        // such as duplicate keys, get a generic one.
                        if ((error is StoreException corruptedError) && (corruptedError.b != null) && (corruptedError.b.ce_ == ErrorCode.k))
                        {
                            return (StringTable.bj(42897));
                        }
                        else if ((error is StoreException mismatchError) && (mismatchError.b != null) && (mismatchError.b.ce_ == ErrorCode.l))
                        {
                            return (StringTable.bj(42930));
                        }
                        else
                        {
                            return (StringTable.bj(42947));
                        }
                    }
                case 7:
                    {
                        return (StringTable.bj(42991));
                    }
            }
        }
    }

    #endregion
}
