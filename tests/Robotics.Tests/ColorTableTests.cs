/*
 * These tests check how ColorFunction maps an amplitude onto a user color table. The table's keys
 * are percentages of its maxValue, and colors between two stops are interpolated per channel.
 * Threshold and gain are also applied as percentages of maxValue, and GetValueGL packs the result
 * into a uint with alpha in the top byte and red in the lowest. Clone is checked for making a deep
 * copy of the table.
 */
using System.Collections.Generic;
using System.Drawing;
using ColorTables;
using Xunit;

namespace Robotics.Tests
{
    public class ColorTableTests
    {
        private static ColorTable BlackToWhite()
        {
            // The table has two stops, at 0 and 100 percent, and a maxValue of 1000. An amplitude
            // of 500 therefore lies halfway between the stops, and each channel is 10 + 0.5 × 200.
            var table = new ColorTable(new List<float> { 0, 100 }, new List<Color> { Color.FromArgb(10, 20, 30), Color.FromArgb(210, 220, 230) });
            table.maxValue = 1000;
            return table;
        }

        [Fact]
        public void UserTableInterpolatesAndThresholdGainAndGlPackingApply()
        {
            var function = new ColorFunction();
            function.SetUserColorTable(BlackToWhite());

            Assert.Equal(Color.FromArgb(110, 120, 130).ToArgb(), function.GetValue(500).ToArgb());
            // The value is packed as A, B, G, R from high byte to low. At 0 that gives FF, 1E
            // (30), 14 (20), 0A (10).
            Assert.Equal(0xFF1E140Au, function.GetValueGL(0));
            // An amplitude of 400 is 40 percent of the range, so red is 10 + 0.4 × 200 = 90
            // (0x5A), green 100 (0x64) and blue 110 (0x6E).
            Assert.Equal(0xFF6E645Au, function.GetValueGL(400));
            function.SetThreshold(50);
            // A threshold of 50 percent is 500 of 1000, so 400 falls below it and packs to 0, with
            // alpha 0 as well.
            Assert.Equal(0u, function.GetValueGL(400));

            function.SetThreshold(10);
            // A threshold of 10 percent is 100, so 99 is expected to come out fully transparent
            // and 100 fully opaque.
            Assert.Equal(0, function.GetValue(99).A);
            Assert.Equal(255, function.GetValue(100).A);

            function.SetGain(20 * (float)System.Math.Log10(2)); // the table now ends at half the amplitude
            // 20·log10(2) dB is a factor of 2. At that gain, 600 becomes 1200, which is past the
            // last stop and takes its color, and 250 becomes 500, which gives the midpoint color
            // again.
            Assert.Equal(Color.FromArgb(210, 220, 230).ToArgb(), function.GetValue(600).ToArgb());
            Assert.Equal(Color.FromArgb(110, 120, 130).ToArgb(), function.GetValue(250).ToArgb());
        }

        [Fact]
        public void CloneCopiesTheTable()
        {
            var table = BlackToWhite();
            var clone = (ColorTable)table.Clone();
            // The original is changed only after cloning. The clone keeping the keys {0, 100}
            // shows that the clone does not share the original's dictionary.
            table.table[50] = Color.Red;

            Assert.Equal(1000, clone.maxValue);
            Assert.Equal(new[] { 0f, 100f }, clone.table.Keys);
            Assert.Equal(Color.FromArgb(210, 220, 230), clone.table[100]);
            // Cloning a named table is expected to keep its name as its string form.
            Assert.Equal("GrayScale", ColorTable.GrayScale.Clone().ToString());
        }
    }
}
