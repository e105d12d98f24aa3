/*
 * Scans raw bytes as single-byte characters. MatchesAt tests whether a string appears at a given
 * offset. ParseDouble reads a plain decimal number from an offset and reports where it stopped
 * through a one-element array, so a caller can step through a buffer token by token.
 */
namespace live2d
{
    internal class ByteParser
    {
        internal static bool MatchesAt(byte[] data, int start, string text)
        {
            // Returns false when the text would run past the end of the data. A match may end on
            // the final byte: data of length 5, start 2 and "abc" compare bytes 2 to 4.
            int length = start + text.Length;
            if (length > data.Length)
            {
                return false;
            }
            for (int i = start; i < length; i++)
            {
                // Each byte is compared with the character at the same offset in text. Both widen
                // to int, so a character above code 255 can never match.
                if (data[i] != text.Substring(i - start, 1).ToCharArray()[0])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads an optional leading minus, then integer digits, then fraction digits after a
        /// single dot. It stops at the first other byte or at end, which is exclusive. Exponents
        /// and a plus sign are not read. For bytes "-12.5x" with start 0 and end 6, it returns
        /// -12.5 and stores 5, the index of 'x', in endIndex[0].
        /// </summary>
        internal static double ParseDouble(byte[] data, int end, int start, int[] endIndex)
        {
            int pos = start;
            bool negative = false;
            bool hasFraction = false;
            double value = 0;
            if (((char)(data[pos] & 0xff)) == '-')
            {
                negative = true;
                pos++;
            }
            // In this loop, stop ends the integer part at a dot or at any non-digit. Only a dot
            // sets hasFraction.
            bool stop = false;
            while (pos < end && !stop) 
            {
                char ch = (char)(data[pos] & 0xff);
                switch (ch)
                {
                    case '.':
                        hasFraction = true;
                        // The dot is consumed here because the shared increment below is skipped
                        // once stop is set.
                        pos++;
                        stop = true;
                        break;

                    case '0':
                        value *= 10.0;
                        break;

                    case '1':
                        value = (value * 10.0) + 1.0;
                        break;

                    case '2':
                        value = (value * 10.0) + 2.0;
                        break;

                    case '3':
                        value = (value * 10.0) + 3.0;
                        break;

                    case '4':
                        value = (value * 10.0) + 4.0;
                        break;

                    case '5':
                        value = (value * 10.0) + 5.0;
                        break;

                    case '6':
                        value = (value * 10.0) + 6.0;
                        break;

                    case '7':
                        value = (value * 10.0) + 7.0;
                        break;

                    case '8':
                        value = (value * 10.0) + 8.0;
                        break;

                    case '9':
                        value = (value * 10.0) + 9.0;
                        break;

                    default:
                        stop = true;
                        break;
                }
                if (!stop)
                {
                    pos++;
                }
            }
            if (hasFraction)
            {
                // Each fraction digit adds digit times scale, then scale shrinks tenfold. For
                // ".25" it adds 0.2, then 0.05, giving 0.25 on top of the integer part.
                double scale = 0.1;
                stop = false;
                while (pos < end && !stop)
                {
                    switch ((char)(data[pos] & 0xff))
                    {
                        case '0':
                            scale *= 0.1;
                            break;

                        case '1':
                            value += scale * 1;
                            scale *= 0.1;
                            break;

                        case '2':
                            value += scale * 2;
                            scale *= 0.1;
                            break;

                        case '3':
                            value += scale * 3;
                            scale *= 0.1;
                            break;

                        case '4':
                            value += scale * 4;
                            scale *= 0.1;
                            break;

                        case '5':
                            value += scale * 5;
                            scale *= 0.1;
                            break;

                        case '6':
                            value += scale * 6;
                            scale *= 0.1;
                            break;

                        case '7':
                            value += scale * 7;
                            scale *= 0.1;
                            break;

                        case '8':
                            value += scale * 8;
                            scale *= 0.1;
                            break;

                        case '9':
                            value += scale * 9;
                            scale *= 0.1;
                            break;

                        default:
                            // A second dot or any other byte ends the number without being
                            // consumed.
                            stop = true;
                            break;
                    }

                    if (!stop)
                    {
                        pos++;
                    }
                }
            }
            if (negative)
            {
                value = -value;
            }
            // endIndex[0] points at the first unread byte, or at end when the digits ran up to it.
            endIndex[0] = pos;
            return value;
        }
    }
}
