/*
 * Parses a command-line argument array, in the constructor, into a map from lower-cased switch
 * names to the values that follow them. A switch starts with / or - and may carry one inline value
 * after a colon. Every later argument not starting with / or - is appended to the most recent
 * switch's list. Parsing stops at the first malformed argument and sets IsError, keeping the
 * switches read so far. Lookups do not lower-case their key, so callers must pass names in lower
 * case. The indexer and GetValue return null for an absent switch, and GetValue also returns null
 * for a switch with no values.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorleVio
{
    /// <summary>
    /// Command line parser
    /// </summary>
    public class CommandLineDictionary
    {
        private string[] mArgs;

        public bool IsError { get; private set; }

        public CommandLineDictionary(string[] args)
        {
            mArgs = args;
            ParseOptions();
        }

        public bool ContainsKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            return mArgsDict.ContainsKey(key);
        }

        public List<String> this[string key]
        {
            get
            {
                List<string> value;
                try
                {
                    value = mArgsDict[key];
                }
                catch (KeyNotFoundException)
                {
                    value = null;
                }

                return value;
            }
        }
        public string GetValue(string key)
        {
            string retVal = null;
            if (ContainsKey(key))
            {
                if (mArgsDict[key].Count > 0)
                {
                    retVal = mArgsDict[key][0];
                }
            }

            return retVal;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so ParseOptions can fill this
        /// dictionary even though it is declared after the constructor.
        /// </summary>
        private Dictionary<string, List<string>> mArgsDict = new Dictionary<string, List<string>>();

        private void ParseOptions()
        {
            // split regex :
            // switches are of the form /something:something or -something:something
            // anything that doesn't begin with / or - will be split at colon (:)
            Regex splitter = new Regex(@"^/|:{1}|^-",
                  RegexOptions.IgnoreCase);

            List<string> list = null;
            foreach (string arg in mArgs)
            {
                // error in parameter if begins with :
                if (arg.StartsWith(":"))
                {
                    IsError = true;
                    break;
                }
                // begins neither with / nor with -
                if (!arg.StartsWith("/") && !arg.StartsWith("-"))
                {
                    // if error i.e first param is not preceded by like /something
                    if (list == null)
                    {
                        IsError = true;
                        break;
                    }
                    // keep adding to the dictionary arguments preceded by /something
                    list.Add(arg);
                    continue;
                }

                //--- allow regex to split the string
                string[] args = splitter.Split(arg, 3);

                switch (args.Length)
                {
                    case 1:	// no match
                        if (list == null)
                            IsError = true;
                        else
                            list.Add(args[0]);
                        break;

                    case 2: // /switch
                        // The first piece must be empty and the name non-empty, so a lone "/" is
                        // an error.
                        if (!String.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]))
                        {
                            IsError = true; // error in parameter
                        }
                        else
                        {
                            list = new List<string>();
                            // Dictionary.Add throws ArgumentException for a switch given twice, in
                            // any mix of case since names are lowered. Nothing here catches it, so
                            // it escapes the constructor.
                            mArgsDict.Add(args[1].ToLower(), list);
                        }
                        break;

                    case 3:	// /switch:value
                        // "/name:" with an empty value, or a missing name as in "/:x" (pieces "",
                        // "" and "x"), sets IsError.
                        if (!(String.IsNullOrEmpty(args[0]) && !args[1].Equals(String.Empty)) || args[2].Equals(String.Empty))
                        {
                            IsError = true; // error in parameter;
                        }
                        else
                        {
                            list = new List<string>();
                            mArgsDict.Add(args[1].ToLower(), list);
                            list.Add(args[2]);
                        }
                        break;

                    default:
                        IsError = true;
                        break;
                }

                // Stops at errors raised inside the switch cases, so no later argument is read.
                if (IsError)
                    break;
            }
        }
    }
}
