/*
 * Shared movement and life-cycle rules: Move calls MoveControlled only while the movable is
 * simulated, alive and controlled, then runs the base move. Death clears inputs and health and, on
 * the server, raises OnDeath; resetting a dead movable respawns it instead.
 */
using UnityEngine;
using LanvaTor.API;
using Events = LanvaTor.API.Events;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Server;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShMovable : ShPhysical
    {
        public ClMovable clMovable;
        public SvMovable svMovable;
        // Physics
        public float maxSpeed;

        /// <summary>
        /// Base movables report a limit of 0, and ShTransport overrides it.
        /// </summary>
        public virtual float GetSpeedLimit()
        {
            return 0;
        }

        public override void RestoreStats()
        {
            base.RestoreStats();
            // Passing activate as true pushes the restored health to client effects such as
            // ClTransport's smoke and fire.
            if (manager.isClient) // For Not Host
            {
                clMovable.ClUpdateHealth(health, true);
            }
        }

        public override void Reset(Vector3 position, Quaternion rotation, Transform placeT)
        {
            // A dead movable goes through Spawn instead of a plain reposition.
            if (IsDead())
            {
                Spawn(position, rotation, placeT);
            }
            else
            {
                base.Reset(position, rotation, placeT);
                ResetInputs();
            }
        }

        public virtual int GetHitEffect(Collider collider, DamageIndex damageIndex)
        {
            if (damageIndex == DamageIndex.Melee)
                return HitEffectIndex.Blocked;
            return HitEffectIndex.Sparks;
        }

        public override void ShDie()
        {
            CleanUp();
            ResetInputs();
            health = 0;
            if (manager.isServer)
                GameSourceHandler.Call(Events.Movable.OnDeath, this);
        }

        protected virtual void MoveControlled(ShPlayer controller)
        {

        }

        protected override void Move()
        {
            if (IsSimulated() && !IsDead())
            {
                ShPlayer controller = ActiveController();
                if (controller)
                {
                    MoveControlled(controller);
                }
            }
            base.Move();
        }
    }
}
