/*
 * Drives parameter optimization in two ways. SearchSession breeds one generation of a population
 * per call: single-objective problems go through Population, and multi-objective problems are
 * sorted into Pareto fronts of RankedPopulation. PatternSearch runs a bounded coordinate, grid or
 * Newton search over per-parameter arrays; its objective callback is handed the optimizer and can
 * read each trial point from those arrays. OptimizerRunner and BestOfRunner run one solver per
 * thread and poll once a second until every thread has ended, and BestOfRunner then keeps the
 * lowest Score. Licence keys live in static fields of DefaultSettings, ExportDefaults and
 * PatternSearch, and the first two share StringResolver.SetKey as their setter.
 * HardwareFingerprint hashes WMI query results with MD5 and caches the hex string for the life of
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SiMoPO;
using SiMoPO.HC;

/// <summary>
/// Holds one population, its problem and a generation counter. NextGeneration serves
/// single-objective sessions and NextParetoGeneration multi-objective ones, and each call breeds
/// exactly one generation until MaxGenerations is reached.
/// </summary>
public sealed class SearchSession
{
    /// <summary>
    /// Single-objective problems get a Population built from opt and rstarts. Any other
    /// ObjectiveMode gets a RankedPopulation from its parameterless constructor, and its dominance
    /// ranks and crowding distances are assigned once before the first generation is bred.
    /// </summary>
    public SearchSession ( ref OptimizationProblem opt,
                     double[] rstarts )
    {
        problem = opt;

        generation = 0;
        management_step = problem.PopulationSize;
        reset_iteration_count = 0;

        if ( problem.ObjectiveMode == ObjectiveKind.Single )
        {
            population = new Population ( ref opt, rstarts );
        }
        else
        {
            population = new RankedPopulation();
            ( (RankedPopulation)population ).AssignDominanceRanks ( 0 );
            ( (RankedPopulation)population ).AssignCrowdingDistances ( 0 );
        }
    }

    /// <summary>
    /// Matches the constructor above, except that the single-objective population comes from
    /// Population's parameterless constructor rather than from start values.
    /// </summary>
    public SearchSession ( ref OptimizationProblem opt )
    {
        problem = opt;

        generation = 0;
        management_step = problem.PopulationSize;
        reset_iteration_count = 0;

        if ( problem.ObjectiveMode == ObjectiveKind.Single )
        {
            population = new Population();
        }
        else
        {
            population = new RankedPopulation();
            ( (RankedPopulation)population ).AssignDominanceRanks ( 0 );
            ( (RankedPopulation)population ).AssignCrowdingDistances ( 0 );
        }
    }

    /// <summary>
    /// Runs the session on a population that is built already; SearchContext passes its own.
    /// </summary>
    internal SearchSession ( OptimizationProblem opt, Population population )
    {
        // Takes the population as given. Unlike the public constructors, no ranks or crowding
        // distances are assigned here, whatever the population's type.
        problem = opt;
        generation = 0;
        management_step = problem.PopulationSize;
        reset_iteration_count = 0;
        this.population = population;
    }

    /// <summary>
    /// A copy of the best solution of the current generation, so that later generations leave it
    /// as it is.
    /// </summary>
    public Solution CopyBestSolution ( )
    {
        return new Solution ( ref problem, population.GetBestSolution() );
    }

    /// <summary>
    /// Breeds one generation of the single-objective population. Returns false, and breeds
    /// nothing, once MaxGenerations generations have run.
    /// </summary>
    public bool NextGeneration ( )
    {
        // generation counts completed calls. With MaxGenerations 50, the calls that start at 0
        // through 49 breed, and the 51st returns false without touching the population.
        if ( generation >= problem.MaxGenerations )
        {
            return false;
        }

        Population population = this.population;
        // Assignments is read right after SelectParents and maps each candidate slot i to a parent
        // index in Solutions. A parent chosen for two slots yields two separate copies.
        population.SelectParents();
        // The parents are copied, so crossover and mutation leave the solutions they came from.
        for ( int i = 0; i < problem.PopulationSize; i++ )
        {
            population.Candidates[i] = new Solution ( ref problem, population.Solutions[population.Assignments[i]] );
        }

        // The breeding steps run in a fixed order. Crossover and mutation change the copies,
        // evaluation scores them, local search and ranking follow, and only then does
        // SelectSurvivors pick the next Solutions.
        population.CrossoverPairs();
        population.MutateCandidates();
        population.EvaluateCandidates();
        population.ApplyLocalSearch();
        population.RankCandidates();
        population.SelectSurvivors();

        // The counter rises before the auxiliary check. With AuxiliaryInterval 10 the operators
        // therefore run after the 10th, 20th and 30th generation and so on, and never at
        // generation 0.
        generation++;
        // The interval test guards the modulo, because an interval of 0 would otherwise divide by
        // zero.
        if ( problem.AuxiliaryOperatorCount > 0 && problem.AuxiliaryInterval > 0 && generation % problem.AuxiliaryInterval == 0 )
        {
            ApplyAuxiliaryOperators ( population );
        }
        return true;
    }

    /// <summary>
    /// Each auxiliary operator compares the population with its AuxiliaryThresholds. Migration fixes every
    /// variable whose genes all lie within AuxiliaryThresholds of the best solution's, so that mutation moves only
    /// the others. Restart redraws every variable, keeping the best solution, when the best rank
    /// value has risen by no more than AuxiliaryThresholds since the previous check.
    /// </summary>
    private void ApplyAuxiliaryOperators ( Population population )
    {
        // best is read once, and the operators then run in index order. A Restart swaps best for a
        // copy, so a later Migration in the same pass compares against that copy.
        Solution best = population.GetBestSolution();
        for ( int k = 0; k < problem.AuxiliaryOperatorCount; k++ )
        {
            if ( problem.AuxiliaryOperators[k] == AuxiliaryOperator.Migration )
            {
                for ( int v = 0; v < problem.VariableCount; v++ )
                {
                    // i counts how many leading solutions lie within the threshold, and it reaches
                    // PopulationSize only if every solution does. Example: with threshold 0.01,
                    // best gene 3.0 and genes 2.995, 3.004 and 3.008, i ends at 3 and the variable
                    // is fixed; a gene of 3.02 anywhere stops the count early.
                    int i = 0;
                    while ( i < problem.PopulationSize && Math.Abs ( population.Solutions[i].GetGene ( v ) - best.GetGene ( v ) ) <= problem.AuxiliaryThresholds[k] )
                    {
                        i++;
                    }
                    if ( i == problem.PopulationSize )
                    {
                        population.FixVariable ( v );
                    }
                }
            }
            else if ( problem.AuxiliaryOperators[k] == AuxiliaryOperator.Restart )
            {
                // restart_rank starts at negative infinity, so the first Restart check sees an
                // infinite rise and does not restart; it only records the rank.
                double rank = best.GetRankValue();
                // Example: with threshold 0.5 and a previous check at 10.2, a rank of 10.6 is a
                // rise of 0.4, which is within the threshold, so a restart runs. A rank of 10.8
                // would not trigger one.
                if ( rank - restart_rank <= problem.AuxiliaryThresholds[k] )
                {
                    // A new Solution built from best goes into slot 0 and into BestSolution, so
                    // both references point at the same new object rather than at the one that was
                    // in the population.
                    best = new Solution ( ref problem, best );
                    for ( int v = 0; v < problem.VariableCount; v++ )
                    {
                        // Unfixing reverses every earlier Migration, so all variables can move
                        // again after the restart.
                        population.UnfixVariable ( v );
                    }
                    population.Solutions[0] = best;
                    population.BestSolution = best;
                    // Evaluation and ApplySenseToSolutions run after the slot changes, so the
                    // scores match the reshaped population.
                    population.EvaluateSolutions();
                    population.ApplySenseToSolutions();
                }
                // The rank is recorded on every check, restart or not, so each comparison is
                // against the previous check and not against the last restart.
                restart_rank = rank;
            }
        }
    }

    /// <summary>
    /// Breeds one generation of the multi-objective population: parents and offspring are pooled
    /// and sorted into Pareto fronts, and whole fronts survive, the last one cut by crowding
    /// distance. Returns false, and breeds nothing, once MaxGenerations generations have run.
    /// </summary>
    public bool NextParetoGeneration ( )
    {
        if ( generation >= problem.MaxGenerations )
        {
            return false;
        }

        // The cast throws InvalidCastException when the session holds a plain Population. That
        // happens after a single-objective constructor or after Reseed.
        RankedPopulation population = (RankedPopulation)this.population;
        int size = problem.PopulationSize;
        population.SelectParents();
        // A new array on every call, typed so that every candidate is a RankedSolution, as the
        // casts into CombinedSolutions require.
        population.Candidates = new RankedSolution[size];
        for ( int i = 0; i < size; i++ )
        {
            population.Candidates[i] = new RankedSolution ( ref problem, population.Solutions[population.Assignments[i]] );
        }

        population.CrossoverPairs();
        population.MutateCandidates();
        population.EvaluateCandidates();
        population.NegateValues ( 1 );
        // Parents fill CombinedSolutions[0..size-1] and offspring fill [size..2*size-1]; with size
        // 4 the offspring sit at 4 to 7. The cast requires Solutions to hold RankedSolution
        // objects.
        for ( int i = 0; i < size; i++ )
        {
            population.CombinedSolutions[i] = (RankedSolution)population.Solutions[i];
            population.CombinedSolutions[size + i] = (RankedSolution)population.Candidates[i];
        }
        // Ranks and distances are assigned with argument 2 right after the pooled array is filled.
        // The calls with 0 at the end run after Solutions has been replaced.
        population.AssignDominanceRanks ( 2 );
        population.AssignCrowdingDistances ( 2 );

        RankedSolution[] survivors = new RankedSolution[size];
        // Indexed by position in CombinedSolutions, so it needs 2 * size slots. Only the current
        // front's entries are written before they are sorted.
        double[] distances = new double[2 * size];
        int count = 0;
        // Fronts are taken whole and in order until size survivors are chosen. Example: with size
        // 4, a front 0 of 3 members and a front 1 of 5, all three of front 0 are taken, then only
        // the front-1 member with the largest crowding distance, and the loop ends.
        for ( int front = 0; count < size; front++ )
        {
            int[] members = new int[population.FrontSizes[front]];
            for ( int k = 0; k < members.Length; k++ )
            {
                members[k] = population.FrontMembers[front, k];
                distances[members[k]] = population.CombinedSolutions[members[k]].GetCrowdingDistance();
            }
            // Ascending by distance, so the most spread-out members are taken from the end.
            population.SortIndicesByValue ( distances, members, 0, members.Length );
            // Walking down from the end takes the largest distances first. The count check stops
            // partway through a front once size is reached.
            for ( int k = members.Length - 1; k >= 0 && count < size; k-- )
            {
                // Each survivor is a new RankedSolution built from the pooled one rather than the
                // pooled object itself.
                survivors[count++] = new RankedSolution ( ref problem, population.CombinedSolutions[members[k]] );
            }
        }
        // The survivors replace Solutions, and their ranks, distances and statistics are
        // recomputed before the counter rises.
        population.Solutions = survivors;
        population.AssignDominanceRanks ( 0 );
        population.AssignCrowdingDistances ( 0 );
        population.ComputeValueStatistics ( 0 );
        population.ComputeMetricStatistics ( 0 );
        generation++;
        return true;
    }

    /// <summary>
    /// The generation count; RunAdaptive reads it before a reseed and sets it back with dk(int).
    /// </summary>
    public int GetGeneration ( )
    {
        return generation;
    }

    /// <summary>
    /// No range check is made. Any value, negative included, is stored as is, and the next
    /// generation call compares it with MaxGenerations.
    /// </summary>
    public void SetGeneration ( int generation )
    {
        this.generation = generation;
    }

    /// <summary>
    /// Reseeds the population from the given genes (the first SeededCount solutions take them) and
    /// counts the generations from 0 again.
    /// </summary>
    public void Reseed ( double[] genes )
    {
        // Always builds a plain Population, even for a multi-objective session, whose
        // NextParetoGeneration cast would then fail.
        population = new Population ( ref problem, genes );
        generation = 0;
    }
    
        /// <summary>
        /// Rank value recorded at the previous Restart check; it stays negative infinity until the
        /// first check.
        /// </summary>
        private double restart_rank = double.NegativeInfinity;
        private int generation;
        private int management_step;
        private int reset_iteration_count;
        private Population population;
        private OptimizationProblem problem;
        private int optimization_stage;
        private int optimization_end;
        private int optimization_reset;
        private int optimization_restart;
        private int optimization_best;
        private int optimization_count;
    }

namespace License
{
/// <summary>
/// The key lives in static fields, so every instance reads and writes the same key, and creating a
/// new instance does not reset it.
/// </summary>
public sealed class DefaultSettings
{
    public DefaultSettings ()
    {
    }

    private static bool checked_serial = false;
    private static string valid_serial_number = string.Empty;
    private static string last_chekced_serial = string.Empty;

    /// <summary>
    /// The base licence key, checked like the other modules' keys: an empty key clears it, and a
    /// refused key keeps the previous state.
    /// </summary>
    public string LicenseKey
    {
        get { return valid_serial_number; }
        // Index 7 selects this holder in SetKey. last_chekced_serial is handed over by reference
        // and can be changed by the call.
        set { StringResolver.SetKey ( 7, value, ref valid_serial_number, ref checked_serial, ref last_chekced_serial ); }
    }
}
}

internal sealed partial class StringResolver
{
    public StringResolver()
    {
    }

    /// <summary>
    /// The setter of the key holders DefaultSettings and ExportDefaults: an empty key clears the
    /// holder; any other key is checked under the holder's index, and a refused key keeps the
    /// previous state.
    /// </summary>
    internal static void SetKey ( int module, string key, ref string valid, ref bool isChecked, ref string state )
    {
        // Only the exact empty string clears the holder. A null key is not equal to string.Empty,
        // so it goes on to dy.
        if ( key == string.Empty )
        {
            valid = string.Empty;
            isChecked = false;
            return;
        }
        // state is the holder's last-checked field, passed through by reference.
        string result = dy ( module, key, ref state );
        // An empty result leaves valid and isChecked untouched. A non-empty result is stored as it
        // is returned by dy, and it need not equal key.
        if ( result != string.Empty )
        {
            valid = result;
            isChecked = true;
        }
    }
}

/// <summary>
/// Works like DefaultSettings but has its own static fields, so the two keys are independent of
/// each other.
/// </summary>
public sealed class ExportDefaults
{
    public ExportDefaults ()
    {
    }

    private static bool checked_serial = false;
    private static string valid_serial_number = string.Empty;
    private static string last_chekced_serial = string.Empty;

    /// <summary>
    /// The 3D viewer's licence key (LanvaNormizer holds this class for the viewer), checked like
    /// the base key under its own index.
    /// </summary>
    public string LicenseKey
    {
        get { return valid_serial_number; }
        // Index 8 here, against 7 in DefaultSettings, keeps the two holders' checks apart.
        set { StringResolver.SetKey ( 8, value, ref valid_serial_number, ref checked_serial, ref last_chekced_serial ); }
    }
}

/// <summary>
/// Static fields shared by the whole process. The constructor sets neither, so they stay null until
/// some code assigns them.
/// </summary>
public sealed class ProductInfo
{
    public static string ProductName;
    public static string ProductVersion;
    public ProductInfo ()
    {
    }
}

/// <summary>
/// The label is built once in the constructor: a looked-up prefix followed by the index in decimal,
/// so index 12 appends "12".
/// </summary>
internal sealed class IndexedLabel
{
    private int index = 0;
    private string name = String.Empty;
    private string label = String.Empty;

    #region public functions

    #region constructors

    public IndexedLabel ( Int32 value )
    {
        index = value;

        label = StringDecoder.LookupString(-468467715) + index.ToString();
    }

    #endregion

    #endregion
}

/// <summary>
/// All state is static. An MD5 hex string is never empty, so each cache field is filled by its
/// first call, and later calls return the stored hash without querying WMI again.
/// </summary>
public sealed class HardwareFingerprint
{
    public HardwareFingerprint()
    {
    }

    /// <summary>
    /// Starts true and is only ever cleared, by fingerprintCPU; once it is false, fingerprintMAC
    /// contributes nothing for the rest of the process.
    /// </summary>
    private static bool isHasChangedFingerPrint = true;

    private static string fingerprintValueCPU = string.Empty;

    private static string fingerprintValueCPUandHDD = string.Empty;

    public static string GetFingerprint(int kind)
    {
        // Kind 9 and every other kind use separate caches, though both are filled from the same
        // concatenation. Order matters inside it: C# evaluates operands left to right, so
        // fingerprintCPU runs before fingerprintMAC and can switch the MAC part off.
        if (kind == 9)
        {
            if (string.IsNullOrEmpty(fingerprintValueCPUandHDD))
            {
                fingerprintValueCPUandHDD = hashFingerprint(StringDecoder.LookupString(-468468550) + fingerprintSystem() + StringDecoder.LookupString(-468468568) + fingerprintCPU() + StringDecoder.LookupString(-468468392) + fingerprintMAC());
            }
            return fingerprintValueCPUandHDD;
        }
        else
        {
            if (string.IsNullOrEmpty(fingerprintValueCPU))
            {
                fingerprintValueCPU = hashFingerprint(StringDecoder.LookupString(-468468550) + fingerprintSystem() + StringDecoder.LookupString(-468468568) + fingerprintCPU() + StringDecoder.LookupString(-468468392) + fingerprintMAC());
            }
            return fingerprintValueCPU;
        }

    }

    private static string hashFingerprint(string strRaw)
    {
        // ASCIIEncoding turns every non-ASCII character into '?' before hashing, so two inputs
        // that differ only in such characters hash alike.
        var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        var encoding = new System.Text.ASCIIEncoding();

        // MD5 always yields 16 bytes, so toHex returns 32 hex digits with separators between them.
        byte[] data = md5.ComputeHash(encoding.GetBytes(strRaw));

        return toHex(data);
    }

    private static string toHex(byte[] array)
    {
        var result = string.Empty;

        for ( var i = 0; i < array.Length; i++ )
        {
            var b = array[i];

            // right holds the high nibble and is written first, and left holds the low nibble.
            // Example: byte 0x3C gives right 3 and left 12, written as "3" then "C".
            int left = b & 0x0F;
            int right = (b & 0xF0) >> 4;

            if ( ( right ) > 9 )
            {
                // A nibble of 10 to 15 maps to 'A' to 'F', since 65 is 'A'. Nibbles 0 to 9 are
                // written as decimal digits.
                result += ( (char)( ( right ) - 10 + 65 ) ).ToString();
            }
            else
            {
                result += ( right ).ToString();
            }

            if ( ( left ) > 9 )
            {
                result += ( (char)( ( left ) - 10 + 65 ) ).ToString();
            }
            else
            {
                result += ( left ).ToString();
            }

            // A separator follows every second byte except the last. For 16 bytes it comes after
            // bytes 2, 4, up to 14, giving 7 separators between 8 groups of 4 hex digits.
            if ( i + 1 != array.Length && (i + 1) % 2 == 0 )
            {
                result += StringDecoder.LookupString(-468468408);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the Property of the first instance whose IndexName value, as a string, equals the
    /// looked-up string. If reading Property throws, that instance is skipped and the search goes
    /// on; with no match the result is empty.
    /// </summary>
    private static string queryWmi(string WMIClass, string Property, string IndexName)
    {
        var ret = string.Empty;

        var query = new System.Management.ManagementClass(WMIClass);

        foreach ( System.Management.ManagementObject item in query.GetInstances() )
        {
            if ( item[IndexName].ToString() == StringDecoder.LookupString(-468468416) && ret == string.Empty )
            {
                try
                {
                    ret = item[Property].ToString();

                    break;
                }
                catch
                {
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns the Property of the first instance whose value reads without an exception, even if
    /// that value is an empty string. An exception moves on to the next instance, and with no
    /// instances, or none readable, the result is empty.
    /// </summary>
    private static string queryWmi(string WMIClass, string Property)
    {
        var ret = string.Empty;

        var query = new System.Management.ManagementClass(WMIClass);

        foreach ( System.Management.ManagementObject item in query.GetInstances() )
        {
            if ( ret == string.Empty )
            {
                try
                {
                    ret = item[Property].ToString();

                    break;
                }
                catch
                {
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Queries properties of one WMI class in turn, falling through only while the result is still
    /// empty. When the first two are empty, the third is tried, then the fourth if needed, and a
    /// fifth property is appended in either case.
    /// </summary>
    private static string fingerprintSystem()
    {
        var ret = queryWmi(StringDecoder.LookupString(-468468357), StringDecoder.LookupString(-468468383));

        if ( ret == string.Empty )
        {
            ret = queryWmi(StringDecoder.LookupString(-468468357), StringDecoder.LookupString(-468468464));

            if ( ret == string.Empty )
            {
                ret = queryWmi(StringDecoder.LookupString(-468468357), StringDecoder.LookupString(-468468478));
                if ( ret == string.Empty )
                {
                    ret = queryWmi(StringDecoder.LookupString(-468468357), StringDecoder.LookupString(-468468419));
                }
                ret += queryWmi(StringDecoder.LookupString(-468468357), StringDecoder.LookupString(-468468448));
            }
        }
        return ret;
    }

    private static string fingerprintHDD()
    {
        return queryWmi(StringDecoder.LookupString(-468468268), StringDecoder.LookupString(-468468419)) + queryWmi(StringDecoder.LookupString(-468468268), StringDecoder.LookupString(-468468283));
    }

    /// <summary>
    /// Returns empty once fingerprintCPU has cleared the flag. Otherwise two properties of one
    /// class are concatenated.
    /// </summary>
    private static string fingerprintMAC()
    {
        if ( isHasChangedFingerPrint )
        {
            return queryWmi(StringDecoder.LookupString(-468468248), StringDecoder.LookupString(-468468322)) + queryWmi(StringDecoder.LookupString(-468468248), StringDecoder.LookupString(-468468283));
        }

        return string.Empty;
    }

    /// <summary>
    /// If the queried value lacks the looked-up substring, the CPU values are used and the MAC part
    /// is switched off. If it contains the substring, the CPU part is empty and the MAC part stays
    /// in.
    /// </summary>
    private static string fingerprintCPU()
    {
        if ( queryWmi(StringDecoder.LookupString(-468468342), StringDecoder.LookupString(-468468283)).ToString().IndexOf(StringDecoder.LookupString(-468468304)) == -1 )
        {
            isHasChangedFingerPrint = false;

            return queryWmi(StringDecoder.LookupString(-468468342), StringDecoder.LookupString(-468468419)) + queryWmi(StringDecoder.LookupString(-468468342), StringDecoder.LookupString(-468468283));
        }

        return string.Empty;
    }

    private static string fingerprintSecondary()
    {
        return queryWmi(StringDecoder.LookupString(-468468312), StringDecoder.LookupString(-468483500)) + queryWmi(StringDecoder.LookupString(-468468312), StringDecoder.LookupString(-468468478));
    }

    private static string fingerprintTertiary()
    {
        return queryWmi(StringDecoder.LookupString(-468483464), StringDecoder.LookupString(-468483568));
    }

}
/// <summary>
/// Static helpers that run PatternSearch instances on dedicated threads; the class itself holds no
/// state.
/// </summary>
public sealed class OptimizerRunner
{
    public OptimizerRunner()
    {
    }

    /// <summary>
    /// Accepts 1 to 100000 parameters. Anything else, zero and negative included, returns null
    /// rather than throwing.
    /// </summary>
    public static IHillClimbing CreateOptimizer(int num_optparams)
    {
        if (num_optparams > 0 && num_optparams <= 100000)
        {
            return new PatternSearch(num_optparams);
        }
        else
        {
            return null;
        }
    }
    public static IHillClimbing[] CreateOptimizers(int number_of_threads, int num_optparams)
    {
        // At least one optimizer is created. Each one gets its index as WorkerIndex.
        number_of_threads = Math.Max(1, number_of_threads);
        // Uses the same parameter range as CreateOptimizer. Out of range returns null even though
        // the thread count was already clamped.
        if (num_optparams > 0 && num_optparams <= 100000)
        {
            var optimizer = new IHillClimbing[number_of_threads];

            for (var i = 0; i < optimizer.Length; i++)
            {
                optimizer[i] = new PatternSearch(num_optparams);
                optimizer[i].WorkerIndex = i;
            }

            return optimizer;
        }

        return null;
    }

    public delegate void OptimizerProgress(int percentage_of_finished);

    /// <summary>
    /// Starts one thread per optimizer and blocks the caller until every thread has finished, then
    /// returns 0 in every case. RunOptimizer discards the code each Run returns, so callers read
    /// results from each optimizer, such as FinalValue, which is set only when its Run succeeded.
    /// </summary>
    public static int RunAll(IHillClimbing[] optobjects, OptimizerProgress percentage)
    {
        List<System.Threading.Thread> threads = new List<System.Threading.Thread>();
        // percent counts one-second polls, not finished work. After 150 seconds it reports 150,
        // with no cap at 100.
        var percent = 0;

        // The callback runs on the calling thread: once with 0 before any thread starts, then once
        // after each poll.
        if (percentage != null)
        {
            percentage(percent);
        }

        foreach (var optimizer in optobjects)
        {
            var thr = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(RunOptimizer));
            threads.Add(thr);
            thr.Start(optimizer);
        }

        // Because the loop polls once a second, the method returns up to about a second after the
        // last thread ends.
        while (AnyAlive(threads))
        {
            System.Threading.Thread.Sleep(1000);

            percent += 1;
            if (percentage != null)
            {
                percentage(percent);
            }
        }


        return 0;
    }

    private static bool AnyAlive(List<System.Threading.Thread> threads)
    {
        foreach (System.Threading.Thread thread in threads)
        {
            if (thread.IsAlive)
            {
                return true;
            }
        }
        return false;
    }

    private static void RunOptimizer(Object optparameters)
    {
        ((IHillClimbing)optparameters).Run();
    }

    /// <summary>
    /// A throw from one Dispose is swallowed and ends the loop, so later entries stay undisposed. A
    /// null array is caught the same way. For PatternSearch, Dispose only raises StopRequest, so
    /// disposing a running optimizer asks it to finish early.
    /// </summary>
    public static void DisposeAll(IHillClimbing[] optparameters)
    {
        try
        {
            for (int i = 0; i < optparameters.Length; i++)
            {
                optparameters[i].Dispose();
            }
        }
        catch
        {
        }
    }

}

/// <summary>
/// Uses the same thread-and-poll pattern as OptimizerRunner, here for BinPacker solvers, but keeps
/// the solver with the lowest Score.
/// </summary>
public sealed class BestOfRunner
{
    public BestOfRunner()
    {
    }

    public static IBinPacker CreateSolver(int num_optparams)
    {
        // Accepts 1 to 2000 parameters; outside that range null is returned.
        if (num_optparams > 0 && num_optparams <= 2000)
        {
            return new BinPacker(num_optparams);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Unlike CreateOptimizers, this assigns no worker index to the solvers.
    /// </summary>
    public static IBinPacker[] CreateSolvers(int number_of_threads, int num_optparams)
    {
        number_of_threads = Math.Max(1, number_of_threads);
        if (num_optparams > 0 && num_optparams <= 2000)
        {
            var optimizer = new IBinPacker[number_of_threads];

            for (var i = 0; i < optimizer.Length; i++)
            {
                optimizer[i] = new BinPacker(num_optparams);
            }

            return optimizer;
        }

        return null;
    }

    public delegate void SolverProgress(int percentage_of_finished);

    /// <summary>
    /// Blocks until every solver thread has ended, reporting one-second poll counts as RunAll does,
    /// and only then compares Score.
    /// </summary>
    public static IBinPacker RunBest(IBinPacker[] optobjects, SolverProgress percentage)
    {
        List<System.Threading.Thread> threads = new List<System.Threading.Thread>();
        var percent = 0;

        if (percentage != null)
        {
            percentage(percent);
        }

        foreach (var optimizer in optobjects)
        {
            // RunSolver calls Optimize on the new thread and does not keep its result.
            var thr = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(RunSolver));
            threads.Add(thr);
            thr.Start(optimizer);
        }

        while (AnyAlive(threads))
        {
            System.Threading.Thread.Sleep(1000);

            percent += 1;
            if (percentage != null)
            {
                percentage(percent);
            }
        }

        // The object with the smallest Score is kept. On ties the
        // earliest in the array wins. An empty array throws here.
        var best_opt_obj = optobjects[0];
        foreach (var optimizer in optobjects)
        {
            if (optimizer.Score < best_opt_obj.Score)
            {
                best_opt_obj = optimizer;
            }
        }

        return best_opt_obj;
    }

    private static bool AnyAlive(List<System.Threading.Thread> threads)
    {
        foreach (System.Threading.Thread thread in threads)
        {
            if (thread.IsAlive)
            {
                return true;
            }
        }
        return false;
    }

    private static void RunSolver(Object optparameters)
    {
        ((IBinPacker)optparameters).Optimize();
    }

    /// <summary>
    /// Works as DisposeAll does: the first exception is swallowed and the remaining solvers are
    /// left undisposed.
    /// </summary>
    public static void DisposeSolvers(IBinPacker[] optparameters)
    {
        try
        {
            for (int i = 0; i < optparameters.Length; i++)
            {
                optparameters[i].Dispose();
            }
        }
        catch
        {
        }
    }

}

/// <summary>
/// Holds per-parameter arrays sized once at construction. Run searches over them in place, and the
/// objective delegate is handed the optimizer itself, so it can see each trial point through
/// Values. The key fields are static and shared by every instance.
/// </summary>
internal sealed class PatternSearch : IHillClimbing, IParameterOptimization, IDisposable
{
        public PatternSearch ( int number_of_optparams )
        {
            // A count below 1 becomes 1, so the arrays are never empty. This capacity stays fixed
            // for the object's life.
            number_of_optparams = Math.Max(1, number_of_optparams);

            number_of_optimizing_parameters = number_of_optparams;
            created_number_of_maximum_parameters = number_of_optimizing_parameters;
            param_values = new double[created_number_of_maximum_parameters];
            param_minbounds = new double[created_number_of_maximum_parameters];
            param_maxbounds = new double[created_number_of_maximum_parameters];
            param_steps = new double[created_number_of_maximum_parameters];
            best_values = new double[created_number_of_maximum_parameters];

            use_log_scale = new byte[created_number_of_maximum_parameters];
            param_bases = new double[created_number_of_maximum_parameters];
            step_divisions = new int[created_number_of_maximum_parameters];
            number_of_steps = new int[created_number_of_maximum_parameters];
            step_history = new int[created_number_of_maximum_parameters];
            is_var_on = new byte[created_number_of_maximum_parameters];
            use_gridsearch = new byte[created_number_of_maximum_parameters];
            use_random_start = new byte[created_number_of_maximum_parameters];

            // Defaults for each slot: value, bounds and step are 0; log scale is on with base 2;
            // there are no divisions or levels; the decrement is 1; the slot is active, with no
            // grid and no random start.
            for (int i = 0; i < created_number_of_maximum_parameters; i++)
            {
                param_values[i] = 0;
                param_minbounds[i] = 0;
                param_maxbounds[i] = 0;
                param_steps[i] = 0;
                use_log_scale[i] = 1;
                param_bases[i] = 2;
                step_divisions[i] = 0;
                number_of_steps[i] = 0;
                step_history[i] = 1;
                is_var_on[i] = 1;
                use_gridsearch[i] = 0;
                best_values[i] = 0;
                use_random_start[i] = 0;
            }
            return;    
        }

    ~PatternSearch()
    {
        ReleaseResources ( false );
    }
        
    private bool disposed = false;
    /// <summary>
    /// Disposing or finalizing only raises StopRequest, and only once. Run passes that field by
    /// reference, so a running search sees it at its next stop check and returns its best point so
    /// far.
    /// </summary>
    public void Dispose()
    {
        ReleaseResources ( true );
    }

    protected void ReleaseResources ( bool dispoing )
    {
        if (!disposed)
        {
            opt_stop_requested = 1;

            disposed = true;
        }
    }

    private int number_of_optimizing_parameters;
    private int created_number_of_maximum_parameters;

    public int ActiveCount
    {
        get { return number_of_optimizing_parameters; }
        // Clamped to the capacity set at construction: capacity 10 and value 15 gives 10.
        set { number_of_optimizing_parameters = Math.Min ( value, created_number_of_maximum_parameters ); }
    }

    private int global_optimization_loop;

    public int WorkerIndex
    {
        get { return global_optimization_loop; }
        // Negative indexes become 0.
        set { global_optimization_loop = Math.Max(0, value); }
    }

    private byte opt_direction = 1;

    /// <summary>
    /// Any non-zero value maximizes and 0 minimizes; optVAR_core turns it into the sign used in
    /// every comparison.
    /// </summary>
    public byte Maximize
    {
        get { return opt_direction; }
        set { opt_direction = value; }
    }

    private double[] param_values;

    /// <summary>
    /// Returns the live array, not a copy. The caller's writes set the start point, and during Run
    /// the array holds the current trial point.
    /// </summary>
    public double[] Values
    {
        get { return param_values; }
    }

    private double[] param_minbounds;
    
    public double[] LowerBounds
    {
        get { return param_minbounds; }
    }

    private double[] param_maxbounds;
    
    public double[] UpperBounds
    {
        get { return param_maxbounds; }
    }

    private double[] param_steps;

    public double[] Steps
    {
        get { return param_steps; }
    }

    private byte[] use_log_scale;

    public byte[] LogScaleFlags
    {
        get { return use_log_scale; }
    }

    private double[] param_bases;

    public double[] LogBases
    {
        get { return param_bases; }
    }

    private int[] step_divisions;

    public int[] StepDivisions
    {
        get { return step_divisions; }
    }

    /// <summary>
    /// With a positive StepDivisions entry, optVAR_core overwrites the matching entries here and in
    /// step_history, so StepLevels and StepDecrements then show computed values.
    /// </summary>
    private int[] number_of_steps;

    public int[] StepLevels
    {
        get { return number_of_steps; }
    }

    private int[] step_history;

    public int[] StepDecrements
    {
        get { return step_history; }
    }

    private byte[] is_var_on;

    public byte[] ActiveFlags
    {
        get { return is_var_on; }
    }

    private byte[] use_gridsearch;

    public byte[] GridSearchFlags
    {
        get { return use_gridsearch; }
    }

    private double[] best_values;

    public double[] BestValues
    {
        get { return best_values; }
    }

    private double final_value;

    public double FinalValue
    {
        get { return final_value; }
    }

    private byte[] use_random_start;

    public byte[] RandomStartFlags
    {
        get { return use_random_start; }
    }

    /// <summary>
    /// With random starts the search sets this to 1 before each start-point evaluation. It keeps
    /// drawing new points until the objective callback sets it back to 0 or a stop is requested.
    /// </summary>
    private byte opt_reject_start;

    public byte RejectStart
    {
        get { return opt_reject_start; }
        set { opt_reject_start = value; }
    }

    /// <summary>
    /// Passed by reference into the core, so setting it from another thread ends the search at its
    /// next check. A pause request also sets it.
    /// </summary>
    private byte opt_stop_requested;

    public byte StopRequest
    {
        get { return opt_stop_requested; }
        set { opt_stop_requested = value; }
    }

    /// <summary>
    /// While this is non-zero the core sets StopRequest and sleeps in one-second intervals. When it
    /// is cleared, the search therefore winds down and returns instead of carrying on.
    /// </summary>
    private byte opt_pause_requested;

    public byte PauseRequest
    {
        get { return opt_pause_requested; }
        set { opt_pause_requested = value; }
    }

    /// <summary>
    /// The core's evaluation callback. Each call hands this optimizer to the objective, which can
    /// read the current point through Values.
    /// </summary>
    private double evaluateEval ( )
    {
        return opt_evalobject (this);
    }
    private TargetFunctionCall opt_evalobject;

    public TargetFunctionCall Objective
    {
        get { return opt_evalobject; }
        set { opt_evalobject = value; }
    }

    /// <summary>
    /// Static, so the keys and their check flags are shared by every PatternSearch instance.
    /// </summary>
    private static bool ___requires_serial_number_check = false;
    private static bool ___requires_serial_number_check_mac = false;
    private static string ___serial_number = string.Empty;
    private static string ___serial_number_mac = string.Empty;
    private static string ___serial_key = string.Empty;
    private static string ___serial_key_mac = string.Empty;

    public string Name
    {
        get
        {
            // Reading Name first runs acquireSerialNumber, which sets the check flag, then returns
            // the last accepted key.
            acquireSerialNumber();
            return ___serial_number;
        }
        set
        {
            // Only the exact empty string clears the key. A refused key leaves the previous key
            // and flag in place, as in StringResolver.SetKey.
            if ( value == String.Empty )
            {
                ___serial_number = String.Empty;
                ___requires_serial_number_check = false;

                return;
            }

            // Uses module index 2. ___serial_key is passed by reference and can be updated by the
            // call.
            var result = StringResolver.dy(2, value, ref ___serial_key);

            if ( result != String.Empty )
            {
                ___serial_number = result;
                ___requires_serial_number_check = true;
            }
        }
    }

    public string HardwareName
    {
        get
        {
            acquireSerialNumberMAC();
            return ___serial_number_mac;
        }
        set
        {
            if (value == string.Empty)
            {
                ___serial_number_mac = string.Empty;
                ___requires_serial_number_check_mac = false;

                return;
            }

            // Uses module index 9, with the same ___serial_key state that Name uses.
            var result = StringResolver.dy(9, value, ref ___serial_key);

            if (result != string.Empty)
            {
                ___serial_number_mac = result;
                ___requires_serial_number_check_mac = true;
            }
        }
    }

    /// <summary>
    /// Sets the check flag on the first call. Both paths return true.
    /// </summary>
    private bool acquireSerialNumber ( )
    {
        if ( !___requires_serial_number_check )
        {
            ___requires_serial_number_check = true;
            return true;
        }

        return true;
    }

    private bool acquireSerialNumberMAC()
    {
        if (!___requires_serial_number_check_mac)
        {
            ___requires_serial_number_check_mac = true;
            return true;
        }

        return true;
    }

    private SearchTypes opt_method;

    public SearchTypes Mode
    {
        get { return opt_method; }
        set { opt_method = value; }
    }

    private int opt_maxloop;

    public int RestartCount
    {
        get { return opt_maxloop; }
        set
        {
            opt_maxloop = value;

            if ( opt_maxloop < 0 )
            {
                opt_maxloop = 0;
            }
        }
    }
        
    private byte opt_exec_state;

    /// <summary>
    /// Return codes: -2 with no objective; -3 when ActiveCount exceeds capacity; -4 while another
    /// Run or Optimize is active on this instance; -101 on an arithmetic exception; -100 on any
    /// other exception. Otherwise the core's result is returned: 0, or -5 when no random start
    /// point was accepted before a stop.
    /// </summary>
    public int Run()
    {
        if (!acquireSerialNumber())
        {
            return -1;
        }

        if (opt_evalobject == null)
        {
            return -2;
        }

        if (number_of_optimizing_parameters > created_number_of_maximum_parameters)
        {
            return -3;
        }

        // opt_exec_state marks a running search. It is reset on every exit path, both catches
        // included, so a failed run does not block the next one.
        if (opt_exec_state == 1)
        {
            return -4;
        }
        opt_exec_state = 1;

        // Every slot up to capacity is clamped into its bounds and copied into BestValues before the
        // search. When upper is below lower, the lower bound wins.
        for (int i = 0; i < created_number_of_maximum_parameters; i++)
        {
            // Example: a value of 12 with bounds 0 and 10 becomes 10. With lower 8 and upper 5,
            // every value ends at 8.
            param_values[i] = Math.Min ( param_values[i], param_maxbounds[i] );
            param_values[i] = Math.Max ( param_values[i], param_minbounds[i] );

            // BestValues starts as the clamped start point, and the core writes the best point it
            // finds into it.
            best_values[i] = param_values[i];
        }

        try
        {
            // The core works on this instance's own arrays, and on the stop, pause and reject
            // fields by reference, so the public properties reflect its changes while it runs.
            int result = optVAR_core ( ref opt_direction,
                                       ref number_of_optimizing_parameters,
                                       param_values, param_minbounds, param_maxbounds, param_steps,
                                       is_var_on, use_gridsearch, best_values, use_random_start,
                                       ref opt_reject_start, ref opt_stop_requested, ref opt_pause_requested,
                                       new Sampler ( evaluateEval ),
                                       opt_method, opt_maxloop );
            if ( result == 0 )
            {
                // On success Values already holds the best point, so this one extra objective call
                // makes FinalValue the objective at that point.
                final_value = evaluateEval ();
            }
            opt_exec_state = 0;
            return result;
        }
        catch ( ArithmeticException aex )
        {
            opt_exec_state = 0;

            Console.WriteLine ( StringDecoder.LookupString(-468483583), aex.ToString() );

            return -101;
        }
        catch ( Exception ex )
        {
            opt_exec_state = 0;

            Console.WriteLine ( StringDecoder.LookupString(-468474824), ex.ToString() );

            return -100;
        }
    }

    public byte ExecutionState
    {
        get { return opt_exec_state; }
    }

    /// <summary>
    /// Explicit interface member that returns Name, so it also sets the check flag.
    /// </summary>
    string IParameterOptimization.k() { return Name; }

    /// <summary>
    /// Works like Run, but on caller-supplied arrays and evaluator. It neither clamps the start
    /// point nor copies it into hist. The ladder settings (LogScaleFlags, LogBases, StepDivisions,
    /// StepLevels, StepDecrements) still come from this instance, indexed up to opt_params_num, so
    /// a count above this instance's capacity throws inside the core and returns -100.
    /// </summary>
    public int Optimize ( ref byte maximize,
                          ref int opt_params_num,
                          double[] paramvalues, double[] minbnd, double[] maxbnd, double[] steps,
                          byte[] active, byte[] grid, double[] hist, byte[] random_start,
                          ref byte reject_start,
                          ref byte stop,
                          ref byte pause,
                          Sampler ev,
                          SearchTypes method,
                          int restarts )
    {
        // Returns -1 only if both checks fail; each check sets its own flag on first use.
        if ( !acquireSerialNumberMAC () && !acquireSerialNumber() )
        {
            return -1;
        }

        if ( opt_exec_state == 1 )
        {
            return -4;
        }

        opt_exec_state = 1;

        try
        {
            int result = optVAR_core ( ref maximize,
                                       ref opt_params_num,
                                       paramvalues, minbnd, maxbnd, steps,
                                       active, grid, hist, random_start,
                                       ref reject_start, ref stop, ref pause,
                                       ev,
                                       method, restarts );
            if ( result == 0 )
            {
                // ev is called once more at the returned best point to set FinalValue.
                final_value = ev ();
            }
            opt_exec_state = 0;
            return result;
        }
        catch ( ArithmeticException aex )
        {
            opt_exec_state = 0;

            Console.WriteLine ( StringDecoder.LookupString(-468483583), aex.ToString() );

            return -101;
        }
        catch ( Exception ex )
        {
            opt_exec_state = 0;

            Console.WriteLine ( StringDecoder.LookupString(-468474824), ex.ToString() );

            return -100;
        }
    }

    /// <summary>
    /// Runs one or more restarts. Each restart picks a start point, then walks a ladder of step
    /// sizes from coarse to fine, and at every rung repeats sweeps over the active parameters until
    /// a whole sweep brings no strict improvement. Row 0 of round_params is the current point and
    /// row 1 the best over all restarts, with round_values[1] holding its value.
    /// </summary>
    private int optVAR_core ( ref byte maximize,
                              ref int count,
                              double[] values, double[] lower, double[] upper, double[] steps,
                              byte[] active, byte[] grid, double[] result, byte[] random_start,
                              ref byte reject_start,
                              ref byte stop,
                              ref byte pause,
                              Sampler evaluate,
                              SearchTypes method,
                              int restarts )
    {
        int j;
        // Int16.MaxValue is 32767 and bounds the random draws: Next(0, saved_max) returns 0 to
        // 32766.
        Int16 saved_max = Int16.MaxValue;
        Random saved_rand = new Random ();
        int sign;

        double[] start_values = new double[count];
        int[] levels = new int[count];
        int[] decrements = new int[count];
        double[] base_steps = new double[count];
        bool finished;
        double origin, position, best_low_param, best_high_param;
        double current = 0;
        double[] round_values = new double[2];
        double[,] round_params = new double[2, count];
        double tested, best_low, best_high;
        bool search_down, search_up;
        bool[] prefer_up = new bool[count];

        // Grid scanning survives only in S_Maximum mode. Any other mode clears the grid flag of
        // every active parameter, writing into the caller's array.
        if ( method != SearchTypes.S_Maximum )
        {
            for ( j = 0; j < count; j++ )
            {
                if ( active[j] != 0 )
                {
                    grid[j] = 0;
                }
            }
        }

        // sign folds both senses into one test: sign * a > sign * b means a is better. When
        // minimizing, 3 beats 5 because -3 > -5.
        if ( maximize != 0 )
        {
            sign = 1;
        }
        else
        {
            sign = -1;
        }

        // start_values and base_steps keep the caller's inputs so that every restart can begin
        // from them again.
        for ( j = 0; j < count; j++ )
        {
            start_values[j] = values[j];
            base_steps[j] = steps[j];
            prefer_up[j] = true;
        }

        bool use_random_starts = false;
        int restart_limit = restarts;

        // Restarts take effect only if some parameter allows a random start. Otherwise the limit
        // drops to 0 and exactly one run is made.
        if ( restart_limit > 0 )
        {
            for ( j = 0; j < count; j++ )
            {
                if ( random_start[j] != 0 )
                {
                    use_random_starts = true;
                    break;
                }
            }

            if ( !use_random_starts )
            {
                restart_limit = 0;
            }
        }

        // restart_limit can drop by one below. The bound is inclusive, so a limit of 0 still
        // gives one run.
        for ( int restart = 0; restart <= restart_limit; restart++ )
        {
            // The step ladder leaves its last step in steps, so every restart starts again from
            // the caller's steps.
            for ( j = 0; j < count; j++ )
            {
                values[j] = start_values[j];
                steps[j] = base_steps[j];
            }

            #region choosing the start point

            if ( use_random_starts )
            {
                // The loop below never resets this flag, so during drawing only the objective
                // callback can clear it.
                reject_start = 1;

                // On the first restart the caller's own start point is tried first. If it is
                // rejected, one restart is used up: with RestartCount 3, restarts 0 to 2 remain
                // instead of 0 to 3.
                if ( restart == 0 )
                {
                    current = evaluate ();

                    if ( reject_start != 0 )
                    {
                        restart_limit--;
                    }
                }

                // Draws continue until a point is accepted or stop is set. Later restarts skip the
                // caller's point and go straight to drawing.
                while ( reject_start != 0 && stop == 0 )
                {
                    // A pause here also sets stop, so once the pause ends this loop exits and the
                    // run returns early.
                    if ( pause != 0 )
                    {
                        stop = 1;
                        while ( pause != 0 )
                        {
                            Thread.Sleep ( 1000 );
                        }
                    }

                    for ( j = 0; j < count; j++ )
                    {
                        // Only parameters that are both random-start and active are redrawn; the
                        // rest keep their start values.
                        if ( random_start[j] != 0 && active[j] != 0 )
                        {
                            // An integral step gives a random grid point. Example: with lower 0,
                            // upper 10 and step 2, (10 - 0) / 2 + 1 = 6, so the draw mod 6 is 0 to
                            // 5 and the value is 0, 2, up to 10.
                            if ( (int)steps[j] == steps[j] )
                            {
                                values[j] = saved_rand.Next ( 0, saved_max ) % (int)( ( upper[j] - lower[j] ) / steps[j] + 1 ) * steps[j] + lower[j];
                            }
                            else
                            {
                                // A fractional step gives a uniform value from lower up to just
                                // below upper, because the draw tops out at 32766 of 32767.
                                values[j] = ( upper[j] - lower[j] ) * saved_rand.Next ( 0, saved_max ) / saved_max + lower[j];
                            }
                        }
                    }

                    // Every drawn point is evaluated, and the value of the accepted draw becomes
                    // current.
                    current = evaluate ();
                }
            }
            else
            {
                // Without random starts, the caller's start point is evaluated once and the search
                // begins there.
                current = evaluate ();
            }

            #endregion

            // A stop before the search begins ends the run. On the first restart it returns -5 if
            // no random start was accepted, and otherwise 0 with the start point as result. On
            // later restarts it returns the best point of the earlier ones.
            if ( stop != 0 )
            {
                if ( restart == 0 )
                {
                    if ( use_random_starts && reject_start != 0 )
                    {
                        return -5;
                    }

                    for ( j = 0; j < count; j++ )
                    {
                        result[j] = values[j];
                    }
                    return 0;
                }

                for ( j = 0; j < count; j++ )
                {
                    result[j] = round_params[1, j];
                    values[j] = result[j];
                }
                return 0;
            }

            // Row 0 of round_params tracks the current point of this restart.
            for ( j = 0; j < count; j++ )
            {
                round_params[0, j] = values[j];
            }

            // Only the first restart seeds the best-so-far. Later restarts must beat it below to
            // replace it.
            if ( restart == 0 )
            {
                round_values[1] = current;
                for ( j = 0; j < count; j++ )
                {
                    round_params[1, j] = round_params[0, j];
                }
            }

            #region setting up the step levels

            // Builds each active parameter's ladder: levels is the number of rungs left, and
            // decrements is how many rungs each pass drops. With StepDivisions 0 or less,
            // StepLevels and StepDecrements supply them directly; with positive divisions, levels
            // are computed from the range.
            for ( j = 0; j < count; j++ )
            {
                if ( active[j] != 0 )
                {
                    // A base below 2 is raised to 2 and written back to LogBases.
                    param_bases[j] = Math.Max ( 2, param_bases[j] );

                    if ( step_divisions[j] <= 0 )
                    {
                        number_of_steps[j] = Math.Max ( 0, number_of_steps[j] );
                        levels[j] = number_of_steps[j];
                        step_history[j] = Math.Max ( 1, step_history[j] );
                        decrements[j] = step_history[j];
                    }
                    else
                    {
                        if ( use_log_scale[j] != 0 )
                        {
                            // Log ladder example: range 100, divisions 1, step 1, base 2.
                            // log2(100) = 6.64 truncates to 6, and adding the decrement 1 gives 7,
                            // so the steps run 64, 32, 16, 8, 4, 2, 1.
                            levels[j] = (int)Math.Log ( ( upper[j] - lower[j] ) / step_divisions[j] / steps[j], param_bases[j] );
                        }
                        else
                        {
                            // Linear ladder example: range 100, divisions 5, step 1 gives 20
                            // rungs, plus 1 makes 21, so the steps run 20, 19, down to 2, then the
                            // base step twice.
                            levels[j] = (int)( ( upper[j] - lower[j] ) / step_divisions[j] / steps[j] );
                        }

                        decrements[j] = 1;
                        levels[j] = Math.Max ( 0, levels[j] );
                        // The computed rung count and a decrement of 1 are written back to
                        // StepLevels and StepDecrements.
                        number_of_steps[j] = levels[j];
                        decrements[j] = Math.Max ( 1, decrements[j] );
                        step_history[j] = decrements[j];
                    }

                    // base_steps takes the caller's step for this restart, and every rung scales
                    // it.
                    base_steps[j] = steps[j];
                    // One decrement is added so that the first pass, which subtracts it, starts at
                    // the computed rung count.
                    levels[j] += decrements[j];
                }
            }

            #endregion

            finished = false;
            while ( !finished )
            {
                for ( j = 0; j < count; j++ )
                {
                    // A parameter whose levels have reached 0 keeps its last step for the
                    // remaining passes.
                    if ( active[j] != 0 && levels[j] > 0 )
                    {
                        // The last decrement is cut to what remains, so levels lands exactly on 0.
                        // Example: levels 3 with decrements 2 leaves 1 after the first pass, and
                        // the next pass drops by 1 to 0.
                        if ( levels[j] < decrements[j] )
                        {
                            decrements[j] = levels[j];
                        }

                        if ( use_log_scale[j] != 0 )
                        {
                            // A negative StepDivisions sets a floor on the log exponent. Example:
                            // StepLevels 5, StepDecrements 1, StepDivisions -2, base 2 gives steps
                            // 32, 16, 8; at exponent 2 the floor base * 4 is used and levels drops
                            // to 0, which ends this parameter's ladder.
                            if ( step_divisions[j] < 0 )
                            {
                                if ( levels[j] - decrements[j] > -step_divisions[j] )
                                {
                                    steps[j] = base_steps[j] * Math.Pow ( param_bases[j], levels[j] - decrements[j] );
                                }
                                else
                                {
                                    steps[j] = base_steps[j] * Math.Pow ( param_bases[j], -step_divisions[j] );
                                    levels[j] = decrements[j];
                                }
                            }
                            else
                            {
                                steps[j] = base_steps[j] * Math.Pow ( param_bases[j], levels[j] - decrements[j] );
                            }
                        }
                        else if ( levels[j] - decrements[j] > 1 )
                        {
                            // Linear rungs scale the base step by the number of rungs left. At one
                            // rung or fewer the base step itself is used.
                            steps[j] = base_steps[j] * ( levels[j] - decrements[j] );
                        }
                        else
                        {
                            steps[j] = base_steps[j];
                        }

                        levels[j] -= decrements[j];
                    }
                }

                // If no active parameter has rungs left, this pass is the last one. Its sweeps
                // below still run before the loop ends.
                for ( j = 0; j < count; j++ )
                {
                    if ( active[j] != 0 && levels[j] > 0 )
                    {
                        break;
                    }
                }

                if ( j == count )
                {
                    finished = true;
                }

                // Starting one unit worse than current forces at least one sweep: maximizing from
                // 5 sets 4, and 5 > 4 enters the loop. Later sweeps repeat only while current
                // strictly improves on its value from before the sweep.
                round_values[0] = -sign + current;

                while ( sign * current > sign * round_values[0] )
                {
                    round_values[0] = current;

                    // On stop, the current point replaces the best if it is better, and the best
                    // is returned. A stop can come from another thread or from a pause.
                    if ( stop != 0 )
                    {
                        if ( sign * round_values[0] > sign * round_values[1] )
                        {
                            round_values[1] = round_values[0];
                            for ( j = 0; j < count; j++ )
                            {
                                round_params[1, j] = round_params[0, j];
                            }
                        }

                        for ( j = 0; j < count; j++ )
                        {
                            result[j] = round_params[1, j];
                            values[j] = result[j];
                        }
                        return 0;
                    }

                    // Parameters are swept one at a time in index order, each starting from the
                    // point left by the ones before it.
                    for ( j = 0; j < count; j++ )
                    {
                        if ( pause != 0 )
                        {
                            stop = 1;
                            while ( pause != 0 )
                            {
                                Thread.Sleep ( 1000 );
                            }
                        }

                        if ( active[j] != 0 )
                        {
                            if ( grid[j] != 0 )
                            {
                                #region grid search

                                // Scans the whole range from lower in step increments and keeps a
                                // value only if it is strictly better than current. Lower 0, upper
                                // 1 and step 0.25 take five evaluations.
                                best_low = current;
                                best_low_param = round_params[0, j];
                                values[j] = lower[j];

                                while ( values[j] <= upper[j] )
                                {
                                    if ( stop != 0 )
                                    {
                                        break;
                                    }

                                    tested = evaluate ();

                                    if ( sign * tested > sign * best_low )
                                    {
                                        best_low = tested;
                                        best_low_param = values[j];
                                    }

                                    values[j] += steps[j];
                                }

                                // A scan that never beats current leaves the accepted coordinate
                                // unchanged; values[j] is put back after the branch.
                                if ( sign * best_low > sign * current )
                                {
                                    current = best_low;
                                    round_params[0, j] = best_low_param;
                                }

                                #endregion
                            }
                            else if ( method == SearchTypes.Newton )
                            {
                                #region Newton search

                                // The tolerance is a tenth of the current rung's step, so step 0.5
                                // gives 0.05 and coarse rungs end the Newton iteration sooner.
                                double tolerance = steps[j] / 10;
                                int max_iterations = 16;
                                double delta = 1E-06;
                                double newton_step = 0;

                                // position saves the coordinate so it can be restored if the
                                // Newton result does not beat current.
                                position = values[j];

                                // Both bounds are evaluated first so that an endpoint can win over
                                // the Newton result.
                                values[j] = lower[j];
                                best_low = evaluate ();
                                values[j] = upper[j];
                                best_high = evaluate ();

                                // The Newton iteration starts from a random point in range, drawn
                                // the same way as a random start point.
                                if ( (int)steps[j] == steps[j] )
                                {
                                    values[j] = saved_rand.Next ( 0, saved_max ) % (int)( ( upper[j] - lower[j] ) / steps[j] + 1 ) * steps[j] + lower[j];
                                }
                                else
                                {
                                    values[j] = ( upper[j] - lower[j] ) * saved_rand.Next ( 0, saved_max ) / saved_max + lower[j];
                                }

                                for ( int iteration = 1; iteration <= max_iterations; iteration++ )
                                {
                                    // Forward differences at x, x + delta and x + 2 * delta
                                    // estimate the slope and curvature, and the coordinate is
                                    // moved back to x before the update.
                                    double f0 = evaluate ();
                                    values[j] += delta;
                                    double f1 = evaluate ();
                                    values[j] += delta;
                                    double f2 = evaluate ();

                                    double slope0 = ( f1 - f0 ) / delta;
                                    double slope1 = ( f2 - f1 ) / delta;
                                    double curvature = ( slope1 - slope0 ) / delta;

                                    values[j] -= 2 * delta;

                                    // Zero curvature ends the iteration. Adding back newton_step
                                    // returns to the point before the previous update; on the
                                    // first iteration it adds 0.
                                    if ( curvature == 0 )
                                    {
                                        values[j] += newton_step;
                                        break;
                                    }

                                    newton_step = slope0 / curvature;

                                    // Checks whether x - newton_step would fall outside lower to
                                    // upper. If so, the iteration stops at the current x rather
                                    // than clamping.
                                    if ( ( newton_step < 0 ? upper[j] - ( values[j] - newton_step ) : values[j] - newton_step - lower[j] ) < 0 )
                                    {
                                        break;
                                    }

                                    values[j] -= newton_step;

                                    // A step below tolerance is undone after it is applied, so the
                                    // point kept is the one from before that small move.
                                    if ( Math.Abs ( newton_step ) < tolerance )
                                    {
                                        values[j] += newton_step;
                                        break;
                                    }
                                }

                                // The best of the Newton point, the lower bound and the upper
                                // bound is taken, and the upper bound wins only if it is strictly
                                // better than the other two.
                                double newton_value = evaluate ();

                                if ( sign * best_low > sign * newton_value )
                                {
                                    newton_value = best_low;
                                    values[j] = lower[j];
                                }

                                if ( sign * best_high > sign * newton_value )
                                {
                                    newton_value = best_high;
                                    values[j] = upper[j];
                                }

                                // Only a strict improvement on current is accepted; then every
                                // active coordinate is copied from values into row 0.
                                if ( sign * newton_value > sign * current )
                                {
                                    current = newton_value;
                                    round_params[0, j] = values[j];

                                    for ( int k = 0; k < count; k++ )
                                    {
                                        if ( active[k] != 0 )
                                        {
                                            round_params[0, k] = values[k];
                                        }
                                    }
                                }
                                else
                                {
                                    values[j] = position;
                                }

                                #endregion
                            }
                            else
                            {
                                #region coordinate search

                                // Walks from the current coordinate one step at a time, in the
                                // preferred direction first, and continues while each step
                                // strictly improves on that direction's best so far. A walk stops
                                // at the first non-improving step or at the bound.
                                origin = values[j];
                                best_low = current;
                                best_low_param = round_params[0, j];
                                best_high = current;
                                best_high_param = round_params[0, j];
                                search_up = true;
                                search_down = true;

                                if ( prefer_up[j] )
                                {
                                    position = origin + steps[j];
                                    while ( position <= upper[j] )
                                    {
                                        if ( stop != 0 )
                                        {
                                            break;
                                        }

                                        values[j] = position;
                                        position += steps[j];

                                        tested = evaluate ();

                                        if ( !( sign * tested > sign * best_high ) )
                                        {
                                            break;
                                        }

                                        best_high = tested;
                                        best_high_param = values[j];

                                        // In Adaptive mode the first improving step ends the walk,
                                        // and the opposite direction is skipped.
                                        if ( method == SearchTypes.Adaptive )
                                        {
                                            search_down = false;
                                            break;
                                        }
                                    }

                                    if ( search_down )
                                    {
                                        position = origin - steps[j];
                                        while ( position >= lower[j] )
                                        {
                                            if ( stop != 0 )
                                            {
                                                break;
                                            }

                                            values[j] = position;
                                            position -= steps[j];

                                            tested = evaluate ();

                                            if ( !( sign * tested > sign * best_low ) )
                                            {
                                                break;
                                            }

                                            best_low = tested;
                                            best_low_param = values[j];

                                            if ( method == SearchTypes.Adaptive )
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // Down is tested first and up second, both against current. If
                                    // both directions improve, the upward result is kept only when
                                    // it is strictly better than the downward one. prefer_up
                                    // remembers the winning direction, so the next sweep tries it
                                    // first.
                                    if ( search_down && sign * best_low > sign * current )
                                    {
                                        current = best_low;
                                        round_params[0, j] = best_low_param;
                                        prefer_up[j] = false;
                                    }

                                    if ( sign * best_high > sign * current )
                                    {
                                        current = best_high;
                                        round_params[0, j] = best_high_param;
                                        prefer_up[j] = true;
                                    }
                                }
                                else
                                {
                                    // Mirrors the branch above with down tried first. In the final
                                    // choice up is tested first, so down is kept over up only when
                                    // strictly better.
                                    position = origin - steps[j];
                                    while ( position >= lower[j] )
                                    {
                                        if ( stop != 0 )
                                        {
                                            break;
                                        }

                                        values[j] = position;
                                        position -= steps[j];

                                        tested = evaluate ();

                                        if ( !( sign * tested > sign * best_low ) )
                                        {
                                            break;
                                        }

                                        best_low = tested;
                                        best_low_param = values[j];

                                        if ( method == SearchTypes.Adaptive )
                                        {
                                            search_up = false;
                                            break;
                                        }
                                    }

                                    if ( search_up )
                                    {
                                        position = origin + steps[j];
                                        while ( position <= upper[j] )
                                        {
                                            if ( stop != 0 )
                                            {
                                                break;
                                            }

                                            values[j] = position;
                                            position += steps[j];

                                            tested = evaluate ();

                                            if ( !( sign * tested > sign * best_high ) )
                                            {
                                                break;
                                            }

                                            best_high = tested;
                                            best_high_param = values[j];

                                            if ( method == SearchTypes.Adaptive )
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if ( search_up && sign * best_high > sign * current )
                                    {
                                        current = best_high;
                                        round_params[0, j] = best_high_param;
                                        prefer_up[j] = true;
                                    }

                                    if ( sign * best_low > sign * current )
                                    {
                                        current = best_low;
                                        round_params[0, j] = best_low_param;
                                        prefer_up[j] = false;
                                    }
                                }

                                #endregion
                            }

                            // The walks leave the last probed value in place, often a worse one.
                            // This restores the accepted coordinate before the next parameter is
                            // swept.
                            values[j] = round_params[0, j];
                        }
                    }
                }
            }

            // current equals round_values[0] here, because sweeps end only when a sweep made no
            // strict improvement. A restart that beats the best so far replaces it.
            if ( sign * round_values[0] > sign * round_values[1] )
            {
                round_values[1] = round_values[0];

                for ( j = 0; j < count; j++ )
                {
                    round_params[1, j] = round_params[0, j];
                }
            }
        }

        // On normal completion, values and result both hold the best point over all restarts, and
        // steps holds the caller's steps again.
        for ( j = 0; j < count; j++ )
        {
            result[j] = round_params[1, j];
            values[j] = result[j];
            steps[j] = base_steps[j];
        }

        return 0;
    }
}
