/*
 * Stores the identifying values of one patch target file as a string-keyed dictionary, mirroring
 * FILE_INDEX and FILE_NAME in private fields. The full constructor fills seven fixed keys,
 * GetElement reads any key with an empty-string fallback, and SetElement writes any key, keeping
 * the two mirrored fields in step.
 */
using System.Collections.Generic;

namespace PribeVex
{
    public class PatchTargetInfo
    {
        string FILE_INDEX;
        string FILE_NAME;
        Dictionary<string, string> Elements;

        public PatchTargetInfo()
        {
            FILE_INDEX = string.Empty;
            FILE_NAME = string.Empty;
            // With this constructor the dictionary starts empty, so GetElement returns an empty
            // string for every key until SetElement is called.
            Elements = new Dictionary<string, string>();
        }

        public PatchTargetInfo(
            string _INDEX,
            string _NAME,
            string _SERIAL,
            string _VERSION,
            string _CK_SERIAL,
            string _PREV_FILE_SERIAL,
            string _PREV_FILE_VERSION)
        {
            FILE_INDEX = _INDEX;
            FILE_NAME = _NAME;
            Elements = new Dictionary<string, string>();
            // Add throws on a repeated key, but these seven keys are all distinct.
            Elements.Add("FILE_INDEX", FILE_INDEX);
            Elements.Add("FILE_NAME", FILE_NAME);
            Elements.Add("PREV_FILE_SERIAL", _PREV_FILE_SERIAL);
            Elements.Add("PREV_FILE_VERSION", _PREV_FILE_VERSION);
            Elements.Add("FILE_SERIAL", _SERIAL);
            Elements.Add("FILE_VERSION", _VERSION);
            Elements.Add("CHECK_SERIAL", _CK_SERIAL);
        }

        public void GetAllElements(out Dictionary<string, string> _Elements)
        {
            // Hands out the live dictionary rather than a copy, so the caller's edits show up in
            // later GetElement calls.
            _Elements = Elements;
        }

        public string GetElement(string _Key)
        {
            if (Elements.TryGetValue(_Key, out string _value))
            {
                return _value;
            }
            else
            {
                // A missing key and a stored empty string give the same result.
                return string.Empty;
            }
        }

        public void SetElement(string _Key, string _Val)
        {
            switch (_Key)
            {
                case "FILE_INDEX":
                    FILE_INDEX = _Val;
                    break;
                case "FILE_NAME":
                    FILE_NAME = _Val;
                    break;
            }

            // The indexer adds unknown keys and overwrites existing ones. The switch above updates
            // the mirrored fields only for FILE_INDEX and FILE_NAME.
            Elements[_Key] = _Val;
        }
    }
}
