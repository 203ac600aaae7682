/*
 * The client-side base behaviour for entities. RefreshActions offers shop, view items, get value
 * and collect, each gated by a virtual test. Each chosen action sends its opcode and the entity ID
 * to the server over the reliable channel. Initialize collects the mesh renderers and swaps their
 * shaders, and HighlightEntity later builds outline copies of their materials on first use and
 * swaps them in. The class also manages an optional map marker, activates and deactivates the
 * entity from server data, and releases the outline materials in Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaTor.API;
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.Networking;
using UnityEngine;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Entities
{
    public class EntityButtons : ActionableButtons
    {
        public Translation shop;
        public Translation viewItems;
        public Translation getValue;
        public Translation collect;
    }

    public class ClEntity : ClActionable
    {
        /// <summary>
        /// Null while no marker exists. StartMapMarker creates it and DestroyMapMarker clears it.
        /// </summary>
        [NonSerialized] public UnityEngine.SpriteRenderer mapMarkerSprite;

        [NonSerialized] public ClManager clManager;

        [SerializeField] protected ShEntity entity;

        /// <summary>
        /// Both arrays are indexed in parallel with entity.renderers and hold one material array
        /// per renderer.
        /// </summary>
        protected Material[][] originalMaterals;
        protected Material[][] highlightedMaterials;

        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.entityButtons.shop, ShopTest, ShopAction));
            actions.Add(new Action(ClManager.entityButtons.viewItems, ViewTest, ViewAction));
            // BuyEntityTest returns false in this class, so the get-value action appears only in
            // subclasses that override it.
            actions.Add(new Action(ClManager.entityButtons.getValue, BuyEntityTest, GetEntityValueAction));
            actions.Add(new Action(ClManager.entityButtons.collect, CollectTest, CollectAction));
        }

        protected virtual bool CollectTest()
        {
            return entity.GetCollectedItem();
        }

        protected void CollectAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Collect, entity.ID);
        }

        protected virtual bool ShopTest()
        {
            return entity.shop;
        }

        protected virtual bool NonShopTest()
        {
            return !entity.shop;
        }

        protected void ShopAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Shop, entity.ID);
        }

        /// <summary>
        /// The !entity.shop condition means this action and the shop action are never offered for
        /// the same entity.
        /// </summary>
        protected virtual bool ViewTest()
        {
            return entity.isWorldEntity && entity.hasInventory && !entity.shop;
        }

        protected void ViewAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.View, entity.ID);
        }

        protected virtual bool BuyEntityTest()
        {
            return false;
        }

        protected void GetEntityValueAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GetEntityValue, entity.ID);
        }

        private void InitializeMaterials()
        {
            // With no renderers, both arrays stay null. HighlightEntity then calls this method
            // again on every call, and its loop does nothing.
            if (entity.renderers.Count > 0)
            {
                originalMaterals = entity.renderers.Select(x => x.sharedMaterials).ToArray();
                // Renderer.materials gives per-renderer material instances, so changing their
                // shader below leaves the shared originals untouched. These instances are the ones
                // Destroy releases.
                highlightedMaterials = entity.renderers.Select(x => x.materials).ToArray();

                foreach (var material in highlightedMaterials.SelectMany(x => x))
                {
                    material.shader = Util.outlineShader;
                    material.SetFloat("_LineThickness", 0.005f);
                    material.SetColor("_LineColor", Color.cyan);
                }
            }
        }

        public override void Initialize()
        {
            // Passing true includes inactive children. InitializeMaterials and HighlightEntity
            // rely on this list being filled first.
            entity.renderers = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>(true));

            foreach (var renderer in entity.renderers)
            {
                Util.ReplaceShader(renderer, clManager.shaders,
                    clManager.shaders[ClManager.ShaderLevel]);
            }

            base.Initialize();
        }

        /// <summary>
        /// Returns true only when a new marker is created. An existing marker is just recolored,
        /// and the method then returns false.
        /// </summary>
        public bool StartMapMarker(Color color)
        {
            var result = false;

            if (mapMarkerSprite)
            {
                result = false;
            }
            else
            {
                // The marker is parented to the entity's position transform, and
                // worldPositionStays is false, so it keeps its local placement relative to that
                // transform.
                mapMarkerSprite = Instantiate(clManager.mapMarkerPrefab, entity.GetPositionT(), false);
                mapMarkerSprite.gameObject.layer = LayerIndex.mapLayer;
                result = true;
            }

            mapMarkerSprite.color = color;

            return result;
        }

        /// <summary>
        /// Expects a marker to exist, because it reaches mapMarkerSprite.gameObject without a null
        /// check.
        /// </summary>
        public void DestroyMapMarker()
        {
            Destroy(mapMarkerSprite.gameObject);
            mapMarkerSprite = null;
        }

        public virtual void Destroy()
        {
            if (highlightedMaterials != null)
            {
                foreach (var value in highlightedMaterials.SelectMany(x => x))
                {
                    // This call resolves to Unity's Object.Destroy for each material instance, not
                    // to this parameterless method. The shared original materials are not
                    // destroyed.
                    Destroy(value);
                }

                highlightedMaterials = null;
            }

            EntityCollections.Entities.Remove(entity);
        }

        public void ClDeactivateEntity()
        {
            entity.CleanUp();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Reads one boolean. True spawns the entity under the local player's parent and false
        /// spawns it with no parent, in both cases at its current position and rotation. Overrides
        /// read their extra data after calling this, so the read order must match what the server
        /// writes.
        /// </summary>
        public virtual void ClActivateEntity(MyReader reader)
        {
            var setting = reader.ReadBoolean();

            entity.Spawn(entity.GetPosition(), entity.GetRotation(), setting ? clManager.myPlayer.GetParent() : null);
        }

        public virtual void ClEntityData(MyReader reader)
        {
        }

        public void HighlightEntity(bool setting)
        {
            // Does nothing at shader level 0. Outline materials are built only when highlighting
            // is possible.
            if (ClManager.ShaderLevel > 0)
            {
                if (highlightedMaterials == null)
                {
                    InitializeMaterials();
                }

                // Assumes the renderer count has not changed since InitializeMaterials ran,
                // because i indexes both material arrays.
                for (int i = 0; i < entity.renderers.Count; i++)
                {
                    // Each renderer gets its own highlighted or original materials back.
                    entity.renderers[i].sharedMaterials = setting
                        ? highlightedMaterials[i]
                        : originalMaterals[i];
                }
            }
        }

        public virtual void ResetTransformAndStates(Vector3 position, Quaternion rotation)
        {
            entity.SetTransform(position, rotation, true);
        }
    }
}
