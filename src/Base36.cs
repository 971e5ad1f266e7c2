/*
 * Converts non-negative integers to base-36 strings using digits 0-9 and then A-Z, and parses such
 * strings back into short, int, uint or long. Encode produces digits least significant first. Each
 * parser walks the string reversed, so the character i places from the right is weighted by 36^i.
 */
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// base36 encoding and decoding algorithm
/// </summary>
public static class Base36
{
    /// <summary>
    /// A character's index in this string is its digit value, so 'A' is 10 and 'Z' is 35.
    /// </summary>
    const string CharList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>
    /// Encodes any Int64 to Base36 notation
    /// </summary>
    public static string Encode(long input)
    {
        if (input < 0) throw new ArgumentOutOfRangeException("input", input, "Input cannot be negative");

        char[] digits = CharList.ToCharArray();
        // Zero needs its own case because the loop below would emit no digits for it.
        if (input == 0) return digits[0].ToString();
        // Remainders come out least significant first, and the stack reverses them; for 71, 71 %
        // 36 = 35 gives 'Z', then 71 / 36 = 1 gives '1', so the result is "1Z".
        var result = new Stack<char>();
        while (input != 0)
        {
            result.Push(digits[input % 36]);
            input /= 36;
        }
        return new string(result.ToArray());
    }

    public static short ToShort(string input)
    {
        // Reversing puts the rightmost digit at position 0, so "1Z" sums 35 * 1 + 1 * 36 = 71.
        var reversed = input.Reverse();
        short result = 0;
        int pos = 0;
        foreach (char c in reversed)
        {
            result += (short) (CharList.IndexOf(c) * Pow(36, pow: pos));
            pos++;
        }
        return result;
    }

    public static long ToLong(string input)
    {
        var reversed = input.Reverse();
        long result = 0;
        int pos = 0;
        foreach (char c in reversed)
        {
            result += CharList.IndexOf(c) * (long)Math.Pow(36, pos);
            pos++;
        }
        return result;
    }
    
    public static int ToInt(string input)
    {
        var reversed = input.Reverse();
        int result = 0;
        int pos = 0;
        foreach (char c in reversed)
        {
            result += CharList.IndexOf(c) * Pow(36, pos);
            pos++;
        }
        return result;
    }

    public static uint ToUint(string input)
    {
        var reversed = input.Reverse();
        uint result = 0;
        uint pos = 0;
        foreach (char c in reversed)
        {
            result += (uint) CharList.IndexOf(c) * Pow(36, pos);
            pos++;
        }
        return result;
    }

    /// <summary>
    /// Exponentiation by squaring: each set bit of pow multiplies in the current square of x. For
    /// Pow(36, 2), bit 0 is clear and x becomes 1296, then bit 1 takes it, giving 1296.
    /// </summary>
    public static int Pow(int x, int pow)
    {
        var ret = 1;
        while ( pow != 0 )
        {
            if ( ( pow & 1 ) == 1 )
                ret *= x;
            x *= x;
            pow >>= 1;
        }
        return ret;
    }

    public static uint Pow(uint x, uint pow)
    {
        uint ret = 1;
        while ( pow != 0 )
        {
            if ( ( pow & 1 ) == 1 )
                ret *= x;
            x *= x;
            pow >>= 1;
        }
        return ret;
    }
}
