/*
 * Converts between raw A-scan units and display units: ADC counts to percent of SampleMax on the Y
 * axis, and sample indices to microseconds or millimetres on the X axis using SampleRateMhz and
 * SpeedOfSoundMetersPerSec. Each conversion is a static method that takes every parameter, plus an
 * instance overload that passes in the current property values. The X conversions clamp their
 * results at zero, while the Y conversion from ADC does not.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class AscanUnitsHelper : IValueConverter
    {
        public int SpeedOfSoundMetersPerSec { get; set; } = 5900;

        public int SampleRateMhz { get; set; } = 100;

        public int SampleMax { get; set; } = 2048;

        public PlotXUnitsEnum PlotXUnits { get; set; }

        public PlotYUnitsEnum PlotYUnits { get; set; }

        public static double FromAdcValue(int adcValue, PlotYUnitsEnum plotYUnits, int sampleMax)
        {
            switch (plotYUnits)
            {
                case PlotYUnitsEnum.Percent:
                    // Percent of full scale, rounded to one decimal: ADC 1024 with sampleMax 2048
                    // gives 50.0. An unlisted unit throws.
                    return Math.Round(100.0*adcValue/sampleMax, 1);
                case PlotYUnitsEnum.AdcValue:
                    return adcValue;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public double FromAdcValue(int adcValue)
        {
            return FromAdcValue(adcValue, PlotYUnits, SampleMax);
        }

        public static int ToAdcValue(double value, PlotYUnitsEnum plotYUnits, int sampleMax)
        {
            switch (plotYUnits)
            {
                case PlotYUnitsEnum.Percent:
                    // Inverse of the percent case, rounded to the nearest count and floored at 0:
                    // 50 % of 2048 gives 1024.
                    return Math.Max((int)Math.Round((value*sampleMax/100)), 0);
                case PlotYUnitsEnum.AdcValue:
                    // The cast truncates toward zero, so 12.9 becomes 12.
                    return (int)value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public int ToAdcValue(double value)
        {
            return ToAdcValue(value, PlotYUnits, SampleMax);
        }

        public static int ToSamples(double value, PlotXUnitsEnum units, int sampleRateMhz, int speedOfSoundMetersPerSec)
        {
            switch (units)
            {
                case PlotXUnitsEnum.μS:
                    // Microseconds times samples per microsecond, and the int cast truncates: 2.57
                    // at 100 MHz gives 257.
                    return Math.Max((int)(value*sampleRateMhz), 0);
                case PlotXUnitsEnum.mm:
                    // Millimetres to samples through the sound speed: 5 mm at 100 MHz and 5900 m/s
                    // gives 5*1000*100/5900 = 84.7, truncated to 84.
                    return Math.Max((int)(value*1000*sampleRateMhz/speedOfSoundMetersPerSec), 0);
                case PlotXUnitsEnum.samples:
                    return Math.Max((int)(value), 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        public int ToSamples(double value)
        {
            return ToSamples(value, PlotXUnits, SampleRateMhz, SpeedOfSoundMetersPerSec);
        }

        public double FromSamples(int value)
        {
            return FromSamples(value, PlotXUnits, SampleRateMhz, SpeedOfSoundMetersPerSec);
        }

        public static double FromSamples(int value, PlotXUnitsEnum units, int sampleRateMhz, int speedOfSoundMetersPerSec)
        {
            switch (units)
            {
                case PlotXUnitsEnum.μS:
                    // Rounded to two decimals: 250 samples at 100 MHz gives 2.5.
                    return Math.Max(Math.Round(value / (double)(sampleRateMhz),2), 0);
                case PlotXUnitsEnum.mm:
                    // Reverse of the millimetre case, rounded to 0.1: 84 samples gives
                    // 84*5900/100000 = 4.956, shown as 5.0.
                    return Math.Max(Math.Round((((double)value) * speedOfSoundMetersPerSec / (sampleRateMhz*1000)), 1), 0);
                case PlotXUnitsEnum.samples:
                    return Math.Max(value, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 2;
        }
    }
}
