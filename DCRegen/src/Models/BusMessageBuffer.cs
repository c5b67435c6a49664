/*
 * Thread-safe first-in, first-out buffer of bus messages. Enqueue stores null text as empty, and
 * Drain removes up to maximumItems in arrival order, returning an empty list for a zero or
 * negative limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DCRegen.Models;

public sealed class BusMessageBuffer
{
    private readonly ConcurrentQueue<BusMessage> _queue = new();

    public void Enqueue(string text, BusMessageType type)
    {
        _queue.Enqueue(new BusMessage(text ?? string.Empty, type));
    }

    public IReadOnlyList<BusMessage> Drain(int maximumItems)
    {
        var res = new List<BusMessage>(Math.Max(0, maximumItems));

        while (res.Count < maximumItems && _queue.TryDequeue(out var message))
        {
            res.Add(message);
        }

        return res;
    }
}
