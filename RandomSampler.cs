using System;

/// <summary>
/// Wraps System.Random; the stored seed is kept separately and never reseeds rnd.
/// </summary>
public sealed class RandomSampler
{
    private int RANDOM_NUMBER_GENERATOR_SEED;
    private int randomNumberSerialNumber;
    private double storedRandomGaussian;
    private Random rnd;
    private int shuffleStart;
    private int shuffleTemp;
    private int shuffleIndex;
    private int shuffleStep;
    private int shuffleCount;
    public RandomSampler()
    {
        randomNumberSerialNumber = 0;
        rnd = new Random();
        // The stored seed is the negated draw, and SetSeed changes only this stored value.
        RANDOM_NUMBER_GENERATOR_SEED = -rnd.Next();
    }
    public RandomSampler(int a)
    {
        randomNumberSerialNumber = 0;
        rnd = new Random(a);
        RANDOM_NUMBER_GENERATOR_SEED = -a;
    }
    
    /// <summary>
    /// Get Seed
    /// </summary>
    public int GetSeed()
    {
        return RANDOM_NUMBER_GENERATOR_SEED;
    }
    /// <summary>
    /// Set seed
    /// </summary>
    public void SetSeed(int a)
    {
        RANDOM_NUMBER_GENERATOR_SEED = a;
    }
    /// <summary>
    /// Generate uniform [0,1] random number
    /// </summary>
    public double NextUniform()
    {
        return rnd.NextDouble();
    }
    /// <summary>
    /// Judge if a ranomd value is less than given value (1 or 0)
    /// </summary>
    public bool NextBernoulli(double m)
    {
        // Short-circuits m of 1 so the result is true even when the draw lands on the top of the
        // range.
        if(m==1d) return true;
        return (NextUniform()<=m);
    }
    /// <summary>
    /// generate a, b betewwen random value: a <= r <= b
    /// </summary>
    public double NextRange(double a, double b)
    {
        return a+(b-a)*NextUniform();
    }
    /// <summary>
    /// Generate uniform random number between integer [a, b)
    /// </summary>
    public int NextInt(int a, int b)
    {
        // Rounding down gives values in [a, b) when a <= b, negative ones too; for example
        // NextInt(0, 5) yields 0 to 4.
        return (int)Math.Floor(a+(b-a)*NextUniform());
    }
    /// <summary>
    /// Normal deviate scaled by the given standard deviation
    /// </summary>
    public double NextGaussian(double i)
    {
        // The polar method yields two deviates per accepted pair; the second is cached and
        // returned on the next call.
        if(randomNumberSerialNumber==0)
        {
            double k, j, x, y;
            do
            {
                x = 2.0*NextUniform()-1;
                y = 2.0*NextUniform()-1;
                j = x*x+y*y;
            }while(j>=1.0 || j==0.0);
            k=Math.Sqrt(-2.0*Math.Log(j)/j);
            storedRandomGaussian = x*k*i;
            randomNumberSerialNumber = 1;
            return y*k*i;
        }
        else
        {
            randomNumberSerialNumber = 0;
            return storedRandomGaussian;
        }
    }
    /// <summary>
    /// Randomly permute the first s entries of the array
    /// </summary>
    public void Shuffle(int[] rows, int s)
    {
        // Indices are one-based, so every array access subtracts 1.
        shuffleStart = 1;
        shuffleStep = 1;
        shuffleCount = (s-shuffleStart+shuffleStep)/shuffleStep;
        while(shuffleCount > 0)
        {
            // Picks a position from shuffleStart to s, both included, then swaps it into place, as
            // in a Fisher-Yates pass.
            shuffleIndex = (int)((s-shuffleStart+1)*NextUniform()+shuffleStart);
            shuffleTemp = rows[shuffleIndex-1];
            rows[shuffleIndex-1] = rows[shuffleStart-1];
            rows[shuffleStart-1] = shuffleTemp;
            shuffleCount--;
            shuffleStart += shuffleStep;
        }
    }
}
