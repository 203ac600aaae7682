using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Entities
{
	/// <summary>
	/// Base for items that can be owned, carried and sold.
	/// </summary>
	public class ShItem : ShMountable
	{

		public ClItem clItem;

		public string itemName;

		public bool needItem;
		// Made it so that players can place things as legal item if ever want to. This isn't the best way for some items, but good overall
		public bool illegal;

		// item needed to buy this item
		public ShItem license;

		// Weight in kilograms
		public float weight;

		// The player who owns this item
		[NonSerialized]
		public ShPlayer owner;

		public virtual string GetTooltip()
        {
			// Weight is shown in kilograms.
			return $"{itemName}\n{weight}kg";
        }

		public override ShItem GetCollectedItem()
		{
			return this;
		}

		public override void AddForce(Vector3 force)
		{

		}

		public string GetSortableName()
		{
			return GetType().Name + name;
		}

		public virtual void InitializeOnPlayer(ShPlayer player)
		{
			owner = player;
			manager = player.manager;
			// Held items lose colliders so they do not collide with their holder.
			foreach (var collider in GetComponents<Collider>())
			{
				Destroy(collider);
			}
			// Each side keeps only its own half: the server drops the client part and the client
			// drops the server part.
			if (manager.isServer)
			{
				svEntity.svManager = manager.svManager;
				DestroyExtras();
				Destroy(clEntity);
				clEntity = null;
				svEntity.enabled = true;
			}
			else
			{
				renderers = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>(true));

				foreach (var mr in renderers)
				{
					// Hidden while the holder is invisible.
					mr.enabled = !player.Invisible();
					mr.ReplaceShader(manager.clManager.shaders, manager.clManager.shaders[ClManager.ShaderLevel]);
				}	
				clEntity.clManager = manager.clManager;
				if (player.clPlayer.isMain && player.clPlayer.IsFirstPerson())
				{
					// The local first-person holder's item goes on layer 2.
					gameObject.SetLayer(LayerIndex.firstPersonLayer);
				}
				Destroy(svEntity);
				svEntity = null;
				clEntity.enabled = true;
			}
			enabled = true;
		}

		public override void DestroyExtras()
		{
			if (!isWorldEntity)
			{
				foreach (var collider in GetComponents<Collider>())
				{
					Destroy(collider);
				}
			}
			base.DestroyExtras();
		}

		// Returns the resell value of an item
		// Multiplied if the seller did not make it (on the market)
		public int GetValue(int count, bool markup)
        {
			// Value drops slowly with count: count 9 divides by 10^0.1, about 1.26, so 100 becomes
			// 80; markup adds 50% first.
			return Mathf.CeilToInt((markup ? value * 1.5f : value) / Mathf.Pow(count + 1, 0.1f));
		}
	}
}
