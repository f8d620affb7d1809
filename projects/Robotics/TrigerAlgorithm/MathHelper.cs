/*
 * Computes a signed distance along a line. The point is projected onto the line through two
 * positions, and the distance from the second position to that projection is positive when the
 * projection lies beyond it.
 */
using System;

namespace TrigerAlgorithm {
    public static class MathHelper {
        private static bool FindPointProjection(float lineX1, float lineY1, float lineZ1, float lineX2, float lineY2, float lineZ2,
            float pointX, float pointY, float pointZ,
            out float projX, out float projY, out float projZ) {
            projX = float.NaN; projY = float.NaN; projZ = float.NaN;

            float cx = lineX2 - lineX1;
            float cy = lineY2 - lineY1;
            float cz = lineZ2 - lineZ1;

            if (cx == 0 && cy == 0 && cz == 0) { return false; }

            // The projection parameter is t = -((P1 - P) · c) / |c|^2, which places the projection
            // at P1 + t * c.
            float mult = -((lineX1 - pointX) * cx + (lineY1 - pointY) * cy + (lineZ1 - pointZ) * cz) / (cx * cx + cy * cy + cz * cz);

            projX = cx * mult + lineX1;
            projY = cy * mult + lineY1;
            projZ = cz * mult + lineZ1;
            
            return true;
        }

        /// <summary>
        /// Here a is the distance from the projection to the end, b is the segment length, and c is
        /// the distance from the start to the projection. Example: ends (0,0,0) and (10,0,0) with
        /// projection (30,0,0) give a = 20, b = 10, c = 30, so the result is +20; projection
        /// (5,0,0) gives -5.
        /// </summary>
        private static float DistanceFromVectorToPoint(float vecX1, float vecY1, float vecZ1, float vecX2, float vecY2, float vecZ2,
                                        float pointX, float pointY, float pointZ) {
            float a = Distance(pointX, pointY, pointZ, vecX2, vecY2, vecZ2);
            float b = Distance(vecX1, vecY1, vecZ1, vecX2, vecY2, vecZ2);
            float c = Distance(vecX1, vecY1, vecZ1, pointX, pointY, pointZ);

            if (c >= b && c >= a) {
                return a;
            } else {
                return -a;
            }
        }

        private static float Distance(float pointX1, float pointY1, float pointZ1, float pointX2, float pointY2, float pointZ2) {
            float dx = pointX2 - pointX1, dy = pointY2 - pointY1, dz = pointZ2 - pointZ1;

            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static bool DistanceFromVectorToProjection(
                float vecX1, float vecY1, float vecZ1,
                float vecX2, float vecY2, float vecZ2,
                float pointX, float pointY, float pointZ,
                out float dist) {

            dist = float.NaN;

            float projX, projY, projZ;
            // Fails only when both line positions coincide.
            if (!FindPointProjection(vecX1, vecY1, vecZ1, vecX2, vecY2, vecZ2, pointX, pointY, pointZ, out projX, out projY, out projZ)) {
                return false;
            }

            dist = DistanceFromVectorToPoint(vecX1, vecY1, vecZ1, vecX2, vecY2, vecZ2, projX, projY, projZ);
            return true;
        }
    }
}
