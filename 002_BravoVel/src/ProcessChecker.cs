using System;
using System.Diagnostics;

/// <summary>Looks for a running program by the start of its process name.</summary>
public static class ProcessChecker
{
    /// <summary>The first process whose name starts with name (ignoring case), or null.</summary>
    public static Proc CheckIfProcessIsRunning(string name)
    {
        foreach (Process process in Process.GetProcesses())
        {
            try
            {
                if (process.ProcessName.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                {
                    return new Proc(process.Id, process.ProcessName);
                }
            }
            catch (InvalidOperationException)
            {
                // The process ended while the list was read.
            }
            finally
            {
                process.Dispose();
            }
        }
        return null;
    }
}
