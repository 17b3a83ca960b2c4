using System;

namespace SiMoRob
{
    public static class GlobalMembersRobot
    {
        /// <summary>
        /// True when the DH table has the geometry inv_kin_PUMA solves in closed form: six mobile
        /// revolute joints without offsets, alpha = [π/2, 0, -π/2, π/2, -π/2, 0], no a on links
        /// 1, 4, 5 and 6 and no d on link 5 (the wrist axes meet in one point).
        /// </summary>
        public static bool Puma_DH(Robot_basic robot)
        {
            const double TOL = 1e-6;
            double[] alpha = { Math.PI / 2, 0, -Math.PI / 2, Math.PI / 2, -Math.PI / 2, 0 };
            Link[] links = robot.links;
            if (links.Length != 6)
            {
                return false;
            }
            for (int i = 0; i < 6; i++)
            {
                if (links[i].joint_type != 0 || links[i].immobile
                    || Math.Abs(links[i].joint_offset) > TOL || Math.Abs(links[i].alpha - alpha[i]) > TOL)
                {
                    return false;
                }
            }
            return Math.Abs(links[0].a) < TOL && Math.Abs(links[3].a) < TOL && Math.Abs(links[4].a) < TOL
                && Math.Abs(links[5].a) < TOL && Math.Abs(links[4].d) < TOL;
        }
    }
}
