/*
 * Feeds synthetic sine waves into a Goertzel detector and prints the result for each frequency. A
 * sine of a chosen frequency is written into a shared buffer, each sample is passed to
 * ProcessSample, and the real and imaginary parts and magnitudes are read back. ResetGoertzel is
 * then called, because one detector is reused across frequencies. Test tunes a detector to 941 Hz
 * with 205 samples at 8000 Hz and sweeps the input frequency up to double that.
 */
namespace BrivaNor.ZMath.Goertz
{
    using System;
    using System.Diagnostics;
    /// <summary>
    /// Supports the simple implementation of the Goertzel algorithm for a frequency
    ///  bin.
    /// </summary>
    /// <remarks>
    /// <para>
    /// http://en.wikipedia.org/wiki/Goertzel_algorithm.
    /// </para>
    /// </remarks>
    public class TestGoertzel
    {
        private float[] testData;

        public int N;

        public int SampleRate;

        public TestGoertzel(int n, int sampleRate)
        {
            N = n;
            SampleRate = sampleRate;
            // The buffer holds exactly N samples, the same count that Generate writes and the test
            // loops read.
            testData = new float[N];
        }

        private void Generate(float frequency)
        {
            // Phase step in radians per sample, 2π·frequency/SampleRate. For example, 941 Hz at
            // 8000 Hz gives about 0.739 radians per sample.
            double f = frequency * (2 * System.Math.PI / SampleRate);
            for (int i = 0; i < N; i++)
                testData[i] = (float)(1.0 * System.Math.Sin((i * f)));
        }

        private void GenerateAndTest(Goertzel g, float frequency)
        {
            Debug.Print("For test frequency {0}:", frequency);
            Generate(frequency);
            for (int i = 0; i < N; i++)
            {
                g.ProcessSample(testData[i]);
            }

            float x, y;
            g.GetRealImag(out x, out y);
            Debug.Print("real = {0} imag = {1}", x, y);

            float mag2 = (x * x + y * y);
            Debug.Print("Relative magnitude squared = {0}", mag2);
            float mag = (float)System.Math.Sqrt(mag2);
            Debug.Print("Relative magnitude = {0}", mag);

            // Prints the detector's own squared magnitude next to the one computed from the real
            // and imaginary parts, so the two can be compared.
            mag2 = g.GetMagnitudeSquared();
            Debug.Print("Relative magnitude squared = {0}", mag2);
            mag = (float)System.Math.Sqrt(mag2);
            Debug.Print("Relative magnitude = {0}\n", mag);

            g.ResetGoertzel();
        }

        private void GenerateAndTest2(Goertzel g, float frequency)
        {
            Debug.Write(String.Format("Freq={0}   ", frequency));
            Generate(frequency);
            for (int i = 0; i < N; i++)
            {
                g.ProcessSample(testData[i]);
            }

            float x, y;
            g.GetRealImag(out x, out y);

            float mag2 = (x * x + y * y);
            Debug.Write(String.Format("rel mag^2={0}   ", mag2));
            float mag = (float)System.Math.Sqrt(mag2);
            Debug.Print("rel mag={0}", mag);

            g.ResetGoertzel();
        }

        public static void Test()
        {
            float lowTone = 941;
            Goertzel g941 = new Goertzel(205, 8000, lowTone);

            TestGoertzel t = new TestGoertzel(205, 8000);
            float freq;
            // Each step multiplies the frequency by a fixed ratio. The sweep stops once the
            // frequency passes 1882 Hz, twice the tuned tone.
            for (freq = lowTone; freq <= lowTone * 2; freq *= 1.0594351f)
            {
                t.GenerateAndTest2(g941, freq);
            }
        }
    }
}
