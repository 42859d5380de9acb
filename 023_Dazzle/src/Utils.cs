/*
 * Collects independent static helpers: polling waits, special-folder lookup through shell32 and
 * Environment, command-line quoting, tokenizing and path resolution, environment-variable
 * expansion, string hashing and ID derivation, a timed HTTP download, XML child lookup, thread
 * culture setup and small parse and format helpers. A few form chains:
 * TimedWebClientDownloadString calls UpdateUserAgent, which reads the lazily built
 * DefaultUserAgent; ToArgList uses QuoteStringIfUnquoted; HashList uses Hash; the file-system wait
 * wraps the general polling wait. Some helpers read shared Config settings for culture and demo
 * mode.
 */
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Logger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

#nullable disable
namespace Dazzle
{
  public static class Utils
  {
    /// <summary>
    /// With these two values a file-system wait gives up after 500 ms and checks every 50 ms, so
    /// the condition is tested about ten times at most.
    /// </summary>
    private static readonly TimeSpan FileSystemOperationMaxWaitTime = TimeSpan.FromMilliseconds(500.0);
    private static readonly TimeSpan FileSystemOperationPollingTime = TimeSpan.FromMilliseconds(50.0);
    /// <summary>
    /// An argument containing a space or a double quote must be quoted.
    /// </summary>
    private static readonly char[] QuotableChars = new char[2]
    {
      ' ',
      '"'
    };
    /// <summary>
    /// Cache for DefaultUserAgent, filled on its first read.
    /// </summary>
    private static string UserAgentString = (string) null;

    [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
    public static extern bool SHGetSpecialFolderPath(
      IntPtr hwndOwner,
      [Out] StringBuilder lpszPath,
      int nFolder,
      bool fCreate);

    /// <summary>
    /// Returns as soon as the check is true or when maxWaitTime has passed, without reporting
    /// which, so callers must test the condition again afterwards.
    /// </summary>
    public static void WaitOperationUsingPolling(
      Func<bool> operationCompleted,
      string operationDescription,
      TimeSpan maxWaitTime,
      TimeSpan pollingTime)
    {
      DateTime utcNow = DateTime.UtcNow;
      while (DateTime.UtcNow - utcNow < maxWaitTime)
      {
        if (operationCompleted())
          break;
        Tracer.Misc.Trace("Waiting {0} ms for the completion of the operation: {1}", (object) pollingTime.Milliseconds, (object) operationDescription);
        Thread.Sleep(pollingTime);
      }
    }

    public static void WaitFileSystemOperationUsingPolling(
      Func<bool> fileSystemOperationCompleted,
      string operationDescription)
    {
      Utils.WaitOperationUsingPolling(fileSystemOperationCompleted, operationDescription, Utils.FileSystemOperationMaxWaitTime, Utils.FileSystemOperationPollingTime);
    }

    public static string GetAllUsersStartMenuDir()
    {
      StringBuilder lpszPath = new StringBuilder(260);
      // The returned bool is not read; the result is whatever the call wrote into the
      // 260-character buffer, and an untouched buffer gives an empty string.
      Utils.SHGetSpecialFolderPath(IntPtr.Zero, lpszPath, 22, false);
      return lpszPath.ToString();
    }

    public static string GetCurrentUserStartMenuDir()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
    }

    public static string GetCurrentUserDesktopDir()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    }

    public static string GetAllUsersProgramsDir()
    {
      StringBuilder lpszPath = new StringBuilder(260);
      Utils.SHGetSpecialFolderPath(IntPtr.Zero, lpszPath, 23, false);
      return lpszPath.ToString();
    }

    public static string GetAllUsersDesktopsDir()
    {
      StringBuilder lpszPath = new StringBuilder(260);
      Utils.SHGetSpecialFolderPath(IntPtr.Zero, lpszPath, 25, false);
      return lpszPath.ToString();
    }

    public static string GetCurrentUserProgramsDir()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
    }

    public static string CombinePaths(string path1, string path2)
    {
      // Trims backslashes on both sides of the join so exactly one separator remains: "C:\a\" and
      // "\b" give "C:\a\b".
      return path1.TrimEnd('\\') + "\\" + path2.TrimStart('\\');
    }

    public static bool SameObject(this string constStringA, string constStringB)
    {
      // Compares references, not contents: two equal strings built separately give false unless
      // they are the same instance.
      return (object) constStringA == (object) constStringB;
    }

    /// <summary>
    /// Skips entries before start and null entries and joins the rest with single spaces, quoting
    /// where needed: ["a b", null, "c"] gives "a b" in quotes followed by " c".
    /// </summary>
    public static string ToArgList(IList<string> allargs, int start = 0)
    {
      StringBuilder stringBuilder = new StringBuilder();
      bool flag = true;
      for (int index = start; index < allargs.Count; ++index)
      {
        string allarg = allargs[index];
        if (allarg != null)
        {
          if (!flag)
            stringBuilder.Append(' ');
          else
            flag = false;
          stringBuilder.Append(Utils.QuoteStringIfUnquoted(allarg));
        }
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// A string already wrapped in quotes is kept as is; one with no space or quote, including the
    /// empty string, is unchanged; otherwise inner quotes get a backslash and the whole string is
    /// wrapped in quotes.
    /// </summary>
    public static string QuoteStringIfUnquoted(string s)
    {
      if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
        return s;
      if (s.IndexOfAny(Utils.QuotableChars) == -1)
        return s;
      if (s.IndexOf('"') != -1)
        s = s.Replace("\"", "\\\"");
      return "\"" + s + "\"";
    }

    /// <summary>
    /// Repeatedly replaces the first %NAME% pair from the start of the string; an undefined name
    /// with no fallback turns into empty text. The loop ends when no % remains, when the only % is
    /// the last character, or when a % has no closing partner.
    /// </summary>
    public static string ExpandEnvironmentVariables(string value)
    {
      if (value == null)
        return value;
      while (true)
      {
        int num = value.IndexOf('%');
        if (num != -1 && num != value.Length - 1)
        {
          int startIndex = value.IndexOf('%', num + 1);
          if (startIndex != -1)
          {
            string variable = value.Substring(num + 1, startIndex - num - 1);
            string environmentVariable = Environment.GetEnvironmentVariable(variable);
            if (environmentVariable == null)
            {
              // Names not defined in the environment fall back for these two cases; comparison is
              // case-insensitive through ToLower.
              if (variable.ToLower() == "localappdata")
                environmentVariable = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
              else if (variable.ToLower() == "programfiles(x86)")
                environmentVariable = Environment.GetEnvironmentVariable("PROGRAMFILES");
            }
            value = value.Substring(0, num) + environmentVariable + value.Substring(startIndex + 1);
          }
          else
            break;
        }
        else
          break;
      }
      return value;
    }

    /// <summary>
    /// Drive-letter paths longer than two characters and UNC paths are returned untouched.
    /// Otherwise each leading .\ is dropped and each leading ..\ moves workingdir up one level:
    /// "C:\app\bin\" with "..\tools\x.exe" gives "C:\app\tools\x.exe".
    /// </summary>
    public static string ExecutablePath(string workingdir, string program)
    {
      if (program.Length > 2 && program[1] == ':')
        return program;
      if (program.StartsWith("\\\\"))
        return program;
      // The trailing backslash must go first, or GetDirectoryName would strip only the separator
      // instead of the last folder.
      if (workingdir[workingdir.Length - 1] == '\\')
        workingdir = workingdir.Substring(0, workingdir.Length - 1);
      while (true)
      {
        if (program.StartsWith(".\\"))
          program = program.Substring(2);
        else if (program.StartsWith("..\\"))
        {
          program = program.Substring(3);
          workingdir = Path.GetDirectoryName(workingdir);
        }
        else
          break;
      }
      program = Path.Combine(workingdir, program);
      return program;
    }

    /// <summary>
    /// When first is read-only and there is something to add, the items go into a new list, so
    /// callers must use the returned list.
    /// </summary>
    public static IList<string> AddRange(
      this IList<string> first,
      IList<string> second,
      int start)
    {
      if (first.IsReadOnly && start < second.Count)
        first = (IList<string>) new List<string>((IEnumerable<string>) first);
      for (int index = start; index < second.Count; ++index)
        first.Add(second[index]);
      return first;
    }

    /// <summary>
    /// Splits on spaces, rejoins quoted runs into single tokens without their quotes, then looks
    /// for the longest run of leading tokens that names an existing file and merges it into the
    /// first token, so unquoted program paths containing spaces survive.
    /// </summary>
    public static IList<string> Tokenize(string args)
    {
      IList<string> stringList = (IList<string>) new List<string>((IEnumerable<string>) args.Split(' '));
      int count = stringList.Count;
      for (int index1 = 0; index1 < stringList.Count; ++index1)
      {
        // A lone quote character (length 1) is not treated as an opening quote.
        if (stringList[index1].Length > 1 && stringList[index1][0] == '"')
        {
          stringList[index1] = stringList[index1].Substring(1);
          // count becomes the index of the first quoted token, so the file probe below only joins
          // tokens before it; with no quotes it stays the full count.
          if (count == stringList.Count)
            count = index1;
          if (stringList[index1][stringList[index1].Length - 1] == '"')
          {
            stringList[index1] = stringList[index1].Substring(0, stringList[index1].Length - 1);
          }
          else
          {
            // Absorbs following tokens until one ends with a quote; an unclosed quote swallows the
            // rest of the list.
            while (index1 + 1 != stringList.Count)
            {
              string str = stringList[index1 + 1];
              stringList.RemoveAt(index1 + 1);
              int length = str.Length;
              if (length > 0 && str[length - 1] == '"')
              {
                stringList[index1] = stringList[index1] + " " + str.Substring(0, length - 1);
                break;
              }
              stringList[index1] = stringList[index1] + " " + str;
            }
          }
        }
      }
      // Tries the longest candidate first. Example: C:\Program Files\app.exe then "a b" then c
      // yields ["C:\Program","Files\app.exe","a b","c"] with count 2; the two-token join exists,
      // so the result is ["C:\Program Files\app.exe","a b","c"].
      for (int index1 = count; index1 > 0; --index1)
      {
        string path = stringList[0];
        for (int index2 = 1; index2 < index1; ++index2)
          path = path + " " + stringList[index2];
        if (File.Exists(path))
        {
          stringList[0] = path;
          for (int index2 = 1; index2 < index1; ++index2)
            stringList.RemoveAt(1);
          break;
        }
      }
      return stringList;
    }

    public static string SafeToString(object o)
    {
      return o == null ? (string) null : o.ToString();
    }

    /// <summary>
    /// A null, unparsable or otherwise failing input yields defaultValue; bool.Parse accepts "true"
    /// or "false" in any case.
    /// </summary>
    public static bool SafeParseBool(string input, bool defaultValue)
    {
      if (input == null)
        return defaultValue;
      try
      {
        return bool.Parse(input);
      }
      catch (Exception ex)
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Rolling hash: each character is added to the value shifted left by 7 and the sum is reduced
    /// modulo 99999989, so the cast to int is never negative. "A" gives 65 and "AB" gives 65*128+66
    /// = 8386; null and "" both give 0.
    /// </summary>
    public static int Hash(string s)
    {
      uint num = 0;
      if (s == null)
        return 0;
      foreach (char ch in s)
        num = ((num << 7) + (uint) ch) % 99999989U;
      return (int) num;
    }

    /// <summary>
    /// Same scheme in 64 bits with a larger modulus; after each argument, null ones included, 45 is
    /// mixed in as a separator so ("ab","c") and ("a","bc") differ. A single null or "" gives "45".
    /// </summary>
    public static string BigHash(params string[] input)
    {
      ulong num1 = 0;
      foreach (string s in input)
      {
        if (s != null)
        {
          foreach (char ch in s)
            num1 = ((num1 << 7) + (ulong) ch) % 200560490131UL;
        }
        num1 = ((num1 << 7) + 45UL) % 200560490131UL;
      }
      return num1.ToString();
    }

    /// <summary>
    /// A null list gives ""; otherwise hashes are framed by dashes, so ["A","AB"] gives "-65-8386-"
    /// and an empty list gives "-".
    /// </summary>
    public static string HashList(IList<string> list)
    {
      if (list == null)
        return "";
      string str = "-";
      foreach (string s in (IEnumerable<string>) list)
        str = str + Utils.Hash(s).ToString() + "-";
      return str;
    }

    /// <summary>
    /// Keeps only ASCII letters, digits, '-' and '_'; if nothing is left a new GUID is used, so the
    /// result then changes on every call. A leading digit gets an "X" and everything is lowercased:
    /// "9 Lives!" gives "x9lives".
    /// </summary>
    public static string IdFromName(string value)
    {
      string str1 = "";
      foreach (char ch in value)
      {
        if (ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || "0123456789-_".IndexOf(ch) != -1)
          str1 += ch.ToString();
      }
      if (str1.Length == 0)
        str1 = Guid.NewGuid().ToString();
      if (char.IsDigit(str1[0]))
        str1 = "X" + str1;
      return str1.ToLower();
    }

    /// <summary>
    /// Scans from the end and keeps up to sizeHint allowed characters in their original order, then
    /// appends "-" and value.GetHashCode() in hex; a negative hash prints as eight hex digits.
    /// Example: "Ab" with sizeHint 1 gives "b-" plus the lowercased hex hash.
    /// </summary>
    public static string StrongIDFromName(string value, int sizeHint)
    {
      StringBuilder stringBuilder = new StringBuilder();
      for (int index = value.Length - 1; index >= 0; --index)
      {
        // Masking to 7 bits maps every character into the ASCII range, so some non-ASCII
        // characters come out as allowed letters and are kept.
        char ch = (char) ((uint) value[index] & (uint) sbyte.MaxValue);
        if (ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || "0123456789-_".IndexOf(ch) != -1)
          stringBuilder.Insert(0, ch);
        if (stringBuilder.Length == sizeHint)
          break;
      }
      string str1 = stringBuilder.ToString();
      int hashCode = value.GetHashCode();
      string str2 = str1 + "-" + string.Format("{0:X}", (object) hashCode);
      string str3 = str2.ToLower();
      // Prefixes "x" when the first character is not a lowercase letter, including when nothing
      // was kept and the ID would start with "-".
      if (str3[0] < 'a' || str3[0] > 'z')
        str3 = "x" + str3;
      return str3.ToLower();
    }

    /// <summary>
    /// Same as StrongIDFromName but keeps the first 10 allowed characters read from the start.
    /// </summary>
    public static string StoreIdFromStoreName(string value)
    {
      string str1 = "";
      foreach (char ch in value)
      {
        if (ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || "0123456789-_".IndexOf(ch) != -1)
          str1 += ch.ToString();
        if (str1.Length == 10)
          break;
      }
      int hashCode = value.GetHashCode();
      string str2 = str1 + "-" + string.Format("{0:X}", (object) hashCode);
      string str3 = str2.ToLower();
      if (str3[0] < 'a' || str3[0] > 'z')
        str3 = "x" + str3;
      return str3.ToLower();
    }

    /// <summary>
    /// Timeout applies to getting the response and the cache is bypassed; request failures
    /// propagate to the caller. The body is decoded with the HTTP charset when it names a known
    /// encoding, and otherwise with StreamReader's default detection.
    /// </summary>
    public static string TimedWebClientDownloadString(Uri url, TimeSpan timeSpan)
    {
      WebRequest request = WebRequest.Create(url);
      Utils.UpdateUserAgent(request);
      request.Timeout = (int) timeSpan.TotalMilliseconds;
      request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
      request.Method = "GET";
      WebResponse webResponse;
      using (Tracer.Misc.Block(TraceKind.Blocking, "Do timed download: {0}", (object) url))
        webResponse = request.GetResponse();
      StreamReader streamReader;
      if (webResponse is HttpWebResponse httpWebResponse)
      {
        try
        {
          // GetEncoding throws for a missing or unknown charset, which falls through to the
          // default reader in the catch.
          Encoding encoding = Encoding.GetEncoding(httpWebResponse.CharacterSet);
          Tracer.Misc.Trace("Read response enc={0}", (object) encoding);
          streamReader = new StreamReader(webResponse.GetResponseStream(), encoding);
        }
        catch (Exception ex)
        {
          Tracer.Misc.Trace("Read response (failed to read encoding)", Array.Empty<object>());
          streamReader = new StreamReader(webResponse.GetResponseStream());
        }
      }
      else
      {
        Tracer.Misc.Trace("Read response (non-http=> no encoding)", Array.Empty<object>());
        streamReader = new StreamReader(webResponse.GetResponseStream());
      }
      using (streamReader)
        return streamReader.ReadToEnd();
    }

    /// <summary>
    /// "a.b.c" with '.' gives "c"; a trailing match gives ""; no match gives valueIfNoMatch, null
    /// by default.
    /// </summary>
    public static string SubStringAfterLast(this string s, char c, string valueIfNoMatch = null)
    {
      int num = s.LastIndexOf(c);
      if (num == -1)
        return valueIfNoMatch;
      return s.Substring(num + 1);
    }

    /// <summary>
    /// Position just past the first occurrence: ("hello","ll") gives 4, and no occurrence gives -1.
    /// </summary>
    public static int IndexOfEnd(string text, string substring)
    {
      int num = text.IndexOf(substring);
      if (num == -1)
        return -1;
      return num + substring.Length;
    }

    /// <summary>
    /// Applies Config.Culture to both thread cultures when set. The LCID check runs either way, so
    /// it also applies to the thread's existing UI culture, and it changes only the UI culture, not
    /// formatting.
    /// </summary>
    public static void SetThreadCulture()
    {
      if (Config.Culture != null)
      {
        Thread.CurrentThread.CurrentCulture = Config.Culture;
        Thread.CurrentThread.CurrentUICulture = Config.Culture;
      }
      if (Thread.CurrentThread.CurrentUICulture.LCID != 3076)
        return;
      Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
    }

    public static XmlElement AppendChild(XmlElement parent, string name)
    {
      // The element is created by the parent's own document, since XmlDocument refuses to append
      // nodes created by another document.
      return (XmlElement) parent.AppendChild((XmlNode) parent.OwnerDocument.CreateElement(name));
    }

    /// <summary>
    /// Looks only at direct children, matches Name exactly and case-sensitively, and returns null
    /// when none match.
    /// </summary>
    public static XmlElement GetChildByTagName(XmlElement parent, string tagname)
    {
      foreach (XmlNode childNode in parent.ChildNodes)
      {
        if (childNode is XmlElement && ((XmlElement) childNode).Name == tagname)
          return (XmlElement) childNode;
      }
      return (XmlElement) null;
    }

    /// <summary>
    /// Collects the inner text of matching direct children, skipping elements whose text is empty.
    /// </summary>
    public static List<string> GetChildListByTagName(XmlElement parent, string tagname)
    {
      List<string> childListByTagName = new List<string>();
      foreach (XmlNode childNode in parent.ChildNodes)
      {
        if (childNode is XmlElement xmlElement && xmlElement.Name == tagname)
        {
          string innerText = xmlElement.InnerText;
          if (!string.IsNullOrEmpty(innerText))
            childListByTagName.Add(innerText);
        }
      }
      return childListByTagName;
    }

    /// <summary>
    /// Deletes any existing file so the write replaces its content; a failure while deleting or
    /// opening is logged and nothing is written. Nothing is written when msg is null, and ASCII
    /// encoding turns non-ASCII characters into '?'.
    /// </summary>
    public static void DumpToFile(string dir, string filename, string msg)
    {
      StreamWriter streamWriter = (StreamWriter) null;
      try
      {
        string path2 = dir + "\\" + filename;
        if (File.Exists(path2))
          File.Delete(path2);
        streamWriter = new StreamWriter(path2, true, Encoding.ASCII, 4096);
      }
      catch (Exception ex)
      {
        Tracer.Misc.Error(ex, "Failed to dump to file {0}", (object) filename);
        streamWriter = (StreamWriter) null;
      }
      if (streamWriter == null || (string) null == msg)
        return;
      streamWriter.Write(msg);
      streamWriter.Close();
    }

    /// <summary>
    /// Emits one enum name per set bit, lowest bit first, joined by spaces; 0 gives "". Example: 5
    /// yields the names for 1 and 4. A bit with no named member gets a null name, which shows up as
    /// empty text.
    /// </summary>
    public static string FlagEnumToString(Type enumType, uint multiValueEnum)
    {
      string str1 = "";
      uint num = multiValueEnum;
      while (num > 0U)
      {
        // (num-1)&num clears the lowest set bit, and XOR with num leaves only that bit: for 6, 5&6
        // is 4 and 4^6 is 2.
        uint num1 = (num - 1U) & num;
        uint num2 = num1 ^ num;
        string name = Enum.GetName(enumType, (object) num2);
        if (str1 == "")
          str1 = name;
        else
          str1 = str1 + " " + name;
        num &= ~num2;
      }
      return str1;
    }

    /// <summary>
    /// Null, empty or unparsable input gives an empty bool?; "True" or "false" give a value.
    /// </summary>
    public static bool? ParseTriState(string str)
    {
      if (str == null || str == "")
        return new bool?();
      try
      {
        return new bool?(bool.Parse(str));
      }
      catch (Exception ex)
      {
      }
      return new bool?();
    }

    /// <summary>
    /// Null gives "null", no items gives "&lt;empty&gt;", otherwise items are comma-joined, with
    /// null items as "null" and a throwing ToString as "&lt;ex&gt;": [1,null] gives "1,null".
    /// </summary>
    public static string DumpList(IEnumerable items)
    {
      if (items == null)
        return "null";
      StringBuilder stringBuilder = new StringBuilder();
      bool flag = false;
      foreach (object obj in items)
      {
        if (flag)
          stringBuilder.Append(",");
        string str;
        try
        {
          str = obj != null ? obj.ToString() : "null";
        }
        catch (Exception ex)
        {
          str = "<ex>";
        }
        stringBuilder.Append(str);
        flag = true;
      }
      return flag ? stringBuilder.ToString() : "<empty>";
    }

    /// <summary>
    /// Always false outside demo mode; otherwise true if any of the four configured demo lists
    /// matches RID.
    /// </summary>
    public static bool IsDemoResource(string RID)
    {
      return Config.DemoMode && (Utils.IsDemoResource(Config.DemoWorkflowResources, RID) || Utils.IsDemoResource(Config.DemoWorkflowRequired, RID) || Utils.IsDemoResource(Config.DemoWorkflowApproved, RID) || Utils.IsDemoResource(Config.DemoWorkflowPending, RID));
    }

    public static bool IsDemoResource(IEnumerable<string> demo, string RID)
    {
      // An entry starting with "@@" matches when RID ends with that entry, "@@" included, ignoring
      // case; any other entry must equal RID ignoring case. A null list matches nothing.
      return demo != null && demo.FirstOrDefault<string>((Func<string, bool>) (d => d.StartsWith("@@") && RID.EndsWith(d, StringComparison.OrdinalIgnoreCase) || d.Equals(RID, StringComparison.OrdinalIgnoreCase))) != null;
    }

    public static string DefaultUserAgent
    {
      get
      {
        if (Utils.UserAgentString == null)
        {
          AssemblyName name = Assembly.GetEntryAssembly().GetName();
          Utils.UserAgentString += name.Name;
          Utils.UserAgentString = Utils.UserAgentString + "/" + name.Version.ToString();
          Utils.UserAgentString += " (Release)";
        }
        return Utils.UserAgentString;
      }
    }

    /// <summary>
    /// Only HttpWebRequest gets the header; other request types are returned unchanged.
    /// bDisableSendBuffering turns off write-stream buffering.
    /// </summary>
    public static void UpdateUserAgent(WebRequest request, bool bDisableSendBuffering = false)
    {
      if (!(request is HttpWebRequest httpWebRequest))
        return;
      if (bDisableSendBuffering)
        httpWebRequest.AllowWriteStreamBuffering = false;
      httpWebRequest.UserAgent = Utils.DefaultUserAgent;
    }

    public static void UpdateUserAgent(IHttpWebRequest request) => request.UserAgent = Utils.DefaultUserAgent;

    /// <summary>
    /// Null equals only null; an exception thrown by Equals is logged and counts as not equal.
    /// </summary>
    public static bool SafeEquals(object a, object b)
    {
      if (a == null)
        return b == null;
      try
      {
        return a.Equals(b);
      }
      catch (Exception ex)
      {
        Tracer.Misc.Error(ex, "Exception in SafeEquals (return false)", Array.Empty<object>());
        return false;
      }
    }

    /// <summary>
    /// Runs the action asynchronously through the delegate's BeginInvoke, and the callback always
    /// calls EndInvoke. With traceMsg, the message is traced only after EndInvoke returns, so it is
    /// skipped when the action threw.
    /// </summary>
    public static void FireAndForget(Action a, string traceMsg = null)
    {
      if (traceMsg == null)
        a.BeginInvoke(new AsyncCallback(a.EndInvoke), (object) null);
      else
        a.BeginInvoke((AsyncCallback) (result =>
        {
          a.EndInvoke(result);
          Tracer.Misc.Trace(traceMsg, Array.Empty<object>());
        }), (object) null);
    }

    /// <summary>
    /// TryParse leaves 0 on failure, so null, negative, non-numeric or too-large input gives 0:
    /// "42" gives 42 and "-1" gives 0.
    /// </summary>
    public static uint ParseUInt(string str)
    {
      uint result = 0;
      uint.TryParse(str, out result);
      return result;
    }
  }
}
