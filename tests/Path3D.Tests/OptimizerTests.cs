using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SiMoPO;
using SiMoPO.GA;
using SiMoPO.HC;
using Xunit;

namespace Path3D.Tests
{
    /// <summary>
    /// The optimizers as Path3DForm drives them: the short member names on IParameterOptimization,
    /// a target function that reads Values and returns a cost, and the result read back from BestValues.
    /// </summary>
    public class OptimizerTests
    {
        // The capacity the program gives both optimizers (GlobalMembersPath3DForm.MAXDIMENSION).
        const int Capacity = 1000;

        // A bowl whose minimum, 0, lies at (3, -2, 1); a fourth parameter, if any, is not used.
        static readonly double[] Minimum = { 3, -2, 1 };

        static double Bowl(IParameterOptimization p)
        {
            double sum = 0;
            for (int i = 0; i < Minimum.Length; i++)
            {
                sum += (p.Values[i] - Minimum[i]) * (p.Values[i] - Minimum[i]);
            }
            return sum;
        }

        // The program's order: minimise, parameter count, clear the stop flag, target function, then
        // per parameter the start value, the bounds and the step.
        static void SetUp(IParameterOptimization o, TargetFunctionCall target, int count, double step)
        {
            o.Maximize = 0;
            o.ActiveCount = count;
            o.StopRequest = 0;
            o.Objective = target;
            for (int i = 0; i < count; i++)
            {
                o.Values[i] = 0;
                o.LowerBounds[i] = -10;
                o.UpperBounds[i] = 10;
                o.Steps[i] = step;
            }
        }

        static IGeneticAlgorithm GeneticAlgorithm(int generations)
        {
            IGeneticAlgorithm ga = ParallelRunner.CreateWorker(Capacity);
            ga.PopulationSize = 40;
            ga.MaxIterations = generations;
            ga.SetRandomShare(0d);
            ga.CrossoverRate = 0.9;
            ga.MutationRate = 0.9;
            return ga;
        }

        static IHillClimbing HillClimbing()
        {
            IHillClimbing hc = OptimizerRunner.CreateOptimizer(Capacity);
            hc.Mode = SearchTypes.Full;
            return hc;
        }

        static void AssertAtMinimum(IParameterOptimization o, double tolerance)
        {
            for (int i = 0; i < Minimum.Length; i++)
            {
                Assert.InRange(o.BestValues[i], Minimum[i] - tolerance, Minimum[i] + tolerance);
            }
        }

        static void AssertFindsTheMinimum(IParameterOptimization o, double tolerance)
        {
            SetUp(o, Bowl, 3, 0.001);
            Assert.Equal(0, o.Run());
            AssertAtMinimum(o, tolerance);
        }

        [Fact]
        public void HillClimbingFindsTheMinimumInsideTheBounds()
        {
            IHillClimbing hc = HillClimbing();
            for (int i = 0; i < 3; i++)
            {
                hc.StepDivisions[i] = 8;
            }

            AssertFindsTheMinimum(hc, 1e-9);
        }

        [Fact]
        public void HillClimbingStopsWhenTheTargetFunctionAsksIt()
        {
            IHillClimbing hc = HillClimbing();
            int calls = 0;
            SetUp(hc, p => { if (++calls == 5) p.StopRequest = 1; return Bowl(p); }, 3, 0.001);
            for (int i = 0; i < 3; i++)
            {
                hc.StepLevels[i] = 6;
            }

            Assert.Equal(0, hc.Run());
            // The probe that asked stops the walk; only the final evaluation of the result follows.
            Assert.Equal(6, calls);
            Assert.Equal(1, hc.StopRequest);
        }

        [Fact]
        public void PinnedParametersStayWhereTheyAre()
        {
            IHillClimbing hc = HillClimbing();
            IGeneticAlgorithm ga = GeneticAlgorithm(100);
            hc.StepLevels[0] = hc.StepLevels[1] = hc.StepLevels[2] = 3;
            foreach (IParameterOptimization o in new IParameterOptimization[] { hc, ga })
            {
                SetUp(o, Bowl, 3, 0.001);
                o.LowerBounds[1] = o.UpperBounds[1] = 5;

                Assert.Equal(0, o.Run());
                Assert.Equal(5, o.BestValues[1]);
                Assert.Equal(5, o.Values[1]);
            }
        }

        [Fact]
        public void NamesStayEmptyAndKeysAreRefused()
        {
            foreach (IParameterOptimization o in new IParameterOptimization[] { GeneticAlgorithm(1), HillClimbing() })
            {
                Assert.Equal(string.Empty, o.k());
                o.Name = "0123-4567-89AB-CDEF";
                Assert.Equal(string.Empty, o.k());
            }
        }

        [Fact]
        public void GeneticAlgorithmFindsTheMinimumInsideTheBounds()
        {
            // optimizeSpline's settings.
            IGeneticAlgorithm ga = GeneticAlgorithm(1000);
            ga.Parameters.AuxiliaryInterval = 1;
            ga.Parameters.MigrationThreshold = 0.001;

            AssertFindsTheMinimum(ga, 0.2);
        }

        [Fact]
        public void GeneticAlgorithmStopsWhenTheTargetFunctionAsksIt()
        {
            IGeneticAlgorithm ga = GeneticAlgorithm(1000);
            int calls = 0;
            SetUp(ga, p => { if (++calls == 200) p.StopRequest = 1; return Bowl(p); }, 3, 0.001);

            Assert.Equal(0, ga.Run());
            // The generation under way is finished (40 candidates and its best), then the result
            // is evaluated once; a whole run takes some 41000 calls.
            Assert.InRange(calls, 200, 242);
            Assert.Equal(1, ga.StopRequest);
        }

        [Fact]
        public void RestartLetsAStalledGeneticAlgorithmGoOnFromItsBest()
        {
            // Without mutation and from a random start the population closes in early, often a unit
            // or more away from the minimum. Restart (with Migration, as _public.cs sets it) redraws
            // it whenever the best stalls, keeping the best, which goes on to the minimum.
            IGeneticAlgorithm ga = GeneticAlgorithm(1000);
            ga.SetRandomShare(1.0);
            ga.MutationRate = 0.0;
            ga.Parameters.Migration = 1;
            ga.Parameters.MigrationThreshold = 0.001;
            ga.Parameters.Restart = 1;

            AssertFindsTheMinimum(ga, 0.01);
        }

        [Fact]
        public void AdaptiveRunReseedsFromTheBestUntilItStalls()
        {
            IGeneticAlgorithm ga = GeneticAlgorithm(1);
            double[] x = new double[3], lower = { -10, -10, -10 }, upper = { 10, 10, 10 }, step = { 0.001, 0.001, 0.001 };
            double[] positions = new double[3];
            byte[] enabled = { 1, 1, 1 };
            byte sense = 0, primary = 0, stop = 0, pause = 0;
            int count = 3;
            // The minimum is 1, not 0: the stall test divides by the previous best.
            ValueFactory cost = () => 1 + (x[0] - 3) * (x[0] - 3) + (x[1] + 2) * (x[1] + 2) + (x[2] - 1) * (x[2] - 1);

            Assert.Equal(0, ga.RunAdaptive(ref sense, ref count, x, lower, upper, step, enabled, new byte[3], positions, new byte[3], ref primary, ref stop, ref pause, cost, 20, 50, 0.9, 0.5, ga.Parameters));
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(x[i], Minimum[i] - 0.05, Minimum[i] + 0.05);
            }
        }

        [Fact]
        public void RunsAnswerTheirErrorCodesAndRunAgainAfterwards()
        {
            foreach (IParameterOptimization o in new IParameterOptimization[] { GeneticAlgorithm(10), HillClimbing() })
            {
                SetUp(o, null, 3, 0.001);
                Assert.Equal(-2, o.Run());

                int inner = 0;
                o.Objective = p => { if (inner == 0) inner = p.Run(); return Bowl(p); };
                Assert.Equal(0, o.Run());
                Assert.Equal(-4, inner);

                o.Objective = p => 1 / (int)(p.Values[0] - p.Values[0]);
                Assert.Equal(-101, o.Run());
                o.Objective = p => { throw new InvalidOperationException(); };
                Assert.Equal(-100, o.Run());

                o.Objective = Bowl;
                Assert.Equal(0, o.Run());
            }
        }

        [Fact]
        public void RunnersRunEveryOptimizerTheyHold()
        {
            IParameterOptimization[] all = ParallelRunner.CreateWorkers(2, Capacity).Cast<IParameterOptimization>()
                .Concat(OptimizerRunner.CreateOptimizers(2, Capacity))
                .Concat(WorkerPool.CreateWorkers(1, Capacity)).ToArray();
            foreach (IParameterOptimization o in all)
            {
                SetUp(o, Bowl, 3, 0.001);
            }

            ParallelRunner.RunAll(all.Take(2).Cast<IGeneticAlgorithm>().ToArray(), null);
            OptimizerRunner.RunAll(all.Skip(2).Take(2).Cast<IHillClimbing>().ToArray(), null);
            WorkerPool.RunAll(all.Skip(4).Cast<IGeneticAlgorithm>().ToArray(), null);
            foreach (IParameterOptimization o in all)
            {
                AssertAtMinimum(o, 0.05);
            }
        }

        [Fact]
        public void BestOfRunnerReturnsTheBestOfItsRuns()
        {
            // Six 6s leave 4 free in each bin of 10; the other two sets fill their bins exactly.
            double[][] items =
            {
                new double[] { 6, 6, 6, 6, 6, 6 },
                new double[] { 6, 5, 3, 2, 4, 5, 7, 8, 1, 9, 4.5, 5.5 },
                new double[] { 2, 9, 3.5, 7, 6.5, 8, 1, 3 },
            };
            IBinPacker[] solvers = { BestOfRunner.CreateSolver(20), SolverPool.CreateSolver(20), BestOfRunner.CreateSolver(20) };
            for (int s = 0; s < solvers.Length; s++)
            {
                solvers[s].ActiveCount = items[s].Length;
                solvers[s].BinCapacity = 10;
                items[s].CopyTo(solvers[s].Values, 0);
            }

            Assert.Same(solvers[1], BestOfRunner.RunBest(solvers, null));
            Assert.True(solvers[0].Score > 0);
            Assert.Equal(0, solvers[1].Score);
            Assert.Equal(0, solvers[2].Score);
            var packed = (BinPacker)solvers[2];
            for (int bin = 0; bin < packed.ResultCount; bin++)
            {
                Assert.Equal(10, Enumerable.Range(0, items[2].Length).Where(i => packed.Assignments[i] == bin).Sum(i => items[2][i]));
            }
        }

        // Six 6s in bins of 10 for SolverPool's solver: a finish request ends the run, a pause lets it go
        // on, and Evaluate fills arrays as long as the items it is given.
        [Fact]
        public void BinSolverEndsOnFinishGoesOnAfterAPauseAndFillsArraysOfItsItems()
        {
            double[] sixes = { 6, 6, 6, 6, 6, 6 };
            var finished = (SwarmSolver)SolverPool.CreateSolver(20);
            var paused = (SwarmSolver)SolverPool.CreateSolver(20);
            foreach (SwarmSolver s in new[] { finished, paused })
            {
                s.ActiveCount = sixes.Length;
                s.BinCapacity = 10;
                sixes.CopyTo(s.Values, 0);
            }

            finished.FinishRequest = 1;
            Task<double> run = Task.Run(() => finished.Optimize());
            bool ended = run.Wait(TimeSpan.FromSeconds(60));
            finished.StopRequest = 1;
            Assert.True(ended);

            paused.PauseRequest = 1;
            run = Task.Run(() => paused.Optimize());
            Thread.Sleep(1500);
            paused.PauseRequest = 0;
            run.Wait();
            Assert.Equal(0, paused.StopRequest);
            Assert.Equal(sixes.Length, paused.GroupCount);
            Assert.All(paused.Groups.Take(sixes.Length), g => Assert.InRange(g, 0, sixes.Length - 1));

            int count = sixes.Length, groupCount = 0;
            double limit = 10;
            int[] memberships = new int[count];
            byte finish = 0, abort = 0, hold = 0;
            finished.Evaluate(ref count, ref limit, sixes, ref groupCount, memberships, new double[count], ref finish, ref abort, ref hold);
            Assert.Equal(sixes.Length, groupCount);
            Assert.DoesNotContain(-1, memberships);
        }

        // The bin solver's items, with bins of 10.
        static BinPacker BinSolver(params double[] items)
        {
            var solver = new BinPacker(20);
            solver.ActiveCount = items.Length;
            solver.BinCapacity = 10;
            items.CopyTo(solver.Values, 0);
            return solver;
        }

        static void AssertEveryItemInABin(BinPacker solver, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Assert.InRange(solver.Assignments[i], 0, solver.ResultCount - 1);
            }
        }

        [Fact]
        public void GroupedRunEndsWhenAskedToFinish()
        {
            BinPacker solver = BinSolver(2, 9, 3.5, 7, 6.5, 8, 1, 3);
            solver.FinishRequest = 1;

            Task<double> run = Task.Run(() => solver.Solve());
            bool ended = run.Wait(TimeSpan.FromSeconds(30));
            // Ends a run that goes on, so that the test does not hang.
            solver.StopRequest = 1;
            run.Wait();
            Assert.True(ended);
            AssertEveryItemInABin(solver, 8);
        }

        [Fact]
        public void StoppedGroupedRunStillPlacesEveryItem()
        {
            // No bin of six 6s is full enough for an early pass; a stopped run takes them all,
            // from both chunks of three.
            BinPacker solver = BinSolver(6, 6, 6, 6, 6, 6);
            solver.GroupSize = 3;
            solver.StopRequest = 1;

            Assert.True(solver.Solve() > 0);
            Assert.Equal(6, solver.ResultCount);
            AssertEveryItemInABin(solver, 6);
        }

        [Fact]
        public void PausedGroupedRunGoesOnAfterThePause()
        {
            BinPacker solver = BinSolver(2, 9, 3.5, 7, 6.5, 8, 1, 3);
            solver.PauseRequest = 1;

            Task<double> run = Task.Run(() => solver.Solve());
            Thread.Sleep(200);
            solver.PauseRequest = 0;
            Assert.Equal(0, run.Result);
            Assert.Equal(0, solver.StopRequest);
            AssertEveryItemInABin(solver, 8);
        }

        [Fact]
        public void AZeroStepLeavesTheBoundsAndIsNoGrid()
        {
            // Step 0 is the default of every parameter. Without mutation the population stays at
            // the start, so the result is the start value; the target function sees the
            // population's values, not the lower bound.
            IGeneticAlgorithm ga = GeneticAlgorithm(10);
            ga.MutationRate = 0.0;
            double lowest = double.MaxValue;
            SetUp(ga, p => { lowest = Math.Min(lowest, p.Values[0]); return Bowl(p); }, 3, 0);

            Assert.Equal(0, ga.Run());
            Assert.True(lowest > -10);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(-10, ga.LowerBounds[i]);
                Assert.Equal(0, ga.BestValues[i], 9);
            }
        }

        // RunAdaptive on the bowl's bounds from the origin; the cost reads the values the run sets.
        static int RunAdaptive(byte sense, Func<double[], double> cost, int populationSize, int generations, double[] x, ref byte stop)
        {
            IGeneticAlgorithm ga = GeneticAlgorithm(1);
            double[] lower = { -10, -10, -10 }, upper = { 10, 10, 10 }, step = { 0.001, 0.001, 0.001 };
            byte[] enabled = { 1, 1, 1 };
            byte primary = 0, pause = 0;
            int count = 3;
            return ga.RunAdaptive(ref sense, ref count, x, lower, upper, step, enabled, new byte[3], new double[3], new byte[3], ref primary, ref stop, ref pause, () => cost(x), populationSize, generations, 0.9, 0.5, ga.Parameters);
        }

        static double Bowl(double[] x)
        {
            return (x[0] - 3) * (x[0] - 3) + (x[1] + 2) * (x[1] + 2) + (x[2] - 1) * (x[2] - 1);
        }

        [Fact]
        public void AdaptiveRunGoesOnWhileAMaximumImproves()
        {
            // Maximised, the rank value rises as the run improves; each pass here is two generations.
            double[] x = new double[3];
            byte stop = 0;

            Assert.Equal(0, RunAdaptive(1, v => 1 / (1 + Bowl(v)), 20, 2, x, ref stop));
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(x[i], Minimum[i] - 0.05, Minimum[i] + 0.05);
            }
        }

        [Fact]
        public void AdaptiveRunEndsWhenABestOfZeroStalls()
        {
            double[] x = new double[3];
            byte stop = 0;
            int calls = 0;

            // A run that does not end by itself is stopped here after some 200 passes.
            Assert.Equal(0, RunAdaptive(0, v => { if (++calls == 20000) stop = 1; return 0; }, 10, 10, x, ref stop));
            Assert.Equal(0, stop);
        }

        [Fact]
        public void AnItemLargerThanTheBinsGetsABinOfItsOwn()
        {
            // Run, unlike Solve, takes such an item; the others still pack into two full bins.
            double[] items = { 12, 6, 7, 4, 3 };
            var solver = new BinPacker(20);
            int count = items.Length, bins = 0;
            double capacity = 10;
            int[] assignment = new int[20];
            double[] residues = new double[20];
            byte finish = 0, stop = 0, pause = 0;

            solver.Run(ref count, ref capacity, items, ref bins, assignment, residues, ref finish, ref stop, ref pause);
            Assert.Equal(3, bins);
            Assert.Equal(1, assignment.Take(5).Count(b => b == assignment[0]));
        }

        [Fact]
        public void ACopiedGenomeKeepsItsBlocks()
        {
            // Genes 4, 5, 3 and 6 in blocks of 10: {4, 5} and {3, 6}.
            var p = new OptimizationProblem
            {
                VariableCount = 4,
                BlockCapacity = 10,
                Mutation = MutationKind.Permutation,
                VariableKinds = new[] { VariableKind.Real, VariableKind.Real, VariableKind.Real, VariableKind.Real },
                VariableRanges = new double[,] { { 4, 4 }, { 5, 5 }, { 3, 3 }, { 6, 6 } },
            };
            var genome = new Genome(ref p);
            double density = genome.PartitionIntoBlocks(ref p);

            var copy = new Genome(ref p, genome);
            Assert.Equal(2, copy.GetBlockCount());
            Assert.Equal(density, copy.PartitionIntoBlocks(ref p));
        }

        [Fact]
        public void AdaptiveRunTakesAnOddPopulation()
        {
            double[] x = new double[3];
            byte stop = 0;

            Assert.Equal(0, RunAdaptive(0, v => 1 + Bowl(v), 21, 20, x, ref stop));
        }

        // A problem set up as the genetic algorithm sets up its own: three genes in [0, 1] that
        // stand for -10 to 10, minimising the cost of the decoded values.
        static OptimizationProblem Problem(int size, Func<double[], double> cost)
        {
            double[] values = new double[3];
            return new OptimizationProblem
            {
                ObjectiveFunction = () => cost(values),
                ObjectiveMode = ObjectiveKind.Single,
                VariableCount = 3,
                VariableKinds = new[] { VariableKind.Real, VariableKind.Real, VariableKind.Real },
                VariableRanges = new double[,] { { 0, 1 }, { 0, 1 }, { 0, 1 } },
                EnabledFlags = new byte[] { 1, 1, 1 },
                VariableValues = values,
                LowerBounds = new double[] { -10, -10, -10 },
                UpperBounds = new double[] { 10, 10, 10 },
                Steps = new double[] { 0.001, 0.001, 0.001 },
                PopulationSize = size,
                SeededCount = size,
                DeclaredObjectiveCount = 1,
                ObjectiveCount = 1,
                OptimizationSenses = new OptimizationSense[1],
                ReplacementRate = 0.9,
                SelectionParameters = new[] { 2 },
                CrossoverRate = 0.9,
                Crossover = CrossoverKind.SimulatedBinary,
                CrossoverParameters = new[] { 0.5, 10 },
                MutationRate = 0.1,
                Mutation = MutationKind.Real,
                MutationParameters = new[] { 0.05, 0.05, 0.05 },
            };
        }

        [Fact]
        public void StochasticSurvivorsAreTheBetterHalf()
        {
            OptimizationProblem p = Problem(10, Bowl);
            p.Evaluation = EvaluationKind.Stochastic;
            p.Mutation = MutationKind.Stochastic;
            var population = new Population(ref p, new[] { 0.5, 0.5, 0.5 });
            // The new population's candidates are its solutions, so the solutions are copied.
            for (int i = 0; i < 10; i++)
            {
                population.Solutions[i] = new Solution(ref p, population.Solutions[i]);
                population.Solutions[i].SetRankValue(ref p, -100);
                population.Candidates[i].SetRankValue(ref p, 0);
            }

            population.SelectSurvivors();
            // Every candidate wins all its games; a solution wins only those against solutions.
            Assert.True(population.Solutions.Count(s => s != null && s.GetRankValue() == 0) >= 8);
        }

        [Fact]
        public void FitnessSharingDividesEveryCandidate()
        {
            // Four equal candidates share one niche, so each keeps a quarter of its fitness.
            OptimizationProblem p = Problem(4, Bowl);
            p.SharingParameters = new[] { 1.0, 1.0 };
            var population = new Population(ref p, new[] { 0.5, 0.5, 0.5 });
            foreach (Solution candidate in population.Candidates)
            {
                candidate.SetRankValue(ref p, 8);
            }

            population.ApplyFitnessSharing();
            Assert.All(population.Candidates, c => Assert.Equal(2, c.GetRankValue()));
        }

        [Fact]
        public void SigmaScalingOfEqualRanksOfZeroGivesOne()
        {
            // The cost is 0 at the start, so every candidate ranks 0.
            OptimizationProblem p = Problem(4, Bowl);
            p.FitnessScaling = FitnessScaling.SigmaScaling;
            p.ScalingParameters = new[] { 2.0 };
            var population = new Population(ref p, new[] { 0.65, 0.4, 0.55 });

            population.AssignFitness();
            Assert.All(population.Candidates, c => Assert.Equal(1, c.GetRankValue()));
        }

        [Fact]
        public void SimplexLocalSearchHandsBackTheMinimum()
        {
            // Every candidate is searched and keeps the result whole. The cost is 1 at the
            // minimum, so the stop test on the relative spread can be met.
            OptimizationProblem p = Problem(2, v => 1 + Bowl(v));
            p.LocalSearch = LocalSearchKind.Simplex;
            p.LocalSearchRate = 1;
            p.LocalSearchKeepRate = 1;
            p.MaxIterations = 5000;
            p.Precision = 1e-12;
            var population = new Population(ref p, new[] { 0.5, 0.5, 0.5 });

            population.ApplyLocalSearch();
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(20 * population.Candidates[0].GetGene(i) - 10, Minimum[i] - 0.001, Minimum[i] + 0.001);
            }
        }

        [Fact]
        public void ShuffleMovesTheLastEntryToo()
        {
            var random = new RandomSampler(1);
            int moved = 0;
            for (int n = 0; n < 100; n++)
            {
                int[] rows = { 0, 1, 2 };
                random.Shuffle(rows, 3);
                if (rows[2] != 2)
                {
                    moved++;
                }
            }

            // Two times in three.
            Assert.InRange(moved, 40, 90);
        }

        [Fact]
        public void HillClimbingRestartsProbeWithTheCallersSteps()
        {
            // A negative division on the log scale ends each ladder at 2^2 times the step, 0.004.
            // Each restart starts with an evaluation that asks for its start to be accepted.
            IHillClimbing hc = HillClimbing();
            hc.RestartCount = 3;
            var finest = new List<double>();
            double last = 0;
            SetUp(hc, p =>
            {
                if (p.RejectStart == 1)
                {
                    finest.Add(1);
                    p.RejectStart = 0;
                }
                else if (p.Values[0] != last)
                {
                    finest[finest.Count - 1] = Math.Min(finest[finest.Count - 1], Math.Abs(p.Values[0] - last));
                }
                last = p.Values[0];
                return Bowl(p);
            }, 3, 0.001);
            for (int i = 0; i < 3; i++)
            {
                hc.StepDivisions[i] = -2;
                hc.StepLevels[i] = 6;
                ((PatternSearch)hc).RandomStartFlags[i] = 1;
            }

            Assert.Equal(0, hc.Run());
            Assert.Equal(4, finest.Count);
            Assert.All(finest, step => Assert.True(step < 0.005));
            Assert.Equal(0.001, hc.Steps[0]);
        }
    }
}
