using System;
using LanvaTor.Entities;
using System.Linq;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Provides access and storage to all entities.
    /// </summary>
    public static class EntityCollections
    {
        public static IDCollection<ShEntity> Entities { get; } = new IDCollection<ShEntity>();
        public static IDCollection<ShPlayer> Players { get; } = new IDCollection<ShPlayer>();
        public static IDCollection<ShPlayer> Humans { get; } = new IDCollection<ShPlayer>();
        public static IDCollection<ShPlayer> NPCs { get; } = new IDCollection<ShPlayer>();

        /// <summary>
        /// Clears every lookup together, so that no collection keeps entities that the others have
        /// already dropped.
        /// </summary>
        public static void ClearAll()
        {
            Entities.Clear();
            Players.Clear();
            Humans.Clear();
            NPCs.Clear();
        }

        /// <summary>
        /// Returns entitiy by its <see cref="ShEntity.ID"/> property if exists, null otherwise.
        /// </summary>
        public static ShEntity FindByID(int ID)
        {
            if (Entities.Contains(ID)) return Entities[ID];
            else return null;
        }

        /// <summary>
        /// Returns entitiy by its <see cref="ShEntity.ID"/> property if exists, null otherwise.
        /// </summary>
        public static T FindByID<T>(int ID) where T : ShEntity
        {   
            // Returns null both when the ID is missing and when the entity is not of type T.
            return FindByID(ID) as T;
        }

        /// <summary>
        /// Searches for the <see cref="ShPlayer"/> instance by the given name or <see cref="ShEntity.ID"/>.
        /// </summary>
        public static bool TryGetPlayerByNameOrId(string idOrName, out ShPlayer player)
        {
            // A numeric string is tried as an ID first. If no player has that ID, the same text is
            // then matched as a username, so a player named "5" can still be found.
            if (int.TryParse(idOrName, out int id) && Players.Contains(id))
            {
                player = Players[id];
            }
            else
            {
                // The username match is exact and case-sensitive; the first match is returned.
                player = Players.FirstOrDefault(x => x.username == idOrName);
            }

            return player != null;
        }
    }
}
