/*
 * Reads a game configuration XML file into an object that holds a window type and a map from
 * virtual key names to physical keys. Load parses the document once and reads the WindowType text
 * under the GameConfig root. It then hands the same document to VirtualKeyMap.CreateFromXml, which
 * walks every VirtualKey element and adds one Key for each child element. Both results go to a
 * private constructor, so Load is the only way to get an instance. Malformed or missing values
 * cause an exception rather than falling back to a default.
 */
using System;
using StarEngine.GameConfigs;
using System.Xml;
using System.Windows.Forms;

namespace StarEngine.Xml
{
    public class GameConfig : IGameConfig
    {
        private IVirtualKeyMap virtualKeyMap;
        public IVirtualKeyMap VirtualKeyMap { get { return virtualKeyMap; } private set { virtualKeyMap = value; } }
        private WindowType windowType;
        public WindowType WindowType { get { return windowType; } private set { windowType = value; } }

        public static GameConfig Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // If the root element is not GameConfig, this is null and the next line throws
            // NullReferenceException.
            XmlNode gameConfig = doc.SelectSingleNode("/GameConfig");

            string windowTypeValue = gameConfig.SelectSingleNode("WindowType").InnerText;
            // Enum.Parse is case-sensitive here and also accepts numeric text.
            WindowType windowType = (WindowType)Enum.Parse(typeof(WindowType),
                                                           windowTypeValue);

            VirtualKeyMap keyMap = StarEngine.Xml.VirtualKeyMap.CreateFromXml(doc);
            return new GameConfig(keyMap, windowType);
        }

        private GameConfig(VirtualKeyMap virtualKeyMap, WindowType windowType)
        {
            VirtualKeyMap = virtualKeyMap;
            WindowType = windowType;
        }
    }

    internal class VirtualKeyMap : IVirtualKeyMap
    {
        internal static VirtualKeyMap CreateFromXml(XmlDocument doc)
        {
            VirtualKeyMap keyMap = new VirtualKeyMap();
            
            XmlNodeList virtualKeyNodes = doc.SelectNodes("/GameConfig/VirtualKeyMap/VirtualKey");
            foreach (XmlNode virtualKeyNode in virtualKeyNodes)
            {
                // The name, deviceType and number attributes are required: if one is missing,
                // Attributes returns null and reading InnerText throws. Every child element of a
                // VirtualKey counts as a binding, whatever its tag.
                string name = virtualKeyNode.Attributes["name"].InnerText;

                foreach (XmlNode keyNode in virtualKeyNode.SelectNodes("*"))
                {
                    string deviceTypeValue = keyNode.Attributes["deviceType"].InnerText;
                    KeyDeviceType deviceType = (KeyDeviceType)Enum.Parse(typeof(KeyDeviceType), deviceTypeValue);

                    // deviceNumber is optional and stays 0 when the attribute is absent.
                    int deviceNumber = 0;
                    XmlAttribute deviceNumberAttrib = keyNode.Attributes["deviceNumber"];
                    if (deviceNumberAttrib != null)
                        deviceNumber = int.Parse(deviceNumberAttrib.InnerText);

                    string numberValue = keyNode.Attributes["number"].InnerText;
                    int number;
                    // Numeric text is used as it stands; any other text is treated as a name whose
                    // meaning depends on the device type.
                    if (!int.TryParse(numberValue, out number))
                    {
                        switch (deviceType)
                        {
                            // Hello Keyboard, translate please.
                            case KeyDeviceType.Keyboard:
                                // Keyboard names must match a Windows Forms Keys member exactly,
                                // so "Space" gives (int)Keys.Space.
                                number = (int)Enum.Parse(typeof(Keys), numberValue);
                                break;

                            // Hello joystick.
                            case KeyDeviceType.Joystick:
                                // Joystick direction names are matched case-insensitively and map
                                // to fixed negative numbers; any other name throws
                                // KeyNotFoundException.
                                switch (numberValue.ToLower())
                                {
                                    case "up": number = -8; break;
                                    case "down": number = -2; break;
                                    case "left": number = -4; break;
                                    case "right": number = -6; break;
                                    default:
                                        throw new System.Collections.Generic.KeyNotFoundException();
                                }
                                break;
                        }
                    }

                    Key key = new Key(deviceType, deviceNumber, number);
                    keyMap.Add(name, key);
                }
            }

            return keyMap;
        }

        /// <summary>
        /// Each virtual key name maps to its bindings in file order; one name may have several
        /// keys, and duplicates are kept.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Key>> Dictionary
            = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Key>>();
        private VirtualKeyMap() { }

        /// <summary>
        /// An unknown name yields a fresh empty list instead of throwing; a known name returns the
        /// stored list itself.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Key> this[string name] { get { return Dictionary.ContainsKey(name) ? Dictionary[name] : new System.Collections.Generic.List<Key>(); } }
        private void Add(string name, Key key)
        {
            if(!Dictionary.ContainsKey(name))
                Dictionary.Add(name, new System.Collections.Generic.List<Key>());

            Dictionary[name].Add(key);
        }

        public System.Collections.Generic.IEnumerable<string> Keys { get { foreach (string key in this.Dictionary.Keys) yield return key; } }
    }
}
