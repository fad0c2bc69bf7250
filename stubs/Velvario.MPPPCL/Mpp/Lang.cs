// Stand-in for the maker's project-file library Velvario.MPPPCL: the language table (English text of every key).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The text of the keys the views ask for, read from the library's English data file (Strings/en.txt).
    /// </summary>
    public class Lang
    {
        public Dictionary<string, string> HPVDictionary { get; } = new Dictionary<string, string>();

        public Lang()
        {
            using (Stream s = typeof(Lang).Assembly.GetManifestResourceStream("Velvario.MPPPCL.Strings.en.txt"))
            using (StreamReader reader = new StreamReader(s))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#"))
                        HPVDictionary[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }

        /// <summary>The text of a key; an unknown key is its own text.</summary>
        public string ValueForKey(string key)
        {
            string value;
            return HPVDictionary.TryGetValue(key, out value) ? value : key;
        }

        /// <summary>The text of a key with its written line breaks (\n) made real.</summary>
        public string ValueForKeyNewLine(string key)
        {
            return ValueForKey(key).Replace("\\n", "\n");
        }

        public KeyValuePair<string, string>[] GetBubbleViewStringKeys()
        {
            return HPVDictionary.Where(kv => kv.Key.StartsWith("kBubbleView_")).ToArray();
        }
    }
}
