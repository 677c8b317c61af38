/*
 * Keeps one lazily created set of application settings, stored through XmlStoreBase. Each
 * ConfigNode field pairs a key with the default value given as its second argument. The
 * constructor loads the store file, and LogLevel and RetryLimit read and write the integer value
 * of their backing nodes.
 */
using System;

namespace Configuration
{
    internal sealed class AppSettings2 : XmlStoreBase
    {
        /// <summary>
        /// The factory runs only when Instance is first read, which is after all static
        /// initializers have run, so StoreFileName is already set when the constructor calls Load.
        /// </summary>
        private static readonly Lazy<AppSettings2> _instance = new Lazy<AppSettings2>(() => new AppSettings2());

        private static readonly string StoreFileName = StringDecoder.Decode(31520).ToLowerInvariant() + StringDecoder.Decode(31439);

        public static AppSettings2 Instance => _instance.Value;

        /// <summary>
        /// Field initializers run before the constructor body, so every node already holds its
        /// default when Load runs.
        /// </summary>
        public  ConfigNode AutoRepairSetting = new ConfigNode(StringDecoder.Decode(32125), false);
        public  ConfigNode NotifySetting = new ConfigNode(StringDecoder.Decode(32026), true);
        public  ConfigNode VerboseSetting = new ConfigNode(StringDecoder.Decode(32020), true);
        public  ConfigNode ElevatedSetting = new ConfigNode(StringDecoder.Decode(32050), false);
        public  ConfigNode SilentSetting = new ConfigNode(StringDecoder.Decode(31936), false);
        public  ConfigNode MessageSetting = new ConfigNode(StringDecoder.Decode(31958), string.Empty);
        public  ConfigNode AddressSetting = new ConfigNode(StringDecoder.Decode(31983), (string)null);
        public  ConfigNode LogLevelSetting = new ConfigNode(StringDecoder.Decode(31969), 2);
        public  ConfigNode RetryLimitSetting = new ConfigNode(StringDecoder.Decode(31492), 2);

        private AppSettings2()
        {
            ResetToDefaults();
        }

        /// <summary>
        /// Calls Load with 0 and the store file name; the constructor uses the same call for the
        /// first load.
        /// </summary>
        public void ResetToDefaults()
        {
            Load(0, StoreFileName);
        }

        /// <summary>
        /// The stored integer is cast to the enum without a range check, so any integer comes back
        /// as an enum value, defined or not.
        /// </summary>
        public BlockListSortOrder LogLevel
        {
            get
            {
                return (BlockListSortOrder)LogLevelSetting.IntValue;
            }
            set
            {
                LogLevelSetting.IntValue = (int)value;
            }
        }

        public int RetryLimit
        {
            get
            {
                return RetryLimitSetting.IntValue;
            }
            set
            {
                RetryLimitSetting.IntValue = value;
            }
        }
    }
}
