/*
 * Temporarily changes the process-wide current directory and puts it back on Dispose, so it suits
 * a using block. The constructor saves the current directory before switching, and Dispose
 * switches back to that saved path. The caught exceptions are logged as errors rather than thrown,
 * so the code inside the block may run in the old directory.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.IO;

namespace Siemens.VirtualPlatform.Middleware
{
  public class VMxWorkingDirSwitcher : IDisposable
  {
    /// <summary>
    /// Set before the switch; stays null if reading the current directory throws.
    /// </summary>
    readonly string _lastCurrentDirectory;

    public VMxWorkingDirSwitcher(string pathToSwitch)
    {
      try
      {
        _lastCurrentDirectory = Directory.GetCurrentDirectory();
        SwitchToDirectory(pathToSwitch);
      }
      catch (UnauthorizedAccessException e)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "UnauthorizedAccessException: {0}", e.ToString());
      }
      catch (NotSupportedException e)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", e.ToString());
      }
    }

    void SwitchToDirectory(string pathToSwitch)
    {
      // Null, empty or whitespace paths are logged and skipped, leaving the directory unchanged.
      if (string.IsNullOrWhiteSpace(pathToSwitch))
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't switch to empty directory!");
        return;
      }

      try
      {
        Directory.SetCurrentDirectory(pathToSwitch);
      }
      catch (IOException e)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "IOException: {0}", e.ToString());
      }
      catch (ArgumentException e)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", e.ToString());
      }
      catch (System.Security.SecurityException e)
      {
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SecurityException: {0}", e.ToString());
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // If the saved path was never read, the check above logs it and no switch happens.
        SwitchToDirectory(_lastCurrentDirectory);
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
