/*
 * Parses a lenient JSON-like text into a tree of Hashtable objects, ArrayList lists, float numbers
 * and raw strings, then offers typed readers for its fields. parse first cleans the text (Unicode
 * normalization, comment removal, tabs and line breaks turned into spaces) and hands it to
 * parse_object, which recurses through parse_list, parse_number and parse_string. Each of these
 * returns a Result whose index tells the caller where to resume. The unpack_ methods check the
 * type and range of one field, and when that fails they log a PARSING ERROR and fall back to a
 * default. show_parse prints a tree through a shared static buffer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public static class JSON
{
	/// <summary>
	/// Holds whichever value a parser produced. For a scalar, index is its last character; for a
	/// list or object, index is the closing bracket, or the end of the text. Callers resume at
	/// index + 1.
	/// </summary>
	public class Result {
		public int index;
		public float number;
		public string str = "";
		public ArrayList list;
		public Hashtable obj;
	}
    public static string remove_comments(string input)
    {
        var blockComments = @"/\*(.*?)\*/";
        var lineComments = @"//(.*?)\r?\n";
		// Singleline lets a block comment span lines. A line comment is replaced by a newline and
		// a block comment by a space, so neighbouring tokens stay apart. A // comment only matches
		// when a line break follows it.
		return Regex.Replace(input, blockComments + "|" + lineComments,me => {
		    if (me.Value.StartsWith("//"))
		        return Environment.NewLine;
		    return " ";
		}, RegexOptions.Singleline);
    }

	static string cleanstr(string str)
	{
		string temp = str.Normalize();
		temp = remove_comments(temp);
		temp = temp.Replace("\t", " ");
	    temp = temp.Replace("\n", " ");
		temp = temp.Replace("\r", " ");
		return temp;
	}

	public static string slice(string str, int start, int end) {
		if (end <= start)
			return "";
		return str.Substring (start, end - start);
	}
	
	public static bool is_in(char chr, string str) {
		for (int i = 0; i < str.Length; i++) {
			if (str[i] == chr)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first position in [start, end) holding any character of stuff, or end when none
	/// does.
	/// </summary>
	public static int scan(string str, int start, int end, string stuff) {
		int i = start;
		for (; i < end; i++) {
			if (is_in(str[i], stuff))
				return i;
		}
		return i;
	}
	
	public static int skip(string str, int start, int end, string stuff) {
		int i = start;
		while (i < end) {
			if (is_in(str[i], stuff))
				i++;
			else
				break;
		}
		return i;
	}

	/// <summary>
	/// Example: "  ab " gives start 2 and end 3, and so "ab"; an all-space or empty string gives
	/// "".
	/// </summary>
	public static string strip_spaces(string str) {
		int start = 0;
		int end = str.Length - 1;
		start = skip (str, 0, str.Length, " \n\t");
		while (end > start) {
			if (is_in (str[end], " \n\t"))
				end--;
			else
				break;
		}
		return slice (str, start, end +1);
	}

	/// <summary>
	/// Takes everything up to the next , ; } or ] as the value. Quote characters are not treated
	/// specially and stay in the result.
	/// </summary>
	public static Result parse_string(string str, int start, int end) {
		Result r = new Result ();
		int ne = scan (str, start, end, ",;}]");
		r.index = ne-1;
		r.str = strip_spaces( slice (str, start, ne));
		return r;
	}

	public static Result parse_number(string str, int start, int end) {
		Result r = new Result ();
		int ne = scan (str, start, end, ",;}]");
		r.index = ne-1;
		try {
			// InvariantCulture keeps '.' as the decimal separator whatever the device locale. On
			// bad text, number stays 0 and the index still moves past that text.
			r.number = float.Parse( strip_spaces( slice (str, start, ne)), System.Globalization.CultureInfo.InvariantCulture);
		} catch (FormatException e) { // We eat it, but it is still an error
			Debug.LogError(e);
			Debug.LogError("NUMBER FORMAT ERROR AT:" + slice(str, start, ne));
		}
		return r;
	}

	public static Result parse_list(string str, int start, int end) {
		Result r = null;
		Result retval = new Result ();
		ArrayList list = new ArrayList ();
		
		int i = scan (str, start, end, "[")+1;
		for (; i < end; i++) {
			i = skip(str, i, end, " \n\t"); // skip spaces
			if (i >= end || str[i] == ']') // empty list
				break;
			if (str[i] == '{') { // Recursive object
				r = parse_object(str, i, end);
				list.Add (r.obj);
				i = r.index + 1;
			}
			else if (is_in(str[i], "-0123456789.")) { // Number
				r = parse_number(str, i, end);
				list.Add (r.number);
				i = r.index + 1;
			}
			else if (str[i] == '[') { // recursive list
				r = parse_list(str, i, end);
				list.Add (r.list);
				i = r.index + 1;
			}
			else {
				r = parse_string(str, i, end);
				list.Add (r.str);
				i = r.index +1;
			}
			// Moves to the separator after the value. On ',' or ';' the loop's i++ steps past it;
			// on ']' or the end of the text the list is done.
			i = scan (str, i, end, "],;");
			if (i >= end || str[i] == ']')
				break;			
		}
		retval.list = list;
		retval.index = i;
		
		return retval;
	}

	public static Result parse_object (string str, int start, int end) {
		Result r = null;
		Result retval = new Result ();
		string name = "---";
		Hashtable obj = new Hashtable ();
		
		// Text before the first '{' is skipped. Without any '{' the loop never runs and an empty
		// Hashtable results.
		int i = scan (str, start, end, "{")+1;
		for (; i < end; i++) {
			i = skip(str, i, end, " \n\t"); // skip spaces
			if (i >= end || str[i] == '}') // empty object
				break;
			int ne = scan (str, i, end, ":");
			// The key is the trimmed text before ':', and a repeated key overwrites the earlier
			// value.
			name = strip_spaces( slice (str, i, ne));
			i = skip(str, ne + 1, end, " \n\t"); // skip spaces
			if (str[i] == '{') { // Recursive object
				r = parse_object(str, i, end);
				obj [name] = r.obj;
				i = r.index + 1;
			}
			else if (is_in(str[i], "0123456789.-")) { // Number
				r = parse_number(str, i, end);
				obj [name] = r.number;
				i = r.index + 1;
			}
			else if (str[i] == '[') { // recursive list
				r = parse_list(str, i, end);
				obj [name] = r.list;
				i = r.index + 1;
			}
			else {
				r = parse_string(str, i, end);
				obj [name] = r.str;
				i = r.index +1;
			}			
			i = scan (str, i, end, "},;");
			if (i >= end || str[i] == '}')
				break;			
		}
		retval.obj = obj;
		retval.index = i;
		
		return retval;
	}


	public static Hashtable parse(string str) {
		string nstr = cleanstr (str);
		// The whole input is read as one object, and anything after its closing brace is ignored.
		Result r = parse_object (nstr, 0, nstr.Length);
		return r.obj;
	}

	/// <summary>
	/// Accumulates printstr text until flushstr logs it as one message and clears it.
	/// </summary>
	private static string output = "";

	public static void printstr(string str) {
	    output += str;
	}
	
	public static void flushstr() {
		Debug.Log (output);
		output = "";
	}
	
	private static void indent(int i) {
		while (i-->0) printstr ("   ");		
	}

	/// <summary>
	/// i is the depth, and each level indents three spaces. The parser itself stores every number
	/// as float, so the INT branch only matters for trees built otherwise.
	/// </summary>
	private static void _show_parse(int i, System.Object p) {
		if (p is float) {
			indent (i);
			printstr ("FLT " + p + "\n");
		}
		else if (p is int) {
			indent (i);
			printstr ("INT " + p + "\n");
		}
		else if (p is string) {
			indent (i);
			printstr ("STR \"" + p + "\"\n");
		}
		else if (p is ArrayList) {
			ArrayList l = (ArrayList)p;
			indent (i);
			printstr ("LST [\n");
			foreach (System.Object o in l) {
				_show_parse(i+1, o);
			}
			indent (i);
			printstr ("]\n");
		}
		else if (p is Hashtable) {
			Hashtable ht = (Hashtable)p;
			indent (i);
			printstr ("OBJ {\n");
			foreach (string k in ht.Keys) {
				indent (i);
				printstr ("" + k + ":\n");
				_show_parse (i+1, ht[k]);
			}
			indent (i);
			printstr ("}\n");
		}
		else {
			indent (i);
			printstr ("ERROR\n");
		}
	}
	public static void show_parse(System.Object p) {
		_show_parse (0, p);
		flushstr ();
	}

	/// <summary>
	/// Accepts only a float within [min, max] inclusive. A wrong type or an out-of-range value logs
	/// and returns def; a missing key logs only when mandatory.
	/// </summary>
	public static float unpack_float(Hashtable obj, string name, float min, float max, float def, bool mandatory) {
		if (obj.Contains (name)) {
			if (obj [name] is float) {
				float fv = (float)obj [name];
				if (fv >= min && fv <= max)
					return fv;
				Debug.LogError ("PARSING ERROR: '" + name + "' must be in range [" + min + "," + max + "] and is:" + fv);
			} else {
				Debug.LogError ("PARSING ERROR : '" + name + "' must be a FLOAT and is :" + obj [name]);
			}
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':FLOAT'");
		}
		return def;
	}

	public static int unpack_int(Hashtable obj, string name, int min, int max, int def, bool mandatory) {
		if (obj.Contains (name)) {
			if (obj [name] is float) {
				float f = (float)obj [name];
				// The cast truncates toward zero before the range check, so 3.7 gives 3, and 10.5
				// with max 10 passes as 10.
				int iv = (int)f;
				if (iv >= min && iv <= max)
					return iv;
				Debug.LogError ("PARSING ERROR: '" + name + "' must be in range [" + min + "," + max + "] and is:" + iv);
			} else {
				Debug.LogError ("PARSING ERROR : '" + name + "' must be an INT and is :" + obj[name]);
			}
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':INT'");
		}
		return def;
	}

	public static bool unpack_bool(Hashtable obj, string name, bool def, bool mandatory) {
		if (obj.Contains (name)) {
			if (obj [name] is string) {
				string sv = (string)obj [name];
				// The comparison is exact and case-sensitive, so True, or "true" written with
				// quotes, fails.
				if (sv =="true")
					return true;
				if (sv =="false")
					return false;
				Debug.LogError ("PARSING ERROR: '" + name + "' must be \"true\" or \"false\" is:" + sv);
			} else {
				Debug.LogError ("PARSING ERROR : '" + name + "' must be a bool (string that is \"true\" or \"false\") and is :" + obj[name]);
			}
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':BOOL'");
		}
		return def;
	}

	public static string unpack_string(Hashtable obj, string name, string def, bool mandatory) {
		if (obj.Contains (name)) {
			if (obj [name] is string) {
				return (string)obj [name];
			} else {
				Debug.LogError ("PARSING ERROR : '" + name + "' must be a string and is :" + obj[name]);
			}
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':STRING'");
		}
		return def;
	}

	/// <summary>
	/// Unlike the other readers it has no default, and returns null on a missing key or a wrong
	/// type.
	/// </summary>
	public static ArrayList unpack_list(Hashtable obj, string name, bool mandatory) {
		if (obj.Contains (name)) {
			if (obj [name] is ArrayList)
				return (ArrayList)obj [name];
			Debug.LogError ("PARSING ERROR : '" + name + "' must be a LIST and is :" + obj[name]);
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':LIST'");
		} 
		return null;
	}

	public static List<float> unpack_numlist(Hashtable obj, string name, IEnumerable<float> def, bool mandatory) {
		// A new list is built, so changing it leaves the parsed tree untouched.
		List<float> retval = new List<float> ();
		if (obj.Contains (name)) {
			if (obj[name] is ArrayList) {
				foreach (float f in (ArrayList)obj[name]) {
					retval.Add(f);
				}
				return retval;
			}
			Debug.LogError ("PARSING ERROR : '" + name + "' must be a LIST OF NUMBERS and is :" + obj[name]);
		} else {
			if (mandatory)
				Debug.LogError ("PARSING ERROR: Missing property :'" + name + "':LIST'");
			else {
				if (def == null)
					return null;
			}
		} 
		// Reached on a wrong type or a missing mandatory key; a null def gives null.
		if (def == null)
			return null;
		return new List<float> (def);
	}
	
	/// <summary>
	/// A null list quietly gives the zero vector, and a list not of length three logs an error and
	/// also gives zero.
	/// </summary>
	public static Vector3 list_to_vector(List<float> lf) {
		if (lf == null)
			return new Vector3 (0.0f, 0.0f, 0.0f);			
		if (lf.Count != 3) {
			Debug.LogError ("ERROR: cannot convert a list of float of length " + lf.Count+"to a Vector3");
			return new Vector3 (0.0f, 0.0f, 0.0f);
		}
		return new Vector3 (lf [0], lf [1], lf [2]);
	}
	

};
