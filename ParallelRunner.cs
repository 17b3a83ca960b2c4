/*
 * Creates search workers for a given problem size, runs each one on its own thread, and disposes
 * them. RunAll reports elapsed seconds through an optional callback, starting with 0 before any
 * thread starts. It then polls once a second until no thread is alive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SiMoPO;
using SiMoPO.GA;

public sealed class ParallelRunner
{
    public ParallelRunner()
    {
    }

    public static IGeneticAlgorithm CreateWorker(int size)
    {
        // Size must be within 1..100000; otherwise null is returned instead of throwing.
        if ((size > 0) && (size <= 100000))
        {
            return new Optimizer(size);
        }
        return null;
    }

    /// <summary>
    /// count is raised to at least 1, and each worker is given its array position as WorkerIndex.
    /// </summary>
    public static IGeneticAlgorithm[] CreateWorkers(int count, int size)
    {
        count = Math.Max(1, count);
        if ((size > 0) && (size <= 100000))
        {
            IGeneticAlgorithm[] workers = new IGeneticAlgorithm[count];
            for (int i = 0; i < workers.Length; i++)
            {
                workers[i] = new Optimizer(size);
                workers[i].WorkerIndex = i;
            }
            return workers;
        }
        return null;
    }

    /// <summary>
    /// Always returns 0 and blocks the calling thread until every worker's Run has returned.
    /// </summary>
    public static int RunAll(IGeneticAlgorithm[] workers, ProgressCallback progress)
    {
        List<Thread> threads = new List<Thread>();
        int seconds = 0;
        if (progress != null)
        {
            progress(seconds);
        }
        foreach (IGeneticAlgorithm worker in workers)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(ParallelRunner.RunWorker));
            threads.Add(thread);
            thread.Start(worker);
        }
        while (AnyAlive(threads))
        {
            Thread.Sleep(1000);
            seconds++;
            if (progress != null)
            {
                progress(seconds);
            }
        }
        return 0;
    }

    private static bool AnyAlive(List<Thread> threads)
    {
        foreach (Thread thread in threads)
        {
            if (thread.IsAlive)
            {
                return true;
            }
        }
        return false;
    }

    private static void RunWorker(object worker)
    {
        ((IGeneticAlgorithm)worker).Run();
    }

    public static void DisposeAll(IGeneticAlgorithm[] workers)
    {
        try
        {
            for (int i = 0; i < workers.Length; i++)
            {
                // An exception from one worker ends the loop and is swallowed, so the workers
                // after it are not disposed.
                workers[i].Dispose();
            }
        }
        catch
        {
        }
    }

    public delegate void ProgressCallback(int seconds);
}
