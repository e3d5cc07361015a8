public class FixedSeedRand : CRand
{
    /// <summary>
    /// Next reduces modulo m in 64-bit arithmetic, so m need not be a power of two; the default
    /// is 2^31.
    /// </summary>
    private uint a = 1103515245, m = 2147483648, c = 12345;

    public void SetStdRandParameters()
    {
        SetTemplateParameters(48271, 2147483647, 0);
    }

    public void SetTemplateParameters(uint a, uint m, uint c)
    {
        this.a = a;
        this.m = m;
        this.c = c;
    }

    /// <summary>
    /// Negative seeds keep their bit pattern, e.g. -1 becomes 4294967295.
    /// </summary>
    public FixedSeedRand(int initialSeedInt) : this((uint)initialSeedInt)
    {}

    public FixedSeedRand(uint initialSeed){
        SetSeed(initialSeed);
    }
    
    private uint initialSeed, state;
    
    public void SetSeed(uint newSeed) {
        initialSeed = newSeed;
        //  write to a separate variable so you can have the first return be equal to the seed
        //  itself if you want to
        state = newSeed;
    }

    public uint GetState()
    {
        return state;
    }
    
    public void SetState(uint newState)
    {
        state = newState;
    }
    
    /// <summary>
    /// Returns min when the range is empty; otherwise the result lies in [min, max), e.g. state 7,
    /// min 2, max 5 gives 2 + 7 % 3 = 3.
    /// </summary>
    public override int RandomInt(int min, int max) {
        if (min >= max) return min;
        uint u = Next();
        return min + (int)((long)u % (max - min));
    }
    
    public override long RandomLong()
    {
        return Next();
    }

    public override float RandomFloat() {
        return (float)Next() / (float)(m);
    }

    private uint Next() {
        // This next expression is equivalent to 
        //     (x * a + c) % m
        // except that it won't overflow when doing it.
        // It computes the product and sum in 64 bits
        // before reducing.
        state = (uint)(((ulong)a * state + c) % m);
        return state;
    }
}
