/*
 * A seeded System.Random that counts calls to its overridden methods. When the debugStateRandom
 * command-line value is 1, it also logs each result with the call count and arguments, so the
 * sequences of two generators can be compared line by line.
 */
using LogModuleConfigs;
using System;
using System.Text;

public class StateRandom : Random
{
    private class Log : LogModule<LogModuleConfigs.StateRandom> { }

    public int Seed { get; private set; }
	private static int debugStateRandom = -1;

	//simple debug to track state of two random generators
	private static bool ShouldDebugStateRandom
	{
		get
		{
			// -1 means the flag has not been read yet; it is parsed once and cached, and a missing
			// or non-integer value turns logging off.
			if(debugStateRandom == -1)
			{
				if(!int.TryParse(CommandLine.Get("debugStateRandom"), out debugStateRandom))
				{
					//the arg was not passed or the passed value was not an integer
					debugStateRandom = 0;
				}
			}
			return debugStateRandom == 1;
		}
	}

    private int numberOfInvokes = 0;
    public int NumberOfInvokes
    {
        get
        {
            return numberOfInvokes;
        }
    }

    public StateRandom(int Seed, int forward = 0)
        : base(Seed)
    {
        this.Seed = Seed;

		if(ShouldDebugStateRandom)
		{
			Log.i("StateRandom debug: seed: {0}, fowrard: {1}", Seed, forward);
		}

        // Skips ahead by forward draws; each Next(0) returns 0 but still consumes a value from the
        // base generator and adds to NumberOfInvokes.
        for (int i = 0; i < forward; ++i)
        {
            Next(0);
        }
    }

    public override int Next(int maxValue)
    {
        ++numberOfInvokes;

        return DebugStateRandom(base.Next(maxValue), maxValue);
    }

    public override int Next(int minValue, int maxValue)
    {
        ++numberOfInvokes;
        return DebugStateRandom(base.Next(minValue, maxValue), minValue, maxValue);
    }

    /// <summary>
    /// A whole buffer counts as one invocation, whatever its length.
    /// </summary>
    public override void NextBytes(byte[] buffer)
    {
        ++numberOfInvokes;

        base.NextBytes(buffer);
        DebugStateRandomBytes(buffer);
    }

    public override double NextDouble()
    {
        ++numberOfInvokes;

        return DebugStateRandom(base.NextDouble());
    }


	//simple debug to track state of two random generators
	private T DebugStateRandom<T>(T value, params int[] inputValues)
	{
		if(ShouldDebugStateRandom)
		{
			StringBuilder sb = new StringBuilder();
			// For example, a fifth call Next(3, 10) that returns 7 logs: StateRandom debug
			// (Int32): numberOfInvokes: 5, value: 7, inputValues (2): [3;10]. NextDouble passes no
			// arguments, so its line ends after the value.
			sb.AppendFormat("StateRandom debug ({0}): numberOfInvokes: {1}, value: {2}", typeof(T).Name, numberOfInvokes, value);

			if (inputValues != null && inputValues.Length > 0)
			{
				sb.AppendFormat(", inputValues ({0}): [", inputValues.Length);

				bool isFirst = true;
				foreach(int inputValue in inputValues)
				{
					if(isFirst)
					{
						isFirst = false;
					}
					else
					{
						sb.Append(";");
					}

					sb.AppendFormat("{0}", inputValue);
				}

				sb.Append("]");
			}

			Log.i(sb);
		}

		return value;
	}

	//simple debug to track state of two random generators
	private void DebugStateRandomBytes(byte[] buffer)
	{
		if(ShouldDebugStateRandom)
		{
			Log.i("StateRandom debug (byte[]): numberOfInvokes: {0}, value: {1}", numberOfInvokes, buffer == null? "null buffer" : buffer.ToBase64String());
		}
	}
}
