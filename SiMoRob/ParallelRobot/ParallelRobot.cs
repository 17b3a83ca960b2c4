using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob.ParallelRobot
{
    /// <summary>
    /// The program casts its robot to this type when b_IsParallelRobot is set. The sources hold
    /// no parallel-robot model and nothing creates one, so only the member the program calls is
    /// declared here.
    /// </summary>
    public abstract class ParallelRobot
    {
        /// <summary>
        /// Joint efforts (at least 6 entries) for positions q, rates qd and accelerations qdd under
        /// the external force f and moment n; the five 3-vectors are further outputs.
        /// </summary>
        public abstract DenseVector torque_and_forces(DenseVector q, DenseVector qd, DenseVector qdd,
            DenseVector f, DenseVector n,
            ref DenseVector out1, ref DenseVector out2, ref DenseVector out3, ref DenseVector out4, ref DenseVector out5);
    }
}
