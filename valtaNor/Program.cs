/*
 * Starts an EfcFtsManager, blocks the main thread on an event that the Ctrl+C handler sets, then
 * stops the manager before returning.
 */
using System;
using System.Threading;

namespace valtaNor
{
    /// <summary>
    /// Runs the indexing service until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stopRequested = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the default termination keeps the process alive, so the wait can
                // return and Stop runs before exit.
                e.Cancel = true;
                stopRequested.Set();
            };

            var manager = new EfcFtsManager();
            manager.Start();
            Console.WriteLine("Indexing service started; Ctrl+C stops it.");
            stopRequested.WaitOne();
            manager.Stop();
            Console.WriteLine("Indexing service stopped.");
        }
    }
}
