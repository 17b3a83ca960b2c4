/*
 * Places a two-segment leg from its lengths, a total offset, a base position, a surface rotation
 * and a pivot, giving a foot point and two tip points in world space. Initialize splits the total
 * offset between the segments and turns each length and offset into a straight-line reach.
 * ComputeSurfaceNormal sets the direction along which the base is pushed by the clearance.
 * UpdatePose then derives the anchor, heading and target and intersects two spheres to place the
 * foot. All state lives in private fields, so the setters, Initialize and ComputeSurfaceNormal
 * must run before UpdatePose reads their results.
 */
using System;
using SharpDX;

namespace App.Legs
{
    internal class LegSolver
    {
        private Vector3 anchorPoint;
        private SharpDX.Vector3 basePosition;
        private float frontLength;
        private float rearLength;
        /// <summary>
        /// Each reach is the hypotenuse of a segment length and its offset, set only by Initialize
        /// and read by UpdatePose.
        /// </summary>
        private float frontReach;
        private float rearReach;
        private SharpDX.Vector3 frontTip;
        private SharpDX.Vector3 rearTip;
        private SharpDX.Vector3 pivotPosition;
        private float totalOffset;
        private float frontOffset;
        private float rearOffset;
        private float clearance;
        /// <summary>
        /// Set only by Initialize; UpdatePose does not check it.
        /// </summary>
        public bool IsInitialized;
        private SharpDX.Vector3 footPoint;
        private SharpDX.Vector3 surfaceNormal;
        private float stepForward;
        private float stepSide;
        private float heading;
        /// <summary>
        /// Sine and cosine of the heading, taken directly from the normalized pivot-to-anchor
        /// vector in the XZ plane, so UpdatePose can project onto the heading without trigonometry.
        /// </summary>
        private float headingSin;
        private float headingCos;
        private SharpDX.Vector3 targetPoint;
        private float pitch;

        public void SetFrontLength(float value)
        {
            frontLength = value;
        }

        public float GetFrontLength()
        {
            return frontLength;
        }

        public void SetRearLength(float value)
        {
            rearLength = value;
        }

        public float GetRearLength()
        {
            return rearLength;
        }

        public void SetClearance(float value)
        {
            clearance = value;
        }

        public void SetBasePosition(Vector3 value)
        {
            basePosition = value;
        }

        public void SetPivotPosition(Vector3 value)
        {
            pivotPosition = value;
        }

        public void SetTotalOffset(float value)
        {
            totalOffset = value;
        }

        public float GetTotalOffset()
        {
            return totalOffset;
        }

        public void SetStepOffset(float forward, float side)
        {
            stepForward = forward;
            stepSide = side;
        }

        public void ComputeSurfaceNormal(Vector3 rotation)
        {
            // SharpDX multiplies row vectors, so the up vector is rotated about X first, then Z,
            // then Y; a zero rotation leaves (0, 1, 0). Until this runs, surfaceNormal is zero and
            // the anchor equals the base position.
            Vector4 transformed = Vector3.Transform(new Vector3(0f, 1f, 0f), 
                Matrix.RotationX(rotation.X) * Matrix.RotationZ(rotation.Z) * Matrix.RotationY(rotation.Y));
            surfaceNormal = Vector3.Normalize(new Vector3(transformed.X, transformed.Y, transformed.Z));
        }

        public float GetPitch()
        {
            return pitch;
        }

        public Vector3 GetFrontTip()
        {
            return frontTip;
        }

        public SharpDX.Vector3 GetRearTip()
        {
            return rearTip;
        }

        /// <summary>
        /// Offsets must be computed before reaches, because the reaches read them. Call this again
        /// after changing lengths or the total offset.
        /// </summary>
        public void Initialize()
        {
            ComputeFrontOffset();
            ComputeRearOffset();
            ComputeFrontReach();
            ComputeRearReach();
            IsInitialized = true;
        }

        public void UpdatePose()
        {
            // The anchor comes first, because the heading points at it, and the heading before
            // the target point, which is rotated by it.
            ComputeAnchorPoint();
            ComputeHeading();
            ComputeTargetPoint();
            float along;
            float across;
            float distance = ComputeAnchorDistance();
            // A zero distance would divide by zero below; returning early keeps the foot and tips
            // from the previous call.
            if (distance <= 0f)
            {
                return;
            }
            // Two-circle intersection: along is the distance along the line from the centre of the
            // frontReach circle, across the perpendicular height. With distance 5, frontReach 4
            // and rearReach 3, along is 0.5 * (5 + 3.2 - 1.8) = 3.2 and across is sqrt(16 - 10.24)
            // = 2.4.
            along = (float)(0.5 * (distance + Math.Pow(frontReach, 2.0) / distance - Math.Pow(rearReach, 2.0) / distance));
            // If the distance exceeds the sum of the reaches or is below their difference, the
            // square-root argument is negative and across becomes NaN.
            across = (float)Math.Sqrt(
                0.5 * (Math.Pow(frontReach, 2.0) + Math.Pow(rearReach, 2.0) - 
                0.5 * Math.Pow(distance, 2.0) - 0.5 * 
                Math.Pow(frontReach, 4.0) / Math.Pow(distance, 2.0) + 
                Math.Pow(frontReach, 2.0) * Math.Pow(rearReach, 2.0) / Math.Pow(distance, 2.0) - 
                0.5 * Math.Pow(rearReach, 4.0) / Math.Pow(distance, 2.0)));
            // Elevation from the target up to the anchor; a zero horizontal distance gives an
            // infinite ratio and a pitch of plus or minus pi/2.
            pitch = (float)Math.Atan((anchorPoint.Y - targetPoint.Y) / 
                Math.Sqrt(Math.Pow(anchorPoint.Z - targetPoint.Z, 2.0) + Math.Pow(anchorPoint.X - targetPoint.X, 2.0)));
            float offsetAngle;
            // Rotating (along, across) by the pitch in the vertical plane gives the foot's
            // horizontal distance and height; at pitch 0 the example gives 3.2 and 2.4. The
            // horizontal part is then split onto X and Z by the heading sine and cosine.
            float horizontal = (float)(Math.Cos(pitch) * along - Math.Sin(pitch) * across);
            float footZ;
            float footY = (float)(Math.Sin(pitch) * along + Math.Cos(pitch) * across);
            float footX = headingSin * horizontal;
            footZ = headingCos * horizontal;
            footPoint.X = footX;
            footPoint.Y = footY;
            footPoint.Z = footZ;
            // The foot is still relative to the pivot here; both tips are built around it before
            // all three points get the pivot added. A w of 0 makes the later Transform calls
            // rotate only.
            Vector4 foot = new Vector4(footPoint.X, footPoint.Y, footPoint.Z, 0f);
            // The angle comes from the front segment alone and is applied to both tips.
            offsetAngle = (float)Math.Atan(frontOffset / frontLength);
            Vector4 front = new Vector4(frontOffset, 0f, 0f, 0f);
            front = Vector4.Transform(front, Matrix.RotationY(offsetAngle));
            front = Vector4.Transform(front, Matrix.RotationY(heading));
            front = Vector4.Add(front, foot);
            Vector4 rear = new Vector4(-rearOffset, 0f, 0f, 0f);
            rear = Vector4.Transform(rear, Matrix.RotationY(offsetAngle));
            rear = Vector4.Transform(rear, Matrix.RotationY(heading));
            rear = Vector4.Add(rear, foot);
            // Replaces the pivot-relative foot with its world position.
            footPoint.X = footX + pivotPosition.X;
            footPoint.Y = footY + pivotPosition.Y;
            footPoint.Z = footZ + pivotPosition.Z;
            frontTip.X = front.X + pivotPosition.X;
            frontTip.Y = front.Y + pivotPosition.Y;
            frontTip.Z = front.Z + pivotPosition.Z;
            rearTip.X = rear.X + pivotPosition.X;
            rearTip.Y = rear.Y + pivotPosition.Y;
            rearTip.Z = rear.Z + pivotPosition.Z;
        }

        public Vector3 GetFootPoint()
        {
            return footPoint;
        }

        public SharpDX.Vector3 GetAnchorPoint()
        {
            return anchorPoint;
        }

        public SharpDX.Vector3 GetTargetPoint()
        {
            return targetPoint;
        }

        public Vector3 GetPivotPosition()
        {
            return pivotPosition;
        }

        public float GetStepForward()
        {
            return stepForward;
        }

        public float GetStepSide()
        {
            return stepSide;
        }

        public float GetHeading()
        {
            return heading;
        }

        private float ComputeAnchorDistance()
        {
            return (float)Math.Sqrt(Math.Pow(anchorPoint.X - targetPoint.X, 2.0) + 
                Math.Pow(anchorPoint.Y - targetPoint.Y, 2.0) + Math.Pow(anchorPoint.Z - targetPoint.Z, 2.0));
        }

        private void ComputeFrontReach()
        {
            // With the length 3 and offset -6 from the split example, the reach is sqrt(9 + 36),
            // about 6.71.
            frontReach = (float)Math.Sqrt(Math.Pow(frontLength, 2.0) + Math.Pow(frontOffset, 2.0));
        }

        private void ComputeRearReach()
        {
            rearReach = (float)Math.Sqrt(Math.Pow(rearLength, 2.0) + Math.Pow(rearOffset, 2.0));
        }

        private void ComputeFrontOffset()
        {
            // The total offset is split in proportion to segment length, and the two offsets always sum
            // to -totalOffset. With lengths 3 and 1 and a total of 8, the offsets are -6 and -2. A zero
            // total length divides by zero.
            frontOffset = frontLength / (frontLength + rearLength) * -totalOffset;
        }

        private void ComputeRearOffset()
        {
            rearOffset = rearLength / (frontLength + rearLength) * -totalOffset;
        }

        private void ComputeAnchorPoint()
        {
            Vector4 anchor = new Vector4(basePosition.X, basePosition.Y, basePosition.Z, 0f);
            Vector4 normal = new Vector4(surfaceNormal.X, surfaceNormal.Y, surfaceNormal.Z, 0f);
            // The base is pushed against the normal by the clearance: base (0, 5, 0), normal (0,
            // 1, 0) and clearance 2 give an anchor of (0, 3, 0).
            normal = -clearance * normal;
            anchor = Vector4.Add(anchor, normal);
            anchorPoint.X = anchor.X;
            anchorPoint.Y = anchor.Y;
            anchorPoint.Z = anchor.Z;
        }

        private void ComputeTargetPoint()
        {
            // RotationY(heading) maps +Z onto the heading direction, so stepSide runs along the
            // pivot-to-anchor direction and stepForward at right angles to it.
            Vector4 target = Vector3.Transform(new Vector3(stepForward, 0f, stepSide), Matrix.RotationY(heading));
            target = Vector4.Add(new Vector4(pivotPosition.X, pivotPosition.Y, pivotPosition.Z, 0f), target);
            targetPoint.X = target.X;
            targetPoint.Y = target.Y;
            targetPoint.Z = target.Z;
        }

        private void ComputeHeading()
        {
            // When the anchor is directly above or below the pivot, the length is zero, both
            // ratios become NaN, no branch matches and heading keeps its previous value.
            float length = (float)Math.Sqrt(
                Math.Pow(anchorPoint.Z - pivotPosition.Z, 2.0) + Math.Pow(anchorPoint.X - pivotPosition.X, 2.0));
            headingSin = (anchorPoint.X - pivotPosition.X) / length;
            headingCos = (anchorPoint.Z - pivotPosition.Z) / length;
            // The branches give heading in [0, 2pi), measured from +Z toward +X: an offset of (1,
            // 0) in X and Z gives pi/2, and (-1, 0) gives 3pi/2.
            if (headingSin > 0f)
            {
                heading = (float)Math.Acos(headingCos);
            }
            if (headingSin < 0f)
            {
                heading = (float)(2 * Math.PI - Math.Acos(headingCos));
            }
            if (headingSin == 0f && headingCos >= 0f)
            {
                heading = 0f;
            }
            if (headingSin == 0f && headingCos < 0f)
            {
                heading = (float)Math.PI;
            }
        }
    }
}
