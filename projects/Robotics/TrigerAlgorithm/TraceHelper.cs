/*
 * Writes diagnostic lines through System.Diagnostics.Trace. The output covers the current raster
 * point, velocity and delay distance, the previous and current samples with their shifted
 * coordinates, and the distance and time to a raster point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TrigerAlgorithm {
    public static class TraceHelper {
        public static void CurrentRasterPoint(List<List<RasterPoint>> raster, 
            int k, int i) {
                // A blank line separates each raster point's block of trace output.
                Trace.WriteLine("");
                Trace.WriteLine(String.Format("r[{0}, {1}] = {2}", k, i, RasterPointToString(raster[k][i])));
        }

        private static string RasterPointToString(RasterPoint p) {
            return String.Format("[X = {0}, Y = {1}, Z = {2}]", p.X, p.Y, p.Z);
        }

        internal static void VelocityDelayDistance(float velocity, float delayDistance) {
            Trace.WriteLine(String.Format("velocity = {0}; delayDistance = {1}", velocity, delayDistance));
        }

        internal static void CurrentLandaliaPoints(LANDALIAPoint landaliaPointPrev, LANDALIAPoint landaliaPointCurr,
                float realLandaliaPointPrevX, float realLandaliaPointPrevY, float realLandaliaPointPrevZ,
                float realLandaliaPointCurrX, float realLandaliaPointCurrY, float realLandaliaPointCurrZ) {
            // The raw samples are printed as the points format themselves; the shifted coordinates
            // are formatted here as X, Y, Z.
            Trace.WriteLine(String.Format("Previous LANDALIA point = {0}; real = {1}",
                landaliaPointPrev, CoordinatesToString(realLandaliaPointPrevX, realLandaliaPointPrevY, realLandaliaPointPrevZ)));

            Trace.WriteLine(String.Format("Current LANDALIA point = {0}; real = {1}",
                landaliaPointCurr, CoordinatesToString(realLandaliaPointCurrX, realLandaliaPointCurrY, realLandaliaPointCurrZ)));
        }

        private static String CoordinatesToString(float x, float y, float z) {
            return String.Format("[X = {0}, Y = {1}, Z = {2}]", x, y, z);
        }

        internal static void DistanceTimeToRasterPoint(float distance, float time) {
            Trace.WriteLine(String.Format("To raster point: distance = {0}, time = {1}",
                distance, time));
        }
    }
}
