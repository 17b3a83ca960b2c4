using System;
using SiMoPoly;
using Xunit;

namespace Path3D.Tests
{
    // One class, so the tests that set the shared curve key never run beside the one that reads it.
    public class SplineTests
    {
        private static readonly double[] Knots = { 0.0, 1.0, 2.5, 4.0, 6.0 };
        private static readonly double[] Points = { 0.0, 2.0, 1.0, 3.0, 3.5 };

        /// <summary>
        /// Builds a 1D spline of the given type through the knots, with the given smoothing
        /// distance at each knot.
        /// </summary>
        private static IMotionSpline Spline(SplineTypes type, double[] knots, double[] points, double[] widths)
        {
            IMotionSpline spline = Spline1DFactory.Create();
            spline.PointCount(knots.Length);
            spline.InterpolationType(type);
            // The knot arrays are read from index 1; index 0 holds the extra start knot used in
            // PolygonEndsFollowTheEndMode.
            for (int k = 1; k <= knots.Length; k++)
            {
                spline.Knots()[k] = knots[k - 1];
                spline.Values()[k] = points[k - 1];
                // Without widths every knot has smoothing distance 0.
                spline.SmoothingDistance()[k] = widths == null ? 0.0 : widths[k - 1];
            }
            return spline;
        }

        private static double[] At(ISpline1D spline, double x)
        {
            spline.Evaluate(x);
            return new[] { spline.Value(), spline.FirstDerivative(), spline.SecondDerivative(), spline.ThirdDerivative() };
        }

        // The least and greatest curvature vector length over [from, to], sampled.
        private static void CurvatureRange(IPathSpline spline, int axes, double from, double to, out double low, out double high)
        {
            low = double.MaxValue;
            // A vector length is never negative, so the greatest starts at 0.
            high = 0.0;
            // 400 steps per interval; the bounds are checked only to 2 decimals, so this sampling
            // is fine enough.
            for (double s = from; s <= to; s += (to - from) / 400)
            {
                double norm = 0.0;
                for (int axis = 0; axis < axes; axis++)
                    norm += Math.Pow(At(spline.AxisSplines()[axis], s)[2], 2);
                low = Math.Min(low, Math.Sqrt(norm));
                high = Math.Max(high, Math.Sqrt(norm));
            }
        }

        // Each derivative against the central difference of the one below it.
        private static void AssertDerivatives(Func<double, double[]> f, double x, double tolerance)
        {
            // A central difference with step 1e-5 errs by about step², far below the 1e-5
            // tolerance.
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

        [Theory]
        [InlineData(SplineTypes.Linear)]
        [InlineData(SplineTypes.Cubic)]
        [InlineData(SplineTypes.Quartic)]
        [InlineData(SplineTypes.Quintic)]
        [InlineData(SplineTypes.PointToPoint)]
        public void EachSplineTypePassesThroughItsKnotsWithDerivativesAgreeingWithDifferences(SplineTypes type)
        {
            // The polygon blends only at knot 3, so it passes through the other knots.
            IMotionSpline spline = Spline(type, Knots, Points, new[] { 0.0, 0.0, 0.5, 0.0, 0.0 });
            spline.StartDerivative(0.0);
            spline.EndDerivative(0.0);
            spline.StartSecondDerivative(0.0);
            spline.EndSecondDerivative(0.0);
            Assert.Equal(0, spline.Calculate());
            for (int k = 1; k <= Knots.Length; k++)
            {
                // At knot 3 the linear type blends over width 0.5 and cuts the corner, so the
                // curve does not pass through it.
                if (k == 3 && type == SplineTypes.Linear)
                    continue;
                spline.Evaluate(Knots[k - 1]);
                Assert.Equal(Points[k - 1], spline.Value(), 9);
                Assert.Equal(Knots[k - 1], spline.EvaluatedAt());
            }
            // Starting at 0.13 with steps of 0.31 keeps every sample more than the difference step
            // away from a knot or blend end, where a derivative can jump.
            for (double x = 0.13; x < 6.0; x += 0.31)
                AssertDerivatives(t => At(spline, t), x, 1e-5);
        }

        [Fact]
        public void BlendedPolygonKeepsTheStraightSegmentsOutsideTheSmoothingDistance()
        {
            double[] widths = { 0.0, 0.3, 0.6, 0.5, 0.0 };
            IMotionSpline spline = Spline(SplineTypes.Linear, Knots, Points, widths);
            Assert.Equal(0, spline.Calculate());
            for (int k = 1; k < Knots.Length; k++)
            {
                double slope = (Points[k] - Points[k - 1]) / (Knots[k] - Knots[k - 1]);
                // The straight part of line k runs from the previous knot plus its width to the
                // next knot minus its width.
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
            // The blends run over 0.7–1.3, 1.9–3.1 and 3.5–4.5; these samples stay off those ends,
            // where the second derivative jumps.
            for (double x = 0.705; x < 5.0; x += 0.11)
                AssertDerivatives(t => At(spline, t), x, 1e-5);
        }

        [Fact]
        public void PointToPointSegmentMeetsTheBoundaryValuesGivenToIt()
        {
            // Segment 1 spans knots 0 to 2; segment 2 holds the value at 4.
            IMotionSpline spline = Spline(SplineTypes.PointToPoint, new[] { 0.0, 2.0, 3.0 }, new[] { 1.0, 4.0, 4.0 }, null);
            IPolynomialCurve segment = spline.Segments()[1];
            segment.Grade(PolyGrades.Septic);
            segment.StartVelocity(0.5);
            segment.EndVelocity(2.0);
            segment.StartAcceleration(-1.0);
            segment.EndAcceleration(0.25);
            segment.StartJerk(3.0);
            segment.EndJerk(-2.0);
            Assert.Equal(0, spline.Calculate());
            // Just short of knot 2, so the state comes from segment 1 and not from the one that
            // starts at 2.
            double[] first = At(spline, 0.0), last = At(spline, 2.0 - 1e-12);
            AssertClose(new[] { 1.0, 0.5, -1.0, 3.0 }, first, 1e-6);
            AssertClose(new[] { 4.0, 2.0, 0.25, -2.0 }, last, 1e-6);
        }

        public static TheoryData<PolyGrades> Grades()
        {
            var data = new TheoryData<PolyGrades>();
            // Only odd values from 1 to 29, fifteen grades in all, cast straight from int.
            for (int grade = 1; grade <= 29; grade += 2)
                data.Add((PolyGrades)grade);
            return data;
        }

        [Theory]
        [MemberData(nameof(Grades))]
        public void EachGradeRunsFromZeroToOneWithTheEndConditionsItPromises(PolyGrades grade)
        {
            // A ramp from rest to velocity 2 over [0, 1]: its mean velocity covers the rise of 1.
            IPolynomialCurve ramp = PolynomialCurveFactory.Create();
            ramp.Grade(grade);
            ramp.Span(1.0);
            ramp.Rise(1.0);
            ramp.StartVelocity(0.0);
            ramp.EndVelocity(2.0);
            Func<double, double[]> at = t =>
            {
                ramp.Position(t);
                return new[] { ramp.Value(), ramp.Velocity(), ramp.Acceleration(), ramp.Jerk() };
            };
            Assert.Equal(0.0, at(0.0)[0], 9);
            Assert.Equal(1.0, at(1.0)[0], 9);
            // A linear grade cannot match end velocities, so only its positions are checked.
            if (grade != PolyGrades.Linear)
            {
                Assert.Equal(0.0, at(0.0)[1], 9);
                Assert.Equal(2.0, at(1.0)[1], 9);
            }
            // Zero end accelerations are promised only by the grades from Quintic to Undecic in
            // enum order, and zero end jerk only from Septic.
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
            IMotionSpline law = Spline1DFactory.Create();
            // Odd grades from MotionLaw1 upwards map to laws by (grade - 11) / 2; grade 15, for
            // example, gives law 2.
            law.MotionLaw((MotionLaws)(((int)grade - 11) / 2));
            double[] state = new double[4];
            // Clone, because EvaluateMotion writes into the one shared state array and
            // AssertDerivatives holds three results at once; without the copy all three would
            // alias the last call.
            Func<double, double[]> of = t => { law.EvaluateMotion(t, ref state); return (double[])state.Clone(); };
            AssertClose(new[] { 0.0, 0.0 }, new[] { of(0.0)[0], of(0.0)[1] }, 1e-12);
            AssertClose(new[] { 1.0, 0.0 }, new[] { of(1.0)[0], of(1.0)[1] }, 1e-12);
            Assert.Equal(0.5, of(0.5)[0], 12);
            for (double t = 0.03; t < 1.0; t += 0.07)
                AssertDerivatives(of, t, 1e-5);
            for (int other = 1; other <= 9; other++)
            {
                IMotionSpline next = Spline1DFactory.Create();
                next.MotionLaw((MotionLaws)other);
                double[] nextState = new double[4];
                next.EvaluateMotion(0.2, ref nextState);
                // Every law other than this one must differ from it by more than 1e-4 at t = 0.2.
                Assert.True(other == ((int)grade - 11) / 2 || Math.Abs(nextState[0] - of(0.2)[0]) > 1e-4);
            }
        }

        [Theory]
        [InlineData(SplineTypes.Linear, 0.8)]
        [InlineData(SplineTypes.Cubic, 0.0)]
        [InlineData(SplineTypes.Quartic, 0.0)]
        [InlineData(SplineTypes.Quintic, 0.0)]
        public void ThreeAxisPathComputesWithCalculateAndEvaluateExtrema(SplineTypes type, double width)
        {
            IPathSpline spline = PathSplineFactory.Create();
            spline.AxisCount(3);
            spline.PointCount(4);
            spline.InterpolationType(type);
            double[,] points = { { 0, 0, 0 }, { 3, 4, 0 }, { 3, 4, 6 }, { 8, 4, 6 } };
            for (int j = 1; j <= 4; j++)
            {
                for (int axis = 0; axis < 3; axis++)
                    spline.AxisSplines()[axis].Values()[j] = points[j - 1, axis];
                // The end points stay unblended; only the inner points take the width.
                spline.SmoothingDistance()[j] = j == 1 || j == 4 ? 0.0 : width;
            }
            for (int axis = 0; axis < 3; axis++)
            {
                spline.StartTangent()[axis] = axis == 0 ? 1.0 : 0.0;
                spline.EndTangent()[axis] = axis == 0 ? 1.0 : 0.0;
            }
            Assert.Equal(0, spline.Calculate());
            // Chord-length knots.
            Assert.Equal(new[] { 0.0, 5.0, 11.0, 16.0 }, new[] { spline.AxisSplines()[0].Knots()[1], spline.AxisSplines()[1].Knots()[2], spline.AxisSplines()[2].Knots()[3], spline.AxisSplines()[0].Knots()[4] });

            using (new ShellTests.BehindTheKeyCheck())
            {
                Assert.True(spline.EvaluateExtrema());
            }
            // The bounds are the least and greatest curvature vector length, sampled here.
            double greatest = 0.0;
            for (int j = 1; j < 4; j++)
            {
                double low, high;
                double from = spline.AxisSplines()[0].Knots()[j], to = spline.AxisSplines()[0].Knots()[j + 1];
                if (type == SplineTypes.Linear)
                {
                    // Only the blend at each inner knot counts, under that knot's index.
                    if (j == 1)
                        continue;
                    // The lines are straight, so only the blend at knot j, spanning knot ± width,
                    // has curvature; with width 0.8 these are 4.2–5.8 and 10.2–11.8.
                    from -= width;
                    to = from + 2 * width;
                }
                CurvatureRange(spline, 3, from, to, out low, out high);
                // The per-segment extrema sit under the index of their segment or blend knot, and
                // index 0 holds the extreme over all of them.
                Assert.Equal(high, spline.MaxCurvatures()[j], 2);
                Assert.Equal(low, spline.MinCurvatures()[j], 2);
                greatest = Math.Max(greatest, high);
            }
            Assert.Equal(greatest, spline.MaxCurvatures()[0], 2);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void CubicPathBoundsAreTheCurvatureFoundOnEachSegment(int axes)
        {
            // The curvature grows along the last segment, so its least value is at its start.
            IPathSpline spline = PathSplineFactory.Create();
            spline.AxisCount(axes);
            spline.PointCount(4);
            spline.InterpolationType(SplineTypes.Cubic);
            double[,] points = { { 0, 0, 0 }, { 2, 4, 1 }, { 3, 3, 1 }, { 5, 2, 1 } };
            for (int j = 1; j <= 4; j++)
                for (int axis = 0; axis < axes; axis++)
                    spline.AxisSplines()[axis].Values()[j] = points[j - 1, axis];
            for (int axis = 0; axis < axes; axis++)
            {
                spline.StartTangent()[axis] = axis == 0 ? 1.0 : 0.0;
                spline.EndTangent()[axis] = axis == 0 ? 1.0 : 0.0;
            }
            Assert.Equal(0, spline.Calculate());
            using (new ShellTests.BehindTheKeyCheck())
            {
                Assert.True(spline.EvaluateExtrema());
            }
            double least = double.MaxValue;
            for (int j = 1; j < 4; j++)
            {
                double low, high;
                double from = spline.AxisSplines()[0].Knots()[j], to = spline.AxisSplines()[0].Knots()[j + 1];
                CurvatureRange(spline, axes, from, to, out low, out high);
                Assert.Equal(low, spline.MinCurvatures()[j], 2);
                Assert.Equal(high, spline.MaxCurvatures()[j], 2);
                least = Math.Min(least, low);
            }
            // Index 0 holds the least curvature over all segments.
            Assert.Equal(least, spline.MinCurvatures()[0], 2);
        }

        [Fact]
        public void PolygonPathStartsAlongItsStartTangentOverTheFirstSmoothingDistance()
        {
            IPathSpline spline = PathSplineFactory.Create();
            spline.PointCount(3);
            spline.InterpolationType(SplineTypes.Linear);
            double[,] points = { { 0, 0 }, { 3, 4 }, { 6, 0 } };
            for (int j = 1; j <= 3; j++)
            {
                spline.AxisSplines()[0].Values()[j] = points[j - 1, 0];
                spline.AxisSplines()[1].Values()[j] = points[j - 1, 1];
                spline.SmoothingDistance()[j] = 1.0;
            }
            spline.StartTangent()[0] = 1.0;
            spline.StartTangent()[1] = 0.0;
            Assert.Equal(0, spline.Calculate());
            // The start blend leaves the first point along (1, 0), not along the first line.
            Assert.Equal(0.0, At(spline.AxisSplines()[1], 0.0)[1], 9);
            // The first line runs from (0, 0) to (3, 4) over a chord of 5, so past the start blend
            // y rises 4/5 = 0.8 per unit of knot.
            Assert.Equal(0.8, At(spline.AxisSplines()[1], 1.5)[1], 9);
        }

        [Fact]
        public void PolygonEndsFollowTheEndMode()
        {
            double[] knots = { 0.0, 2.0, 4.0, 6.0 }, points = { 0.0, 2.0, 2.0, 0.0 };
            // Own ends without wrapping: the start blend leaves knot 1 at the start slope, an
            // unset end slope keeps the last line straight.
            IMotionSpline spline = Spline(SplineTypes.Linear, knots, points, new[] { 1.0, 0.5, 0.5, 0.8 });
            spline.UseOwnEnds(true);
            spline.StartDerivative(0.0);
            // 1e30 leaves the end slope unset.
            spline.EndDerivative(1e30);
            Assert.Equal(0, spline.Calculate());
            AssertClose(new[] { 0.0, 0.0 }, At(spline, 0.0), 1e-9);
            // The start blend of width 1 has ended by x = 1, where the first line has value 1 and
            // slope 2/2 = 1.
            AssertClose(new[] { 1.0, 1.0, 0.0 }, At(spline, 1.0), 1e-9);
            // The last line falls from (4, 2) at slope -1, so 5.5 gives 0.5, and it stays straight
            // inside the 0.8 end width.
            AssertClose(new[] { 0.5, -1.0, 0.0 }, At(spline, 5.5), 1e-9);

            // Equal first and last distances wrap round: last line into the first.
            spline.SmoothingDistance()[4] = 1.0;
            Assert.Equal(0, spline.Calculate());
            // With the ends wrapped, -1 lies on the last line, which falls from (4, 2) at slope -1
            // and is at value 1 one unit before knot 4's end at 6.
            AssertClose(new[] { 1.0, -1.0 }, At(spline, -1.0), 1e-9);
            // The wrap blend joins slope -1 to slope +1, so it is level at knot 1.
            AssertClose(new[] { 0.0 }, new[] { At(spline, 0.0)[1] }, 1e-9);
            // Past the end the curve carries on into the first line: value 1, slope 1, as at x =
            // 1.
            AssertClose(new[] { 1.0, 1.0 }, At(spline, 7.0), 1e-9);

            // Extra knots: the start blend runs from knot 0 with the values set on Blends()[1].
            spline.UseOwnEnds(false);
            spline.Knots()[0] = -1.0;
            spline.Values()[0] = 0.5;
            spline.Blends()[1].StartVelocity(0.25);
            spline.Blends()[1].StartAcceleration(0.0);
            spline.Blends()[1].StartJerk(0.0);
            Assert.Equal(0, spline.Calculate());
            AssertClose(new[] { 0.5, 0.25, 0.0 }, At(spline, -1.0), 1e-9);
            AssertClose(new[] { 1.0, 1.0 }, At(spline, 1.0), 1e-9);
            // A new point count forgets the extra knots again.
            spline.PointCount(4);
            Assert.Equal(0, spline.Calculate());
            AssertClose(new[] { 0.0, 0.0 }, At(spline, 0.0), 1e-9);
        }

        [Theory]
        [InlineData(SplineTypes.Cubic)]
        [InlineData(SplineTypes.Quartic)]
        [InlineData(SplineTypes.Quintic)]
        public void InterpolatingSplineTakesItsEndConditionsInTurnAndNaturalOnesWhenUnset(SplineTypes type)
        {
            IMotionSpline spline = Spline(type, Knots, Points, null);
            spline.StartDerivative(0.5);
            spline.EndDerivative(-0.5);
            spline.StartSecondDerivative(0.2);
            spline.EndSecondDerivative(-0.3);
            Assert.Equal(0, spline.Calculate());
            double[] first = At(spline, 0.0), last = At(spline, 6.0);
            Assert.Equal(new[] { 0.5, -0.5 }, new[] { Math.Round(first[1], 9), Math.Round(last[1], 9) });
            // Cubic: slopes only; quartic: also the start's second derivative; quintic: both.
            Assert.Equal(type != SplineTypes.Cubic, Math.Abs(first[2] - 0.2) < 1e-9);
            Assert.Equal(type == SplineTypes.Quintic, Math.Abs(last[2] + 0.3) < 1e-9);

            // A value of 1e30 marks a condition as unset.
            spline.StartDerivative(1e30);
            spline.EndDerivative(1e30);
            spline.StartSecondDerivative(1e30);
            spline.EndSecondDerivative(1e30);
            Assert.Equal(0, spline.Calculate());
            // Unset ends are natural: a cubic has zero second derivative there, and quartic and
            // quintic have zero third derivative.
            int natural = type == SplineTypes.Cubic ? 2 : 3;
            Assert.Equal(0.0, At(spline, 0.0)[natural], 9);
            Assert.Equal(0.0, At(spline, 6.0)[natural], 9);
        }

        [Fact]
        public void CalculateReportsWhatItCannotBuild()
        {
            IMotionSpline spline = Spline(SplineTypes.Cubic, new[] { 1.0 }, new[] { 1.0 }, null);
            Assert.Equal(-1, spline.Calculate());
            Assert.False(spline.EvaluateExtrema());
            // The repeated knot at 1.0 makes a zero-length interval; only the first three points
            // are read, because the knots set the count.
            spline = Spline(SplineTypes.Quintic, new[] { 0.0, 1.0, 1.0 }, Points, null);
            Assert.Equal(-2, spline.Calculate());
            spline = Spline(SplineTypes.PointToPoint, new[] { 0.0, 1.0 }, Points, null);
            // Grade 0 is not a valid grade for a point-to-point segment.
            spline.Segments()[1].Grade((PolyGrades)0);
            Assert.Equal(-4, spline.Calculate());
            // Two conditions on the same value make the fit singular; the coefficients stay.
            double[] x = { 0, 0, 0 }, target = { 0, 1, 2 }, coef = { 7, 7 };
            int[] order = { 0, 0, 0 };
            Assert.True(spline.FitPolynomial(1, ref x, ref order, ref target, ref coef) < 0);
            Assert.Equal(new[] { 7.0, 7.0 }, coef);
        }

        [Theory]
        [InlineData(PolyGrades.Nonic)]
        [InlineData(PolyGrades.Undecic)]
        public void PeakConstrainedGradeFitsItsEndConditions(PolyGrades grade)
        {
            // With the flag set the grade is fitted through Integrate(n, ...) with zero jerk and
            // fourth derivative at the acceleration peak; the end conditions still hold.
            IPolynomialCurve curve = PolynomialCurveFactory.Create();
            curve.Grade(grade);
            curve.ConstrainPeak(true);
            curve.Span(2.0);
            curve.Rise(3.0);
            curve.StartVelocity(0.5);
            curve.EndVelocity(1.0);
            curve.StartAcceleration(0.0);
            curve.EndAcceleration(0.5);
            curve.StartJerk(0.0);
            curve.EndJerk(0.0);
            curve.Position(0.0);
            AssertClose(new[] { 0.0, 0.5, 0.0, 0.0 }, new[] { curve.Value(), curve.Velocity(), curve.Acceleration(), curve.Jerk() }, 1e-9);
            curve.Position(2.0);
            // End values are checked to 1e-7, looser than at the start.
            AssertClose(new[] { 3.0, 1.0, 0.5, 0.0 }, new[] { curve.Value(), curve.Velocity(), curve.Acceleration(), curve.Jerk() }, 1e-7);
            // A non-zero top coefficient shows the whole grade was used.
            Assert.NotEqual(0.0, curve.Coefficients()[grade == PolyGrades.Nonic ? 9 : 11]);
        }

        [Fact]
        public void PeakConstrainedSepticIsEvaluatedWhereItIsAsked()
        {
            // Building the septic reads its end jerks back; the position asked for still counts.
            IPolynomialCurve curve = PolynomialCurveFactory.Create();
            curve.Grade(PolyGrades.Septic);
            curve.ConstrainPeak(true);
            curve.Span(2.0);
            curve.Rise(3.0);
            curve.StartVelocity(0.5);
            curve.EndVelocity(1.0);
            curve.EndAcceleration(0.5);
            Func<double, double[]> at = t =>
            {
                curve.Position(t);
                return new[] { curve.Value(), curve.Velocity(), curve.Acceleration(), curve.Jerk() };
            };
            // The start acceleration is never set here, and 0 is expected.
            AssertClose(new[] { 0.0, 0.5, 0.0 }, at(0.0), 1e-9);
            for (double t = 0.1; t < 2.0; t += 0.3)
                AssertDerivatives(at, t, 1e-5);
        }

        [Theory]
        [InlineData(MovementTypes.LinearGrade)]
        [InlineData(MovementTypes.QuinticGrade)]
        [InlineData(MovementTypes.Cycloid)]
        [InlineData(MovementTypes.UndecicGrade)]
        [InlineData(MovementTypes.TrapezoidalAcceleration)]
        [InlineData(MovementTypes.BoundedAcceleration)]
        public void NormalisedMoveRunsFromZeroToOneOverItsRamps(MovementTypes type)
        {
            IMotionSpline move = Spline1DFactory.Create();
            move.MoveType(type);
            move.StartRamp(0.2);
            move.StopRamp(0.3);
            double[] state = new double[4];
            Func<double, double[]> at = t => { move.EvaluateMotion(t, ref state); return (double[])state.Clone(); };
            Assert.Equal(0.0, at(0.0)[0], 12);
            Assert.Equal(1.0, at(1.0)[0], 12);
            // The velocity area must equal the rise of 1: v(1 - 0.2 - 0.3) + v·0.2/2 + v·0.3/2 =
            // v(1 - 0.25), so v = 1/0.75 ≈ 1.333.
            Assert.Equal(1.0 / (1.0 - 0.25), at(0.5)[1], 12);
            Assert.Equal(at(0.5)[1], move.ConstantVelocity(), 12);
            if (type != MovementTypes.LinearGrade)
                AssertClose(new[] { 0.0, 0.0 }, new[] { at(0.0)[1], at(1.0)[1] }, 1e-9);
            for (double t = 0.04; t < 1.0; t += 0.1)
                AssertDerivatives(at, t, 1e-5);

            // The bounded move takes its ramps from the limits: e^2 / (F + e^2) each.
            move.VelocityLimit(1.5);
            move.AccelerationLimit(10.0);
            // 1.5² = 2.25 and 10 + 2.25 = 12.25, so each ramp is about 0.184 and the constant
            // velocity is about 1.225; the other types keep the 0.2 and 0.3 set above.
            double ramp = 2.25 / 12.25;
            Assert.Equal(type == MovementTypes.BoundedAcceleration ? 1.0 / (1.0 - ramp) : 1.0 / (1.0 - 0.25), move.ConstantVelocity(), 12);
        }

        [Theory]
        [InlineData(SplineTypes.Cubic, PolyGrades.Quintic)]
        [InlineData(SplineTypes.Linear, PolyGrades.Quintic)]
        [InlineData(SplineTypes.Linear, PolyGrades.MotionLaw2)]
        [InlineData(SplineTypes.PointToPoint, PolyGrades.Septic)]
        public void ExtremaBoundTheSecondDerivativeOfEachSegment(SplineTypes type, PolyGrades grade)
        {
            double[] widths = { 0.0, 0.4, 0.6, 0.5, 0.0 };
            IMotionSpline spline = Spline(type, Knots, Points, widths);
            for (int k = 0; k < Knots.Length; k++)
            {
                // Blends are indexed from 1 and segments from 0; each type reads whichever one it
                // uses.
                spline.Blends()[k + 1].Grade(grade);
                spline.Segments()[k].Grade(grade);
            }
            Assert.Equal(0, spline.Calculate());
            Assert.True(spline.EvaluateExtrema());
            // Five knots give four segments.
            Assert.Equal(Knots.Length - 1, spline.SegmentCount());
            double least = double.MaxValue, greatest = double.MinValue;
            for (int k = 1; k <= spline.SegmentCount(); k++)
            {
                // A polygon's blend counts for the segments on both its sides.
                double from = Knots[k - 1], to = Knots[k];
                // A polygon's blends reach past the knots into both neighbouring segments.
                if (type == SplineTypes.Linear)
                {
                    from -= widths[k - 1];
                    to += widths[k];
                }
                double low = double.MaxValue, high = double.MinValue;
                // The last sample stops short of the next segment's start.
                for (double x = from; x <= to - 1e-9; x += (to - from) / 500)
                {
                    low = Math.Min(low, At(spline, x)[2]);
                    high = Math.Max(high, At(spline, x)[2]);
                }
                Assert.Equal(low, spline.MinSecondDerivatives()[k], 1);
                Assert.Equal(high, spline.MaxSecondDerivatives()[k], 1);
                least = Math.Min(least, low);
                greatest = Math.Max(greatest, high);
            }
            // The overall bounds are compared to 0.05, looser than the one decimal place used per
            // segment.
            AssertClose(new[] { least, greatest }, new[] { spline.MinSecondDerivatives()[0], spline.MaxSecondDerivatives()[0] }, 0.05);
        }

        [Fact]
        public void UnsetCurveKeyAnswersEmpty()
        {
            ISpline1D spline = Spline1DFactory.Create();
            Assert.Equal(string.Empty, spline.v());
            Assert.Equal(string.Empty, spline.LicenseKey());
        }
    }
}
