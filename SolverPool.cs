using System;

/* This class is used for performing timeconsuming optimizations (threaded). */
public sealed class SolverPool
{
    public SolverPool()
    {
    }

    /* This function returns one optimization object. */
    public static IBinPacker CreateSolver(int capacity)
    {
        if ((capacity > 0) && (capacity <= 2000))
        {
            return new SwarmSolver(capacity);
        }
        else
            return null;
    }

    /* This function returns "amount" optimization objects with "capacity" as their parameter. */
    public static IBinPacker[] CreateSolvers(int amount, int capacity)
    {
        amount = Math.Max(1, amount);
        if ((capacity > 0) && (capacity <= 2000))
        {
            IBinPacker[] solvers = new IBinPacker[amount];
            for (int i = 0; i < solvers.Length; i++)
            {
                solvers[i] = new SwarmSolver(capacity);
            }

            return solvers;
        }
        else
            return null;
    }

    /* Performs optimizations in the list of parameters. Each list item is performed on a separate thread. It shouldn't
     * break down, because there is no memory (ie. no global variables) which can be altered by more than one thread.
     * Progress can be displayed by assigning a function (backgroundworker in C#) to the progress callback. */
    public static IBinPacker RunBest(IBinPacker[] solvers, SolverPool.ProgressNotifier progress)
    {
        System.Collections.Generic.List<System.Threading.Thread> l = new System.Collections.Generic.List<System.Threading.Thread>();

        int i = 0;
        if (progress != null) progress(i);

        foreach (IBinPacker objOptimization in solvers)
        {
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(RunSolver));
            l.Add(t);
            t.Start(objOptimization);
        }

        while (AnyAlive(l))
        {
            System.Threading.Thread.Sleep(1000);
            i++;
            if (progress != null) progress(i);
        }

        IBinPacker result = solvers[0];
        foreach (IBinPacker objOptimization in solvers)
        {
            if (objOptimization.Score < result.Score) result = objOptimization;
        }

        return result;
    }

    /* returns true if at least one thread running the optimization is still live */
    private static bool AnyAlive(System.Collections.Generic.List<System.Threading.Thread> threads)
    {
        foreach (System.Threading.Thread t in threads)
        {
            if (t.IsAlive == true) return true;
        }

        return false;
    }

    /* a helper function which is used internally as the thread entry point running one optimization */

    private static void RunSolver(object solver)
    {
        ((IBinPacker) solver).Optimize();
    }

    /* this function is called when the user doesn't need this structure anymore. This is equal to Dispose in C#. */
    public static void DisposeSolvers(IBinPacker[] solvers)
    {
        try
        {
            for (int i = 0; i < solvers.Length; i++)
            {
                solvers[i].Dispose();
            }
        }
        catch
        {
        }
    }

    /* delegate definition for progress report callback */
    public delegate void ProgressNotifier(int i);
}
