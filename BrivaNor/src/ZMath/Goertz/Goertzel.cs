/*
 * Runs the Goertzel recurrence to measure how strongly one frequency occurs in a block of samples:
 * the constructor fixes the nearest DFT bin for N samples and resets the state, then ProcessSample
 * is fed one sample at a time, and the magnitude or parts describe that bin once N samples have
 * gone in.
 */
using System;
using System.Diagnostics;

namespace BrivaNor.ZMath.Goertz
{
    public class Goertzel
    {
        public float SampleRate;
        public int N; // počet vzorků, na kterých se počítá Goertzelův filtr

        double coeff; // vypočtené parametry
        double Q1, Q2;
        double sine, cosine;

        public Goertzel(int n, int sampleRate, float freq)
        {
            N = n;
            SampleRate = sampleRate;

            // spočítej parametry
            float floatN = N;
            // Rounds to the nearest bin: N 205 at 8000 Hz for 697 Hz gives 17.86, so k is 18.
            int k = (int)(0.5 + ((floatN * freq) / SampleRate));
            double omega = 2.0 * Math.PI * k / floatN;
            sine = Math.Sin(omega);
            cosine = Math.Cos(omega);
            coeff = 2.0 * cosine; // Math.Cos(omega)

            Debug.Print("For SAMPLING_RATE = {0}", SampleRate);
            Debug.Print(" N = {0}", N);
            Debug.Print(" and FREQUENCY = {0},\n", freq);
            Debug.Print("k = {0} and coeff = {1}\n\n", k, coeff);

            ResetGoertzel();
        }

        public void ResetGoertzel()
        {
            Q2 = 0;
            Q1 = 0;
        }

        public void ProcessSample(float sample)
        {
            double Q0 = coeff * Q1 - Q2 + sample;
            Q2 = Q1;
            Q1 = Q0;
        }

        public void GetRealImag(out float realPart, out float imagPart)
        {
            realPart = (float)(Q1 - Q2 * cosine);
            imagPart = (float)(Q2 * sine);
        }

        public float GetMagnitude()
        {
            // Squared magnitude is Q1² + Q2² − Q1·Q2·coeff, which needs no complex parts.
            return (float)Math.Sqrt(Q1 * Q1 + Q2 * Q2 - Q1 * Q2 * coeff);
        }

        public float GetMagnitudeSquared()
        {
            return (float)(Q1 * Q1 + Q2 * Q2 - Q1 * Q2 * coeff);
        }
    }
}
