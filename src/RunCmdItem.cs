/*
 * Holds one command rule: the call event it reacts to, a regular expression for the caller
 * address, and command-line and argument templates run either as a process or as a URL. The
 * five-argument constructor defaults the event to CallingIn.
 */
using RalbeTo.Properties;
using Microsoft.Lync.Model;

namespace RalbeTo
{
    public class RunCmdItem
    {
        public enum RunCmdType
        {
            /// <summary>
            /// RunCmd casts parsed integers to this type, so 1 runs a command and 2 opens a URL.
            /// </summary>
            Cmd = 1,
            URL = 2
        }

        /// <summary>
        /// Attention: just for documentation do not change any name or value in usage!!!
        /// </summary>
        public enum RunCmdEvent
        {
            /// <summary>
            /// Values count from 0 in declaration order and RunCmd reads them as numbers, so
            /// reordering or inserting members changes what stored rules mean.
            /// </summary>
            Unknown,
            CallingOut,
            CallingIn,
            Joining,
            ConnectedOut,
            ConnectedIn,
            Disconnected,
            OnHold,
            Resume,
            Transferring,
            Forwarding
        }

        public RunCmdType CmdType;
        public RunCmdEvent CmdEvent;
        public string MatchValue = string.Empty;
        public string MatchExp = string.Empty;
        public string CmdLine = string.Empty;
        public string CmdArgs = string.Empty;

        public RunCmdItem()
        {
            // just for safty
        }

        public RunCmdItem(string strMatchValue, string strMatchExp, string strCmdLine, string strCmdArgs, RunCmdType objCmdTyp)
            : this(strMatchValue, strMatchExp, strCmdLine, strCmdArgs, objCmdTyp, RunCmdEvent.CallingIn)
        {
        }

        public RunCmdItem(string strMatchValue, string strMatchExp, string strCmdLine, string strCmdArgs, RunCmdType objCmdTyp, RunCmdEvent objCmdEvent)
        {
            MatchValue = strMatchValue;
            MatchExp = strMatchExp;
            CmdLine = strCmdLine;
            CmdArgs = strCmdArgs;
            CmdType = objCmdTyp;
            CmdEvent = objCmdEvent;
        }
    }
}
