/*
 * Reads the program's settings from the application's appSettings and turns them into typed
 * values, with fixed fallbacks for some keys. Most getters look up their key again on each access
 * instead of keeping the value. The port getters throw on missing or malformed values, while the
 * boolean flags read as false. Default is the only setting with a setter. It keeps a static
 * override that every instance shares, and a value set there takes precedence over the config
 * value. useRotatedImage matches a printer name against a comma-separated list.
 */
using System.Configuration;
using System;

namespace PrintServer
{
    class Configuration
    {
        /// <summary>
        /// These are the appSettings key names that the getters below look up on each access.
        /// </summary>
        private string KeyChannelNameClient = "ChannelNameClient";
        private string KeyChannelNameServer = "ChannelNameServer";
        private string KeyPathNameSlideshow = "PathNameSlideshow";
        private string KeyPortMobileDevice = "PortMobileDevice";
        private string KeyPortSocket = "PortSocket";
        private string KeyServiceEnabled = "ServiceEnabled";
        private string KeyServiceName = "ServiceName";
        private string KeySocketEnabled = "SocketEnabled";
        private string KeyUsbEnabled = "UsbEnabled";
        private static string KeyDefault = "Default";
        private string KeyWorkDirectory = "WorkDirectory";
        private string KeyWifiName = "WifiName";
        private string KeyWifiPass = "WifiPass";

        private string Event = DateTime.Now.ToShortDateString();
        /// <summary>
        /// This field is static, so a value assigned through Default on one Configuration instance
        /// is returned by every other instance too.
        /// </summary>
        private static string _default;

        public string ChannelNameClient
        {
            get
            {
                return ConfigurationManager.AppSettings[KeyChannelNameClient];
            }
        }

        public string ChannelNameServer
        {
            get
            {
                return ConfigurationManager.AppSettings[KeyChannelNameServer];
            }
        }

        public string PathNameSlideshow
        {
            get
            {
                return ConfigurationManager.AppSettings[KeyPathNameSlideshow];
            }
        }

        public ushort PortMobileDevice
        {
            get
            {
                // Parse throws when the key is missing, which gives null, or when the value is not
                // a number, so "8080" returns 8080 but "70000" overflows ushort and throws.
                return UInt16.Parse(ConfigurationManager.AppSettings[KeyPortMobileDevice]);
            }
        }

        public int PortSocket
        {
            get
            {
                return Int32.Parse(ConfigurationManager.AppSettings[KeyPortSocket]);
            }
        }

        public bool ServiceEnabled
        {
            get
            {
                bool enabled;

                // TryParse accepts only "true" or "false" in any letter case, so "1", "yes" or a
                // missing key all give false. SocketEnabled and UsbEnabled follow the same rule.
                if (!Boolean.TryParse(ConfigurationManager.AppSettings[KeyServiceEnabled], out enabled))
                {
                    enabled = false;
                }

                return enabled;
            }
        }

        public string ServiceName
        {
            get
            {
                return ConfigurationManager.AppSettings[KeyServiceName];
            }
        }

        public bool SocketEnabled
        {
            get
            {
                bool enabled;

                if (!Boolean.TryParse(ConfigurationManager.AppSettings[KeySocketEnabled], out enabled))
                {
                    enabled = false;
                }

                return enabled;
            }
        }

        public bool UsbEnabled
        {
            get
            {
                bool enabled;

                if (!Boolean.TryParse(ConfigurationManager.AppSettings[KeyUsbEnabled], out enabled))
                {
                    enabled = false;
                }

                return enabled;
            }
        }

        /// <summary>
        /// The current default method is a runtime override kept in _default, with the config value
        /// as a fallback and "USB" as the last resort.
        /// </summary>
        public string Default
        {
            get
            {
                string useCfgSetting = ConfigurationManager.AppSettings[KeyDefault];

                // The first read seeds the override with the config value, so later reads can tell
                // whether the setter has changed it.
                if (_default == null)
                {
                    _default = useCfgSetting;
                }

                // An override that differs from the config wins: with config "USB" and Default set
                // to "Socket", the getter returns "Socket". Setting null makes the next read
                // reseed from the config.
                if (_default != useCfgSetting)
                {
                    return _default;  // Return the current default method not the config setting
                }

                // With no override and an empty or missing key, _default ends up equal to the
                // config value and "USB" is returned.
                if (string.IsNullOrEmpty(useCfgSetting))
                {
                    useCfgSetting = "USB";
                }

                return useCfgSetting;
            }
            set
            {
                _default = value;
            }
        }

        public string WorkDirectory
        {
            get
            {
                string dir = ConfigurationManager.AppSettings[KeyWorkDirectory];

                // A missing or empty WorkDirectory key falls back to a fixed folder on drive C.
                if (string.IsNullOrEmpty(dir))
                {
                    dir = "C:\\talranix";
                }

                return dir;
            }
        }

        public string wifiName
        {
            get
            {
                string name = ConfigurationManager.AppSettings[KeyWifiName];

                // The wifi name and password getters fall back to fixed values when their keys are
                // missing or empty.
                if (string.IsNullOrEmpty(name))
                {
                    name = "local-gallery";
                }

                return name;
            }
        }

        public string wifiPass
        {
            get
            {
                string pass = ConfigurationManager.AppSettings[KeyWifiPass];

                if (string.IsNullOrEmpty(pass))
                {
                    pass = "WIFI_PASSWORD_PLACEHOLDER";
                }

                return pass;
            }
        }

        /// <summary>
        /// Each comma-separated entry must start with printerName, ignoring case.
        /// "PrinterA,PrinterB" matches "printera" and also "Printer". Entries are not trimmed, so in
        /// "A, B" the second entry is " B" and does not match "B". An empty printerName matches any
        /// entry, and a null printerName throws.
        /// </summary>
        public bool useRotatedImage(string printerName)
        {
            // This key is read directly, not through one of the key fields. When it is missing or
            // empty, no printer uses the rotated image.
            string printers = ConfigurationManager.AppSettings["UseRotatedImage"];

            if (!string.IsNullOrEmpty(printers))
            {
                foreach (string prt in printers.Split(','))
                {
                    if (prt.ToUpper().StartsWith(printerName.ToUpper()))
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

    }
}
