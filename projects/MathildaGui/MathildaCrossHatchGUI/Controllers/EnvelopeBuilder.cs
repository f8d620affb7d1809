/*
 * Computes the amplitude envelope of a sampled signal with an FFT-based Hilbert transform. The
 * input is transformed, each bin is rotated by a quarter turn, and the inverse transform gives the
 * quadrature signal. Each output sample is the magnitude of that quadrature sample paired with the
 * original sample.
 */
using System;
using AcousticInspectionDataTypes;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Представляет собой сервис для построения огибающей. Преобразователь данных.
    /// </summary>
    class EnvelopeBuilder
    {
        /// <summary>
        /// Глобальный статический метод. Создаётся экземпляр класса векторов сигналов. Превращение в комплексные числа. Произведение дискретного фурье-преобразования
        /// </summary>
        public static AcousticInspectionVector BuildEnvelope(AcousticInspectionVector vector)
        {
            var vectorLength = vector.Count;
            var complexVector = new Complex32[vectorLength];
            var envelopeVector = new AcousticInspectionVector(vectorLength);

            for (int i = 0; i < vectorLength; i++)
            {
                complexVector[i] = new Complex32(vector[i], 0);
            }

            Fourier.Forward(complexVector);
            var half_index = vectorLength / 2;

            for (int i = 0; i < vectorLength; i++)
            {
                float im = complexVector[i].Imaginary;
                float re = complexVector[i].Real;

                // Bins 0..half_index are multiplied by -i and the rest by +i. For a length of 8,
                // bins 0–4 get -i and bins 5–7 get +i.
                if (i <= half_index)
                {
                    re = -re;
                }
                else
                {
                    im = -im;
                }

                // The real and imaginary parts are swapped here, which completes the
                // multiplication by ±i.
                complexVector[i] = new Complex32(im, re);
            }

            Fourier.Inverse(complexVector);

            for (int i = 0; i < vectorLength; i++)
            {
                float src = vector[i];
                // The real part after the inverse transform is the Hilbert-transformed sample.
                float im = complexVector[i].Real;

                // The cast to short truncates toward zero.
                envelopeVector.Add((short)Math.Sqrt(Math.Pow(src, 2) + Math.Pow(im, 2)));
            }

            return envelopeVector;
        }
    }
}
