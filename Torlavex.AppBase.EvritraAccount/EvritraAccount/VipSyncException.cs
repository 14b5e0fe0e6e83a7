/*
 * Exception carrying only a message, used for VIP synchronization failures.
 */
using System;

namespace Torlavex.AppBase.EvritraAccount;

public class VipSyncException : Exception
{
    public VipSyncException(string message) : base(message)
    {
    }
}
