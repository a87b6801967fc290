/*
 * Keeps the latest samples in a fixed-size ring buffer beside a running sum, so reading the
 * average never re-adds the whole buffer.
 */
namespace CYLATO
{
    public class RollingAverage
    {
        private float[] sampleValues;
        /// <summary>
        /// Slots filled so far, at most the buffer length; dividing by it keeps early averages from
        /// counting empty slots.
        /// </summary>
        private int sampleCount;
        private float valueSum;
        private int currentPosition;

        public RollingAverage(int sampleCount)
        {
            this.sampleValues = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {
            valueSum -= sampleValues[currentPosition];
            valueSum += newValue;
            sampleValues[currentPosition] = newValue;

            currentPosition++;
            if (currentPosition > sampleCount)
            {
                sampleCount = currentPosition;
            }
            // Each wrap rebuilds the sum from the buffer, dropping float rounding drift.
            if (currentPosition >= sampleValues.Length)
            {
                currentPosition = 0;
               valueSum=0; 
        foreach (float value in sampleValues)
                {
                                    valueSum += value;
                }
            }
        }

        public float AverageValue
        {
            get
            {
                if (sampleCount == 0)
                {
                    return 0;
                }
                return valueSum / (float)sampleCount;
            }
        }
    }
}
