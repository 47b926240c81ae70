/*
 * Tests CmdLineList. TokenList is a subclass that reaches parse_token so the tokenizer can be
 * checked on script text. The command helper builds a CmdLineObj whose Execute adds "tag:param" to
 * a shared list and returns a fixed result. Tests then read that list to see which commands Run
 * executed and in what order.
 */
using System.Collections.Generic;
using RALDARA.Utilities;
using Xunit;

namespace LogRetrieval.Tests
{
    public class CmdLineListTests
    {
        class TokenList : CmdLineList
        {
            public string[] tokens(string text) { return parse_token(text); }
        }

        [Fact]
        public void ScriptTextSplitsOnAnyWhiteSpaceAndKeepsQuotedTokensWhole()
        {
            // The input mixes CRLF, a tab, a double space and a bare LF. The quoted path keeps its
            // inner space, and "" is kept as an empty token rather than being dropped.
            string[] t = new TokenList().tokens("-l \"C:\\Meter Data\"\r\n\t-c  meter\n-r PQ_LOG \"\"\n");
            Assert.Equal(new[] { "-l", "C:\\Meter Data", "-c", "meter", "-r", "PQ_LOG", "" }, t);
        }

        static CmdLineObj command(CmdLineList list, List<string> ran, string tag, int result)
        {
            CmdLineObj obj = new CmdLineObj(tag, new[] { "p" });
            obj.Execute = delegate(string[] p) { ran.Add(tag + ":" + p[0]); return result; };
            list.Add(obj);
            return obj;
        }

        [Fact]
        public void RunExecutesInOrderAndStopsAtTheFirstNegativeResult()
        {
            CmdLineList list = new CmdLineList();
            List<string> ran = new List<string>();
            command(list, ran, "A", 1);
            command(list, ran, "B", 0);
            // C's -2 ends the run: Run returns -2 and D never executes, while B's 0 does not stop
            // it.
            command(list, ran, "C", -2);
            command(list, ran, "D", 1);
            Assert.Equal(-2, list.Run());
            Assert.Equal(new[] { "A:p", "B:p", "C:p" }, ran);
            Assert.Equal(4, list.Count);
            // ToString joins the command's tag and its parameter with a space.
            Assert.Equal("C p", list[2].ToString());
        }

        [Fact]
        public void RunStopsAfterAbort()
        {
            CmdLineList list = new CmdLineList();
            List<string> ran = new List<string>();
            CmdLineObj first = command(list, ran, "A", 1);
            // This Execute replaces the helper's and aborts the list from inside the run. Run
            // returns A's result 1, and B never runs.
            first.Execute = delegate(string[] p) { ran.Add("A"); list.Abort(); return 1; };
            command(list, ran, "B", 1);
            Assert.Equal(1, list.Run());
            Assert.Equal(new[] { "A" }, ran);
        }
    }
}
