// Stand-in for the Adlink DASK wrapper (the vendor's PCI-Dask driver is not available here); it
// holds only the members AdlinkIODeviceDriver calls. Each registered card lives in memory: its
// output lines (port 0, 32 lines) are wired back to its input lines, so what is written to an
// output can be read on the input of the same line. Functions return 0 on success or a negative
// error code; Register_Card returns the card handle (0..31) that the other functions take.
using System.Collections.Generic;

public class DASK
{
    private const short NoError = 0;
    private const short ErrorInvalidCardNumber = -2;
    private const short ErrorTooManyCardRegistered = -3;
    private const short ErrorCardNotRegistered = -4;
    private const short ErrorInvalidIoChannel = -6;

    private const int MaxCards = 32;
    private const int LinesPerPort = 32;
    private static readonly object _lock = new object();

    /// <summary>Registered cards by handle, each with the state of its output port.</summary>
    private static readonly Dictionary<int, Card> _cards = new Dictionary<int, Card>();

    private class Card
    {
        public uint Output;
    }

    /// <summary>
    /// Registers card number card_num of the given type and returns its handle, or a negative error.
    /// </summary>
    public static short Register_Card(ushort CardType, ushort card_num)
    {
        if (card_num >= MaxCards)
            return ErrorInvalidCardNumber;
        lock (_lock)
        {
            for (short handle = 0; handle < MaxCards; handle++)
            {
                if (!_cards.ContainsKey(handle))
                {
                    _cards[handle] = new Card();
                    return handle;
                }
            }
        }
        return ErrorTooManyCardRegistered;
    }

    public static short Release_Card(ushort CardNumber)
    {
        lock (_lock)
            return _cards.Remove(CardNumber) ? NoError : ErrorCardNotRegistered;
    }

    /// <summary>Reads an input port; each input line carries the level of the output line of the same index.</summary>
    public static short DI_ReadPort(ushort CardNumber, ushort Port, out uint Value)
    {
        return ReadOutput(CardNumber, Port, out Value);
    }

    public static short DO_ReadPort(ushort CardNumber, ushort Port, out uint Value)
    {
        return ReadOutput(CardNumber, Port, out Value);
    }

    /// <summary>Sets one output line (State 0 low, otherwise high).</summary>
    public static short DO_WriteLine(ushort CardNumber, ushort Port, ushort Line, ushort State)
    {
        lock (_lock)
        {
            if (!_cards.TryGetValue(CardNumber, out Card card))
                return ErrorCardNotRegistered;
            if (Port != 0 || Line >= LinesPerPort)
                return ErrorInvalidIoChannel;
            uint mask = 1u << Line;
            card.Output = State != 0 ? card.Output | mask : card.Output & ~mask;
            return NoError;
        }
    }

    private static short ReadOutput(ushort handle, ushort port, out uint value)
    {
        value = 0;
        lock (_lock)
        {
            if (!_cards.TryGetValue(handle, out Card card))
                return ErrorCardNotRegistered;
            if (port != 0)
                return ErrorInvalidIoChannel;
            value = card.Output;
            return NoError;
        }
    }
}
