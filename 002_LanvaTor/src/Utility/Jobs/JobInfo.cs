/*
 * Serializable configuration records for jobs and random spawning. JobInfo holds a role's display
 * text, group, attack threshold, colour, rank items, cap and spawn rate, while RandomInfo ties a
 * job to a pool size and arrays of transports.
 */
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility.AI;
using System;
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    [Serializable]
    public sealed class JobInfo
    {
        public string jobName;
        public string jobDescription;
        public GroupIndex groupIndex;
        public int attackLevel;
        public Color jobColor;
        public RankItems[] rankItems;
        public int maxCount;
        public float spawnRate;
        /// <summary>
        /// Runtime-only fields are skipped by serialization, so they are never loaded from saved
        /// data and start at their defaults.
        /// </summary>
        [NonSerialized]
        public int count;
    }

    [Serializable]
    public sealed class TransportArray
    {
        public ShTransport[] transports;
    }

    [Serializable]
    public sealed class RandomInfo
    {
        public JobIndex jobIndex;
        public int poolSize;
        public TransportArray[] transportArray;
        [NonSerialized]
        public IDCollection<ShEntity>[] randomEntities;
    }
}
