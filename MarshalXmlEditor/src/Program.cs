/*
 * Parses the arguments and picks a mode. Non-manual modes run a Traverse headless, with no
 * progress callback. Manual mode opens FormMain. Any exception sets exit code 1 and is logged.
 */
using Marshal.XmlEditor.Engine;
using System;
using System.Windows.Forms;

namespace Marshal.XmlEditor
{
  static class Program {
    [STAThread]
    static void Main(string[] args) {
      int result = 0;
      try {
        // ThrowException lets UI-thread exceptions escape Application.Run and reach the catch
        // below, where they are logged.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var cl = new CommandLine(args);
        if (cl.Mode != CommandLine.EMode.MANUAL) {
          var trav = new Traverse(cl.Configuration);
          trav.Run(new System.IO.DirectoryInfo(cl.RootDirectory), null);
        }
        else {
          Application.Run(new FormMain());
        }

      }
      catch (Exception e)
      {
        result = 1;
        EventLogWriter.Write(e.Message);
        // Writing to stderr may itself fail. That failure is swallowed, so the exit code is still
        // returned.
        try {
          Console.Error.WriteLine(e.Message);
        }
        catch (Exception) {
        }
      }
      Environment.Exit(result);
    }
  }
}
