/*
 * Buffers timestamped, indented log lines in memory and writes them to a text file. The file sits
 * in a folder named after the current document, under the path from GetDefaultLAPath. Callers go
 * through static wrappers that accept a possibly null logger and return false for null, so MainLog
 * and ProcLog can be used before they are assigned. The main process type decides whether anything
 * is written and how the file is named. Default and ViewList never save, IdleProcesses appends to
 * an hourly file, and other types get a new GUID-named file on each save.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
  public class RDALogger
  {
    // Kinds of messages; a message's kind is given as its indent.
    public enum MessageType
    {
      STARTUP = 0,
      VERBOSE = 1,
      COMMENTED = 2,
      /// <summary>
      /// Used as an indent, ERROR's value of 3 gives twelve leading spaces.
      /// </summary>
      ERROR = 3
    }

    /// <summary>
    /// Both stay null until assigned elsewhere; every static wrapper checks for null, so logging
    /// through them is a no-op until then.
    /// </summary>
    static public RDALogger MainLog = null;
    static public RDALogger ProcLog = null;
    private StringBuilder logMessages = null;
    private string pathFile;
    private string logDocName = "UNDEFINED";
    private MainProcessType mainProcess;
    private bool append;
    /// <summary>
    /// Shared by all instances and replaced by each constructor call, so error items added before a
    /// new logger is built are not reachable through it afterward.
    /// </summary>
    static public ErrorHandler errorHandler;

    /// <summary>
    /// Starts in Default, and SaveLogFile writes nothing in Default, so a process must be set
    /// before any save.
    /// </summary>
    public RDALogger()
    {
      this.logMessages = new StringBuilder();
      this.pathFile = string.Empty;
      this.mainProcess = MainProcessType.Default;
      errorHandler = new ErrorHandler("");
    }

    public string LogDocName
    {
      get {  return this.logDocName; }
      set { this.logDocName = value; }
    }

    public MainProcessType MainProcess
    {
      get { return this.mainProcess; }
      set { this.mainProcess = value; }
    }

    public string LogFilePath
    {
      get { return this.pathFile; }
      set { this.pathFile = value; }
    }

    /// <summary>
    /// Writes the three header lines only when the document name changes; a repeat call for the
    /// same document returns true and adds nothing.
    /// </summary>
    static public bool SetLogDocName(RDALogger log, Document doc, string productVersion)
    {
      if (log == null)
        return false;

      string docName = Path.GetFileNameWithoutExtension(doc.PathName);
      if (log.LogDocName.CompareTo(docName) == 0)
        return true;

      log.LogDocName = docName;

      AssemblyName execName = Assembly.GetExecutingAssembly().GetName();
      LogMessage(log, execName.Name + ": " + productVersion, 0, false);

      Autodesk.Revit.ApplicationServices.Application docApp = doc.Application;
      LogMessage(log, docApp.VersionName + ":  " + docApp.VersionBuild, 0, false);

      LogMessage(log, "Language: " + docApp.Language.ToString(), 0, false);

      return true;
    }
    /// <summary>
    /// The error item is recorded before the null check, so it is kept even when log is null; this
    /// needs errorHandler, which only the constructor sets.
    /// </summary>
    static public bool LogMessage(RDALogger log, string newMessage, int indent = 0, bool addErrorItem = false)
    {
      if (addErrorItem)
        errorHandler.ErrorItems.Add(newMessage);
      if (log == null)
        return false;

      log.LogMessage(newMessage, indent);

      return true;
    }

    /// <summary>
    /// A non-default proc first switches the logger's process, which also logs a start marker.
    /// Default means use the logger's current process. For example, SaveLogFile(log) on a logger in
    /// IdleProcesses saves with append true.
    /// </summary>
    static public bool SaveLogFile(RDALogger log, MainProcessType proc = MainProcessType.Default)
    {
      if (log == null)
        return false;

      if (proc != MainProcessType.Default)
        RDALogger.SetMainProcess(log, proc);

      proc = (proc == MainProcessType.Default) ? log.MainProcess : proc;

      return log.SaveLogFile(proc == MainProcessType.IdleProcesses);
    }

    static public bool SetMainProcess(RDALogger log, MainProcessType proc)
    {
      if (log == null)
        return false;

      log.append = proc == MainProcessType.IdleProcesses;


      // The blank line and start marker are written before MainProcess changes, and they count
      // toward the minimum line count checked when saving.
      RDALogger.LogMessage(log, "", 0, false);
      RDALogger.LogMessage(log, "---- Start Main Process " + proc.ToString() + " ----", 0, false);
      log.MainProcess = proc;

      return true;
    }

    private void Clear()
    {
      this.logMessages.Clear();
      // IdleProcesses survives a clear, but any other process resets to Default, so it must be set
      // again before the next save writes anything.
      this.mainProcess = (this.mainProcess == MainProcessType.IdleProcesses) ? this.mainProcess : MainProcessType.Default;
    }
    private bool SetLogFileName(bool append = false)
    {
      bool bOk = false;

      string docName = "";
      // A new GUID on each save gives every non-append save its own file.
      if (!append)
        docName += "_"+System.Guid.NewGuid().ToString();
      else
        docName += "_" + System.DateTime.Now.ToString("yyyy_MMdd") + "_hour" + System.DateTime.Now.ToString("hh");

      // The file lands in a per-document subfolder named after LogDocName, and the file name
      // starts with the process name.
      string logDir = System.IO.Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), this.logDocName);
      this.pathFile = System.IO.Path.Combine(logDir, this.mainProcess.ToString() + docName + ".txt");
      
      return bOk;
    }

    private void LogMessage(string newMessage, int indent = 0)
    {
      // Each indent level adds four spaces, so indent 2 puts eight spaces between the timestamp
      // and the message.
      string spaces = new string(' ', indent * 4);
      this.logMessages.AppendLine(string.Format("{0}:{1} {2}", DateTime.Now.ToString("M/d/yyyy hh:mm:ss tt"), spaces, newMessage)); 

    }

    private bool SaveLogFile(bool append = false)
    {
      bool bOk = false;

      // These early returns leave the buffer untouched, so messages keep collecting until a saving
      // process is set.
      if (this.mainProcess == MainProcessType.Default)
        return false;
      if (this.mainProcess == MainProcessType.ViewList)
        return false;

      try
      {
        if (this.logMessages != null)
        {
          // AppendLine ends every message with a newline, so n one-line messages split into n + 1
          // pieces. Four messages give 5, passing the check below, while three give 4 and are kept
          // for a later save.
          int lines = this.logMessages.ToString().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None).Length;
          if ((this.logMessages != null) && (lines > 4))
          {
            this.SetLogFileName(append);

            string dirString = Path.GetDirectoryName(this.pathFile);
            if (!Directory.Exists(dirString))
            {
              Directory.CreateDirectory(dirString);
            }
            // Appending is requested only when the file already exists; otherwise the writer
            // creates a new file.
            append = File.Exists(this.pathFile) ? append : false;
            using StreamWriter writer = new StreamWriter(this.pathFile, append);
            writer.WriteLine(this.logMessages.ToString());
            writer.Close();
            // The buffer is cleared only after a successful write, so if the write throws, the
            // messages remain for the next attempt.
            this.Clear();

            bOk = true;
          }
        }
      }
      catch
      {
        // Any exception while creating the folder or writing is absorbed and reported only as
        // false.
        bOk = false;
      }

      return bOk;
    }
  }
}
