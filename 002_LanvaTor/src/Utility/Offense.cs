using System.Collections.Generic;
using LanvaTor.Entities;

namespace LanvaTor.Utility
{
    /// <summary>
    /// One crime on a player's record: when it was committed (Time.time), who saw it and the
    /// wearable indices the offender had on, which are what a witness can recognise.
    /// </summary>
    public sealed class Offense
    {
        public byte crimeIndex;
        public float commitTime;
        public ShPlayer witness;
        public byte witnessType;
        public List<int> wearables;
        /// <summary>
        /// Set when the offender no longer wears what the witness saw.
        /// </summary>
        public bool disguised;

        public Offense(byte crimeIndex, float commitTime, ShPlayer witness, byte witnessType, List<int> wearables)
        {
            this.crimeIndex = crimeIndex;
            this.commitTime = commitTime;
            this.witness = witness;
            this.witnessType = witnessType;
            this.wearables = wearables;
        }

        public Crime GetCrime()
        {
            return Crime.crimes[crimeIndex];
        }

        /// <summary>
        /// The record time of the crime, halved when the witness was killed and halved again
        /// while disguised: 600 s becomes 300 s or 150 s.
        /// </summary>
        public float AdjustedExpiration()
        {
            var expiration = GetCrime().expiration;
            if (witnessType == WitnessType.Killed)
            {
                expiration *= 0.5f;
            }
            if (disguised)
            {
                expiration *= 0.5f;
            }
            return expiration;
        }
    }
}
