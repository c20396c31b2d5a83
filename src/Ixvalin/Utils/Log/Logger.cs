/*
 * Writes timestamped, tab-separated lines to a text file in the temp folder named after the
 * executing assembly, and also echoes each line to debug output. The public entry points (Log,
 * LogOp, Exception, ApplicationStart, ApplicationExit) build a tag-and-time prefix and pass it to
 * Write. Write collapses runs of identical text and hands off to _Write, which opens the shared
 * writer lazily under lok and trims the file once it grows past MaxSize. Trace calls record caller
 * locations in a short queue that is written out only when an exception is logged. Flush closes
 * the writer, so the next write reopens the file in append mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ixvalin.Utils.Log
{
  public static class Logger
  {
    /// <summary>
    /// Opened lazily by _Write or Clean, and closed and set to null by Flush; every access happens
    /// under lok.
    /// </summary>
    private static TextWriter tw = null;
    private static object lok = new object();
    /// <summary>
    /// With this on, locations also carry the source file name and line, which StackFrame can
    /// supply only when symbol files are present.
    /// </summary>
    private static bool TraceFiles = true;      //insert also file path

    public static string FileName { get; private set; }
    /// <summary>
    /// Byte limit checked after each write; zero turns all file output off.
    /// </summary>
    public static long MaxSize { get; set; }
    public static bool Enabled { get; set; }
    public static bool TraceEnabled { get; set; }

    /// <summary>
    /// Deduplication state for Write: the last text written and how many times it has repeated
    /// after its first appearance.
    /// </summary>
    private static string LastMessage = "";
    private static int LastMessageCount = 0;

    /// <summary>
    /// Holds at most 21 recent Trace entries; Exception drains it into the log.
    /// </summary>
    private static Queue<TraceInfo> TraceQueue = new Queue<TraceInfo>();

    static Logger()
    {
      FileName = Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name + "Log.txt");
      MaxSize = 512 * 1024;
      Enabled = true;
      TraceEnabled = true;
    }

    private class TraceInfo
    {
      public DateTime dt;
      public string Function;
    }

    /// <summary>
    /// Builds "Namespace.Type.Method", adds "(param)" when param is given and, with TraceFiles,
    /// "{File.cs(line)}", for example Ns.Worker.Run(5){Worker.cs(42)}.
    /// </summary>
    private static string MethodLoc(StackFrame sf, string param)
    {
      string loc = sf.GetMethod().DeclaringType.FullName + "." + sf.GetMethod().Name;
      if (!string.IsNullOrEmpty(param))
        loc += "(" + param + ")";

      if (TraceFiles)
        loc += "{" + Path.GetFileName(sf.GetFileName()) + "(" + sf.GetFileLineNumber().ToString(CultureInfo.InvariantCulture) + ")}";

      return loc;
    }

    /// <summary>
    /// Always contains DEBUG, with DEBUGGER_ACTIVE appended when a debugger is attached, giving
    /// "DEBUG,DEBUGGER_ACTIVE".
    /// </summary>
    private static string ModeString()
    {
      List<string> l = new List<string>();
      l.Add("DEBUG");
      if (Debugger.IsAttached)
        l.Add("DEBUGGER_ACTIVE");

      return string.Join(",", l.ToArray());
    }

    /// <summary>
    /// Any exception from opening, writing or trimming the file is swallowed, so logging does not
    /// throw to the caller.
    /// </summary>
    private static void _Write(string prepend, string text)
    {
      try
      {
        if (MaxSize == 0 || !Enabled)
          return;

        lock (lok)
        {
          // Append mode keeps earlier content when the file is reopened after Flush.
          if (tw == null)
            tw = new StreamWriter(FileName, true);

          tw.Write(prepend);
          tw.WriteLine(text);

          Debug.WriteLine(prepend + text);

          //Zmensi log, ktery ma moc velky
          if (new FileInfo(FileName).Length > MaxSize)
          {
            // The writer must be closed before the file is read and rewritten; the size check
            // above sees only bytes already flushed from the writer's buffer.
            Flush();

            var lines = File.ReadAllLines(FileName);
            // Keeps the later half of the lines: of 1000 lines, the first 500 are dropped.
            File.WriteAllLines(FileName, lines.Skip(lines.Length / 2).ToArray());
            // Re-enters Write and _Write while lok is still held; the lock is reentrant on the
            // same thread, and _Write reopens the writer closed above.
            Log("Log cleared");
          }
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// For repeats of the same text, the first appearance and four repeats are written and repeats
    /// five to 103 are dropped. The 104th writes "Last message written 100 times" and resets the
    /// count to 4, so every further 100 repeats produce one summary line.
    /// </summary>
    private static void Write(string prepend, string text)
    {
      if (MaxSize == 0 || !Enabled)
        return;

      //zkopiruj posledni hlaseni 4x a potom signalizuj pocet techto hlaseni, ktere byly omezeny

      if (LastMessage == text)
      {
        LastMessageCount++;
        if (LastMessageCount > 4)
        {
          if (LastMessageCount < 104)
            return;

          _Write("-----\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), "\tLast message written " + (LastMessageCount - 4).ToString(CultureInfo.InvariantCulture) + " times");
          LastMessageCount = 4;
          return;
        }
      }
      else if (LastMessageCount > 4)
      {
        // A run that ended with dropped lines is reported before the new text: a count of 10
        // reports 6 dropped messages (repeats 5 to 10).
        _Write("-----\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), "\tLast message written " + (LastMessageCount - 4).ToString(CultureInfo.InvariantCulture) + " times");
        LastMessageCount = 0;
      }


      _Write(prepend, text);
      // A new text restarts counting; the same text keeps the count incremented above.
      if (LastMessage != text)
        LastMessageCount = 0;
      LastMessage = text;
    }

    /// <summary>
    /// Closes the writer so the text is on disk and the file is free for other readers; the next
    /// write reopens it.
    /// </summary>
    public static void Flush()
    {
      lock (lok)
      {
        if (tw != null)
        {
          tw.Flush();
          tw.Dispose();
        }
        tw = null;
      }
    }

    /// <summary>
    /// Truncates the log by opening it with append set to false, and keeps that writer for later
    /// writes; failures are ignored.
    /// </summary>
    public static void Clean()
    {
      Flush();
      try
      {
        lock (lok)
        {
          if (tw == null)
            tw = new StreamWriter(FileName, false);
        }
      }
      catch
      {
      }
    }

    public static void Trace(string param)
    {
      //No logging
      if (!TraceEnabled)
        return;

      // Frame 1 is the method that called Trace.
      StackFrame sf = new StackFrame(1, TraceFiles);
      TraceInfo ti = new TraceInfo { dt = DateTime.Now, Function = MethodLoc(sf,param)  };

      lock (TraceQueue)
      {
        // Dropping one entry whenever more than 20 are held caps the queue at 21.
        if (TraceQueue.Count > 20)
          TraceQueue.Dequeue();
        TraceQueue.Enqueue(ti);
      }
    }

    public static void Trace()
    {
      //No logging
      if (!TraceEnabled)
        return;

      StackFrame sf = new StackFrame(1, TraceFiles);
      TraceInfo ti = new TraceInfo { dt = DateTime.Now, Function = MethodLoc(sf, null) };

      lock (TraceQueue)
      {
        if (TraceQueue.Count > 20)
          TraceQueue.Dequeue();
        TraceQueue.Enqueue(ti);
      }
    }

    public static void Log(string text)
    {
      Write("LINE\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), ("\t" + text));
    }

    public static void LogOp(string op, string text)
    {
      Write("OPER\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), ("\t[" + op + "] " + text));
    }

    public static void Exception(Exception expt)
    {
      Exception(expt, 1);
    }

    /// <summary>
    /// Queued trace entries are written before the exception, so the log shows the calls that led
    /// to it.
    /// </summary>
    public static void Exception(Exception expt, int sfskip)
    {
      //write trace
      if (TraceEnabled)
      {
        lock (TraceQueue)
        {
          while (TraceQueue.Count > 0)
          {
            TraceInfo ti = TraceQueue.Dequeue();
            Write("TRACE\t" + ti.dt.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), ("\t" + ti.Function));
          }
        }

        //write exception
        StackFrame sf = new StackTrace(expt, TraceFiles).GetFrame(0);
        // Frame 0 of the exception's own stack trace is where it was thrown, not where it was
        // caught.
        Write("EXCEP\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), "\t" + MethodLoc(sf, null) + "\t[" + expt.GetType().Name + "] : " + expt.Message);
      }
      else
      {
        // Without tracing, the queue is cleared and only the message is written, with an empty
        // type slot.
        lock (TraceQueue)
          TraceQueue.Clear();

        Write("EXCEP\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), "\t" + "\t[" + "" + "] : " + expt.Message);
      }

      // Flushing puts the exception entry on disk right away.
      Flush();
    }

    public static void ApplicationStart()
    {
      ApplicationStart("");
    }

    public static void ApplicationStart(string ver)
    {
      // The dashed separator marks the start of each run in the appended file.
      Write("", "----------------------------------------------------------------------------------------------------------");
      // The ver argument is appended directly to the assembly version string.
      Write("START\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), ("\t date=" + System.DateTime.Now.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + "\tversion=" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ver + "\tmode=" + ModeString()));
    }

    public static void ApplicationExit()
    {
      // Closing the writer puts the final lines on disk.
      Write("EXIT\t" + System.DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), "");
      Flush();
    }
  }
}
