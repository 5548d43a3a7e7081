/*
 * Holds configuration in a string dictionary and converts it to and from the stored file form.
 * Serialize and Deserialize map the dictionary to ConfigureContentEx XML, and Save and Load add
 * DES encoding and the file write or read. Get with a default, Remove and the indexer use a
 * ReaderWriterLock that is static, so every instance shares it. The indexer setter raises
 * ConfigureChanged only when a value really changes.
 */
using System;
using System.Collections.Generic;
using Kingstar.Core;
using System.Xml.Serialization;
using System.IO;
using System.Threading;

namespace GoldTrade.Common
{
    internal class ConfiguresEX
    {
        /// <summary>
        /// With infinite timeouts, lock calls wait as long as the lock is held instead of throwing.
        /// </summary>
        private const int ATTR_ReadTimeOut = Timeout.Infinite;
        private const int ATTR_WriteTimeOut = Timeout.Infinite;

        private static ReaderWriterLock _rwLock = new ReaderWriterLock();
        private Dictionary<string, string> _configures = new Dictionary<string, string>();

        public event ConfigureChangedEventHandler ConfigureChanged;

        public bool Contains(string configure)
        {
            return this._configures.ContainsKey(configure);
        }
        /// <summary>
        /// Parsing finishes before Clear, so malformed XML, or the empty string Decode returns for
        /// bad Base64, throws and leaves the old entries. A duplicate key makes Add throw after the
        /// clear, keeping only the entries read so far. No change events are raised here.
        /// </summary>
        public void Deserialize(string strXml)
        {
            string strInput = EncryptEx.DES.Decode(strXml);

            XmlSerializer serializer = new XmlSerializer(typeof(ConfigureContentEx));
            TextReader reader = new StringReader(strInput);
            ConfigureContentEx configureContent = (ConfigureContentEx)serializer.Deserialize(reader);
            _configures.Clear();
            foreach (ConfigureDescriptorEx descriptor in configureContent.ConfigureDescriptors)
            {
                _configures.Add(descriptor.ConfigureKey, descriptor.ConfigureValue);
            }
        }

        /// <summary>
        /// Takes the writer lock because it may insert. The indexer then takes the reader lock on
        /// the same thread, which ReaderWriterLock allows while that thread holds the writer lock.
        /// </summary>
        public string Get(string configure, string defaultValue)
        {
            _rwLock.AcquireWriterLock(ATTR_WriteTimeOut);

            try
            {
                if (!_configures.ContainsKey(configure))
                {
                    _configures[configure] = defaultValue;
                }
                return this[configure];
            }
            finally
            {
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// When the file does not exist this throws FileNotFoundException, which
        /// ConfigureServiceEx.Load answers by saving.
        /// </summary>
        public void Load(String filePath)
        {
            String strXml;

            strXml = File.ReadAllText(filePath);

            Deserialize(strXml);
        }


        protected virtual void OnConfigureChanged(ConfigureChangedEventArgs e)
        {
            if (ConfigureChanged != null)
            {
                ConfigureChanged(this, e);
            }
        }

        /// <summary>
        /// Returns false when the key was absent; removals raise no ConfigureChanged event.
        /// </summary>
        public bool Remove(string configure)
        {
            bool removed = false;
            _rwLock.AcquireWriterLock(ATTR_WriteTimeOut);

            try
            {
                removed = _configures.Remove(configure);
            }
            finally
            {
                _rwLock.ReleaseWriterLock();
            }
            return removed;
        }

        public void Save(String filePath)
        {
            String strXml;

            strXml = Serialize();
            File.WriteAllText(filePath, EncryptEx.DES.Encode(strXml));
        }

        /// <summary>
        /// Each pair becomes one descriptor, in the dictionary's enumeration order; the result is
        /// plain XML, and only Save encrypts it.
        /// </summary>
        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigureContentEx));
            TextWriter writer = new StringWriter();
            ConfigureContentEx configureContent = new ConfigureContentEx();
            configureContent.ConfigureDescriptors = new System.Collections.ArrayList();

            foreach (KeyValuePair<string, string> kvp in _configures)
            {
                configureContent.ConfigureDescriptors.Add(new ConfigureDescriptorEx(kvp.Key, kvp.Value));
            }
            serializer.Serialize(writer, configureContent);

            return writer.ToString();
        }

        public int Count
        {
            get
            {
                return _configures.Count;
            }
        }

        public string this[string configure]
        {
            // An absent key throws KeyNotFoundException.
            get
            {
                _rwLock.AcquireReaderLock(ATTR_ReadTimeOut);

                try
                {
                    return _configures[configure];
                }
                finally
                {
                    _rwLock.ReleaseReaderLock();
                }
            }

            // An absent key counts as an old value of null, and strings are compared by value.
            // Example: setting "A" to "1" when it is absent raises (A, null, "1"); setting "1"
            // again raises nothing. Handlers run while the writer lock is held.
            set
            {
                _rwLock.AcquireWriterLock(ATTR_WriteTimeOut);

                try
                {
                    string oldValue = null;
                    if (_configures.ContainsKey(configure))
                    {
                        oldValue = _configures[configure];
                    }
                    _configures[configure] = value;
                    if (oldValue != value)
                    {
                        OnConfigureChanged(new ConfigureChangedEventArgs(configure, oldValue, value));
                    }
                }
                finally
                {
                    _rwLock.ReleaseWriterLock();
                }
            }
        }

    }
}
