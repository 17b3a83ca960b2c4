/*
 * Builds a one-dimensional motion curve over the interval from 0 to span that reaches rise. The
 * curve is either a polynomial of degree 1, 3, 5, 7, 9 or 11 matching the boundary velocity,
 * acceleration and jerk, or a normalized motion law from Spline1DFactory scaled onto the interval.
 * Setters only store inputs: BuildCoefficients turns them into the coefficient array (index i
 * multiplies position to the power i) or configures the motion law, and EvaluateAtPosition, run by
 * the Position setter, rebuilds when AutoUpdate is on and then fills the current value and its
 * three derivatives. ComputeValueRange and ComputeDerivativeRanges find extremes on the interval
 * by differentiating, finding the roots of the derivative as eigenvalues of a balanced companion
 * matrix, and evaluating at the ends and at the roots inside. Fields x2 to x11 are shared scratch:
 * they hold powers of span for polynomial grades, while in motion-law mode x9, x10 and x11 carry
 * values that EvaluateAtPosition reads later.
 */
using System;
using SiMoPoly;

internal sealed class PolynomialCurve : IPolynomialCurve {
	/// <summary>
	/// Only ever assigned true, by a successful BuildCoefficients or ComputeStateAtPoint. With
	/// AutoUpdate off, evaluation and the range methods return false until one of these has
	/// succeeded once.
	/// </summary>
	private bool coefficientsValid;

	/// <summary>
	/// Selects the branch in every switch. BuildCoefficients switches it temporarily while applying
	/// the peak constraint, and ComputeStateAtPoint replaces it with a grade inferred from the
	/// nonzero coefficients.
	/// </summary>
	private PolyGrades order;

	/// <summary>
	/// Index i holds the coefficient of position raised to the power i, and code indexes it up to
	/// 11, so it needs at least 12 entries. No builder writes index 0: Septic and lower grades add
	/// it as an offset when evaluating, and ComputeValueRange adds it to both bounds.
	/// </summary>
	private double[] coefficients;

	/// <summary>
	/// Divisor in every closed-form build and in the motion-law argument. The setter ignores zero,
	/// and the constructor starts it at 100.
	/// </summary>
	private double span;

	private double rise;

	/// <summary>
	/// v0 to j1 are the boundary inputs at 0 and at span. Linear, Cubic and Quintic builds
	/// overwrite the ones their grade cannot prescribe with the values the built curve actually
	/// has, and ComputeStateAtPoint overwrites all six.
	/// </summary>
	private double v0;

	private double v1;

	private double a0;

	private double a1;

	private double j0;

	private double j1;

	/// <summary>
	/// Evaluation point set through Position. Nothing limits it to the interval, so polynomial
	/// grades extrapolate past 0 or span.
	/// </summary>
	private double position;

	/// <summary>
	/// The four current values come from the last EvaluateAtPosition and keep their old contents
	/// when it returns false early.
	/// </summary>
	private double currentValue;

	private double currentVelocity;

	private double currentAcceleration;

	private double currentJerk;

	/// <summary>
	/// Filled only by ComputeValueRange, not by building or evaluating.
	/// </summary>
	private double minValue;

	private double maxValue;

	private double minVelocity;

	private double maxVelocity;

	/// <summary>
	/// Where the smallest acceleration was found. Written only on ComputeDerivativeRanges' deepest
	/// branch, where the third derivative is at least linear; otherwise it keeps its previous
	/// value. The peak-constrained builds read it.
	/// </summary>
	private double minAccelerationAt;

	private double minAcceleration;

	private double maxAccelerationAt;

	private double maxAcceleration;

	/// <summary>
	/// When set, the Undecic, Nonic and Septic builds add conditions at the point where a
	/// lower-grade curve has its largest acceleration magnitude. Other grades ignore it.
	/// </summary>
	private bool constrainPeak;

	private double minJerk;

	private double maxJerk;

	/// <summary>
	/// When true, EvaluateAtPosition and the range and integration methods rebuild from the current
	/// inputs before working, so any direct edits to the coefficient array are overwritten.
	/// </summary>
	private bool autoUpdate;

	/// <summary>
	/// x2 to x8 hold span raised to the matching power after a polynomial build. Each grade
	/// recomputes only the powers it uses, so higher ones can be stale.
	/// </summary>
	private double x2;

	private double x3;

	private double x4;

	private double x5;

	private double x6;

	private double x7;

	private double x8;

	/// <summary>
	/// After a motion-law build, this holds the law's velocity at argument 0.5. After a Nonic or
	/// Undecic build, it holds span to the ninth power.
	/// </summary>
	private double x9;

	/// <summary>
	/// In motion-law mode, this is the velocity difference divided by the mean slope that x11
	/// stands for (x11 / 2 / span).
	/// </summary>
	private double x10;

	/// <summary>
	/// In motion-law mode, this is the factor EvaluateAtPosition multiplies the normalized law by,
	/// so it must survive between the build and every evaluation.
	/// </summary>
	private double x11;

	/// <summary>
	/// Created anew on every motion-law build and read by EvaluateAtPosition. It stays null until
	/// the first such build.
	/// </summary>
	private IMotionSpline motionLaw;

	/// <summary>
	/// These are static, so every instance shares one caption, one label and their flags; LoadName
	/// on one curve changes Caption on all of them.
	/// </summary>
	private static bool captionActive = false;

	private static bool labelActive = false;

	private static string caption = string.Empty;

	private static string label = string.Empty;

	/// <summary>
	/// Passed by reference to StringResolver.dy from both LoadName and ScaleLabel, so the two
	/// setters share and update the same state.
	/// </summary>
	private static string resolverState = string.Empty;

	private static string spareState = string.Empty;

	/// <summary>
	/// Defaults to a cubic that rises 100 over a span of 100, with zero boundary velocities,
	/// AutoUpdate on and no peak constraint.
	/// </summary>
	public PolynomialCurve() {
		order = PolyGrades.Cubic;
		span = 100.0;
		rise = 100.0;
		// The setter stores a clone, so the loop writes through the getter into the stored array,
		// not into the one created here.
		Coefficients(new double[12]);
		for (int i = 0; i < 12; i++) {
			Coefficients()[i] = 0.0;
		}
		minValue = 0.0;
		maxValue = 0.0;
		minVelocity = 0.0;
		maxVelocity = 0.0;
		minAcceleration = 0.0;
		maxAcceleration = 0.0;
		minJerk = 0.0;
		maxJerk = 0.0;
		constrainPeak = false;
		autoUpdate = true;
	}

	public PolyGrades Grade() {
		return order;
	}

	public void Grade(PolyGrades a) {
		order = a;
	}

	/// <summary>
	/// Returns the live array, not a copy. Writes through it change the curve directly, and a
	/// rebuild with AutoUpdate on overwrites them.
	/// </summary>
	public double[] Coefficients() {
		return coefficients;
	}

	/// <summary>
	/// Stores a clone, so later changes to the caller's array do not reach the curve. A null
	/// argument throws at Clone, and an array shorter than 12 makes later indexing throw.
	/// </summary>
	public void Coefficients(double[] a) {
		coefficients = (double[])a.Clone();
	}

	public double Span() {
		return span;
	}

	public void Span(double a) {
		// Zero is ignored so that every division by span keeps a nonzero divisor. Negative spans
		// are accepted, and the range methods test roots against the interval from span to 0 in
		// that case.
		if (a != 0.0) {
			span = a;
		}
	}

	public double Rise() {
		return rise;
	}

	public void Rise(double a) {
		rise = a;
	}

	public double StartVelocity() {
		return v0;
	}

	public void StartVelocity(double a) {
		v0 = a;
	}

	public double EndVelocity() {
		return v1;
	}

	public void EndVelocity(double a) {
		v1 = a;
	}

	public double StartAcceleration() {
		return a0;
	}

	public void StartAcceleration(double a) {
		a0 = a;
	}

	public double EndAcceleration() {
		return a1;
	}

	public void EndAcceleration(double a) {
		a1 = a;
	}

	public double StartJerk() {
		return j0;
	}

	public void StartJerk(double a) {
		j0 = a;
	}

	public double EndJerk() {
		return j1;
	}

	public void EndJerk(double a) {
		j1 = a;
	}

	public double Position() {
		return position;
	}

	public void Position(double a) {
		// Setting the position evaluates the curve there at once; with AutoUpdate on, this also
		// rebuilds the coefficients from the current inputs first.
		position = a;
		EvaluateAtPosition();
	}

	public double Value() {
		return currentValue;
	}

	public double Velocity() {
		return currentVelocity;
	}

	public double Acceleration() {
		return currentAcceleration;
	}

	public double Jerk() {
		return currentJerk;
	}

	public double MinimumValue() {
		return minValue;
	}

	public double MaximumValue() {
		return maxValue;
	}

	public double MinVelocity() {
		return minVelocity;
	}

	public double MaxVelocity() {
		return maxVelocity;
	}

	public double MinAcceleration() {
		return minAcceleration;
	}

	public double MaxAcceleration() {
		return maxAcceleration;
	}

	public bool ConstrainPeak() {
		return constrainPeak;
	}

	public void ConstrainPeak(bool a) {
		constrainPeak = a;
	}

	public double MinJerk() {
		return minJerk;
	}

	public double MaxJerk() {
		return maxJerk;
	}

	public bool AutoUpdate() {
		return autoUpdate;
	}

	public void AutoUpdate(bool a) {
		autoUpdate = a;
	}

	public string Caption() {
		EnsureCaption();
		return caption;
	}

	public void LoadName(string a) {
		// An empty string clears the shared caption and its flag without calling the resolver.
		if (a == string.Empty) {
			caption = string.Empty;
			captionActive = false;
			return;
		}
		// Any other text goes to StringResolver.dy with the argument 4 and the shared
		// resolverState. An empty result leaves the previous caption and flag unchanged.
		string text = StringResolver.dy(4, a, ref resolverState);
		if (text != string.Empty) {
			caption = text;
			captionActive = true;
		}
	}

	public string ScaleLabel() {
		EnsureLabel();
		return label;
	}

	public void ScaleLabel(string a) {
		// Mirrors LoadName for the shared label, using the argument 9.
		if (a == string.Empty) {
			label = string.Empty;
			labelActive = false;
			return;
		}
		string text = StringResolver.dy(9, a, ref resolverState);
		if (text != string.Empty) {
			label = text;
			labelActive = true;
		}
	}

	/// <summary>
	/// Sets the flag and returns true on every path; EnsureLabel does the same for the label. As a
	/// result, the guards at the start of the range and integration methods only set flags and
	/// never return false through them.
	/// </summary>
	private bool EnsureCaption() {
		if (!captionActive) {
			captionActive = true;
			return true;
		}
		return true;
	}

	private bool EnsureLabel() {
		if (!labelActive) {
			labelActive = true;
			return true;
		}
		return true;
	}

	/// <summary>
	/// Turns the boundary inputs into coefficients for the current grade, or sets up a motion law,
	/// then sets coefficientsValid. Exceptions, including the default case for an unlisted grade,
	/// are written to the console and reported as false. Floating-point division by zero yields
	/// infinity or NaN rather than an exception, so it is not reported this way.
	/// </summary>
	public bool BuildCoefficients() {
		try {
			switch (order) {
			case PolyGrades.MotionLaw1:
			case PolyGrades.MotionLaw2:
			case PolyGrades.MotionLaw3:
			case PolyGrades.MotionLaw4:
			case PolyGrades.MotionLaw5:
			case PolyGrades.MotionLaw6:
			case PolyGrades.MotionLaw7:
			case PolyGrades.MotionLaw8:
			case PolyGrades.MotionLaw9:
				// Every motion-law build creates a fresh law, starts both ramps at 0.5, evaluates
				// it at argument 0.5 and keeps the velocity component state[1] in x9 for the ramp
				// formula below.
				motionLaw = Spline1DFactory.Create();
				if (order == PolyGrades.MotionLaw1) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw1);
				} else if (order == PolyGrades.MotionLaw2) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw2);
				} else if (order == PolyGrades.MotionLaw3) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw3);
				} else if (order == PolyGrades.MotionLaw4) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw4);
				} else if (order == PolyGrades.MotionLaw5) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw5);
				} else if (order == PolyGrades.MotionLaw6) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw6);
				} else if (order == PolyGrades.MotionLaw7) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw7);
				} else if (order == PolyGrades.MotionLaw8) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw8);
				} else if (order == PolyGrades.MotionLaw9) {
					motionLaw.MotionLaw(MotionLaws.MotionLaw9);
				}
				motionLaw.ConstantVelocity();
				double[] state = new double[4];
				motionLaw.StartRamp(0.5);
				motionLaw.StopRamp(0.5);
				motionLaw.EvaluateMotion(0.5, ref state);
				x9 = state[1];
				// The linear part uses the smaller boundary velocity, and x11 is twice the rise
				// left over after it. For example, span 100, rise 150, v0 1 and v1 2 give x11 =
				// (150 - 100) * 2 = 100.
				x11 = (v1 >= v0) ? ((rise - v0 * span) * 2.0) : ((rise - v1 * span) * 2.0);
				if (x11 != 0.0) {
					// With those numbers, x10 = |2 - 1| / (100 / 2 / 100) = 1 / 0.5 = 2. When x11
					// is zero, x10 keeps whatever it held before.
					x10 = Math.Abs(v1 - v0) / (Math.Abs(x11) / 2.0 / span);
					if (x10 != 0.0) {
						// The ramp changes only when both x11 and x10 are nonzero; with equal
						// boundary velocities, x10 is 0 and the ramp stays at 0.5.
						motionLaw.StartRamp((x9 / x10 - x9) / (0.0 - x9 * 2.0 + 2.0));
					}
				}
				// Clamps the start ramp into the range 0.001 to 0.5 and copies it to the stop
				// ramp, so both ramps are equal.
				motionLaw.StartRamp(Math.Max(0.001, motionLaw.StartRamp()));
				motionLaw.StartRamp(Math.Min(0.5, motionLaw.StartRamp()));
				motionLaw.StopRamp(motionLaw.StartRamp());
				break;
			case PolyGrades.Undecic:
				// Powers of span up to the eleventh; the closed-form expressions below divide by
				// them, which is why a nonzero span matters.
				x2 = span * span;
				x3 = x2 * span;
				x4 = x3 * span;
				x5 = x4 * span;
				x6 = x5 * span;
				x7 = x6 * span;
				x8 = x7 * span;
				x9 = x8 * span;
				x10 = x9 * span;
				x11 = x10 * span;
				// First builds the Nonic curve without the constraint. AutoUpdate is off so
				// ComputeDerivativeRanges measures those coefficients instead of rebuilding, and
				// clearing constrainPeak keeps the nested build from recursing. Grade, flag and
				// AutoUpdate are restored before the fit.
				if (constrainPeak) {
					order = PolyGrades.Nonic;
					constrainPeak = false;
					bool savedAutoUpdate = autoUpdate;
					autoUpdate = false;
					BuildCoefficients();
					ComputeDerivativeRanges();
					autoUpdate = savedAutoUpdate;
					order = PolyGrades.Undecic;
					constrainPeak = true;
					// Picks the acceleration extreme with the larger magnitude; on a tie, the
					// position of the maximum is used.
					double peakAt = maxAccelerationAt;
					if (Math.Abs(minAcceleration) > Math.Abs(maxAcceleration)) {
						peakAt = minAccelerationAt;
					}
					// The condition arrays are used from index 1, and index 0 stays unused.
					// Entries 1 to 10 pin value (0 at the start, rise at span), velocity,
					// acceleration, jerk and a zero fourth derivative at both ends. Entries 11 and
					// 12 set jerk and fourth derivative to zero at peakAt.
					int count = 11;
					double[] points = new double[count + 2];
					int[] derivativeOrders = new int[count + 2];
					double[] targets = new double[count + 2];
					derivativeOrders[1] = 0;
					derivativeOrders[2] = 0;
					derivativeOrders[3] = 1;
					derivativeOrders[4] = 1;
					derivativeOrders[5] = 2;
					derivativeOrders[6] = 2;
					derivativeOrders[7] = 3;
					derivativeOrders[8] = 3;
					derivativeOrders[9] = 4;
					derivativeOrders[10] = 4;
					derivativeOrders[11] = 3;
					derivativeOrders[12] = 4;
					points[1] = 0.0;
					points[2] = span;
					points[3] = 0.0;
					points[4] = span;
					points[5] = 0.0;
					points[6] = span;
					points[7] = 0.0;
					points[8] = span;
					points[9] = 0.0;
					points[10] = span;
					points[11] = peakAt;
					points[12] = peakAt;
					targets[1] = 0.0;
					targets[2] = rise;
					targets[3] = v0;
					targets[4] = v1;
					targets[5] = a0;
					targets[6] = a1;
					targets[7] = j0;
					targets[8] = j1;
					targets[9] = 0.0;
					targets[10] = 0.0;
					targets[11] = 0.0;
					targets[12] = 0.0;
					// FitPolynomial receives this instance's coefficient array by reference and
					// writes the fitted curve into it.
					Spline1DFactory.Create().FitPolynomial(count, ref points, ref derivativeOrders, ref targets, ref coefficients);
				} else {
					// The start conditions fix coefficients 1 to 5 directly: v0, half of a0, a
					// sixth of j0, and zero for the fourth and fifth powers. The other six come
					// from the end values.
					coefficients[1] = v0;
					coefficients[2] = a0 / 2.0;
					coefficients[3] = j0 / 6.0;
					coefficients[4] = 0.0;
					coefficients[5] = 0.0;
					// With span 1, rise 1 and every boundary derivative zero, this gives 462,
					// followed by -1980, 3465, -3080, 1386 and -252 for coefficients 7 to 11.
					coefficients[6] = -7.0 * (27.0 * x2 * a0 - 198.0 * rise + 108.0 * v0 * span + 4.0 * x3 * j0 + 2.0 * x3 * j1 - 18.0 * x2 * a1 + 90.0 * span * v1) / (3.0 * x6);
					coefficients[7] = (252.0 * x2 * a0 - 1980.0 * rise + 1050.0 * v0 * span + 35.0 * x3 * j0 + 22.0 * x3 * j1 - 192.0 * x2 * a1 + 930.0 * span * v1) / x7;
					coefficients[8] = (0.0 - (112.0 * x3 * j0 + 3600.0 * v0 * span - 6930.0 * rise + 840.0 * x2 * a0 + 83.0 * x3 * j1 - 705.0 * x2 * a1 + 3330.0 * span * v1)) / (2.0 * x8);
					coefficients[9] = 5.0 * (56.0 * x3 * j0 + 1890.0 * v0 * span - 3696.0 * rise + 432.0 * x2 * a0 + 47.0 * x3 * j1 - 390.0 * x2 * a1 + 1806.0 * span * v1) / (6.0 * x9);
					coefficients[10] = (0.0 - (40.0 * x3 * j0 + 1400.0 * v0 * span - 2772.0 * rise + 315.0 * x2 * a0 + 37.0 * x3 * j1 - 301.0 * x2 * a1 + 1372.0 * span * v1)) / (2.0 * x10);
					coefficients[11] = 7.0 * (x3 * j0 + 36.0 * v0 * span - 72.0 * rise + 8.0 * x2 * a0 + x3 * j1 - 8.0 * x2 * a1 + 36.0 * span * v1) / (2.0 * x11);
				}
				break;
			case PolyGrades.Nonic:
				x2 = span * span;
				x3 = x2 * span;
				x4 = x3 * span;
				x5 = x4 * span;
				x6 = x5 * span;
				x7 = x6 * span;
				x8 = x7 * span;
				x9 = x8 * span;
				if (constrainPeak) {
					// Same pattern one grade lower: the unconstrained Septic curve supplies the
					// acceleration peak, and AutoUpdate and the flag are restored before fitting.
					order = PolyGrades.Septic;
					constrainPeak = false;
					bool savedAutoUpdate = autoUpdate;
					autoUpdate = false;
					BuildCoefficients();
					ComputeDerivativeRanges();
					autoUpdate = savedAutoUpdate;
					order = PolyGrades.Nonic;
					constrainPeak = true;
					double peakAt = maxAccelerationAt;
					if (Math.Abs(minAcceleration) > Math.Abs(maxAcceleration)) {
						peakAt = minAccelerationAt;
					}
					// Entries 1 to 8 pin value, velocity, acceleration and jerk at both ends.
					// Entries 9 and 10 set jerk and fourth derivative to zero at peakAt.
					int count = 9;
					double[] points = new double[count + 2];
					int[] derivativeOrders = new int[count + 2];
					double[] targets = new double[count + 2];
					derivativeOrders[1] = 0;
					derivativeOrders[2] = 0;
					derivativeOrders[3] = 1;
					derivativeOrders[4] = 1;
					derivativeOrders[5] = 2;
					derivativeOrders[6] = 2;
					derivativeOrders[7] = 3;
					derivativeOrders[8] = 3;
					derivativeOrders[9] = 3;
					derivativeOrders[10] = 4;
					points[1] = 0.0;
					points[2] = span;
					points[3] = 0.0;
					points[4] = span;
					points[5] = 0.0;
					points[6] = span;
					points[7] = 0.0;
					points[8] = span;
					points[9] = peakAt;
					points[10] = peakAt;
					targets[1] = 0.0;
					targets[2] = rise;
					targets[3] = v0;
					targets[4] = v1;
					targets[5] = a0;
					targets[6] = a1;
					targets[7] = j0;
					targets[8] = j1;
					targets[9] = 0.0;
					targets[10] = 0.0;
					Spline1DFactory.Create().FitPolynomial(count, ref points, ref derivativeOrders, ref targets, ref coefficients);
				} else {
					// Coefficients 1 to 3 follow from v0, a0 and j0, and the fourth power is zero.
					// Coefficients 5 to 9 meet the end values: span 1, rise 1 and zero derivatives
					// give 126, -420, 540, -315 and 70.
					coefficients[1] = v0;
					coefficients[2] = a0 / 2.0;
					coefficients[3] = j0 / 6.0;
					coefficients[4] = 0.0;
					coefficients[5] = (0.0 - (35.0 * x2 * a0 - 252.0 * rise + 140.0 * v0 * span + 5.0 * x3 * j0 + 2.0 * x3 * j1 - 21.0 * x2 * a1 + 112.0 * span * v1)) / (2.0 * x5);
					coefficients[6] = (40.0 * x3 * j0 + 1344.0 * v0 * span - 2520.0 * rise + 315.0 * x2 * a0 + 23.0 * x3 * j1 - 231.0 * x2 * a1 + 1176.0 * span * v1) / (6.0 * x6);
					coefficients[7] = (0.0 - (15.0 * x3 * j0 + 560.0 * v0 * span - 1080.0 * rise + 126.0 * x2 * a0 + 11.0 * x3 * j1 - 106.0 * x2 * a1 + 520.0 * span * v1)) / (2.0 * x7);
					coefficients[8] = (8.0 * x3 * j0 + 320.0 * v0 * span - 630.0 * rise + 70.0 * x2 * a0 + 7.0 * x3 * j1 - 65.0 * x2 * a1 + 310.0 * span * v1) / (2.0 * x8);
					coefficients[9] = -5.0 * (x3 * j0 + 42.0 * v0 * span - 84.0 * rise + 9.0 * x2 * a0 + x3 * j1 - 9.0 * x2 * a1 + 42.0 * span * v1) / (6.0 * x9);
					coefficients[10] = 0.0;
					coefficients[11] = 0.0;
				}
				break;
			case PolyGrades.Septic:
				x2 = span * span;
				x3 = x2 * span;
				x4 = x3 * span;
				x5 = x4 * span;
				x6 = x5 * span;
				x7 = x6 * span;
				x8 = x7 * span;
				if (constrainPeak) {
					// Builds the Quintic curve as the base. Unlike the higher grades, AutoUpdate
					// stays off until after the jerk readback below, so those evaluations do not
					// rebuild.
					order = PolyGrades.Quintic;
					constrainPeak = false;
					bool savedAutoUpdate = autoUpdate;
					autoUpdate = false;
					// The nested Quintic build overwrites the coefficients and also j0 and j1 with
					// the quintic's end jerks; the readback below replaces both again.
					BuildCoefficients();
					ComputeDerivativeRanges();
					order = PolyGrades.Septic;
					constrainPeak = true;
					double peakAt = maxAccelerationAt;
					if (Math.Abs(minAcceleration) > Math.Abs(maxAcceleration)) {
						peakAt = minAccelerationAt;
					}
					// With zero acceleration at both ends, a shorter form is used and coefficient
					// 2 is zero; otherwise the general form also carries a0 and a1. Both forms
					// share a denominator that depends only on peakAt and span.
					if (a0 == 0.0 && a1 == 0.0) {
						double p2 = peakAt * peakAt;
						double p3 = p2 * peakAt;
						double p4 = p3 * peakAt;
						double p5 = p4 * peakAt;
						double p6 = p5 * peakAt;
						// With peakAt at 0, every peakAt term vanishes and this is x6. With peakAt
						// equal to span, the factors sum to -525 + 615 - 15 + 105 + 1 + 175 - 355
						// = 1, which again gives x6.
						double denominator = -525.0 * span * p5 + 615.0 * x2 * p4 - 15.0 * peakAt * x5 + 105.0 * p2 * x4 + x6 + 175.0 * p6 - 355.0 * p3 * x3;
						coefficients[1] = v0;
						coefficients[2] = 0.0;
						coefficients[3] = -5.0 * p2 / x3 * (840.0 * p3 * span * rise + 210.0 * p4 * v0 * span - 350.0 * p4 * rise + 30.0 * x5 * v0 - 42.0 * x4 * rise + 12.0 * x5 * v1 - 525.0 * p3 * x2 * v0 - 735.0 * p2 * x2 * rise + 480.0 * p2 * x3 * v0 - 192.0 * peakAt * x4 * v0 + 280.0 * peakAt * x3 * rise + 255.0 * p2 * x3 * v1 - 88.0 * peakAt * x4 * v1 - 315.0 * p3 * x2 * v1 + 140.0 * p4 * span * v1) / denominator;
						coefficients[4] = 5.0 * peakAt / x4 * (-420.0 * p3 * x2 * rise - 525.0 * p4 * x2 * v0 + 945.0 * p4 * span * rise + 280.0 * p5 * v0 * span - 525.0 * p5 * rise + 15.0 * x6 * v0 - 21.0 * x5 * rise + 6.0 * x6 * v1 + 240.0 * p3 * x3 * v0 - 105.0 * p2 * x3 * rise + 70.0 * p2 * x4 * v0 - 72.0 * peakAt * x5 * v0 + 105.0 * peakAt * x4 * rise + 35.0 * p2 * x4 * v1 - 33.0 * peakAt * x5 * v1 + 180.0 * p3 * x3 * v1 - 420.0 * p4 * x2 * v1 + 245.0 * p5 * span * v1) / denominator;
						coefficients[5] = -3.0 * (175.0 * span * p6 * v1 - 350.0 * p6 * rise + 175.0 * p6 * v0 * span + 945.0 * x2 * p4 * rise - 420.0 * x3 * p4 * v1 - 525.0 * x3 * p4 * v0 - 840.0 * x3 * p3 * rise + 345.0 * x4 * p3 * v1 + 495.0 * x4 * p3 * v0 - 75.0 * x5 * p2 * v1 - 135.0 * x5 * p2 * v0 + 210.0 * x4 * p2 * rise + 5.0 * x7 * v0 + 2.0 * x7 * v1 - 7.0 * x6 * rise) / x5 / denominator;
						coefficients[6] = (525.0 * p5 * span * v1 - 1050.0 * p5 * rise + 525.0 * p5 * v0 * span - 840.0 * p4 * x2 * v0 - 735.0 * p4 * x2 * v1 + 1575.0 * p4 * span * rise - 350.0 * p3 * x2 * rise + 140.0 * p3 * x3 * v1 + 210.0 * p3 * x3 * v0 + 240.0 * p2 * x4 * v0 - 420.0 * p2 * x3 * rise + 180.0 * p2 * x4 * v1 - 75.0 * peakAt * x5 * v1 - 135.0 * peakAt * x5 * v0 + 210.0 * peakAt * x4 * rise - 35.0 * x5 * rise + 11.0 * x6 * v1 + 24.0 * x6 * v0) / x5 / denominator;
						coefficients[7] = -5.0 * (30.0 * p4 * v0 * span - 64.0 * p3 * x2 * v0 - 60.0 * p4 * rise + 30.0 * p4 * span * v1 + 2.0 * x5 * v0 + 24.0 * peakAt * x3 * rise - 56.0 * p3 * x2 * v1 + 120.0 * p3 * span * rise + 48.0 * p2 * x3 * v0 + 36.0 * p2 * x3 * v1 - 84.0 * p2 * x2 * rise - 9.0 * peakAt * x4 * v1 - 15.0 * peakAt * x4 * v0 - 3.0 * x4 * rise + x5 * v1) / x5 / denominator;
						coefficients[8] = 0.0;
						coefficients[9] = 0.0;
						coefficients[10] = 0.0;
						coefficients[11] = 0.0;
					} else {
						double p2 = peakAt * peakAt;
						double p3 = p2 * peakAt;
						double p4 = p3 * peakAt;
						double p5 = p4 * peakAt;
						double p6 = p5 * peakAt;
						double denominator = x6 - 15.0 * peakAt * x5 + 105.0 * p2 * x4 - 355.0 * x3 * p3 + 175.0 * p6 - 525.0 * span * p5 + 615.0 * p4 * x2;
						coefficients[1] = v0;
						coefficients[2] = a0 / 2.0;
						coefficients[3] = 2.5 * p2 * (-276.0 * p2 * x4 * a0 - 105.0 * p4 * x2 * a0 - 560.0 * peakAt * x3 * rise - 960.0 * p2 * x3 * v0 - 420.0 * p4 * v0 * span + 384.0 * peakAt * x4 * v0 + 1050.0 * p3 * x2 * v0 + 630.0 * p3 * x2 * v1 + 35.0 * p4 * x2 * a1 - 510.0 * p2 * x3 * v1 + 120.0 * peakAt * x5 * a0 + 1470.0 * p2 * x2 * rise - 70.0 * p3 * x3 * a1 - 16.0 * peakAt * x5 * a1 + 176.0 * peakAt * x4 * v1 + 280.0 * p3 * x3 * a0 + 51.0 * p2 * x4 * a1 - 1680.0 * p3 * span * rise - 280.0 * p4 * span * v1 + 700.0 * p4 * rise - 60.0 * x5 * v0 - 24.0 * x5 * v1 + 2.0 * x6 * a1 - 20.0 * x6 * a0 + 84.0 * x4 * rise) / x3 / denominator;
						coefficients[4] = 2.5 * peakAt * (6.0 * peakAt * x6 * a1 + 105.0 * p5 * x2 * a0 + 490.0 * p5 * span * v1 - 66.0 * peakAt * x5 * v1 - 40.0 * p3 * x4 * a1 + 140.0 * p2 * x4 * v0 - 7.0 * p2 * x5 * a1 + 70.0 * p2 * x4 * v1 + 1890.0 * p4 * span * rise - 210.0 * p2 * x3 * rise + 210.0 * peakAt * x4 * rise + 105.0 * p4 * x3 * a1 + 560.0 * p5 * v0 * span + 360.0 * p3 * x3 * v1 - 840.0 * p3 * x2 * rise + 480.0 * p3 * x3 * v0 - 70.0 * p5 * x2 * a1 + 42.0 * p2 * x5 * a0 + 100.0 * p3 * x4 * a0 - 144.0 * peakAt * x5 * v0 - 1050.0 * p4 * x2 * v0 - 210.0 * p4 * x3 * a0 - 840.0 * p4 * x2 * v1 - 45.0 * peakAt * x6 * a0 + 30.0 * x6 * v0 + 10.0 * x7 * a0 - x7 * a1 + 12.0 * x6 * v1 - 1050.0 * p5 * rise - 42.0 * x5 * rise) / x4 / denominator;
						coefficients[5] = -0.5 * (1050.0 * span * p6 * v1 - 2520.0 * x3 * p4 * v1 + 2070.0 * x4 * p3 * v1 + 315.0 * p4 * x4 * a1 - 630.0 * p4 * x4 * a0 + 5670.0 * p4 * x2 * rise - 3150.0 * p4 * x3 * v0 - 175.0 * p6 * x2 * a1 + 1050.0 * p6 * v0 * span + 175.0 * p6 * x2 * a0 - 5040.0 * x3 * p3 * rise - 230.0 * x5 * p3 * a1 + 1260.0 * p2 * x4 * rise - 450.0 * p2 * x5 * v1 + 680.0 * x5 * p3 * a0 + 2970.0 * x4 * p3 * v0 + 45.0 * p2 * x6 * a1 - 810.0 * p2 * x5 * v0 - 2100.0 * p6 * rise - 225.0 * p2 * x6 * a0 + 30.0 * x7 * v0 - 42.0 * x6 * rise - x8 * a1 + 10.0 * x8 * a0 + 12.0 * x7 * v1) / x5 / denominator;
						coefficients[6] = 0.5 * (15.0 * peakAt * x6 * a1 + 175.0 * p5 * x2 * a0 + 1050.0 * p5 * span * v1 - 150.0 * peakAt * x5 * v1 - 35.0 * p3 * x4 * a1 + 480.0 * p2 * x4 * v0 - 40.0 * p2 * x5 * a1 + 360.0 * p2 * x4 * v1 + 3150.0 * p4 * span * rise - 840.0 * p2 * x3 * rise + 420.0 * peakAt * x4 * rise + 210.0 * p4 * x3 * a1 + 1050.0 * p5 * v0 * span + 280.0 * p3 * x3 * v1 - 700.0 * p3 * x2 * rise + 420.0 * p3 * x3 * v0 - 175.0 * p5 * x2 * a1 + 100.0 * p2 * x5 * a0 + 105.0 * p3 * x4 * a0 - 270.0 * peakAt * x5 * v0 - 1680.0 * p4 * x2 * v0 - 315.0 * p4 * x3 * a0 - 1470.0 * p4 * x2 * v1 - 75.0 * peakAt * x6 * a0 + 48.0 * x6 * v0 + 15.0 * x7 * a0 - 2.0 * x7 * a1 + 22.0 * x6 * v1 - 2100.0 * p5 * rise - 70.0 * x5 * rise) / x5 / denominator;
						coefficients[7] = 0.5 * (-105.0 * p2 * x4 * a0 - 50.0 * p4 * x2 * a0 - 240.0 * peakAt * x3 * rise - 480.0 * p2 * x3 * v0 - 300.0 * p4 * v0 * span + 150.0 * peakAt * x4 * v0 + 640.0 * p3 * x2 * v0 + 560.0 * p3 * x2 * v1 + 50.0 * p4 * x2 * a1 - 360.0 * p2 * x3 * v1 + 40.0 * peakAt * x5 * a0 + 840.0 * p2 * x2 * rise - 80.0 * p3 * x3 * a1 - 10.0 * peakAt * x5 * a1 + 90.0 * peakAt * x4 * v1 + 120.0 * p3 * x3 * a0 + 45.0 * p2 * x4 * a1 - 1200.0 * p3 * span * rise - 300.0 * p4 * span * v1 + 600.0 * p4 * rise - 20.0 * x5 * v0 - 10.0 * x5 * v1 + x6 * a1 - 6.0 * x6 * a0 + 30.0 * x4 * rise) / x5 / denominator;
						coefficients[8] = 0.0;
						coefficients[9] = 0.0;
						coefficients[10] = 0.0;
						coefficients[11] = 0.0;
					}
					// The jerk is not an input on this path. It is read back from the fitted curve
					// at both ends, and then the position set before is restored.
					double savedPosition = position;
					position = 0.0;
					// The nested Quintic build has already set coefficientsValid, so these
					// evaluations proceed with AutoUpdate off instead of returning early.
					EvaluateAtPosition();
					j0 = currentJerk;
					position = span;
					EvaluateAtPosition();
					j1 = currentJerk;
					position = savedPosition;
					autoUpdate = savedAutoUpdate;
				} else {
					// The unconstrained Septic curve matches value, velocity, acceleration and
					// jerk at both ends. Span 1, rise 1 and zero derivatives give 35, -84, 70 and
					// -20 for coefficients 4 to 7.
					coefficients[1] = v0;
					coefficients[2] = a0 / 2.0;
					coefficients[3] = j0 / 6.0;
					coefficients[4] = (0.0 - (120.0 * v0 * span + 90.0 * v1 * span + 30.0 * a0 * x2 - 15.0 * a1 * x2 + 4.0 * j0 * x3 + j1 * x3 - 210.0 * rise)) / (6.0 * x4);
					coefficients[5] = (90.0 * v0 * span + 78.0 * v1 * span + 20.0 * a0 * x2 - 14.0 * a1 * x2 + 2.0 * j0 * x3 + j1 * x3 - 168.0 * rise) / (2.0 * x5);
					coefficients[6] = (0.0 - (216.0 * v0 * span + 204.0 * v1 * span + 45.0 * a0 * x2 - 39.0 * a1 * x2 + 4.0 * j0 * x3 + 3.0 * j1 * x3 - 420.0 * rise)) / (6.0 * x6);
					coefficients[7] = (60.0 * v0 * span + 60.0 * v1 * span + 12.0 * a0 * x2 - 12.0 * a1 * x2 + j0 * x3 + j1 * x3 - 120.0 * rise) / (6.0 * x7);
					coefficients[8] = 0.0;
					coefficients[9] = 0.0;
					coefficients[10] = 0.0;
					coefficients[11] = 0.0;
				}
				break;
			case PolyGrades.Quintic:
				x2 = span * span;
				x3 = x2 * span;
				x4 = x3 * span;
				x5 = x4 * span;
				// The Quintic curve matches value, velocity and acceleration at both ends. Span 1,
				// rise 1 and zero derivatives give 10, -15 and 6 for coefficients 3 to 5.
				coefficients[1] = v0;
				coefficients[2] = a0 / 2.0;
				coefficients[3] = (0.0 - (12.0 * v0 * span + 8.0 * v1 * span + 3.0 * a0 * x2 - a1 * x2 - 20.0 * rise)) / (2.0 * x3);
				coefficients[4] = (16.0 * v0 * span + 14.0 * v1 * span + 3.0 * a0 * x2 - 2.0 * (a1 * x2 + 15.0 * rise)) / (2.0 * x4);
				coefficients[5] = (0.0 - (6.0 * v0 * span + 6.0 * v1 * span + a0 * x2 - a1 * x2 - 12.0 * rise)) / (2.0 * x5);
				coefficients[6] = 0.0;
				coefficients[7] = 0.0;
				coefficients[8] = 0.0;
				coefficients[9] = 0.0;
				coefficients[10] = 0.0;
				coefficients[11] = 0.0;
				// Jerk is not an input for this grade, so it is read back from the curve. In the
				// example, j0 = 60 and j1 = 60 - 360 + 360 = 60.
				j0 = 6.0 * coefficients[3];
				j1 = j0 + 24.0 * coefficients[4] * span + 60.0 * coefficients[5] * span * span;
				break;
			case PolyGrades.Cubic:
				x2 = span * span;
				x3 = x2 * span;
				// The cubic matches value and velocity at both ends. Span 1, rise 1 and zero
				// velocities give coefficient 2 = 3 and coefficient 3 = -2.
				coefficients[1] = v0;
				coefficients[2] = (0.0 - (2.0 * v0 * span + v1 * span - 3.0 * rise)) / x2;
				coefficients[3] = (v0 * span + v1 * span - 2.0 * rise) / x3;
				coefficients[4] = 0.0;
				coefficients[5] = 0.0;
				coefficients[6] = 0.0;
				coefficients[7] = 0.0;
				coefficients[8] = 0.0;
				coefficients[9] = 0.0;
				coefficients[10] = 0.0;
				coefficients[11] = 0.0;
				// Acceleration and jerk are written back from the curve. In the example, a0 = 6,
				// a1 = 6 - 12 = -6, and j0 = j1 = -12.
				a0 = 2.0 * coefficients[2];
				a1 = a0 + 6.0 * coefficients[3] * span;
				j0 = 6.0 * coefficients[3];
				j1 = j0;
				break;
			case PolyGrades.Linear:
				// The slope is rise over span, for example 100 / 100 = 1. It replaces v0 and v1,
				// while accelerations and jerks become zero.
				coefficients[1] = rise / span;
				coefficients[2] = 0.0;
				coefficients[3] = 0.0;
				coefficients[4] = 0.0;
				coefficients[5] = 0.0;
				coefficients[6] = 0.0;
				coefficients[7] = 0.0;
				coefficients[8] = 0.0;
				coefficients[9] = 0.0;
				coefficients[10] = 0.0;
				coefficients[11] = 0.0;
				v0 = coefficients[1];
				v1 = v0;
				a0 = 0.0;
				a1 = a0;
				j0 = 0.0;
				j1 = j0;
				break;
			default:
				throw new Exception(StringDecoder.LookupString(-468483545));
			}
			// Reached only when no exception occurred; the flag lets later evaluations run with
			// AutoUpdate off.
			coefficientsValid = true;
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Reads the current coefficients back into the inputs: it infers the grade, sets rise to the
	/// value at position, sets v0, a0 and j0 from the derivatives at 0, and sets v1, a1 and j1 from
	/// the derivatives at position. Span is left alone, and a motion-law grade is replaced by a
	/// polynomial grade.
	/// </summary>
	public bool ComputeStateAtPoint() {
		try {
			order = PolyGrades.Undecic;
			// Steps down in pairs, so the grade drops only when both top coefficients of the pair
			// are zero. For example, zero coefficients 11, 10 and 9 with a nonzero coefficient 8
			// give Nonic, and all zeros from index 2 up give Linear.
			if (coefficients[11] == 0.0 && coefficients[10] == 0.0) {
				order = PolyGrades.Nonic;
				if (coefficients[9] == 0.0 && coefficients[8] == 0.0) {
					order = PolyGrades.Septic;
					if (coefficients[7] == 0.0 && coefficients[6] == 0.0) {
						order = PolyGrades.Quintic;
						if (coefficients[5] == 0.0 && coefficients[4] == 0.0) {
							order = PolyGrades.Cubic;
							if (coefficients[3] == 0.0 && coefficients[2] == 0.0) {
								order = PolyGrades.Linear;
							}
						}
					}
				}
			}
			switch (order) {
			case PolyGrades.Undecic:
				// Horner form of the value, leaving out the offset at index 0, so rise measures
				// the change from the start.
				rise = ((((((((((coefficients[11] * position + coefficients[10]) * position + coefficients[9]) * position + coefficients[8]) * position + coefficients[7]) * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				v0 = coefficients[1];
				v1 = (((((((((11.0 * coefficients[11] * position + 10.0 * coefficients[10]) * position + 9.0 * coefficients[9]) * position + 8.0 * coefficients[8]) * position + 7.0 * coefficients[7]) * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				a0 = 2.0 * coefficients[2];
				a1 = ((((((((110.0 * coefficients[11] * position + 90.0 * coefficients[10]) * position + 72.0 * coefficients[9]) * position + 56.0 * coefficients[8]) * position + 42.0 * coefficients[7]) * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				j0 = 6.0 * coefficients[3];
				j1 = (((((((990.0 * coefficients[11] * position + 720.0 * coefficients[10]) * position + 504.0 * coefficients[9]) * position + 336.0 * coefficients[8]) * position + 210.0 * coefficients[7]) * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Nonic:
				rise = ((((((((coefficients[9] * position + coefficients[8]) * position + coefficients[7]) * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				v0 = coefficients[1];
				v1 = (((((((9.0 * coefficients[9] * position + 8.0 * coefficients[8]) * position + 7.0 * coefficients[7]) * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				a0 = 2.0 * coefficients[2];
				a1 = ((((((72.0 * coefficients[9] * position + 56.0 * coefficients[8]) * position + 42.0 * coefficients[7]) * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				j0 = 6.0 * coefficients[3];
				j1 = (((((504.0 * coefficients[9] * position + 336.0 * coefficients[8]) * position + 210.0 * coefficients[7]) * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Septic:
				rise = ((((((coefficients[7] * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				v0 = coefficients[1];
				v1 = (((((7.0 * coefficients[7] * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				a0 = 2.0 * coefficients[2];
				a1 = ((((42.0 * coefficients[7] * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				j0 = 6.0 * coefficients[3];
				j1 = (((210.0 * coefficients[7] * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Quintic:
				rise = ((((coefficients[5] * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				v0 = coefficients[1];
				v1 = (((5.0 * coefficients[5] * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				a0 = 2.0 * coefficients[2];
				a1 = ((20.0 * coefficients[5] * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				j0 = 6.0 * coefficients[3];
				j1 = (60.0 * coefficients[5] * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Cubic:
				rise = ((coefficients[3] * position + coefficients[2]) * position + coefficients[1]) * position;
				v0 = coefficients[1];
				v1 = (3.0 * coefficients[3] * position + 2.0 * coefficients[2]) * position + v0;
				a0 = 2.0 * coefficients[2];
				a1 = a0 + 6.0 * coefficients[3] * position;
				j0 = 6.0 * coefficients[3];
				j1 = j0;
				break;
			case PolyGrades.Linear:
				rise = coefficients[1] * position;
				v0 = coefficients[1];
				v1 = v0;
				a0 = 0.0;
				a1 = a0;
				j0 = 0.0;
				j1 = j0;
				break;
			default:
				throw new Exception(StringDecoder.LookupString(-468483337));
			}
			coefficientsValid = true;
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Fills the current value, velocity, acceleration and jerk at position. With AutoUpdate on, it
	/// rebuilds first; with it off, it returns false until some build has succeeded.
	/// </summary>
	private bool EvaluateAtPosition() {
		try {
			if (autoUpdate) {
				BuildCoefficients();
			} else if (!coefficientsValid) {
				return false;
			}
			switch (order) {
			case PolyGrades.MotionLaw1:
			case PolyGrades.MotionLaw2:
			case PolyGrades.MotionLaw3:
			case PolyGrades.MotionLaw4:
			case PolyGrades.MotionLaw5:
			case PolyGrades.MotionLaw6:
			case PolyGrades.MotionLaw7:
			case PolyGrades.MotionLaw8:
			case PolyGrades.MotionLaw9: {
				double[] state = new double[4];
				// Rising velocities use the first half of the law (argument 0 to 0.5), and falling
				// ones use the second half (0.5 to 1). For example, position 25 of span 100 gives
				// 0.125 or 0.625.
				if (v1 >= v0) {
					motionLaw.EvaluateMotion(position / span * 0.5, ref state);
				} else {
					motionLaw.EvaluateMotion(0.5 + position / span * 0.5, ref state);
				}
				if (v1 >= v0) {
					// The law's output is scaled by x11 and added to linear motion at the smaller
					// boundary velocity. Velocity scales by x11 and by the argument's rate of 0.5
					// / span.
					currentValue = state[0] * x11 + v0 * position;
					currentVelocity = state[1] * x11 / 2.0 / span + v0;
				} else {
					// The falling case shifts the law's output by 0.5 before scaling and uses v1
					// as the linear base velocity.
					currentValue = (0.0 - (0.5 - state[0])) * x11 + v1 * position;
					currentVelocity = state[1] * x11 / 2.0 / span + v1;
				}
				x2 = span * span;
				// Each derivative of the normalized law is scaled by x11 and by 0.5/span once per
				// order, following the chain rule for the argument position/span*0.5.
				currentAcceleration = state[2] * x11 / 4.0 / x2;
				x3 = x2 * span;
				currentJerk = state[3] * x11 / 8.0 / x3;
				break;
			}
			case PolyGrades.Undecic:
				// Undecic and Nonic take their constant terms from v0, a0 and j0 and add no offset
				// from index 0. The closed-form builds store these same values as coefficients 1
				// to 3, as v0, a0 / 2 and j0 / 6.
				currentValue = ((((((((((coefficients[11] * position + coefficients[10]) * position + coefficients[9]) * position + coefficients[8]) * position + coefficients[7]) * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				currentVelocity = (((((((((11.0 * coefficients[11] * position + 10.0 * coefficients[10]) * position + 9.0 * coefficients[9]) * position + 8.0 * coefficients[8]) * position + 7.0 * coefficients[7]) * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				currentAcceleration = ((((((((110.0 * coefficients[11] * position + 90.0 * coefficients[10]) * position + 72.0 * coefficients[9]) * position + 56.0 * coefficients[8]) * position + 42.0 * coefficients[7]) * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				currentJerk = (((((((990.0 * coefficients[11] * position + 720.0 * coefficients[10]) * position + 504.0 * coefficients[9]) * position + 336.0 * coefficients[8]) * position + 210.0 * coefficients[7]) * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Nonic:
				currentValue = ((((((((coefficients[9] * position + coefficients[8]) * position + coefficients[7]) * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position;
				currentVelocity = (((((((9.0 * coefficients[9] * position + 8.0 * coefficients[8]) * position + 7.0 * coefficients[7]) * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + v0;
				currentAcceleration = ((((((72.0 * coefficients[9] * position + 56.0 * coefficients[8]) * position + 42.0 * coefficients[7]) * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + a0;
				currentJerk = (((((504.0 * coefficients[9] * position + 336.0 * coefficients[8]) * position + 210.0 * coefficients[7]) * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + j0;
				break;
			case PolyGrades.Septic:
				// Septic and lower grades read every term from the array, including the offset at
				// index 0.
				currentValue = ((((((coefficients[7] * position + coefficients[6]) * position + coefficients[5]) * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position + coefficients[0];
				currentVelocity = (((((7.0 * coefficients[7] * position + 6.0 * coefficients[6]) * position + 5.0 * coefficients[5]) * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + coefficients[1];
				currentAcceleration = ((((42.0 * coefficients[7] * position + 30.0 * coefficients[6]) * position + 20.0 * coefficients[5]) * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + 2.0 * coefficients[2];
				currentJerk = (((210.0 * coefficients[7] * position + 120.0 * coefficients[6]) * position + 60.0 * coefficients[5]) * position + 24.0 * coefficients[4]) * position + 6.0 * coefficients[3];
				break;
			case PolyGrades.Quintic:
				currentValue = ((((coefficients[5] * position + coefficients[4]) * position + coefficients[3]) * position + coefficients[2]) * position + coefficients[1]) * position + coefficients[0];
				currentVelocity = (((5.0 * coefficients[5] * position + 4.0 * coefficients[4]) * position + 3.0 * coefficients[3]) * position + 2.0 * coefficients[2]) * position + coefficients[1];
				currentAcceleration = ((20.0 * coefficients[5] * position + 12.0 * coefficients[4]) * position + 6.0 * coefficients[3]) * position + 2.0 * coefficients[2];
				currentJerk = (60.0 * coefficients[5] * position + 24.0 * coefficients[4]) * position + 6.0 * coefficients[3];
				break;
			case PolyGrades.Cubic:
				currentValue = ((coefficients[3] * position + coefficients[2]) * position + coefficients[1]) * position + coefficients[0];
				currentVelocity = (3.0 * coefficients[3] * position + 2.0 * coefficients[2]) * position + coefficients[1];
				currentAcceleration = 2.0 * coefficients[2] + 6.0 * coefficients[3] * position;
				currentJerk = 6.0 * coefficients[3];
				break;
			case PolyGrades.Linear:
				currentValue = coefficients[1] * position + coefficients[0];
				currentVelocity = coefficients[1];
				currentAcceleration = 0.0;
				currentJerk = 0.0;
				break;
			default:
				throw new Exception(StringDecoder.LookupString(-468483453));
			}
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Finds the smallest and largest value over the interval, with the offset at index 0 left out
	/// until the end. The candidates are both ends and every root of the velocity polynomial
	/// strictly inside the interval.
	/// </summary>
	public bool ComputeValueRange() {
		try {
			if (!captionActive) {
				if (!EnsureLabel() && !EnsureCaption()) {
					return false;
				}
			} else if (!labelActive && !EnsureCaption() && !EnsureLabel()) {
				return false;
			}
			// With AutoUpdate on, the range describes a freshly built curve; with it off, it
			// describes the array as it stands.
			if (autoUpdate) {
				BuildCoefficients();
			} else if (!coefficientsValid) {
				return false;
			}
			// Relies on the PolyGrades value of each polynomial order being equal to its degree.
			int degree = (int)order;
			minValue = 0.0;
			maxValue = 0.0;
			double limit = span;
			double[] poly = new double[degree + 1];
			// Dropping the offset makes the value at 0 exactly 0, which is why both bounds start
			// at 0.
			poly[0] = 0.0;
			for (int i = 1; i < degree + 1; i++) {
				poly[i] = coefficients[i];
			}
			// derivative[j] is the velocity coefficient for position to the power j, which is (j +
			// 1) times coefficient j + 1.
			double[] derivative = new double[degree];
			for (int j = 0; j < degree; j++) {
				derivative[j] = (double)(j + 1) * coefficients[j + 1];
			}
			int top;
			// Trims trailing zero coefficients so the root finder gets a nonzero leading term; top
			// ends at -1 when the velocity is all zero.
			for (top = degree - 1; top >= 0 && !(derivative[top] != 0.0); top--) {
			}
			// A constant velocity makes the value linear, so the extremes are 0 and coefficient 1
			// times span, ordered by size.
			if (top < 1) {
				minValue = 0.0;
				maxValue = poly[1] * limit + poly[0];
				if (minValue > maxValue) {
					minValue = maxValue;
					maxValue = 0.0;
				}
			} else {
				double[] imag = new double[top + 1];
				double[] roots = new double[top + 1];
				// A nonzero return aborts with false. A throw from the root finder, such as the
				// iteration limit, lands in the catch blocks.
				if (FindPolynomialRoots(derivative, top, roots, imag) != 0) {
					return false;
				}
				minValue = 0.0;
				// Evaluates the value at span by Horner's rule from degree top + 1 down to 0.
				maxValue = poly[top + 1];
				for (int k = top; k >= 0; k--) {
					maxValue = maxValue * limit + poly[k];
				}
				if (minValue > maxValue) {
					minValue = maxValue;
					maxValue = 0.0;
				}
				// Roots are stored from index 1. Only each root's real part is evaluated. Example:
				// coefficients 3 and -2 over span 1 give velocity 6t - 6t^2 with roots 0 and 1,
				// neither strictly inside, so the range stays 0 to 1.
				for (int l = 1; l <= top; l++) {
					if ((limit > 0.0 && roots[l] < limit && roots[l] > 0.0) || (limit < 0.0 && roots[l] > limit && roots[l] < 0.0)) {
						double candidate = poly[top + 1];
						for (int n = top; n >= 0; n--) {
							candidate = candidate * roots[l] + poly[n];
						}
						if (candidate < minValue) {
							minValue = candidate;
						} else if (candidate > maxValue) {
							maxValue = candidate;
						}
					}
				}
			}
			// Bounds within 0.001 of zero are snapped to zero before the offset is added.
			if (Math.Abs(minValue) < 0.001) {
				minValue = 0.0;
			}
			if (Math.Abs(maxValue) < 0.001) {
				maxValue = 0.0;
			}
			minValue += coefficients[0];
			maxValue += coefficients[0];
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Applies the same method in a cascade: velocity range from the roots of the second
	/// derivative, acceleration range from the third, and jerk range from the fourth. A level runs
	/// only when the derivative above it is at least linear; deeper ranges otherwise keep zero or,
	/// when that derivative is constant, its value.
	/// </summary>
	public bool ComputeDerivativeRanges() {
		try {
			if (!captionActive) {
				if (!EnsureLabel() && !EnsureCaption()) {
					return false;
				}
			} else if (!labelActive && !EnsureCaption() && !EnsureLabel()) {
				return false;
			}
			if (autoUpdate) {
				BuildCoefficients();
			} else if (!coefficientsValid) {
				return false;
			}
			int degree = (int)order;
			minVelocity = 0.0;
			maxVelocity = 0.0;
			minAcceleration = 0.0;
			maxAcceleration = 0.0;
			minJerk = 0.0;
			maxJerk = 0.0;
			double limit = span;
			// first holds the velocity polynomial. second, third and fourth below repeat this with
			// (j+2)(j+1), (m+3)(m+2)(m+1) and (t+4)(t+3)(t+2)(t+1) factors.
			double[] first = new double[degree];
			for (int i = 0; i < degree; i++) {
				first[i] = (double)(i + 1) * coefficients[i + 1];
			}
			int top;
			for (top = degree - 1; top >= 0 && !(first[top] != 0.0); top--) {
			}
			// A constant velocity leaves acceleration and jerk ranges at zero.
			if (top < 1) {
				minVelocity = first[0];
				maxVelocity = first[0];
			} else {
				double[] second = new double[degree - 1];
				for (int j = 0; j < degree - 1; j++) {
					second[j] = (double)(j + 2) * (double)(j + 1) * coefficients[j + 2];
				}
				for (top = degree - 2; top >= 0 && !(second[top] != 0.0); top--) {
				}
				// Constant acceleration makes velocity linear, so its extremes are at 0 and span,
				// swapped if they come out reversed.
				if (top < 1) {
					minVelocity = first[0];
					maxVelocity = first[1] * limit + first[0];
					if (minVelocity > maxVelocity) {
						minVelocity = maxVelocity;
						maxVelocity = first[0];
					}
					minAcceleration = second[0];
					maxAcceleration = second[0];
				} else {
					double[] imag = new double[top + 1];
					double[] roots = new double[top + 1];
					if (FindPolynomialRoots(second, top, roots, imag) != 0) {
						return false;
					}
					minVelocity = first[0];
					// Velocity at span by Horner's rule, which is the initial maximum before the
					// swap check.
					maxVelocity = first[top + 1];
					for (int k = top; k >= 0; k--) {
						maxVelocity = maxVelocity * limit + first[k];
					}
					if (minVelocity > maxVelocity) {
						minVelocity = maxVelocity;
						maxVelocity = first[0];
					}
					for (int l = 1; l <= top; l++) {
						if ((limit > 0.0 && roots[l] < limit && roots[l] > 0.0) || (limit < 0.0 && roots[l] > limit && roots[l] < 0.0)) {
							double candidate = first[top + 1];
							for (int n = top; n >= 0; n--) {
								candidate = candidate * roots[l] + first[n];
							}
							if (candidate < minVelocity) {
								minVelocity = candidate;
							} else if (candidate > maxVelocity) {
								maxVelocity = candidate;
							}
						}
					}
					double[] third = new double[degree - 2];
					for (int m = 0; m < degree - 2; m++) {
						third[m] = (double)(m + 3) * (double)(m + 2) * (double)(m + 1) * coefficients[m + 3];
					}
					for (top = degree - 3; top >= 0 && !(third[top] != 0.0); top--) {
					}
					// A constant jerk makes acceleration linear, so its extremes lie at the ends.
					// The extreme positions are not updated on this branch.
					if (top < 1) {
						minAcceleration = second[0];
						maxAcceleration = second[1] * limit + second[0];
						if (minAcceleration > maxAcceleration) {
							minAcceleration = maxAcceleration;
							maxAcceleration = second[0];
						}
						minJerk = third[0];
						maxJerk = third[0];
					} else {
						imag = new double[top + 1];
						roots = new double[top + 1];
						if (FindPolynomialRoots(third, top, roots, imag) != 0) {
							return false;
						}
						minAcceleration = second[0];
						// The extreme positions start at the ends, 0 and limit, and are swapped
						// along with the values.
						minAccelerationAt = 0.0;
						maxAcceleration = second[top + 1];
						for (int n = top; n >= 0; n--) {
							maxAcceleration = maxAcceleration * limit + second[n];
						}
						maxAccelerationAt = limit;
						if (minAcceleration > maxAcceleration) {
							minAcceleration = maxAcceleration;
							maxAcceleration = second[0];
							minAccelerationAt = limit;
							maxAccelerationAt = 0.0;
						}
						// Recording each root lets the peak constraint use it. For 10t^3 - 15t^4 +
						// 6t^5, jerk 60 - 360t + 360t^2 has roots near 0.211 and 0.789, where
						// acceleration is about 5.77 and -5.77; since the magnitudes are equal,
						// rounding decides which one BuildCoefficients picks.
						for (int r = 1; r <= top; r++) {
							if ((limit > 0.0 && roots[r] < limit && roots[r] > 0.0) || (limit < 0.0 && roots[r] > limit && roots[r] < 0.0)) {
								double candidate = second[top + 1];
								for (int s = top; s >= 0; s--) {
									candidate = candidate * roots[r] + second[s];
								}
								if (candidate < minAcceleration) {
									minAcceleration = candidate;
									minAccelerationAt = roots[r];
								} else if (candidate > maxAcceleration) {
									maxAcceleration = candidate;
									maxAccelerationAt = roots[r];
								}
							}
						}
						double[] fourth = new double[degree - 3];
						for (int t = 0; t < degree - 3; t++) {
							fourth[t] = (double)(t + 4) * (double)(t + 3) * (double)(t + 2) * (double)(t + 1) * coefficients[t + 4];
						}
						for (top = degree - 4; top >= 0 && !(fourth[top] != 0.0); top--) {
						}
						// A constant fourth derivative makes jerk linear, so its extremes lie at 0
						// and span.
						if (top < 1) {
							minJerk = third[0];
							maxJerk = third[1] * limit + third[0];
							if (minJerk > maxJerk) {
								minJerk = maxJerk;
								maxJerk = third[0];
							}
						} else {
							imag = new double[top + 1];
							roots = new double[top + 1];
							if (FindPolynomialRoots(fourth, top, roots, imag) != 0) {
								return false;
							}
							minJerk = third[0];
							maxJerk = third[top + 1];
							for (int u = top; u >= 0; u--) {
								maxJerk = maxJerk * limit + third[u];
							}
							if (minJerk > maxJerk) {
								minJerk = maxJerk;
								maxJerk = third[0];
							}
							for (int w = 1; w <= top; w++) {
								if ((limit > 0.0 && roots[w] < limit && roots[w] > 0.0) || (limit < 0.0 && roots[w] > limit && roots[w] < 0.0)) {
									double candidate = third[top + 1];
									for (int z = top; z >= 0; z--) {
										candidate = candidate * roots[w] + third[z];
									}
									if (candidate < minJerk) {
										minJerk = candidate;
									} else if (candidate > maxJerk) {
										maxJerk = candidate;
									}
								}
							}
						}
					}
				}
			}
			// The snapping thresholds tighten with each order: 1e-5 for velocity, 1e-7 for
			// acceleration and 1e-9 for jerk.
			if (Math.Abs(minVelocity) < 1E-05) {
				minVelocity = 0.0;
			}
			if (Math.Abs(maxVelocity) < 1E-05) {
				maxVelocity = 0.0;
			}
			if (Math.Abs(minAcceleration) < 1E-07) {
				minAcceleration = 0.0;
			}
			if (Math.Abs(maxAcceleration) < 1E-07) {
				maxAcceleration = 0.0;
			}
			if (Math.Abs(minJerk) < 1E-09) {
				minJerk = 0.0;
			}
			if (Math.Abs(maxJerk) < 1E-09) {
				maxJerk = 0.0;
			}
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Replaces the polynomial with its antiderivative that is zero at 0, then re-derives grade and
	/// inputs from it. With AutoUpdate on, the current inputs are built first, and later
	/// evaluations rebuild from the values ComputeStateAtPoint writes.
	/// </summary>
	public bool IntegrateCoefficients() {
		try {
			if (!captionActive) {
				if (!EnsureLabel() && !EnsureCaption()) {
					return false;
				}
			} else if (!labelActive && !EnsureCaption() && !EnsureLabel()) {
				return false;
			}
			if (autoUpdate) {
				BuildCoefficients();
			} else if (!coefficientsValid) {
				return false;
			}
			// Shifting from the top down reads each coefficient before it is overwritten; the old
			// coefficient 11 is dropped. Example: 3t^2 - 2t^3 becomes t^3 - 0.5t^4, which is then
			// classified as Quintic.
			for (int num = 11; num > 0; num--) {
				coefficients[num] = coefficients[num - 1] / (double)num;
			}
			coefficients[0] = 0.0;
			// Its result is not checked here, and the values it writes use the current position as
			// the end point.
			ComputeStateAtPoint();
			return true;
		} catch (ArithmeticException ex) {
			Console.WriteLine(StringDecoder.LookupString(-468483583), ex.ToString());
			return false;
		} catch (Exception ex2) {
			Console.WriteLine(StringDecoder.LookupString(-468474824), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Rescales rows and columns 1 to size by powers of 2 until each row's off-diagonal sum is
	/// close to its column's. Each step is a similarity transform, so the eigenvalues stay the same
	/// while the QR step gets better-scaled input. Sweeps repeat until one changes nothing, and it
	/// returns 0.
	/// </summary>
	private ushort BalanceMatrix(double[,] matrix, int size) {
		double radix = 2.0;
		double radixSquared = radix * radix;
		bool converged = false;
		while (!converged) {
			converged = true;
			for (int i = 1; i <= size; i++) {
				double rowSum = 0.0;
				double colSum = 0.0;
				for (int j = 1; j <= size; j++) {
					if (j != i) {
						colSum += Math.Abs(matrix[j, i]);
						rowSum += Math.Abs(matrix[i, j]);
					}
				}
				// Rows or columns whose off-diagonal sums are zero are left unscaled.
				if (colSum != 0.0 && rowSum != 0.0) {
					double limit = rowSum / radix;
					double scale = 1.0;
					double total = colSum + rowSum;
					// Example: colSum 1 and rowSum 16 give limit 8, so scale goes to 2 and then 4
					// while colSum becomes 4 and then 16. Since (16 + 16) / 4 = 8 is below 0.95 *
					// 17, the row is scaled by 1/4 and the column by 4, and both sums end at 4.
					while (colSum < limit) {
						scale *= radix;
						colSum *= radixSquared;
					}
					limit = rowSum * radix;
					while (colSum > limit) {
						scale /= radix;
						colSum /= radixSquared;
					}
					if ((colSum + rowSum) / scale < 0.95 * total) {
						converged = false;
						limit = 1.0 / scale;
						for (int k = 1; k <= size; k++) {
							matrix[i, k] *= limit;
						}
						for (int l = 1; l <= size; l++) {
							matrix[l, i] *= scale;
						}
					}
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Finds all eigenvalues of an upper Hessenberg matrix stored at indices 1 to size, overwriting
	/// the matrix. It works from the bottom: a negligible subdiagonal entry splits off a 1x1 block
	/// (a real value) or a 2x2 block (a real or conjugate pair); otherwise a double-shift QR sweep
	/// runs on rows split to last.
	/// </summary>
	private ushort FindHessenbergEigenvalues(double[,] matrix, int size, double[] realParts, double[] imagParts) {
		int last, low, split, k, j, iterations, i, upper;
		double z, y, x, w, v, shift, s;
		double r = 0.0;
		double q = 0.0;
		double p = 0.0;
		// The norm serves only as a fallback scale when two neighboring diagonal entries are both
		// zero.
		double norm = Math.Abs(matrix[1, 1]);
		for (i = 2; i <= size; i++) {
			for (j = i - 1; j <= size; j++) {
				norm += Math.Abs(matrix[i, j]);
			}
		}
		last = size;
		// shift accumulates the exceptional shifts subtracted from the diagonal, so deflated
		// eigenvalues are reported in the original scale.
		shift = 0.0;
		while (last >= 1) {
			iterations = 0;
			do {
				for (split = last; split >= 2; split--) {
					s = Math.Abs(matrix[split - 1, split - 1]) + Math.Abs(matrix[split, split]);
					if (s == 0.0) {
						s = norm;
					}
					// A subdiagonal entry counts as negligible when adding it to s leaves s
					// unchanged in double precision.
					if ((double)(Math.Abs(matrix[split, split - 1]) + s) == s) {
						break;
					}
				}
				x = matrix[last, last];
				if (split == last) {
					realParts[last] = x + shift;
					imagParts[last--] = 0.0;
				} else {
					y = matrix[last - 1, last - 1];
					w = matrix[last, last - 1] * matrix[last - 1, last];
					// Example: the companion matrix [[1,0],[1,0]] gives split = 1, x = 0, y = 1
					// and w = 0, so p = 0.5, q = 0.25 and z becomes 1. Both real parts are first
					// set to 1, then the second becomes 0 - 0 / 1 = 0.
					if (split == last - 1) {
						p = 0.5 * (y - x);
						q = p * p + w;
						z = Math.Sqrt(Math.Abs(q));
						x += shift;
						if (q >= 0.0) {
							// z takes the sign of p so the sum avoids cancellation, and the second
							// root comes from the product w / z.
							z = p + (p >= 0.0 ? Math.Abs(z) : -Math.Abs(z));
							realParts[last - 1] = realParts[last] = x + z;
							if (z != 0.0) {
								realParts[last] = x - w / z;
							}
							imagParts[last - 1] = imagParts[last] = 0.0;
						} else {
							// A negative discriminant gives a conjugate pair with real part x + p
							// and imaginary parts plus and minus z.
							realParts[last - 1] = realParts[last] = x + p;
							imagParts[last - 1] = -(imagParts[last] = z);
						}
						last -= 2;
					} else {
						// Thirty iterations without deflating throws, and the range methods' catch
						// blocks turn that into false.
						if (iterations == 30) {
							throw new Exception(StringDecoder.LookupString(-468483418));
						}
						// At the 10th and 20th iterations, an exceptional shift built from the
						// last subdiagonal entries replaces the usual shift to break cycles.
						if (iterations == 10 || iterations == 20) {
							shift += x;
							for (i = 1; i <= last; i++) {
								matrix[i, i] -= x;
							}
							s = Math.Abs(matrix[last, last - 1]) + Math.Abs(matrix[last - 1, last - 2]);
							y = x = 0.75 * s;
							w = -0.4375 * s * s;
						}
						iterations++;
						// Searches upward for two consecutive small subdiagonal elements, so the
						// sweep can start at row low instead of at split.
						for (low = last - 2; low >= split; low--) {
							z = matrix[low, low];
							r = x - z;
							s = y - z;
							p = (r * s - w) / matrix[low + 1, low] + matrix[low, low + 1];
							q = matrix[low + 1, low + 1] - z - r - s;
							r = matrix[low + 2, low + 1];
							s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
							p /= s;
							q /= s;
							r /= s;
							if (low == split) {
								break;
							}
							double u = Math.Abs(matrix[low, low - 1]) * (Math.Abs(q) + Math.Abs(r));
							v = Math.Abs(p) * (Math.Abs(matrix[low - 1, low - 1]) + Math.Abs(z) + Math.Abs(matrix[low + 1, low + 1]));
							if ((double)(u + v) == v) {
								break;
							}
						}
						// Clears the entries below the subdiagonal that the previous sweep left
						// behind.
						for (i = low + 2; i <= last; i++) {
							matrix[i, i - 2] = 0.0;
							if (i != low + 2) {
								matrix[i, i - 3] = 0.0;
							}
						}
						// Each step applies a reflection that chases the bulge down one row,
						// keeping the matrix in Hessenberg form from low to last.
						for (k = low; k <= last - 1; k++) {
							if (k != low) {
								p = matrix[k, k - 1];
								q = matrix[k + 1, k - 1];
								r = 0.0;
								if (k != last - 1) {
									r = matrix[k + 2, k - 1];
								}
								if ((x = Math.Abs(p) + Math.Abs(q) + Math.Abs(r)) != 0.0) {
									p /= x;
									q /= x;
									r /= x;
								}
							}
							double sign = p >= 0.0 ? Math.Abs(Math.Sqrt(p * p + q * q + r * r)) : -Math.Abs(Math.Sqrt(p * p + q * q + r * r));
							s = sign;
							if (sign != 0.0) {
								if (k == low) {
									if (split != low) {
										matrix[k, k - 1] = -matrix[k, k - 1];
									}
								} else {
									matrix[k, k - 1] = -s * x;
								}
								p += s;
								x = p / s;
								y = q / s;
								z = r / s;
								q /= p;
								r /= p;
								for (j = k; j <= last; j++) {
									p = matrix[k, j] + q * matrix[k + 1, j];
									if (k != last - 1) {
										p += r * matrix[k + 2, j];
										matrix[k + 2, j] -= p * z;
									}
									matrix[k + 1, j] -= p * y;
									matrix[k, j] -= p * x;
								}
								upper = last < k + 3 ? last : k + 3;
								for (i = split; i <= upper; i++) {
									p = x * matrix[i, k] + y * matrix[i, k + 1];
									if (k != last - 1) {
										p += z * matrix[i, k + 2];
										matrix[i, k + 2] -= p * r;
									}
									matrix[i, k + 1] -= p * q;
									matrix[i, k] -= p;
								}
							}
						}
					}
				}
			} while (split < last - 1);
		}
		// Every completed path returns 0; failure is signaled only by the thrown exception.
		return 0;
	}

	/// <summary>
	/// Takes poly[0..degree] from low to high power, builds the companion matrix at indices 1 to
	/// degree, and writes its eigenvalues, which are the roots, into realParts and imagParts from
	/// index 1, sorted by real part.
	/// </summary>
	private ushort FindPolynomialRoots(double[] poly, int degree, double[] realParts, double[] imagParts) {
		int maxDegree = 50;
		double[,] matrix = new double[maxDegree + 1, maxDegree + 1];
		// A degree above 50 or a zero leading coefficient throws. The range methods trim zero
		// leading terms before calling.
		if (degree > maxDegree || poly[degree] == 0.0) {
			throw new Exception(StringDecoder.LookupString(-468483207));
		}
		for (int i = 1; i <= degree; i++) {
			// The first row holds the negated coefficients divided by the leading one, and the
			// subdiagonal holds ones. For poly [0, 6, -6] of degree 2, this gives [[1,0],[1,0]],
			// whose roots are 0 and 1.
			matrix[1, i] = (0.0 - poly[degree - i]) / poly[degree];
			for (int j = 2; j <= degree; j++) {
				matrix[j, i] = 0.0;
			}
			if (i != degree) {
				matrix[i + 1, i] = 1.0;
			}
		}
		ushort result = BalanceMatrix(matrix, degree);
		if (result != 0) {
			return result;
		}
		result = FindHessenbergEigenvalues(matrix, degree, realParts, imagParts);
		if (result != 0) {
			return result;
		}
		// Insertion sort by real part, moving each imaginary part with its real part. In the
		// example, 1 and 0 become 0 and 1.
		for (int k = 2; k <= degree; k++) {
			double re = realParts[k];
			double im = imagParts[k];
			int r;
			for (r = k - 1; r >= 1 && !(realParts[r] <= re); r--) {
				realParts[r + 1] = realParts[r];
				imagParts[r + 1] = imagParts[r];
			}
			realParts[r + 1] = re;
			imagParts[r + 1] = im;
		}
		return 0;
	}

	/// <summary>
	/// Returns the shared static caption through Caption, so it is the same text for every
	/// instance.
	/// </summary>
	public string Name() { return Caption(); }
}
