/*
 * Holds a System.Type paired with a message string, both set by the constructor and kept in
 * public, writable fields.
 */
using System;

namespace LanvaTor.Utility.AI
{
    public sealed class BuyerType
    {
        public Type type;
        public string buyMessage;

        public BuyerType(Type type, string buyMessage)
        {
            this.type = type;
            this.buyMessage = buyMessage;
        }
    }
}
