/*
 * Empty serializable type that carries no data beyond its type.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class LiveSummaryRequest
    {

    }
}
