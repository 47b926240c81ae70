/*
 * Keeps a static table of named listener callbacks and delivers each reported string to the
 * listeners whose flags match the message. A message carries an InfoType that combines channel
 * bits, a priority level and action bits. For each listener, the action bits of either side decide
 * whether the caller's method and the channel names are prefixed. A message with no channel bits
 * then goes straight to every listener not blocking broadcasts, and the rest go through
 * _report_on_channels, which matches channel bits and requires the same level. The string
 * overloads also deliver by listener name, and listeners must be registered with add before
 * reporting reaches them.
 */
using System.Collections;
namespace RALDARA.Utilities {
    /* Listens for reports and writes them to a given name */
    
    ////////////////////////////////////////////////////////////////////////////
    public class MsgLog {
        ////////////////////////////////////////////////////////////////////////////
        public enum InfoType : ulong {
            /// <summary>
            /// Bits 0–27 are channels (MASK_CHANNEL), bits 28–31 the level (MASK_PLVL), bit 32
            /// blocks broadcasts for a listener, and bits 48 and 49 request prefixes.
            /// CHAN_BROADCAST and PLVL_DEBUG are both 0, meaning no channel and the lowest level.
            /// </summary>
            MASK_CHANNEL = 0x0FFFFFFF,

            CHAN_BROADCAST          = 0UL,
            CHAN_FUNCTION_TRACE     = 0x0000000000000001UL,
            CHAN_COMMUNICATION      = 0x0000000000000002UL,
            CHAN_ACTION             = 0x0000000000000004UL,
            CHAN_INFO               = 0x0000000000000008UL,
            CHAN_USER               = 0x0000000000000010UL,
            CHAN_DATA               = 0x0000000000000020UL,
            CHAN_INTERFACE          = 0x0000000000000040UL,
            CHAN_RETRY              = 0x0000000000000080UL,
            MRT_MESSAGE             = 0x0000000000000100UL,
            MRT_ALL_FILES           = 0x0000000000000200UL,

            PLVL_DEBUG              = 0UL,
            PLVL_NOTE               = 0x0000000010000000UL,
            PLVL_WARNING            = 0x0000000020000000UL,
            PLVL_ERROR              = 0x0000000040000000UL,
            PLVL_CRITICAL           = 0x0000000080000000UL,
            /// <summary>
            /// Numerically equal to PLVL_ERROR, since CHAN_BROADCAST adds no bits.
            /// </summary>
            ANY_VERBOSE_ERROR_MESSAGE = CHAN_BROADCAST | PLVL_ERROR,

            MASK_PLVL               = 0x00000000F0000000UL,
            STAT_BLOCK_BROADCAST    = 0x0000000100000000UL,
            ACTN_APPEND_FUNCTION    = 0x0001000000000000UL,
            ACTN_APPEND_CHANNEL     = 0x0002000000000000UL
        };

        ////////////////////////////////////////////////////////////////////////////
        public delegate int MsgListenerFn(string str);

        ////////////////////////////////////////////////////////////////////////////
        protected struct MsgListenerObj{
            public string name;
            public MsgListenerFn action;
            public InfoType type;
            public string channel_name;
        };

        ////////////////////////////////////////////////////////////////////////////
        protected static Hashtable msg_listeners = new Hashtable();
    
        ////////////////////////////////////////
        public static void report(string str) {
            report(str, InfoType.CHAN_BROADCAST);
        }
        public static void report(string str, InfoType channel) {
            string base_str = str;
            foreach (DictionaryEntry key_value in msg_listeners) {
                /* Ensure message meet channel requirements */
                MsgListenerObj obj = (MsgListenerObj) key_value.Value;
                // str is reset from base_str for each listener so prefixes added for one listener
                // do not pile up for the next.
                str = base_str;

                string function_str;
                // Either the listener's flags or the message's flags can request the prefix. Frame
                // 2 is the caller of this method; when reached through report(string), it is that
                // one-argument overload.
                if (((obj.type | channel) &
                        InfoType.ACTN_APPEND_FUNCTION) == InfoType.ACTN_APPEND_FUNCTION) {
                    function_str = query_parent_frame_str(2);
                    str = "[" + function_str + "] " + str;
                }

                string channel_str;
                if (((obj.type | channel) &
                        InfoType.ACTN_APPEND_CHANNEL) == InfoType.ACTN_APPEND_CHANNEL) {
                    channel_str = get_channel_list(channel);
                    // Added after the function prefix, so the result reads "<CHAN_...>
                    // [Type:Method] text".
                    str = "<" + channel_str + "> " + str;
                }

                // Example: a CHAN_BROADCAST message reaches a listener with STAT_BLOCK_BROADCAST
                // only through _report_on_channels. There its masked channel is 0, so it arrives
                // only if that listener has no channel bits and the same level.
                if ((channel & InfoType.MASK_CHANNEL) == 0 &&
                    (obj.type & InfoType.STAT_BLOCK_BROADCAST) != InfoType.STAT_BLOCK_BROADCAST) {

                    int x = obj.action(str);

                } else {
                    int x =_report_on_channels(obj, str, channel);
                    
                }
            }
        }

        ////////////////////////////////////////
        public static void report(string str, string named_channel) {
            string base_str = str;
            foreach (DictionaryEntry key_value in msg_listeners) {
                /* Ensure message meet channel requirements */
                MsgListenerObj obj = (MsgListenerObj) key_value.Value;
                str = base_str;
                string key = (string) key_value.Key;

                // Only the listener's own action bits count here, and the channel prefix is the
                // name itself.
                if ((obj.type & InfoType.ACTN_APPEND_FUNCTION) == InfoType.ACTN_APPEND_FUNCTION) {
                    string function_str = query_parent_frame_str(2);
                    str = "[" + function_str + "] " + str;
                }

                if ((obj.type & InfoType.ACTN_APPEND_CHANNEL) == InfoType.ACTN_APPEND_CHANNEL) {
                    string channel_str = named_channel;
                    str = "<" + channel_str + "> " + str;
                }

                // Delivery is by name alone: only the listener registered under named_channel
                // receives the text, whatever its channel or level bits.
                if (key == named_channel) {
                    int x = obj.action(str);
                }
            }
        }

        ////////////////////////////////////////
        public static void report(string str, string named_channel, InfoType channel) {
            string base_str = str;
            foreach (DictionaryEntry key_value in msg_listeners) {
                /* Ensure message meet channel requirements */
                MsgListenerObj obj = (MsgListenerObj) key_value.Value;
                str = base_str;
                string key = (string) key_value.Key;

                string function_str;
                if (((obj.type | channel) &
                        InfoType.ACTN_APPEND_FUNCTION) == InfoType.ACTN_APPEND_FUNCTION) {
                    function_str = query_parent_frame_str(2);
                    str = "[" + function_str + "] " + str;
                }

                string channel_str;
                if (((obj.type | channel) &
                        InfoType.ACTN_APPEND_CHANNEL) == InfoType.ACTN_APPEND_CHANNEL) {
                    channel_str = get_channel_list(channel);
                    str = "<" + channel_str + "> " + str;
                }

                // The broadcast rule is checked first, then the name match, then the channel
                // match. Because these are exclusive branches, the named listener receives the
                // message once even if its channels also match.
                if ((channel & InfoType.MASK_CHANNEL) == 0 &&
                    (obj.type & InfoType.STAT_BLOCK_BROADCAST) != InfoType.STAT_BLOCK_BROADCAST) {

                    int x = obj.action(str);

                } else if (key == named_channel) {
                    int x = obj.action(str);

                } else {
                    int x =_report_on_channels(obj, str, channel);
                }
            }
        }

        ////////////////////////////////////////
        public static void add(string name, MsgListenerFn fn) {
            add(name, fn, InfoType.CHAN_BROADCAST);
        }
        /// <summary>
        /// Hashtable.Add throws if the name is already registered or is null.
        /// </summary>
        public static void add(string name, MsgListenerFn fn, InfoType channels) {
            MsgListenerObj msg_obj = new MsgListenerObj();
            msg_obj.name = name;
            msg_obj.action = fn;
            msg_obj.type = channels;

            msg_listeners.Add(name, msg_obj);
        }

        ////////////////////////////////////////
        protected static string query_parent_frame_str(int call_depth) {
            // Same frame rule as in ErrorLog: frame 0 is this method.
            System.Diagnostics.StackTrace st =  new System.Diagnostics.StackTrace(true);
            System.Diagnostics.StackFrame sf = st.GetFrame(call_depth);
            string ret_str = sf.GetMethod().ReflectedType.ToString();
            ret_str += ":" + sf.GetMethod().ToString();
            return ret_str;
        }

        ////////////////////////////////////////
        protected static string get_channel_list(InfoType channel) {
            // Names are listed in this fixed order, not bit order, and joined by "|"; CHAN_RETRY
            // and the MRT bits are never named. Example: CHAN_INFO | CHAN_ACTION gives
            // "CHAN_ACTION|CHAN_INFO", and no named bits gives "".
            string str = "";
            if ((channel & InfoType.CHAN_ACTION) == InfoType.CHAN_ACTION)
                str += InfoType.CHAN_ACTION.ToString() + "|";
            if ((channel & InfoType.CHAN_COMMUNICATION) == InfoType.CHAN_COMMUNICATION)
                str += InfoType.CHAN_COMMUNICATION.ToString() + "|";
            if ((channel & InfoType.CHAN_DATA) == InfoType.CHAN_DATA)
                str += InfoType.CHAN_DATA.ToString() + "|";
            if ((channel & InfoType.CHAN_FUNCTION_TRACE) == InfoType.CHAN_FUNCTION_TRACE)
                str += InfoType.CHAN_FUNCTION_TRACE.ToString() + "|";
            if ((channel & InfoType.CHAN_INFO) == InfoType.CHAN_INFO)
                str += InfoType.CHAN_INFO.ToString() + "|";
            if ((channel & InfoType.CHAN_INTERFACE) == InfoType.CHAN_INTERFACE)
                str += InfoType.CHAN_INTERFACE.ToString() + "|";
            if ((channel & InfoType.CHAN_USER) == InfoType.CHAN_USER)
                str += InfoType.CHAN_USER.ToString() + "|";

            // Drops the trailing "|" left by the last name.
            if (str.Length > 0)
                str = str.Substring(0, str.Length - 1);

            return str;
        }

        /// <summary>
        /// Returns how many times the listener's action was called.
        /// </summary>
        private static int _report_on_channels(MsgLog.MsgListenerObj obj, string msg, MsgLog.InfoType channel) {
            int ret_val = 0;
            InfoType plvl = channel & InfoType.MASK_PLVL;
            channel &= InfoType.MASK_CHANNEL;

            // Walks single bits 1, 2, 4 and so on while they are below MASK_CHANNEL, i.e. bits 0
            // to 27; the next shift, 0x10000000, is the first level bit and ends the loop.
            for (InfoType cur_channel = InfoType.CHAN_FUNCTION_TRACE; 
                 (ulong) cur_channel < (ulong) InfoType.MASK_CHANNEL;
                 cur_channel = (InfoType) (((ulong) cur_channel) << 1)) {
                // A bit counts when both listener and message have it set; a listener with no
                // channel bits matches on the first bit whatever the message carries.
                if (((obj.type & cur_channel) == (channel & cur_channel)
                     && (channel & cur_channel) != 0)
                    || (obj.type & InfoType.MASK_CHANNEL) == 0) {

                    // Levels must be equal, not merely at least as high: a PLVL_WARNING listener
                    // gets no PLVL_ERROR messages.
                    if ((obj.type & InfoType.MASK_PLVL) == 
                            plvl) {
                        obj.action(msg);
                        // Each shared channel triggers a separate call. A listener and a message
                        // both on CHAN_INFO | CHAN_DATA at one level produce two calls, and 2 is
                        // returned.
                        ret_val++;
                        // A listener without channel bits would otherwise match on every bit, so
                        // it stops after the first delivery.
                        if ((obj.type & InfoType.MASK_CHANNEL) == 0)
                            break;
                    }
                }
            }
            return ret_val;
        }

        private static int _ml_print_file(string str) {
            // Passes the text with a "<MSGLOG> " prefix to ErrorLog.append with an unknown
            // location, which writes it through whatever output_mode selects.
            return ErrorLog.append("<MSGLOG> " + str);
        }
    } // class MsgLog

} // end namespace RALDARA.Utilities
