using System;
using System.Reflection;
using SiMoPoly;
using Xunit;

namespace Path3D.Tests
{
    // One class, so the tests that set the shared curve key never run beside the one that reads it.
    public class SplineTests
    {
        private static readonly double[] Knots = { 0.0, 1.0, 2.5, 4.0, 6.0 };
        private static readonly double[] Points = { 0.0, 2.0, 1.0, 3.0, 3.5 };

        private static IIntegrator Spline(SplineTypes type, double[] knots, double[] points, double[] widths)
        {
            IIntegrator spline = IndividualFactory.CreateIndividual();
            spline.A(knots.Length);
            spline.A(type);
            for (int k = 1; k <= knots.Length; k++)
            {
                spline.B()[k] = knots[k - 1];
                spline.b()[k] = points[k - 1];
                spline.N()[k] = widths == null ? 0.0 : widths[k - 1];
            }
            return spline;
        }

        private static double[] At(ISpline1D spline, double x)
        {
            spline.D(x);
            return new[] { spline.H(), spline.h(), spline.I(), spline.i() };
        }

        // Each derivative against the central difference of the one below it.
        private static void AssertDerivatives(Func<double, double[]> f, double x, double tolerance)
        {
            const double step = 1e-5;
            double[] below = f(x - step), above = f(x + step), here = f(x);
            for (int order = 1; order <= 3; order++)
                Assert.True(Math.Abs((above[order - 1] - below[order - 1]) / (2 * step) - here[order]) <= tolerance * (1 + Math.Abs(here[order])),
                    "order " + order + " at " + x + ": " + here[order] + " vs " + (above[order - 1] - below[order - 1]) / (2 * step));
        }

        private static void AssertClose(double[] expected, double[] actual, double tolerance)
        {
            for (int i = 0; i < expected.Length; i++)
                Assert.True(Math.Abs(expected[i] - actual[i]) <= tolerance, "[" + i + "] " + expected[i] + " vs " + actual[i]);
        }

        private static void SetCurveKey(string key)
        {
            typeof(PolynomialCurve).GetField("caption", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, key);
        }

        [Theory]
        [InlineData(SplineTypes.LIN)]
        [InlineData(SplineTypes.PSPL)]
        [InlineData(SplineTypes.BLND)]
        [InlineData(SplineTypes.SPL)]
        [InlineData(SplineTypes.POINT_TO_POINT)]
        public void EachSplineTypePassesThroughItsKnotsWithDerivativesAgreeingWithDifferences(SplineTypes type)
        {
            // The polygon blends only at knot 3, so it passes through the other knots.
            IIntegrator spline = Spline(type, Knots, Points, new[] { 0.0, 0.0, 0.5, 0.0, 0.0 });
            spline.A(0.0);
            spline.a(0.0);
            spline.B(0.0);
            spline.b(0.0);
            Assert.Equal(0, spline.Calculate());
            for (int k = 1; k <= Knots.Length; k++)
            {
                if (k == 3 && type == SplineTypes.LIN)
                    continue;
                spline.D(Knots[k - 1]);
                Assert.Equal(Points[k - 1], spline.H(), 9);
                Assert.Equal(Knots[k - 1], spline.g());
            }
            for (double x = 0.13; x < 6.0; x += 0.31)
                AssertDerivatives(t => At(spline, t), x, 1e-5);
        }

        [Fact]
        public void BlendedPolygonKeepsTheStraightSegmentsOutsideTheSmoothingDistance()
        {
            double[] widths = { 0.0, 0.3, 0.6, 0.5, 0.0 };
            IIntegrator spline = Spline(SplineTypes.LIN, Knots, Points, widths);
            Assert.Equal(0, spline.Calculate());
            for (int k = 1; k < Knots.Length; k++)
            {
                double slope = (Points[k] - Points[k - 1]) / (Knots[k] - Knots[k - 1]);
                for (double x = Knots[k - 1] + widths[k - 1]; x <= Knots[k] - widths[k]; x += 0.05)
                {
                    double[] state = At(spline, x);
                    Assert.Equal(Points[k - 1] + slope * (x - Knots[k - 1]), state[0], 9);
                    Assert.Equal(slope, state[1], 9);
                    Assert.Equal(0.0, state[2], 9);
                }
            }
            // Inside a blend the corner is cut: at knot 3 the curve leaves the polygon.
            Assert.NotEqual(Points[2], At(spline, Knots[2])[0], 3);
            for (double x = 0.705; x < 5.0; x += 0.11)
                AssertDerivatives(t => At(spline, t), x, 1e-5);
        }

        [Fact]
        public void PointToPointSegmentMeetsTheBoundaryValuesGivenToIt()
        {
            IIntegrator spline = Spline(SplineTypes.POINT_TO_POINT, new[] { 0.0, 2.0, 3.0 }, new[] { 1.0, 4.0, 4.0 }, null);
            IDataSource segment = spline.F()[1];
            segment.A(PolyGrades.PQ7);
            segment.B(0.5);
            segment.b(2.0);
            segment.C(-1.0);
            segment.c(0.25);
            segment.D(3.0);
            segment.d(-2.0);
            Assert.Equal(0, spline.Calculate());
            double[] first = At(spline, 0.0), last = At(spline, 2.0 - 1e-12);
            AssertClose(new[] { 1.0, 0.5, -1.0, 3.0 }, first, 1e-6);
            AssertClose(new[] { 4.0, 2.0, 0.25, -2.0 }, last, 1e-6);
        }

        public static TheoryData<PolyGrades> Grades()
        {
            var data = new TheoryData<PolyGrades>();
            for (int grade = 1; grade <= 29; grade += 2)
                data.Add((PolyGrades)grade);
            return data;
        }

        [Theory]
        [MemberData(nameof(Grades))]
        public void EachGradeRunsFromZeroToOneWithTheEndConditionsItPromises(PolyGrades grade)
        {
            // A ramp from rest to velocity 2 over [0, 1]: its mean velocity covers the rise of 1.
            IDataSource ramp = SolverFactory.Create();
            ramp.A(grade);
            ramp.LoadScalar(1.0);
            ramp.ScaleFactor(1.0);
            ramp.StartVelocity(0.0);
            ramp.EndVelocity(2.0);
            Func<double, double[]> at = t =>
            {
                ramp.Ratio(t);
                return new[] { ramp.ElapsedTime(), ramp.TotalValue(), ramp.PeakValue(), ramp.MeanValue() };
            };
            Assert.Equal(0.0, at(0.0)[0], 9);
            Assert.Equal(1.0, at(1.0)[0], 9);
            if (grade != PolyGrades.Linear)
            {
                Assert.Equal(0.0, at(0.0)[1], 9);
                Assert.Equal(2.0, at(1.0)[1], 9);
            }
            if (grade >= PolyGrades.Quintic && grade <= PolyGrades.Undecic)
            {
                Assert.Equal(0.0, at(0.0)[2], 9);
                Assert.Equal(0.0, at(1.0)[2], 9);
            }
            if (grade >= PolyGrades.Septic && grade <= PolyGrades.Undecic)
                Assert.Equal(0.0, at(1.0)[3], 9);
            for (double t = 0.03; t < 1.0; t += 0.07)
                AssertDerivatives(at, t, 1e-5);

            if (grade < PolyGrades.MotionLaw1)
                return;
            // The law itself: 0 to 1 at rest, 1/2 in the middle, and none equal to another.
            IIntegrator law = IndividualFactory.CreateIndividual();
            law.Step((SolverMethod)(((int)grade - 11) / 2));
            double[] state = new double[4];
            Func<double, double[]> of = t => { law.Integrate(t, ref state); return (double[])state.Clone(); };
            AssertClose(new[] { 0.0, 0.0 }, new[] { of(0.0)[0], of(0.0)[1] }, 1e-12);
            AssertClose(new[] { 1.0, 0.0 }, new[] { of(1.0)[0], of(1.0)[1] }, 1e-12);
            Assert.Equal(0.5, of(0.5)[0], 12);
            for (double t = 0.03; t < 1.0; t += 0.07)
                AssertDerivatives(of, t, 1e-5);
            for (int other = 1; other <= 9; other++)
            {
                IIntegrator next = IndividualFactory.CreateIndividual();
                next.Step((SolverMethod)other);
                double[] nextState = new double[4];
                next.Integrate(0.2, ref nextState);
                Assert.True(other == ((int)grade - 11) / 2 || Math.Abs(nextState[0] - of(0.2)[0]) > 1e-4);
            }
        }

        [Theory]
        [InlineData(SplineTypes.CSP_C2, 0.8)]
        [InlineData(SplineTypes.PSPL, 0.0)]
        [InlineData(SplineTypes.BLND, 0.0)]
        [InlineData(SplineTypes.SPL, 0.0)]
        public void ThreeAxisPathComputesWithCalculateAndEvaluateExtrema(SplineTypes type, double width)
        {
            IIndexedStore spline = AltIndividualFactory.CreateAltIndividual();
            spline.Reset(3);
            spline.a(4);
            spline.A(type);
            double[,] points = { { 0, 0, 0 }, { 3, 4, 0 }, { 3, 4, 6 }, { 8, 4, 6 } };
            for (int j = 1; j <= 4; j++)
            {
                for (int axis = 0; axis < 3; axis++)
                    spline.c()[axis].b()[j] = points[j - 1, axis];
                spline.E()[j] = j == 1 || j == 4 ? 0.0 : width;
            }
            for (int axis = 0; axis < 3; axis++)
            {
                spline.b()[axis] = axis == 0 ? 1.0 : 0.0;
                spline.C()[axis] = axis == 0 ? 1.0 : 0.0;
            }
            Assert.Equal(0, spline.Calculate());
            // Chord-length knots.
            Assert.Equal(new[] { 0.0, 5.0, 11.0, 16.0 }, new[] { spline.c()[0].B()[1], spline.c()[1].B()[2], spline.c()[2].B()[3], spline.c()[0].B()[4] });

            SetCurveKey("test");
            try
            {
                Assert.True(spline.EvaluateExtrema());
            }
            finally
            {
                SetCurveKey(string.Empty);
            }
            // The bounds are the least and greatest curvature vector length, sampled here.
            double greatest = 0.0;
            for (int j = 1; j < 4; j++)
            {
                double low = double.MaxValue, high = 0.0;
                double from = spline.c()[0].B()[j], to = spline.c()[0].B()[j + 1];
                if (type == SplineTypes.CSP_C2)
                {
                    // Only the blend at each inner knot counts, under that knot's index.
                    if (j == 1)
                        continue;
                    from -= width;
                    to = from + 2 * width;
                }
                for (double s = from; s <= to; s += (to - from) / 400)
                {
                    double norm = 0.0;
                    for (int axis = 0; axis < 3; axis++)
                        norm += Math.Pow(At(spline.c()[axis], s)[2], 2);
                    low = Math.Min(low, Math.Sqrt(norm));
                    high = Math.Max(high, Math.Sqrt(norm));
                }
                Assert.Equal(high, spline.d()[j], 2);
                Assert.Equal(low, spline.D()[j], 2);
                greatest = Math.Max(greatest, high);
            }
            Assert.Equal(greatest, spline.d()[0], 2);
        }

        [Fact]
        public void UnsetCurveKeyAnswersEmpty()
        {
            ISpline1D spline = IndividualFactory.CreateIndividual();
            Assert.Equal(string.Empty, spline.v());
            Assert.Equal(string.Empty, spline.LicenseKey());
        }
    }
}
