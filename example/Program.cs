using System;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesRepair;

namespace Example
{
    /// <summary>
    /// The library's example: checks the iTunes install of this machine and prints each step and its result.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("Checking iTunes...");
            IAsyncTask check = new iTunesRepairManager().CheckiTunes(
                (oldStep, nextStep) => Console.WriteLine("step: " + nextStep),
                (step, name, error) => Console.WriteLine("  {0} ({1}): {2}", step, name, error),
                null, null);
            bool ok = check.WaitDone();
            Console.WriteLine("check " + (ok ? "done" : "failed: " + check.ErrorText));
            return ok ? 0 : 1;
        }
    }
}
