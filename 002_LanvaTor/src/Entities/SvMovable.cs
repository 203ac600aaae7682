/*
 * Server-side damage, healing, respawn and position checks. Damage only raises the OnDamage event,
 * and Heal applies the base heal and then sends the new health to local clients. Collisions turn
 * closing speed into damage scaled by mass ratio and pass part of it to a controller other than
 * the movable itself. Client positions are accepted only near the physics prediction; otherwise
 * the body is pinned where it is and its controller is told.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.API;
using Events = LanvaTor.API.Events;
using LanvaTor.Managers;
using LanvaTor.Server;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Required;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class SvMovable : SvPhysical
    {
        public ShMovable movable;

        [SerializeField]
        protected WaypointType waypointType;
        public override WaypointType WaypointProperty { get { return waypointType; } }

        public override void Damage(DamageIndex damageIndex, float amount, ShPlayer attacker = null, Collider collider = null)
        {
            GameSourceHandler.Call(Events.Movable.OnDamage
                , movable, damageIndex, amount, attacker, collider);
        }

        public override void Heal(float amount)
        {
            base.Heal(amount);
            Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.UpdateHealth, movable.ID, movable.health);
        }

        public override float GetRespawnDelay()
        {
            return 10;
        }

        /// <summary>
        /// Checks once a second: a death at time 100 with the 10-second delay respawns at the first
        /// check at or after 110. The loop ends without respawning if the movable stops being dead
        /// first.
        /// </summary>
        public IEnumerator RespawnDelay()
        {
            float respawnTime = Time.time + GetRespawnDelay();
            WaitForSeconds delay = new WaitForSeconds(1);
            while (movable.IsDead())
            {
                if (Time.time >= respawnTime)
                {
                    PreRespawn();
                    Respawn();
                    break;
                }
                yield return delay;
            }
        }

        public virtual void PreRespawn()
        {

        }

        public virtual void Respawn()
        {
            GameSourceHandler.Call(Events.Movable.OnRespawn
                , movable);
        }

        protected virtual void OnCollisionEnter(Collision collision)
        {
            if (!ShManager.gameStarted) return;
            // Only the closing speed along the first contact's normal counts, minus
            // collisionDamageMinimum, and contacts below that minimum do nothing.
            float dot = Vector3.Dot(collision.relativeVelocity, collision.GetContact(0).normal);
            if (dot > movable.manager.collisionDamageMinimum)
            {
                dot -= movable.manager.collisionDamageMinimum;
                ShPhysical direct;

                ShPlayer attack;
                float rel;
                if (direct = collision.collider.GetComponent<ShPhysical>())
                {
                    attack = direct.svPhysical.thrower;
                    // A lighter object does less damage: mass 100 against 2000 gives 0.05, which
                    // is raised to 0.1, and anything at least as heavy gives 1.
                    rel = Mathf.Clamp(direct.positionRB.mass / movable.positionRB.mass, 0.1f, 1);
                }
                else
                {
                    attack = null;
                    rel = 1;
                }
                float damage = rel * svManager.collisionDamageScalar * dot;

                Damage(DamageIndex.Collision, damage, attack);
                ShPlayer controller = movable.ActiveController();
                if (controller && controller != movable)
                {
                    // Example: 200 damage becomes 60 for the rider, applied only if the rider's
                    // maxStat is below 600.
                    damage *= 0.3f;
                    // Is Stat
                    if (damage > controller.maxStat * 0.1f)
                    { // Struggling/Riding
                        if (!controller.isHuman)
                            controller.svPlayer.Horn();
                        controller.svPlayer.Damage(DamageIndex.Collision, damage);
                    }
                }
            }
        }

        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                activateArgs = new object[9];
            }
            activateArgs[8] = movable.health;
            base.ActivateParameters();
        }

        // Server

        public void SvTryUpdateSmooth(Vector3 position, Quaternion rotation)
        {
            // The accepted distance grows with speed: at 10 units/s the squared threshold is 100 ×
            // 0.25 + 1.5 = 26.5, about 5.1 units.
            if (movable.DistanceSqr(position) < movable.positionRB.velocity.sqrMagnitude * 0.25f + 1.5f)
            {
                movable.SmoothTransform(position, rotation);
            }
            else
            {
                SvRepositionSelf(movable.GetPosition());
            }
        }

        public void SvRepositionSelf(Vector3 position)
        {
            movable.positionRB.MovePosition(position);
            ShPlayer controller = mountable.ActiveController();
            if (controller)
                controller.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.TeleportControlIgnore, position);
        }
    }
}
