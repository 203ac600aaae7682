/*
 * Holds the fields that scripts see as top-level variables; the evaluator passes one shared
 * instance as the globals of every script it runs.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Client.Expression
{
    /// <summary>
    /// Client will never be on the server, so lets give it shortcuts to client objects so it doesn't need casts.
    /// </summary>
    public class GlobalTypes
    {
        public ShPlayer player;
        public ClPlayer clPlayer;

        public ShManager manager;
        public ClManager clManager;
    }
}
