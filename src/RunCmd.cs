/*
 * Parses configured command rules from colon-separated strings and, when a call event occurs,
 * launches the first rule whose event matches and whose regular expression matches the caller
 * address. Match groups are cleaned or URL-encoded and substituted into the command line and
 * argument templates as format placeholders. A malformed rule is logged and skipped, so one bad
 * entry stops neither the parsing nor the execution of the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RalbeTo
{
    class RunCmd
    {
        /// <summary>
        /// Kept in configuration order, which decides which rule wins when several match.
        /// </summary>
        List<RunCmdItem> Items = new List<RunCmdItem>();

        public RunCmd()
        {
            // just for safty
        }

        public RunCmd(string[] strRunCmdItems)
        {
            try
            {
                foreach (string RunCmdItemString in strRunCmdItems)
                {
                    try
                    {
                        // Splits on a colon only when an even number of double quotes follows it,
                        // i.e. outside quoted fields; e.g. a:"b:c":d gives a, "b:c" and d.
                        string[] RunCmdItemArray = Regex.Split(RunCmdItemString, @"\:(?=(?:[^""]*""[^""]*"")*[^""]*$)");

                        for (int i = 0; i <= RunCmdItemArray.Length - 1; i++)
                        {
                            if (RunCmdItemArray[i].StartsWith("\""))
                            {
                                // Quoted fields lose their first and last characters, so "b:c"
                                // becomes b:c.
                                RunCmdItemArray[i] = RunCmdItemArray[i].Substring(1, RunCmdItemArray[i].Length - 2);
                            }
                        }

                        // Six fields carry an explicit event number; five fall back to the
                        // CallingIn default of the shorter constructor. Fewer than five throw on
                        // indexing and are logged below, dropping that rule; casting the number to
                        // an enum does not check that it is a defined value.
                        if (RunCmdItemArray.Length == 6)
                        {
                            Items.Add(new RunCmdItem(RunCmdItemArray[0], RunCmdItemArray[1], RunCmdItemArray[2], RunCmdItemArray[3], (RunCmdItem.RunCmdType)Convert.ToInt32(RunCmdItemArray[4]), (RunCmdItem.RunCmdEvent)Convert.ToInt32(RunCmdItemArray[5])));
                        }
                        else
                        {
                            Items.Add(new RunCmdItem(RunCmdItemArray[0], RunCmdItemArray[1], RunCmdItemArray[2], RunCmdItemArray[3], (RunCmdItem.RunCmdType)Convert.ToInt32(RunCmdItemArray[4])));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("RunCmdItems: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public bool Execute(string strCallerAddress, RunCmdItem.RunCmdEvent objRunCmdEvent)
        {
            bool blnResult = false;

            try
            {
                foreach (RunCmdItem objItem in Items)
                {
                    // Only rules for the raised event are tried.
                    if (objItem.CmdEvent == objRunCmdEvent)
                    {
                        try
                        {
                            Regex objRegex = new Regex(objItem.MatchExp);
                            Match objMatch = objRegex.Match(strCallerAddress);

                            if (objMatch.Success)
                            {
                                List<string> lstMatch = new List<string>();

                                string strMatch = string.Empty;

                                // Groups include group 0, the whole match, so {0} in the templates
                                // is the full match and {1} onward are the captured groups.
                                foreach (Group objRegexMatchItem in objMatch.Groups)
                                {
                                    strMatch = objRegexMatchItem.Value;

                                    if (objItem.CmdType == RunCmdItem.RunCmdType.URL)
                                    {
                                        // URL values are encoded for a query string; command
                                        // values instead have double quotes, backslashes and
                                        // whitespace removed before substitution.
                                        strMatch = System.Web.HttpUtility.UrlEncode(strMatch);
                                    }
                                    else
                                    {
                                        strMatch = Regex.Replace(strMatch, @"[""\\\s]", string.Empty);
                                    }

                                    lstMatch.Add(strMatch);
                                }

                                // A placeholder index beyond the number of groups makes Format
                                // throw, which is logged for this rule only.
                                string strCmdLine = string.Format(objItem.CmdLine, lstMatch.ToArray());
                                string strCmdArgs = string.Format(objItem.CmdArgs, lstMatch.ToArray());

                                if (objItem.CmdType == RunCmdItem.RunCmdType.URL)
                                {
                                    // URL rules use the arguments as the query string, e.g. a line
                                    // ending in /search with arguments q={1} opens /search?q=
                                    // followed by encoded group 1.
                                    strCmdLine = strCmdLine + "?" + strCmdArgs;
                                    strCmdArgs = string.Empty;
                                }

                                Logger.Log("RunCmd: Execute " + objItem.CmdType.ToString() + ": " + strCmdLine + " Arguments: " + strCmdArgs);

                                // For URL rules the whole address is passed as the file to start,
                                // with empty arguments.
                                System.Diagnostics.Process.Start(strCmdLine, strCmdArgs);

                                blnResult = true;
                            }

                            // Stops after the first rule that started a process; if Start throws,
                            // the flag stays false and later rules are still tried.
                            if (blnResult)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("RunCmd: Error occured in item: " + objItem.CmdType.ToString() + ": " + objItem.CmdLine + " Arguments: " + objItem.CmdArgs + " : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                blnResult = false;
            }

            return blnResult;
        }
    }
}
