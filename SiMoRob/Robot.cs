using System;
using SiMoRob;

namespace SiMoRob
{
    //
    // Clase Robot: Brazo robotico del SiMoRob
    //
    public sealed class Robot : RobotDH, IRobot
    {
        /// <summary>
        /// These three fields are static, so every Robot instance shares one key state and setting
        /// a key on any instance unlocks or locks all of them.
        /// </summary>
        private static bool _auth = false;
        private static string _id = string.Empty;
        private static string _dec = string.Empty;

        /// <summary>
        /// Returns true once _id is non-empty and then latches _auth, so later calls skip the _id
        /// test.
        /// </summary>
        private bool checkAuth()
        {
            if (!_auth)
            {
                if (_id == string.Empty)
                {
                    return false;
                }
                else
                {
                    _auth = true;
                }
            }
            return true;
        }

        public string GetStatus()
        {
            // The result of checkAuth is discarded here; the call runs only for its side effect of
            // latching _auth when _id is set.
            this.checkAuth();
            return _id;
        }

        public void SetKey(string a)
        {
            // An empty key is the only input that clears the state and locks every instance again.
            if (a == string.Empty)
            {
                _id = string.Empty;
                _auth = false;
                return;
            }
            // _dec is passed by reference, so the resolver can update the shared value between
            // calls. An empty result leaves the previous _id and _auth untouched, so an invalid
            // key does not revoke an earlier valid one.
            string b = global::StringResolver.dy(6, a, ref _dec);
            if (b != string.Empty)
            {
                _id = b;
                _auth = true;
            }
        }

        // IRobot's joint vector and key. Setting q moves the links.
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector q { get { return get_q(); } set { set_q(value); } }
        public string LicenseKey { get { return GetStatus(); } set { SetKey(value); } }

        public Robot(
            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix L,
            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix E)
            : base(L, E)
        {
            // chequeo si el tipo de es robot valido
            this.robotType_inv_kin();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        //
        //	Cinematica directa
        //
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector kine(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector br)
        {
            // Without a key the method returns a zero 6-vector instead of failing, so callers
            // cannot tell a locked result from a pose at the origin.
            if (!this.checkAuth())
            {
                return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
            }

            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix T =
                new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(
                    4,
                    4);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector X =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector euler =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(3);

            // q must be assigned before kine runs, because kine takes no arguments and works from
            // the stored joint state.
            q = br;
            T = kine();

            // The output layout is x, y, z from the translation column, followed by the three
            // angles from irpy.
            X[0] = T[0, 3];
            X[1] = T[1, 3];
            X[2] = T[2, 3];
            euler = GlobalMembersHomogen.irpy(T);
            X[3] = euler[0];
            X[4] = euler[1];
            X[5] = euler[2];

            return X;
        }//kine()
        
        //
        //  Cinematica directa
        //
        public int kine(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector br,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector brp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector brpp,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector X,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector XP,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector XPP)
        {
            if (!this.checkAuth())
            {
                // -1 signals a missing key; the ref outputs are left as the caller passed them.
                return -1;
            }

            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix T =
                new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(
                    4,
                    4);

            // The joint state is stored before the Jacobian calls so they use this configuration.
            // kine(q) assigns q = br again, which leaves it unchanged.
            q = br;
            qp = brp;
            qpp = brpp;
            X = kine(br);
            XP = this.jacobian() * brp;
            // Task acceleration is Jdot*qp + J*qpp.
            XPP = jacobian_dot() * brp + this.jacobian() * brpp; // Aceleracion

            return 0;
        }//kine()

        //
        //	Cinematica Inversa
        //
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector inv_kine(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector br)
        {
            if (!this.checkAuth())
            {
                return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
            }

            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix Tdes =
                new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(
                    4,
                    4);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector
                angulos = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(
                3);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector X =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);

            angulos[0] = br[0];
            angulos[1] = br[1];
            angulos[2] = br[2];

            // The target pose is translation, then rotation about z by br[5], y by br[4] and x by
            // br[3]. This uses the same index layout as the output of kine.
            Tdes =
                GlobalMembersHomogen.trans(angulos)
                * GlobalMembersHomogen.rotz(br[5])
                * GlobalMembersHomogen.roty(br[4])
                * GlobalMembersHomogen.rotx(br[3]);

            // Solution index 0 is always requested. q is then updated so that later Jacobian calls
            // use this pose.
            X = base.inv_kin(Tdes, 0);
            q = X;

            return X;
        }//inv_kine()

        //
        //  Cinematica Inversa
        //
        public int inv_kine(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector br,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector brp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector brpp,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector X,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector XP,
            ref MathNet.Numerics.LinearAlgebra.Double.DenseVector XPP)
        {
            if (!this.checkAuth())
            {
                return -1;
            }

            // inv_kine(pose) also stores q, which the Jacobian below relies on.
            X = inv_kine(br);

            // Inverting the Jacobian requires it to be square; close to a singular pose the
            // resulting rates grow very large.
            MathNet.Numerics.LinearAlgebra.Double.DenseMatrix J =
                (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)
                jacobian().Inverse();

            XP = J * brp;
            // qp is stored before jacobian_dot is called.
            qp = XP;
            // Joint acceleration is J^-1 * (xpp - Jdot*qp).
            XPP = J * (brpp - this.jacobian_dot() * XP);

            return 0;
        }//inv_kine()

        /// <summary>
        /// Calcula las potencias en los motores (par por velocidad) con el
        /// algoritmo recursivo de Newton - Euler, dada la posicion (q)
        /// [rad], la velocidad (qp) [rad/s], la aceleracion (qpp) [rad/s2]
        /// y los pares externos por eje (taux) que se suponen aplicados
        /// en el origen de la herramienta y que se propagan hacia
        /// atras.
        /// </summary>
        /// <param name="q">vector de posicion (angular) [rad]</param>
        /// <param name="qp">vector de velocidad (angular) [rad/s]</param>
        /// <param name="qpp">vector de aceleracion (angular) [rad/s2]</param>
        /// <param name="fExt">vector de fuerzas extrenas (lineales) [N]</param>
        /// <param name="nExt">vector de pares (angulares) externos por eje,
        /// [N*m]. Aplicados en el origen de la herramienta.</param>
        /// <returns></returns>
        private MathNet.Numerics.LinearAlgebra.Double.DenseVector potencias_newton_euler(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector q,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qpp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector fExt,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector nExt)
        {
            MathNet.Numerics.LinearAlgebra.Double.DenseVector taus =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(
                    dof);

            // Asigno las variables articulares a las juntas
            this.q = q;
            this.qp = qp;

            // Pascua 0
            vp[0] = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfVector(gravity); // w0=0, wp0=0, vp0=a0-g, ap0=0

            // Recorro los enlaces del robot de la base hacia la herramienta: PASADA HACIA DELANTE
            for (int i = 1; i <= dof; i++)
            {
                // The transposed rotation carries the previous link's quantities into link i's
                // frame; links[i-1] describes joint i.
                MathNet.Numerics.LinearAlgebra.Double.DenseMatrix Ri =
                    (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)
                    links[i-1].R.Transpose();

                // joint_type 0 takes the revolute branch and any other value takes the prismatic
                // branch, so the joint rate adds to angular motion only in the first case.
                if (links[i-1].joint_type == 0)
                {
                    w[i] = Ri * (w[i - 1] + z0 * qp[i - 1]);
                    wp[i] = Ri * (wp[i - 1] + z0 * qpp[i - 1] + base.CrossProduct(w[i - 1], z0 * qp[i - 1]));
                    vp[i] = base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i])) + Ri * vp[i - 1];

                }
                else // PRISMATIC
                {
                    w[i] = Ri * w[i - 1];
                    wp[i] = Ri * wp[i - 1];
                    // For a prismatic joint the joint rate adds linear acceleration along z0, plus
                    // the Coriolis term 2*w x (joint velocity).
                    vp[i] = Ri * (vp[i - 1] + z0 * qpp[i - 1]) + 2 * base.CrossProduct(w[i], Ri * z0 * qp[i - 1])
                            + base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i]));
                }
                // This is the acceleration of the centre of mass, which sits at offset r from the
                // link frame origin.
                a[i] = base.CrossProduct(wp[i], links[i - 1].r) + base.CrossProduct(w[i], base.CrossProduct(w[i], links[i - 1].r)) + vp[i];
            }

            // Recorro los enlaces del robot desde la herramienta hasta la base: PASADA HACIA ATRÁS
            for (int i = dof; i >= 1; i--)
            {
                // Newton and Euler terms for the link's own inertia: mass times centre-of-mass
                // acceleration, and I*wp + w x (I*w).
                F[i] = a[i] * links[i - 1].m;
                N[i] = links[i - 1].I * wp[i] + base.CrossProduct(w[i], links[i - 1].I * w[i]);
                // Only the last link receives fExt and nExt; the other links get them indirectly
                // through f[i+1] and n[i+1].
                if (i == dof)
                {
                    // Pascua 4
                    f[i] = F[i] + fExt; // La suma es ok, dimensiones compatibles
                    n[i] = base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i] + nExt; // La suma es ok, dimensiones compatibles
                }
                else
                {
                    // links[i].R carries the child link's force and moment into link i's frame;
                    // this branch runs only while i < dof, so links[i] exists.
                    f[i] = links[i].R * f[i + 1] + F[i];
                    n[i] = links[i].R * n[i + 1] + base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i];
                }

                MathNet.Numerics.LinearAlgebra.Double.DenseVector matRes;
                if (links[i - 1].joint_type == 0)
                {
                    // A 1x3 row times a 3x3 matrix times a 3-vector leaves one element, which is
                    // the component along the joint axis: moment for a revolute joint, force for a
                    // prismatic joint.
                    matRes = (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * n[i]; // Dimensiones compatibles
                }
                else
                {
                    matRes = (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * f[i]; // Dimensiones compatibles
                }
                // Motor-side terms are added to the projected link effort: rotor inertia scaled by
                // Gr squared, viscous friction B scaled by Gr squared, and Coulomb friction Cf
                // scaled by Gr. For example, Gr=100, Im=1e-4 and qpp=2 give 1e-4*100*100*2 = 2 of
                // added effort. Math.Sign returns 0 when qp is exactly zero, so Coulomb friction
                // vanishes at rest.
                taus[i - 1] = matRes[0] + links[i - 1].Im * links[i - 1].Gr * links[i - 1].Gr * qpp[i - 1] + links[i - 1].Gr * (links[i - 1].Gr * links[i - 1].B * qp[i - 1] + links[i - 1].Cf * Math.Sign(qp[i - 1]));
            }

            // Pascua 5
            MathNet.Numerics.LinearAlgebra.Double.DenseVector pm1Abs =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(
                    dof);

            for (int i = 0; i < dof; i++)
            {
                // Power is effort times joint rate, so a joint at rest reports zero power even
                // under load.
                pm1Abs[i] = taus[i] * qp[i];
            }

            return pm1Abs;
        }//potencias_newton_euler()

        /// <summary>
        /// Calcula los pares (esfuerzos) en los motores con el algoritmo
        /// recursivo de Newton - Euler, dada la posicion (q) [rad], la
        /// velocidad (qp) [rad/s], la aceleracion (qpp) [rad/s2]
        /// y los pares externos por eje (taux) que se suponen aplicados
        /// en el origen de la herramienta y que se propagan hacia
        /// atras.
        /// </summary>
        /// <param name="q">vector de posicion (angular) [rad]</param>
        /// <param name="qp">vector de velocidad (angular) [rad/s]</param>
        /// <param name="qpp">vector de aceleracion (angular) [rad/s2]</param>
        /// <param name="fExt">vector de fuerzas extrenas (lineales) [N]</param>
        /// <param name="nExt">vector de pares (angulares) externos por eje,
        /// [N*m]. Aplicados en el origen de la herramienta.</param>
        /// <returns></returns>
        private MathNet.Numerics.LinearAlgebra.Double.DenseVector
            pares_newton_euler(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector q,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qpp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector fExt,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector nExt)
        {
            // Identical to the power routine except that it returns the efforts directly instead
            // of multiplying them by qp.
            MathNet.Numerics.LinearAlgebra.Double.DenseVector taus =
                new MathNet.Numerics.LinearAlgebra.Double.DenseVector(
                    dof);

            // Asigno las variables articulares a las juntas
            this.q = q;
            this.qp = qp;

            // Pascua 0
            vp[0] = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfVector(gravity); // w0=0, wp0=0, vp0=a0-g, ap0=0

            // Recorro los enlaces del robot de la base hacia la herramienta: PASADA HACIA DELANTE
            for (int i = 1; i <= dof; i++)
            {
                MathNet.Numerics.LinearAlgebra.Double.DenseMatrix Ri =
                    (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)
                    links[i - 1].R.Transpose();

                if (links[i - 1].joint_type == 0)
                {
                    w[i] = Ri * (w[i - 1] + z0 * qp[i - 1]);
                    wp[i] = Ri * (wp[i - 1] + z0 * qpp[i - 1] + base.CrossProduct(w[i - 1], z0 * qp[i - 1]));
                    vp[i] = base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i])) + Ri * vp[i - 1];

                }
                else // PRISMATIC
                {
                    w[i] = Ri * w[i - 1];
                    wp[i] = Ri * wp[i - 1];
                    vp[i] = Ri * (vp[i - 1] + z0 * qpp[i - 1]) + 2 * base.CrossProduct(w[i], Ri * z0 * qp[i - 1])
                            + base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i]));
                }
                a[i] = base.CrossProduct(wp[i], links[i - 1].r) + base.CrossProduct(w[i], base.CrossProduct(w[i], links[i - 1].r)) + vp[i];
            }

            // Recorro los enlaces del robot desde la herramienta hasta la base: PASADA HACIA ATRÁS
            for (int i = dof; i >= 1; i--)
            {
                F[i] = a[i] * links[i - 1].m;
                N[i] = links[i - 1].I * wp[i] + base.CrossProduct(w[i], links[i - 1].I * w[i]);
                if (i == dof)
                {
                    // Pascua 4
                    f[i] = F[i] + fExt; // La suma es ok, dimensiones compatibles
                    n[i] = base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i] + nExt; // La suma es ok, dimensiones compatibles
                }
                else
                {
                    f[i] = links[i].R * f[i + 1] + F[i];
                    n[i] = links[i].R * n[i + 1] + base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i];
                }

                MathNet.Numerics.LinearAlgebra.Double.DenseVector matRes;
                if (links[i - 1].joint_type == 0)
                {
                    matRes = (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * n[i]; // Dimensiones compatibles
                }
                else
                {
                    matRes = (MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * f[i]; // Dimensiones compatibles
                }
                taus[i - 1] = matRes[0] + links[i - 1].Im * links[i - 1].Gr * links[i - 1].Gr * qpp[i - 1] + links[i - 1].Gr * (links[i - 1].Gr * links[i - 1].B * qp[i - 1] + links[i - 1].Cf * Math.Sign(qp[i - 1]));
            }

            return taus;
        }//pares_newton_euler()


        /// <summary>
        /// Calcula las potencias en los motores (par por velocidad) con
        /// el algoritmo recursivo de Newton - Euler, dada la posicion (q)
        /// [rad], la velocidad (qp) [rad/s] y la aceleracion (qpp) [rad/s2],
        /// sin fuerzas ni pares externos.
        /// </summary>
        /// <param name="q">vector de posicion (angular) [rad]</param>
        /// <param name="qp">vector de velocidad (angular) [rad/s]</param>
        /// <param name="qpp">vector de aceleracion (angular) [rad/s2]</param>
        /// <returns></returns>
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector
            power(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector q,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qpp)
        {
            // This public method returns motor powers, not efforts. When locked it returns a
            // 6-vector whatever dof is.
            if (!this.checkAuth())
            {
                return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
            }

            // No external force or moment is applied. f and n refer to the same vector, which the
            // routine only reads.
            MathNet.Numerics.LinearAlgebra.Double.DenseVector zeros =
                MathNet.Numerics.LinearAlgebra.Double.DenseVector
                .Create(3, i => 0.0);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector f = zeros;
            MathNet.Numerics.LinearAlgebra.Double.DenseVector n = zeros;

            return potencias_newton_euler(q, qp, qpp, f, n);
        }//power()

        /// <summary>
        /// Calcula los pares (esfuerzos) en los motores con el algoritmo
        /// recursivo de Newton - Euler, dada la posicion (q) [rad],
        /// la velocidad (qp) [rad/s] y la aceleracion (qpp) [rad/s2],
        /// sin fuerzas ni pares externos.
        /// </summary>
        /// <param name="q">vector de posicion (angular) [rad]</param>
        /// <param name="qp">vector de velocidad (angular) [rad/s]</param>
        /// <param name="qpp">vector de aceleracion (angular) [rad/s2]</param>
        /// <returns></returns>
        public MathNet.Numerics.LinearAlgebra.Double.DenseVector
            torque(
            MathNet.Numerics.LinearAlgebra.Double.DenseVector q,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qp,
            MathNet.Numerics.LinearAlgebra.Double.DenseVector qpp)
        {
            // When locked it returns a zero 6-vector. When unlocked it returns motor efforts,
            // whereas power returns powers.
            if (!this.checkAuth())
            {
                return new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
            }

            MathNet.Numerics.LinearAlgebra.Double.DenseVector zeros =
                MathNet.Numerics.LinearAlgebra.Double.DenseVector
                .Create(3, i => 0.0);
            MathNet.Numerics.LinearAlgebra.Double.DenseVector f = zeros;
            MathNet.Numerics.LinearAlgebra.Double.DenseVector n = zeros;

            return pares_newton_euler(q, qp, qpp, f, n);
        }//torque()
    }
}
