/*
 * Vote kind byte codes: Mission 0, Kick 1.
 */
using System;

namespace LanvaTor.Utility.Votes
{
    public static class VoteIndex
    {
        public const Byte Mission = 0;
        public const Byte Kick = 1;
    }
}
