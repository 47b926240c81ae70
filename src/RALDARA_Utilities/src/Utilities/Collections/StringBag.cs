using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using RALDARA.Utilities;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.Collections
{
    /// <summary>
    /// collection of tag-value pairs
    /// </summary>
    public class StringBag : System.Collections.DictionaryBase
    {
        /// <summary>
        /// Sentinel string that OnGet substitutes when a lookup result is null.
        /// </summary>
        public const string NOT_FOUND = "<NOT_FOUND>";
        /// <summary>
        /// When false, the single-key indexer returns "" for a missing tag instead of null. init
        /// sets it to true.
        /// </summary>
        public bool UseNullForMissingTags;
        /// <summary>
        /// Separator that ends a pair in FromString and follows each pair in ToString(); FromFile
        /// replaces it temporarily.
        /// </summary>
        protected string default_delim;
        protected string default_pair_sep;
        /// <summary>
        /// The quote pair may differ, as with '&lt;' and '&gt;', and then quoted sections can nest.
        /// With equal characters, a quote always closes the section it is in.
        /// </summary>
        protected char start_quote;
        protected char end_quote;

        /// <summary>
        /// Lets a bag be passed wherever a string is expected. It produces the same text as
        /// ToString(), using default_delim.
        /// </summary>
        public static implicit operator string(StringBag bag)
        {
            string str = bag.ToString();
            return str;
        }

        public string this[string key]
        {
            // The key must not be null because it is upper-cased first. Exactly one enclosing
            // quote pair is removed, so a stored value of "abc" with its quotes comes back as abc.
            get {
                string val = (string)Dictionary[key.ToUpper()];
                if (!UseNullForMissingTags && val==null)
                    val = "";
                if (val!=null && val.Length>1 && val[0]==start_quote && val[val.Length-1] == end_quote)
                    val = val.Substring(1,val.Length-2);
                return val;
                }

            set {
                // The value is stored without trimming or quote handling, and null is accepted.
                Dictionary[key.ToUpper()] = value;
                }
            }


        public string this[string key, string default_str]
        {
            get
            {
                // The default is used only when the tag is absent, whatever UseNullForMissingTags
                // says. The default itself is never quote-stripped.
                string val = (string)Dictionary[key.ToUpper()];
                if (val == null) {
                    val = default_str;
                    }
                else {
                    if (val != null && val.Length > 1 && val[0] == start_quote && val[val.Length - 1] == end_quote)
                        val = val.Substring(1, val.Length - 2);
                    }
                return val;
            }
        }

        /// <summary>
        /// Keys are the upper-cased tags. Values are the raw stored strings, with any quotes kept.
        /// </summary>
        public ICollection Keys
        { get { return Dictionary.Keys; } }

        public ICollection Values
        { get { return Dictionary.Values; } }


        public void Add(StringBag bag)
        {
            // Copies the other bag's keys exactly as stored, which are already upper-cased.
            // Existing tags are overwritten.
            foreach (DictionaryEntry Entry in bag.Dictionary) {
                if (this.Dictionary.Contains(Entry.Key))
                    this.Dictionary[Entry.Key] = Entry.Value;
                else
                    this.Dictionary.Add(Entry.Key, Entry.Value);
            }
        }


        public void Add(StringBag bag, string prefix)
        {
            foreach (DictionaryEntry Entry in bag.Dictionary) {
                // Only the prefix needs upper-casing here. For example, prefix "db." on key HOST
                // gives DB.HOST.
                string key = prefix.ToUpper() + Entry.Key.ToString();
                if (this.Dictionary.Contains(key))
                    this.Dictionary[key] = Entry.Value;
                else
                    this.Dictionary.Add(key, Entry.Value);
            }
        }


        public void Add(string key, string value)
        {
            // A null or empty tag is silently ignored, which is how FromString drops segments that
            // had no pair separator.
            if (key == null || key=="")
                return;
            if (this.Dictionary.Contains(key.ToUpper()))
                this.Dictionary[key.ToUpper()] = value;
            else
                this.Dictionary.Add(key.ToUpper(), value);
        }


        public bool Contains(string key)
        {
            return this.Dictionary.Contains(key.ToUpper());
        }


        public void Remove(string key)
        {
            this.Dictionary.Remove(key.ToUpper());
        }


        protected override object OnGet(object key, object currentValue)
        {
            object val = base.OnGet(key, currentValue);
            if (val == null)
                val = NOT_FOUND;
            return val;
        }


        public override string ToString()
        {
            // Hashtable enumeration order is unspecified, so the pair order in the output is not
            // the insertion order.
            return ToString(default_delim);
        }


        public string ToString(string delim)
        {
            string line = "";
            foreach (DictionaryEntry Entry in this.Dictionary) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                // Each pair is written as KEY=, then the quoted value, then the delimiter,
                // including after the last pair. For example, {A:"1"} with "," gives A="1",.
                line += key + default_pair_sep + start_quote+value+end_quote + delim;
                }
            return line;
        }


        public double ToDouble(string tag)
        {
            double ret = 0;
            // Going through the indexer means enclosing quotes are stripped before the value
            // reaches util.Val. A missing or empty value yields 0.
            string val = this[tag];
            if (val == null || val == "")
                return ret;
            ret = util.Val(val);
            return ret;
        }


        public double ToDouble(string tag, double default_val)
        {
            double ret = default_val;
            string val = this[tag];
            // The Contains check returns the default when the tag is absent even if
            // UseNullForMissingTags is false and the indexer has returned "".
            if (val == null || val == "" || !Contains(tag))
                return ret;
            ret = util.Val(val);
            return ret;
        }


        public bool ToBool(string tag, bool default_flag)
        {
            // The comparisons are exact and case-sensitive. With a true default, anything except
            // the exact text false gives true, including a missing tag. With a false default, only
            // the exact text true gives true.
            if (default_flag)
                return this[tag] != "false";
            else
                return this[tag] == "true";
        }


        public Object ToEnum (string tag, Type enum_type, Object default_enum)
        {
            Object ret = default_enum;
            if (Contains(tag)) {
                try {
                    // The parse ignores case. Any parse failure is swallowed and the default is
                    // kept.
                    ret = Enum.Parse(enum_type, this[tag], true);
                    }
                catch{}
                }
            return ret;
        }


        public DateTime ToDate(string tag)
        {
            // A missing or empty tag gives DateTime.MinValue.
            DateTime ret = DateTime.MinValue;
            string val = this[tag];
            if (val == null || val == "")
                return ret;
            ret = TimeConverter.FromStr(val);
            return ret;
        }


        public static List<StringBag> FromMultiBagFile(string filename)
        {
            List<StringBag> Bags = new List<StringBag>();
            FileStream f = null;
            StreamReader sr = null;
            string s="";
            try {
                f = new FileStream(filename, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(f);
                s = sr.ReadToEnd();

                // Each CRLF-separated segment becomes its own bag, parsed with angle brackets as
                // the quote pair.
                string[] Strs = StringUtils.SplitString(s, "\r\n");
                for (int i = 0; i < Strs.Length; i++) {
                    StringBag bag = new StringBag(Strs[i], '<','>');
                    Bags.Add(bag);
                    }
                }
            catch (FileNotFoundException) {
                // a missing file yields an empty list
                }

            if (sr != null)
                sr.Close();
            if (f != null)
                f.Close();
            return Bags;
        }


        public int FromFile(string filename)
        {
            return FromFile(filename, "\r\n");
        }


        public int FromFile(string filename, string delim)
        {
            ERROR_CODES ret = ERROR_CODES.INCOMPLETE;
            FileStream f = null;
            StreamReader sr = null;
            string s="";
            try {
                f = new FileStream(filename, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(f);
                s = sr.ReadToEnd();

                // The delimiter is swapped only while this one parse runs, then restored. Parsed
                // pairs are added on top of whatever the bag already holds.
                string tmp = default_delim;
                default_delim = delim;
                // FromString's result is cast through ERROR_CODES and back. The caller receives
                // the bag's entry count, or -2002 for an empty file.
                ret = (ERROR_CODES)FromString(s);
                default_delim = tmp;
                }
            catch (FileNotFoundException) {
                ret = ERROR_CODES.FILE_NOT_FOUND;
                }

            if (sr != null)
                sr.Close();
            if (f != null)
                f.Close();
            return (int)ret;
        }


        /// <summary>
        /// Converts a delimiter-separated string of tag-value pairs into a lookup.
        /// Quotes around a value will be removed.  Spaces around a tag will be removed
        /// </summary>
        public int FromString(string str)
        {
            int num_quotes = 0;
            bool in_quote = false;
            bool in_comment = false;
            bool in_block_comment = false;

            string key="";
            string value="";
            string line = "";

            // Null or empty input returns -2002 and leaves the bag unchanged.
            if (str == null  ||  str.Length == 0) {
                return -2002;
                }

            // Every enclosing quote layer around the whole input is removed. For example, a whole
            // string quoted twice loses both layers before parsing starts.
            while (str.Length > 1 && str[0] ==start_quote && str[str.Length-1] == end_quote) {
                str = str.Substring(1, str.Length-2);
                }


            // A single-pass state machine. Text accumulates in line until the pair separator moves
            // it into key, and the delimiter commits key and line as a pair.
            for (int i = 0; i < str.Length; i++) {
                char ch = str[i];
                // handle case when we are inside a quote section - a quoted string
                // this will ignore commas
                if (in_quote) {
                    if (ch == end_quote) {
                        // num_quotes tracks nesting depth. Tracing <a<b>c> with angle quotes: the
                        // outer < opens the section without being kept, the inner < and > are
                        // kept, and the final > closes it, leaving a<b>c.
                        if (num_quotes > 1) {
                            num_quotes--;
                            line += ch;
                            }
                        else {
                            num_quotes = 0;
                            in_quote = false;
                            }
                        }
                    else if (ch == start_quote) {
                        num_quotes++;
                        line += ch;
                        }
                    else {
                        line += ch;
                        }
                    }

                // skip over single line comments
                else if (in_comment) {
                    // line ends at either a LF or a CF.  Windows end of line is CF+LF.
                    if (ch == '\n' || ch == '\r') {
                        in_comment = false;
                        // If the delimiter starts at this newline, stepping back lets the next
                        // iteration see it as the delimiter. With delimiter CRLF, a=1 // note
                        // followed by CRLF still commits the pair a=1.
                        if (StringUtils.CheckSubstr(str, i, default_delim))
                            i--;
                        else if ((i+1) < str.Length) {
                            // Otherwise the LF of a CRLF pair is skipped so that it does not reach
                            // the accumulated text.
                            if (ch == '\r'  &&  str[i+1]=='\n')
                                i++;
                            }
                        }
                    }

                // skip over a block comment
                else if (in_block_comment) {
                    if (StringUtils.CheckSubstr(str, i, "*/")) {
                        // Steps over the '*' here and lets the loop increment pass the '/', so
                        // both characters of the closing marker are consumed.
                        i++;
                        in_block_comment = false;
                        }
                    }

                else {
                    // ignore single-line comments
                    if (StringUtils.CheckSubstr(str, i, "//") ) {
                        in_comment = true;
                        }

                    // ignore block comments
                    else if (StringUtils.CheckSubstr(str, i, "/*") ) {
                        in_block_comment = true;
                        }

                    // skip over double quotes
                    else if (StringUtils.CheckSubstr(str, i, start_quote) ) {
                        in_quote = true;
                        // The opening quote is kept only when it is nested inside another quoted
                        // section.
                        if (num_quotes > 0) {
                            line += ch;
                            }
                        num_quotes++;
                        }

                    // key is parsed here - a string with an equal sign ends the key
                    else if (StringUtils.CheckSubstr(str, i, default_pair_sep) ) {
                        // A second unquoted separator replaces the key: a=b=c is stored as tag B
                        // with value c. Values containing the separator must be quoted.
                        key = line;
                        line = "";
                        }

                    // value is parsed here - a string with a delim ends the value,
                    // and we add the key-value pair to the lookup
                    else if (StringUtils.CheckSubstr(str, i, default_delim) ) {
                        value = line;
                        // Tag and value are trimmed. An empty key makes Add ignore the pair, which
                        // drops segments that have no separator.
                        Add(key.Trim(), value.Trim());
                        key = "";
                        value = "";
                        line = "";
                        // Moves past the rest of a multi-character delimiter such as CRLF. The
                        // loop increment supplies the last step.
                        i += default_delim.Length-1;
                        }

                    // any other character goes into the string
                    else {
                        line += ch;
                        }

                    }   // end else
                }   // end for

            // handle failure to add last segment, if str did not end with a delim
            if (key.Length>0) {
                // Input without a trailing delimiter would otherwise lose its final pair. A
                // trailing segment with no key is dropped.
                value = line;
                Add(key.Trim(), value.Trim());
                }

            // Returns the bag's total entry count, including entries that were present before this
            // call, not just the number parsed now.
            return Count;
            }


        public int ToFile(string filename)
        {
            // FileMode.Create overwrites any existing file. Open failures throw from here because
            // they happen outside the try.
            FileStream f = new FileStream(filename, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(f);
            string s = this.ToString("\r\n");
            try {
                sw.Write(s);
                }
            catch (Exception) {
                }
            finally {
                sw.Close();
                f.Close();
                }
            // Write exceptions are swallowed, so the result is 1 even when nothing was written.
            return 1;
        }


        public TagValuePair[] ToArray()
        {
            TagValuePair[] kvps = new TagValuePair[Count];
            int ii = 0;
            foreach (DictionaryEntry Entry in this.Dictionary) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                kvps[ii].Tag = key;
                kvps[ii].Value = value;
                ii++;
            }
            return kvps;
        }


        public SortedList<string, string> ToSortedList()
        {
            SortedList<string, string> SL = new SortedList<string, string>();
            foreach (DictionaryEntry Entry in this.Dictionary) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                // Tags are already unique, so Add cannot hit a duplicate. The list sorts with the
                // default string comparer.
                SL.Add(key, value);
                }
            return SL;
        }


        public StringBag Filter(string filter)
        {
            StringBag newbag = new StringBag();
            newbag.default_delim = default_delim;
            newbag.default_pair_sep = default_pair_sep;
            // The pattern is matched case-insensitively against the upper-cased tags. The new bag
            // keeps the delimiters but gets the default quote characters and UseNullForMissingTags
            // from its constructor.
            Regex reg = new Regex(filter, RegexOptions.IgnoreCase);
            foreach (DictionaryEntry Entry in this.Dictionary) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                if (reg.IsMatch(key)) {
                    newbag.Add(key, value);
                    }
                }
            return newbag;
        }


        public StringBag SubItems(string filter, bool strip_tag)
        {
            StringBag newbag = new StringBag();
            newbag.default_delim = default_delim;
            newbag.default_pair_sep = default_pair_sep;
            foreach (DictionaryEntry Entry in this.Dictionary) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                // For example, filter "db." with strip_tag turns DB.HOST into HOST. A tag equal to
                // the filter becomes empty and Add drops it.
                if (key.StartsWith(filter, StringComparison.InvariantCultureIgnoreCase)) {
                    newbag.Add((strip_tag) ? key.Substring(filter.Length) : key, value);
                    }
                }
            return newbag;
        }


        public StringBag Copy()
        {
            StringBag bag = new StringBag();
            bag.UseNullForMissingTags = UseNullForMissingTags;
            bag.default_delim = default_delim;
            bag.default_pair_sep = default_pair_sep;
            bag.start_quote = start_quote;
            bag.end_quote = end_quote;
            // Values are copied raw from the entries, so stored quotes are kept rather than
            // stripped by the indexer.
            foreach (DictionaryEntry Entry in this) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                bag[key] = value;
                }
            return bag;
        }


        public StringBag SubBag(string tag)
        {
            StringBag bag = new StringBag();
            bag.UseNullForMissingTags = UseNullForMissingTags;
            bag.default_delim = default_delim;
            bag.default_pair_sep = default_pair_sep;
            bag.start_quote = start_quote;
            bag.end_quote = end_quote;
            // The indexer removes one enclosing quote pair, so a stored quoted value such as
            // x=1,y=2 in quotes is parsed into tags X and Y. An absent tag leaves the bag empty: a
            // null value is never parsed, and "" makes FromString return early.
            string str = this[tag];
            if (str != null)
                bag.FromString(str);
            return bag;
        }


        public int CompareTo(StringBag bag)
        {
            int ret = 0;
            // Returns 0 when both bags hold the same tags with equal values. It returns -1 for
            // fewer entries or a tag missing from the other bag, and 1 for more entries or a
            // differing value.
            if (Count < bag.Count)
                return -1;
            else if (Count > bag.Count)
                return 1;

            foreach (DictionaryEntry Entry in this) {
                string key = (string)Entry.Key;
                string value = (string)Entry.Value;
                if (bag.Contains(key)) {
                    if (bag[key] != value) {
                        return 1;
                        }
                    }
                else {
                    return -1;
                    }
                }

            return ret;
        }


        public int RemoveFilter (string start_filter)
        {
            ERROR_CODES ret = ERROR_CODES.INCOMPLETE;
            List<string> keys = new List<string>();
            // Matching keys are collected first and removed afterwards, because removing entries
            // while enumerating Keys would invalidate the enumerator.
            foreach (string key in Keys) {
                if (key.StartsWith(start_filter, StringComparison.InvariantCultureIgnoreCase)) {
                    keys.Add(key);
                    }
                }
            for (int i = 0; i < keys.Count; i++) {
                Remove(keys[i]);
                }
            // The count of removed tags is the result. It is cast through ERROR_CODES only to
            // reach the int return type.
            ret = (ERROR_CODES)keys.Count;
            return (int)ret;
        }


        /// <summary>
        /// Resets the pair separator to '=' and both quotes to '"', and turns on null for missing
        /// tags. The delimiter comes from the caller.
        /// </summary>
        public void init(string delim)
        {
            default_delim = delim;
            default_pair_sep = "=";
            start_quote = '\"';
            end_quote = '\"';
            UseNullForMissingTags = true;
        }


        public StringBag()
        {
            init(",");
        }


        public StringBag(string param)
        {
            init(",");
            // An empty string skips parsing. Null is still passed on, and FromString rejects it
            // with -2002.
            if (param != "")
                FromString(param);
        }


        public StringBag(string param, string delim)
        {
            init(delim);
            if (param != "")
                FromString(param);
        }


        public StringBag(string param, char start_quote, char end_quote)
        {
            init(",");
            // Quote characters are set after init, and init would overwrite them if the order were
            // reversed, so parsing sees the custom pair.
            this.start_quote = start_quote;
            this.end_quote = end_quote;
            if (param != "")
                FromString(param);
        }


    }
}
