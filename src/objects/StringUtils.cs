/*
 * Provides static string helpers: repeating, splitting with optional quoting and comment skipping,
 * trimming arrays, joining with separators, truncating, and backslash escaping. All SplitString
 * overloads end in the seven-argument version, with '"' as both quotes by default.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace RALDARA.Utilities
{
	public class StringUtils
	{
		static public string RepeatStr(string rep_str, int count)
		{
			// A zero or negative count returns an empty string.
			string str = "";
			for(int i=0; i<count; i++)
				str += rep_str;
			
			return str;
		}
		
		static public string[] SplitString(string str, string delim)
		{
			string[] params_arr = SplitString(str, delim, false, '"','"', false);
			return params_arr;
		}
		
		static public string[] SplitString(string str, string delim, bool quoted_items, char start_quote, char end_quote, bool ignore_comments)
		{
			return SplitString(str, delim, quoted_items, start_quote, end_quote, ignore_comments, false);
			
		}
		
		/* delim can be 1 character or more */
		static public string[] SplitString(string str, string delim, bool quoted_items, char start_quote, char end_quote, bool ignore_comments, bool include_blank_last)
		{
			// Scans one character at a time in one of four modes: inside a quote, in a line
			// comment, in a block comment, or in plain text, where a delimiter closes the item.
			// Quote characters are dropped but their text joins the item and delimiters inside
			// them are kept, so x"a,b"y split on "," gives the single item xa,by.
			int in_quote = 0;
			bool inquote = false;
			bool incomment_line = false;
			bool incomment_block = false;

			bool last_delim = true;
			string content = "";
			string original_str = "";
			string delim_str = "";
			
			if(str == null)
				return null;
				
			ArrayList arr = new ArrayList();
			
			for(int i=0; i<str.Length; i++)
			{
				char c = str[i];
				
				// in_quote counts nesting depth; inner quotes are kept when start and end differ,
				// so with '(' and ')' the text (a(b)c) yields a(b)c. With equal quote chars the
				// end check comes first, so a second quote always closes.
				if(inquote)
				{
					if(c==end_quote)
					{
						if(in_quote>1)
						{
							in_quote--;
							content += c;
						}
						else
						{
							in_quote=0;
							inquote=false;
						}
					}
					else if(c==start_quote)
					{
						in_quote++;
						content += c;
					}
					else
					{
						content += c;
					}
				}
				else if(incomment_line)
				{
					// A line comment ends at CR or LF; the newline is not added, and a CR LF pair
					// is skipped as one.
					if(c == '\r' || c == '\n')
					{
						incomment_line = false;
						if(i+1<str.Length)
						{
							if(c == '\r' && str[i+1] == '\n') // MULTIPLATFORM
								++i;
						}

					}
				}
				else if(incomment_block)
				{
					if(CheckSubstr(str, i, "*/"))
					{
						i++;
						incomment_block = false;
					}
				}
				else if(CheckSubstr(str, i, "//") && ignore_comments)
				{
					incomment_line = true;
				}
				else if(CheckSubstr(str, i, "/*") && ignore_comments)
				{
					incomment_block = true;
				}
				else if(CheckSubstr(str, i, start_quote) && quoted_items)
				{
					inquote = true;
					if(in_quote>0)
						content += c;
					in_quote++;
				}
				else if(CheckSubstr(str, i, delim))
				{
					last_delim = true;
					arr.Add(content);
					content = "";
					// Jumps past the rest of a multi-character delimiter.
					i += delim.Length - 1;
				}
				else
				{
					content += c;
				}
			}
			
			// Consecutive delimiters give empty items, but a trailing empty item is added only
			// with include_blank_last: "a,,b," gives a, "", b, and with the flag a fourth "".
			if(include_blank_last || content.Length>0)
			{
				arr.Add(content);
			}
			
			return (string[])arr.ToArray(typeof(string));
		}
		
		static public string[] SplitString(string str, string delim, bool quoted_items, bool ignore_comments)
		{
			string[] arr = SplitString(str, delim, quoted_items, '"', '"', ignore_comments);
				
			return arr;
		}
		
		static public string[] SplitString(string str, string delim, bool quoted_items, bool ignore_comments, bool include_blank_last)
		{
			string[] arr = SplitString(str, delim, quoted_items, '"', '"', ignore_comments, include_blank_last);
				
			return arr;
		}
		
		static public string[] TrimArray(string[] arr, bool remove_empty)
		{
			List<string> return_arr = new List<string>();
			for(int i=0; i<arr.Length; i++)
			{
				string str = arr[i].Trim();
				// With remove_empty set, items that are empty after trimming are dropped; e.g. " a
				// ", "  " gives just "a".
				if(remove_empty && (str == null || str.Length == 0))
				{
					continue;
				}
				
				return_arr.Add(str);
			}
			
			return return_arr.ToArray();
		}

		static public bool CheckSubstr(string str, int pos, string substr)
		{
			// Fails when substr would run past the end, so the comparison never indexes out of
			// range.
			if(pos+substr.Length > str.Length)
				return false;
			
			for(int i=0; i<substr.Length; i++)
			{
				if(substr[i]!=str[pos+i])
					return false;
			}
			
			return true;
		}
		
		static public bool CheckSubstr(string str, int pos, char substr)
		{
			if(pos+1 > str.Length)
				return false;
			
				if(substr!=str[pos])
					return false;
			
			return true;
		}

		
		static public string Concatinate(List<string> str_arr, string split_token)
		{
			if(str_arr == null)
				return "";
			
			StringBuilder sb = new StringBuilder();
			
			for(int i=0; i<str_arr.Count; i++)
			{
				if(i!=0)
					sb.Append(split_token);
				
				sb.Append(str_arr[i]);
			}
			
			return sb.ToString();
		}
		
		static public string Concatinate(string[] str_arr, string split_token)
		{
			if(str_arr == null)
				return "";
			
			StringBuilder sb = new StringBuilder();
			
			for(int i=0; i<str_arr.Length; i++)
			{
				if(i!=0)
					sb.Append(split_token);
				
				sb.Append(str_arr[i]);
			}
			
			return sb.ToString();
		}
		
		static public string Concatinate(string[] str_arr, string split_token, int start, int num)
		{
			if(str_arr == null)
				return "";
			
			StringBuilder sb = new StringBuilder();
			
			// num is an end index, not a count, and is capped at the array length: start 1 and num
			// 3 over a, b, c, d give "b,c".
			for(int i=start; i<(num>str_arr.Length?str_arr.Length:num); i++)
			{
				if(i!=start)
					sb.Append(split_token);
				
				sb.Append(str_arr[i]);
			}
			
			return sb.ToString();
		}
		
		static public string Concatinate(string[] str_arr, string split_token, bool remove_null)
		{
			if(str_arr == null)
				return "";
			
			StringBuilder sb = new StringBuilder();
			bool first = true;
			
			for(int i=0; i<str_arr.Length; i++)
			{
				// Null entries are skipped without leaving a separator, because first is cleared
				// only once an item is written.
				if(str_arr[i] == null)
					continue;
				
				if(!first)
					sb.Append(split_token);
				
				sb.Append(str_arr[i]);
				first = false;
			}
			
			return sb.ToString();
		}
				
		static public string LeftMax(string str, int num_chars)
		{
			string rest_str = null;
			if(str == null) 
				rest_str = "";
			else if(str.Length < num_chars)
				rest_str = str;
			else
				rest_str = str.Substring(0, num_chars);
				
			return rest_str;
		}
		
		static public string EscapeStr(string str)
		{
			if(str == null)
				return null;
				
			StringBuilder sb = new StringBuilder();
			
			for(int i=0; i<str.Length; i++)
			{
				char c = str[i];
				switch(c)
				{
				case '\r':
					sb.Append("\\r");
					break;
				case '\n':
					sb.Append("\\n");
					break;
				case '\t':
					sb.Append("\\t");
					break;
				// The backslash itself is doubled, so a literal backslash followed by n survives a
				// round trip through UnEscapeStr.
				case '\\':
					sb.Append("\\\\");
					break;
				default:
					sb.Append(c);
					break;
				}
			
			}
			
			return sb.ToString();
		}
		
		static public string UnEscapeStr(string str)
		{
			if(str == null)
				return null;
			
			StringBuilder sb = new StringBuilder();
			for(int i=0; i<str.Length; i++)
			{
				char c = str[i];
				// Only \r, \n, \t and \\ are decoded; any other pair, or a trailing lone
				// backslash, is copied unchanged.
				if(c == '\\' && i+1 < str.Length)
				{
					switch(str[i+1])
					{
					case 'r':
						sb.Append('\r');
						i++;
						continue;
					case 'n':
						sb.Append('\n');
						i++;
						continue;
					case 't':
						sb.Append('\t');
						i++;
						continue;
					case '\\':
						sb.Append('\\');
						i++;
						continue;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
		
	}
}
