using System;

namespace XMLParser.Configuration {
    /// <summary>
    /// A storage account named in a subscription; deployments refer to it by name.
    /// </summary>
    public class StorageInfo {
        private string _name;
        private string _key;

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Key {
            get { return _key; }
            set { _key = value; }
        }
    }
}
