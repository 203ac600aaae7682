/*
 * Shared state of an item that can be equipped: grip, movement speed, optional ammo item, and
 * default use and zoom rules. Subclasses override these defaults. DestroyExtras also removes the
 * client zoom transform before the base cleanup.
 */
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShEquipable : ShItem
    {
        public ClEquipable clEquipable;
        public Grip grip;
        public float moveSpeed = 1f;
        public ShItem ammoItem;

        public virtual DamageIndex DamageProperty { get { return DamageIndex.Null; } }
        /// <summary>
        /// False by default, so a plain equipable cannot be used unless a subclass overrides this.
        /// </summary>
        public virtual bool CanUse() { return false; }

        public virtual bool CanZoom()
        {
            // Zooming is blocked while the owner is mounted or switching equipment.
            return (!owner.curMount && !owner.switching);
        }

        public virtual void Use() { }
        /// <summary>
        /// Returns an empty string when there is no ammo item; otherwise it returns the owner's
        /// count for this equipable.
        /// </summary>
        public virtual string GetAmmoString() { return ammoItem ? owner.AmmoCount(this).ToString() : ""; }
        public virtual void UpdateInfo(int delta) { }

        public override void DestroyExtras()
        {
            // Clears the reference after destroying it, so a second call skips this step.
            if (clEquipable.zoomT)
            {
                Destroy(clEquipable.zoomT.gameObject);
                clEquipable.zoomT = null;
            }

            base.DestroyExtras();
        }
    }
}
