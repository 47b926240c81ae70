using System;
using System.Collections;
using System.Text;

namespace RALDARA.Utilities
{
    /// <summary>
    /// One command of the command line: its tag, its parameters and the function that executes it.
    /// </summary>
    public class CmdLineObj
    {
        public delegate int ExecFuncDelegate(string[] parameters);

        public string tag;
        public string[] parameters;
        public ExecFuncDelegate Execute;

        public CmdLineObj(string tag)
            : this(tag, new string[0])
        {
        }

        public CmdLineObj(string tag, string[] parameters)
        {
            this.tag = tag;
            this.parameters = parameters;
        }

        public override string ToString()
        {
            string ret = tag;
            foreach (string p in parameters)
                ret += " " + p;
            return ret;
        }
    }

    /// <summary>
    /// The list of the commands parsed from the command line or a script, run in order.
    /// </summary>
    public class CmdLineList : CollectionBase
    {
        protected volatile bool _abort = false;

        public virtual int Parse(string cmdline)
        {
            return Parse(parse_token(cmdline));
        }

        public virtual int Parse(string[] cmdline)
        {
            return 0;
        }

        /// <summary>
        /// Splits a command line or a whole script into tokens: any white space separates them,
        /// a double-quoted token may hold white space (the quotes are removed).
        /// </summary>
        protected string[] parse_token(string cmdline)
        {
            ArrayList tokens = new ArrayList();
            StringBuilder token = new StringBuilder();
            bool quoted = false;
            bool in_token = false;
            foreach (char c in cmdline)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    in_token = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (in_token)
                        tokens.Add(token.ToString());
                    token.Length = 0;
                    in_token = false;
                }
                else
                {
                    token.Append(c);
                    in_token = true;
                }
            }
            if (in_token)
                tokens.Add(token.ToString());
            return (string[])tokens.ToArray(typeof(string));
        }

        public int Add(CmdLineObj obj)
        {
            return List.Add(obj);
        }

        public CmdLineObj this[int index]
        {
            get { return (CmdLineObj)List[index]; }
        }

        /// <summary>
        /// Stops the commands: the one running finishes, no other starts.
        /// </summary>
        public void Abort()
        {
            _abort = true;
        }

        /// <summary>
        /// Executes the queued commands in order, stopping after Abort() or at the first one that fails.
        /// </summary>
        /// <returns>the result of the last command executed (negative if it failed), 0 if none ran</returns>
        public int Run()
        {
            int ret = 0;
            for (int i = 0; i < List.Count && !_abort; i++)
            {
                ret = this[i].Execute(this[i].parameters);
                if (ret < 0)
                    break;
            }
            return ret;
        }
    }
}
