/*
 * Rewrites the AssemblyFileVersion attribute in a source file's text, either to a version string
 * the caller gives or by adding one to a single dotted component. Both methods read the whole file
 * with one ReadToEnd and locate the attribute with the same regex. Only when a replacement was
 * produced do they delete the file and write the new text back under the same path, so a file
 * without a match is left untouched. UpdateAssemblyFileVersion lets I/O exceptions reach the
 * caller. IncrementAssemblyVersion catches every exception, prints it to the console and returns
 * the found flag as it stood at that moment.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Common.Utilities
{
    public class GalretiaVersion
    {
        public static bool UpdateAssemblyFileVersion(string filePath, string newVersion)
        {
            Regex searchTxt = new Regex("AssemblyFileVersion(\\\"*.*\\\")\\)");
            bool bFound = false;
            string strBufferNew = string.Empty;

            using (StreamReader sr = new StreamReader(filePath))
            {
                // ReadToEnd consumes the whole stream, so this body runs once. For an empty file
                // it does not run at all, and the method returns false.
                while (sr.Peek() >= 0)
                {
                    string strBufferLine = sr.ReadToEnd();

                    bFound = searchTxt.IsMatch(strBufferLine);
                    if (bFound)
                    {
                        string strReplace = string.Format("AssemblyFileVersion(\"{0}\")", newVersion);
                        // Replace rewrites every match in the file, not just the first.
                        strBufferNew = searchTxt.Replace(strBufferLine, strReplace);
                    }
                }
            }

            // The delete-and-write step runs only after the using block has closed the reader, so
            // the file is no longer held open.
            if (bFound)
            {
                File.Delete(filePath);
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    sw.Write(strBufferNew);
                }
            }

            return bFound;
        }

        public static bool IncrementAssemblyVersion(string filePath, int paramIndex)
        {
            Regex searchTxt = new Regex("AssemblyFileVersion(\\\"*.*\\\")\\)");
            bool bFound = false;
            string strBufferNew = string.Empty;
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    while (sr.Peek() >= 0)
                    {
                        string strBufferLine = sr.ReadToEnd();
                        Match mFound = searchTxt.Match(strBufferLine);
                        if (mFound.Success)
                        {
                            string strMatch = mFound.Value;
                            string strSearchFor = "AssemblyFileVersion(\"";
                            int pos = strMatch.IndexOf(strSearchFor);
                            if (pos >= 0)
                            {
                                pos += strSearchFor.Length;
                                // The version is the text between the opening quote and the next
                                // quote of the first match, and it is the base for the new
                                // version.
                                int strEnd = strMatch.IndexOf("\"", pos);
                                string strOldVersion = strMatch.Substring(pos, (strEnd - pos));

                                // get the params
                                if (paramIndex > 0)
                                {
                                    string[] strSubVersion = strOldVersion.Split('.');
                                    if (strSubVersion.Length >= paramIndex)
                                    {
                                        // if the point is '*' it meams increment is not required
                                        if (strSubVersion[paramIndex - 1] != "*")
                                        {
                                            // A non-numeric component makes int.Parse throw; the
                                            // catch below turns that into a console message and a
                                            // false result.
                                            int currentVersion = int.Parse(strSubVersion[paramIndex - 1]);
                                            currentVersion++;
                                            strSubVersion[paramIndex - 1] = currentVersion.ToString();
                                            // re-construct the version string
                                            string strNewVersion = strSubVersion[0];
                                            for (int index = 1; index < strSubVersion.Length; index++)
                                            {
                                                strNewVersion += "." + strSubVersion[index];
                                            }
                                            string strReplace = string.Format("AssemblyFileVersion(\"{0}\")", strNewVersion);
                                            // Every match in the file is replaced with the version
                                            // computed from the first one.
                                            strBufferNew = searchTxt.Replace(strBufferLine, strReplace);
                                            bFound = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (bFound)
                {
                    File.Delete(filePath);
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        sw.Write(strBufferNew);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR! " + ex.Message);
            }
            return bFound;
        }
    }
}
