/*
 * Shared apartment door that links its server part and exposes apartment-specific parameters.
 */
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShApartment : ShDoor
    {
        public override Parameters Parameters => new ApartmentParameters(this);

        public SvApartment svApartment;
    }
}
