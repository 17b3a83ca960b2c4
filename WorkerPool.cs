using System;
using SiMoPO.GA;

/* This class is used for performing timeconsuming simulations (threaded). */
public sealed class WorkerPool
{
    public WorkerPool()
    {
    }

    /* This function returns one simulation object. */
    public static IGeneticAlgorithm CreateWorker(int populationSize)
    {
        if ((populationSize > 0) && (populationSize <= 100000))
        {
            return new Optimizer(populationSize);
        }
        else
            return null;
    }

    /* This function returns "amount" simulation objects with "populationSize" as their parameter. */
    public static IGeneticAlgorithm[] CreateWorkers(int amount, int populationSize)
    {
        amount = Math.Max(1, amount);
        if ((populationSize > 0) && (populationSize <= 100000))
        {
            IGeneticAlgorithm[] workers = new IGeneticAlgorithm[amount];
            for (int i = 0; i < workers.Length; i++)
            {
                workers[i] = new Optimizer(populationSize);
                workers[i].WorkerIndex = i;
            }

            return workers;
        }
        else
            return null;
    }

    /* Performs simulations in the list of parameters. Each list item is performed on a separate thread. It shouldn't
     * break down, because there is no memory (ie. no global variables) which can be altered by more than one thread.
     * Progress can be displayed by assigning a function (backgroundworker in C#) to the progress callback. */
    public static int RunAll(IGeneticAlgorithm[] workers, WorkerPool.ProgressHandler progress)
    {
        System.Collections.Generic.List<System.Threading.Thread> l = new System.Collections.Generic.List<System.Threading.Thread>();

        int i = 0;
        if (progress != null) progress(i);

        foreach (IGeneticAlgorithm objSimulation in workers)
        {
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(RunWorker));
            l.Add(t);
            t.Start(objSimulation);
        }

        while (AnyAlive(l))
        {
            System.Threading.Thread.Sleep(1000);
            i++;
            if (progress != null) progress(i);
        }

        return 0;
    }

    /* returns true if at least one thread running the simulation is still live */
    private static bool AnyAlive(System.Collections.Generic.List<System.Threading.Thread> threads)
    {
        foreach (System.Threading.Thread t in threads)
        {
            if (t.IsAlive == true) return true;
        }

        return false;
    }

    /* a helper function which is used internally as the thread entry point running one simulation */
    private static void RunWorker(object worker)
    {
        ((IGeneticAlgorithm) worker).Run();
    }

    /* this function is called when the user doesn't need this structure anymore. This is equal to Dispose in C#. */
    public static void DisposeWorkers(IGeneticAlgorithm[] workers)
    {
        try
        {
            for (int i = 0; i < workers.Length; i++)
            {
                workers[i].Dispose();
            }
        }
        catch
        {
        }
    }

    /* delegate definition for progress report callback */
    public delegate void ProgressHandler(int i);
}
