/*
 * Runs an external command-line FLAC tool in test mode on one file and reports pass or fail to COM
 * clients. TestFLACFile calls RunWithRedirect, which fills the shared conlog list through
 * proc_DataReceived, then judges the result from the last captured line. On failure it scans the
 * log for an error code and a state, which StateCode and ErrorCode return after a test call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace BelsaRel
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the members of IBradevexFlacTester.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("Bradevex.FlacTester")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2ADFBBC3-3DB2-4eb8-BB68-C7D3CBD8562E")]

    public class BradevexFlacTester : IBradevexFlacTester
    {
        List<string> conlog = new System.Collections.Generic.List<string>();
        string previousLine = string.Empty;
        private string _stateCode;
        private string _errorCode;
        /// <summary>
        /// WaitForExit without a timeout also waits for the asynchronous readers to finish, so
        /// conlog is complete when this returns.
        /// </summary>
        private void RunWithRedirect(string cmdPath, string cparams)
        {
            conlog.Clear();
            Process p = new Process();
            p.StartInfo.FileName = cmdPath;
            p.StartInfo.Arguments = cparams;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.ErrorDataReceived += new DataReceivedEventHandler(proc_DataReceived);
            p.OutputDataReceived += new DataReceivedEventHandler(proc_DataReceived);
            p.StartInfo.UseShellExecute = false;
            p.Start();
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            p.WaitForExit();
            p.Close();
        }

        private void proc_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // The two streams raise this on different threads.
            lock (conlog)
            {
                if (e.Data != null)
                {
                    string str = e.Data;
                    // Skips a line identical to the one just before it, whichever stream it came
                    // from, so three equal lines in a row are kept once.
                    if( str != previousLine)
                        conlog.Add(str);
                    previousLine = str;
                }
            }
        }

        public bool TestFLACFile(string flacPath, string filename)
        {
            _stateCode = string.Empty;
            _errorCode = string.Empty;
            // The quotes keep a path with spaces as one argument.
            string cparams = string.Format("-t \"{0}\"", filename);
            RunWithRedirect(flacPath, cparams);
            // A tool that printed nothing fails the test.
            string lastLine = conlog.Count > 0 ? conlog[conlog.Count - 1].Trim() : string.Empty;
            string plainName = System.IO.Path.GetFileName(filename);
            string matchLine = string.Format("{0}: ok", plainName);
            // The comparison ignores case, so for song.flac the last line must read song.flac: ok;
            // anything else fails.
            int status = String.Compare(lastLine, matchLine, true);
            if (status != 0 ) // the test failed
            {
                int lineIndex = 0;
                foreach (string line in conlog)
                {
                    // Only the fifth line onward is searched, and a later matching line overwrites
                    // an earlier value.
                    if (lineIndex > 3)
                    {
                        string errMsgLine = "*** got error code";
                        string stateMsgLine = "state = ";
                        string lowerLine=line.ToLower();
                        if (lowerLine.Contains(errMsgLine))
                        {
                            int errorStart = lowerLine.IndexOf(errMsgLine) + errMsgLine.Length;
                            string afterMarker = line.Substring(errorStart);
                            // For 'x *** got error code 3: bad' the text after the colon trims to
                            // 'bad'; with no colon, IndexOf gives -1 and the whole remainder is
                            // kept.
                            errorStart = afterMarker.IndexOf(":");
                            string afterColon = afterMarker.Substring(errorStart + 1);
                            _errorCode = afterColon.Trim();
                        }
                        else if (lowerLine.Contains(stateMsgLine))
                        {
                            int stateStart = lowerLine.IndexOf(stateMsgLine) + stateMsgLine.Length;
                            // Taken from the lowercased line, so the state is lower case, unlike
                            // the error code.
                            _stateCode = lowerLine.Substring(stateStart).Trim();
                        }
                    }
                    lineIndex++;
                }
            }
            return (status == 0);
        }

        /// <summary>
        /// Returns the value from the latest TestFLACFile call: empty after a pass, null before any
        /// call.
        /// </summary>
        public string StateCode()
        {
            return _stateCode;
        }

        public string ErrorCode()
        {
            return _errorCode;
        }
    }
}
