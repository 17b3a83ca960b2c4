using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob
{
    /// <summary>
    /// The robot as the program calls it (Path3DForm's robot field). Poses are [x, y, z, roll,
    /// pitch, yaw]; joint vectors have one entry per joint. While no key is set the answers are
    /// zero vectors, and the two six-argument calls return -1 leaving their outputs untouched.
    /// </summary>
    public interface IRobot
    {
        DenseVector q { set; }
        string LicenseKey { get; set; }
        DenseVector kine(DenseVector q);
        int kine(DenseVector q, DenseVector qd, DenseVector qdd, ref DenseVector X, ref DenseVector XP, ref DenseVector XPP);
        DenseVector inv_kine(DenseVector pose);
        int inv_kine(DenseVector pose, DenseVector v, DenseVector a, ref DenseVector q, ref DenseVector qd, ref DenseVector qdd);
        // Joint efforts.
        DenseVector torque(DenseVector q, DenseVector qd, DenseVector qdd);
        // Joint powers (effort times rate).
        DenseVector power(DenseVector q, DenseVector qd, DenseVector qdd);
    }
}
