/*
 * Defines the per-player document saved in the users collection and the nested types it holds: ban
 * state, and a character with health, money, job, position, inventory, wearables, crimes and owned
 * apartments with their placed entities. Parameterless constructors exist for the mapper, and
 * collection properties start out empty, so a fresh character has no null lists.
 */
using System;
using System.Collections.Generic;
using LanvaTor.API.Types;
using LanvaTor.Required;
using LiteDB;
using UnityEngine;

namespace LanvaTor.Server.LiteDB.Models
{
    public class User
    {
        /// <summary>
        /// JoinDate takes local time at construction, and the ID constructor chains here so it gets
        /// the same stamp.
        /// </summary>
        public User()
        {
            JoinDate = DateTime.Now;
        }

        public User(string steamId64) : this()
        {
            ID = steamId64;
        }

        /// <summary>
        /// The id is supplied, not generated; the constructor fills it with the given steamId64
        /// string.
        /// </summary>
        [BsonId(autoId: false)] public string ID { get; set; }
        public DateTime JoinDate { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// A new user starts with an unbanned BanInfo, but Character stays null until it is
        /// assigned.
        /// </summary>
        public BanInfo BanInfo { get; set; } = new BanInfo();
        public Character Character { get; set; }
    }

    public class Character
    {
        public string Username { get; set; }
        public float Health { get; set; }
        public int BankBalance { get; set; }
        public JobSave Job { get; set; }
        public float JailTime { get; set; }
        public float[] Stats { get; set; }
        /// <summary>
        /// Stored as number arrays through the converters Driver registers on the global mapper.
        /// </summary>
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public string MapName { get; set; }
        public int SkinIndex { get; set; }
        public int PlaceIndex { get; set; }
        public int EquipableIndex { get; set; }
        public Dictionary<int, int> Items { get; set; } = new Dictionary<int, int>();
        public List<int> Wearables { get; set; } = new List<int>();
        public List<CrimeSave> Crimes { get; set; } = new List<CrimeSave>();
        public List<ApartmentSave> Apartments { get; set; } = new List<ApartmentSave>();
        public CustomData CustomData { get; set; } = new CustomData();
    }

    public class BanInfo
    {
        public bool IsBanned { get; set; }
        public string Reason { get; set; }
        public DateTime Date { get; set; }
    }

    public class CrimeSave
    {
        public CrimeSave()
        {
        }

        /// <summary>
        /// The given wearables list is kept by reference, not copied, so later changes to the
        /// caller's list show up here.
        /// </summary>
        public CrimeSave(byte index, List<int> wearables, byte witnessType, float timeSinceLast)
        {
            Index = index;
            Wearables = wearables;
            WitnessType = witnessType;
            TimeSinceLast = timeSinceLast;
        }

        public byte Index { get; set; }
        public List<int> Wearables { get; set; } = new List<int>();
        public byte WitnessType { get; set; }
        public float TimeSinceLast { get; set; }
    }

    public class ApartmentSave
    {
        public ApartmentSave()
        {
        }

        public ApartmentSave(int index, int purhasePrice)
        {
            Index = index;
            PurchasePrice = purhasePrice;
        }

        public int Index { get; set; }
        public int PurchasePrice { get; set; }
        /// <summary>
        /// Entities placed in the apartment, each with its own inventory map.
        /// </summary>
        public List<ApartmentEntity> Entities { get; set; } = new List<ApartmentEntity>();
    }

    public class ApartmentEntity
    {
        public ApartmentEntity()
        {
        }

        public ApartmentEntity(int index, Vector3 position, Quaternion rotation)
        {
            Index = index;
            Position = position;
            Rotation = rotation;
        }

        public int Index { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public Dictionary<int, int> Inventory { get; set; } = new Dictionary<int, int>();
    }

    public class JobSave
    {
        public JobIndex Index { get; set; }
        public int Rank { get; set; }
        public int Experience { get; set; }
    }
}
