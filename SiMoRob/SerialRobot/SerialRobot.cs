using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob.SerialRobot
{
    /// <summary>
    /// The serial arm as the program sees it when it asks for the kinetic energy: an ancestor of
    /// Robot, so the cast of the program's robot succeeds. The chain itself is Robot_basic.
    /// </summary>
    public abstract class SerialRobot
    {
        /// <summary>
        /// Kinetic energy of each link at the current joint positions and the joint rates qd, one
        /// entry per joint; the program sums the entries.
        /// </summary>
        public abstract DenseVector kinetic_energy(DenseVector qd);
    }
}
