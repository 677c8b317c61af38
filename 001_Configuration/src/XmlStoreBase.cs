using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Base class for Settings
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    internal abstract class XmlStoreBase
    {
        private string dataFolder;
        /// <summary>
        /// This key is shared by every settings type and is used only to read older encrypted
        /// files.
        /// </summary>
        private static readonly string decryptionKey = StringDecoder.dna(15707);
        public string Name;
        private string configPath;
        /// <summary>
        /// The lock is static, so all settings instances serialize their file reads and writes
        /// through one lock, not one per file.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Sets or gets the settings root path
        /// </summary>
        public string DataFolder
        {
            get => dataFolder;
            protected set => dataFolder = value;
        }

        /// <summary>
        /// Sets or gets the config full path
        /// </summary>
        private string ConfigPath
        {
            get => configPath;
            set => configPath = value;
        }

        /// <summary>
        /// Loads settings data from to a file
        /// </summary>
        /// <param name="scope">0:per user, 1:per machine</param>
        /// <param name="fileName"></param>
        protected void Load(int scope, string fileName)
        {
            try
            {
                DataFolder = GetDataFolder(scope);
                ConfigPath = Path.Combine(DataFolder, fileName + StringDecoder.dna(15890));
                // Order matters: the plain XML file wins. A legacy file is read only when it is
                // absent, and then it is saved straight away as plain XML, so the migration
                // happens once.
                if(!LoadFile(ConfigPath, null) && LoadLegacy(fileName))
                    Save();
            }
            catch (Exception ex) 
            {
                Diagnostics2.rs(ex);

                // Failures in per-user scope are logged and swallowed, leaving defaults;
                // machine-scope failures propagate to the caller.
                if (scope == 1)
                    throw;
            }
        }

        /// <summary>
        /// Loads settings data from to a file
        /// </summary>
        /// <param name="scope">0:per user, 1:per machine</param>
        /// <param name="fileName"></param>
        protected void LoadFromFile(int scope, string fileName)
        {
            try
            {
                DataFolder = GetDataFolder(scope);

                // This reads only the legacy encrypted files and never sets ConfigPath, so a later
                // Save uses whatever path was set before.
                LoadLegacy(fileName);
            }
            catch (Exception ex)
            {
                Diagnostics2.rs(ex);

                if (scope == 1)
                    throw;
            }
        }

        /// <summary>
        /// Load settings data
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool LoadLegacy(string fileName)
        {
            // The newer format is tried first with version 4, then the older one with version 3;
            // the first file that exists wins.
            if (LoadFile(Path.Combine(DataFolder, fileName + StringDecoder.dna(15922)), 4) || LoadFile(Path.Combine(DataFolder, fileName + StringDecoder.dna(15839)), 4 - 1))
                return true;

            return false;
        }

        /// <summary>
        /// Loads the XML
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(string xml)
        {
            XmlElement root = SafeXmlDocument.FromXml(xml).RootElement;

            this.Name = root.GetAttribute(StringDecoder.dna(15858));

            // A node with no matching element gets Load(null), which clears its value back to the
            // default.
            Enumerables.ForEachItem<ConfigNode>(Nodes, node => node.Load(root[node.Key]));
        }

        /// <summary>
        /// Returns a XML representation of this class
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            string rc = (string.IsNullOrEmpty(this.Name) ? StringDecoder.dna(15689) : StringDecoder.dna(15800) + System.Security.SecurityElement.Escape(this.Name) + StringDecoder.dna(15690)) + string.Join(null, Nodes.Select(node => node.ToXml())) + StringDecoder.dna(15693);

            return rc;
        }

        /// <summary>
        /// Saves the setting data as xml to a file
        /// </summary>
        public virtual void Save()
        {
            lock (syncRoot)
            {
                AtomicFile.WriteAtomic(ConfigPath, ToXml());
            }
        }

        /// <summary>
        /// Load the settings file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool LoadFile(string path, int? version)
        {
            lock (syncRoot)
            {
                if (File.Exists(path))
                {
                    var content = File.ReadAllText(path);

                    // A version means the file is encrypted and is decrypted before parsing; null
                    // means plain XML.
                    LoadXml(version.HasValue ? Crypto.ali(content, decryptionKey, version.Value) : content);
                }
            }

            // Existence is checked a second time outside the lock, so the result reflects the file
            // now rather than what was loaded.
            return File.Exists(path);
        }

        /// <summary>
        /// Gets all attached <see cref="ConfigNode"/> instances attached to fields of this class
        /// </summary>
        protected ConfigNode[] Nodes
        {
            get
            {
                // Reflection picks up every ConfigNode instance field, public or private; fields
                // that are null are skipped. The order depends on reflection, not on declaration.
                var rc = GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Select(field => field.GetValue(this)).Where(item => item is ConfigNode).Cast<ConfigNode>().ToArray();
                return rc;
            }
        }

        /// <summary>
        /// Gets the application settings folder for the provided user level
        /// </summary>
        /// <param name="user">0:per user, 1:per machine</param>
        /// <returns>Folder full path</returns>
        private static string GetDataFolder(int user)
        {
            string rc = string.Empty;

            // 0 picks the roaming per-user folder and 1 the machine-wide folder; any other value
            // throws below.
            if (0 == user)
                rc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.dna(15972).Replace(StringDecoder.dna(15997), ""));

            if (1 == user)
                rc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecoder.dna(15972).Replace(StringDecoder.dna(15997), ""));

            if (string.IsNullOrEmpty(rc))
                throw new NotSupportedException(StringDecoder.dna(15987));

            if (!Directory.Exists(rc))
                Directory.CreateDirectory(rc);

            return rc;
        }
    }
}
