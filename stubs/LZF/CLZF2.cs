// Replacement for the CLZF2 LZF library: decompression of a raw LZF stream (literal runs and back
// references).
using System;
using System.Collections.Generic;

public static class CLZF2
{
    public static byte[] Decompress(byte[] input)
    {
        var output = new List<byte>(input.Length * 2);
        int i = 0;
        while (i < input.Length)
        {
            int control = input[i++];
            if (control < 32)
            {
                for (int end = i + control + 1; i < end; i++)
                    output.Add(input[i]);
                continue;
            }
            int length = control >> 5;
            if (length == 7)
                length += input[i++];
            int from = output.Count - ((control & 0x1f) << 8) - input[i++] - 1;
            if (from < 0)
                throw new ArgumentException("LZF back reference before the start of the data");
            for (int n = 0; n < length + 2; n++)
                output.Add(output[from + n]);
        }
        return output.ToArray();
    }
}
