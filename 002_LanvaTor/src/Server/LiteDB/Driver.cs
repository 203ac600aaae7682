/*
 * Opens the server's LiteDB file and checks a stored version setting against Version; on a
 * mismatch or an unreadable setting it moves the old file aside and starts a fresh database
 * stamped with the current version. The constructor first registers Vector3 and Quaternion
 * converters on the global BSON mapper, so saved positions and rotations are stored as number
 * arrays, and then loads. If the file cannot be opened, Settings and Users stay null and the
 * server is told to quit.
 */
using LanvaTor.Managers;
using LanvaTor.Server.LiteDB.Models;
using LanvaTor.Utility;
using global::LiteDB;
using System;
using UnityEngine;

namespace LanvaTor.Server.LiteDB
{
    public class Driver
    {
        public static string Version { get; } = "1.01";

        public LiteDatabase LiteDB { get; set; }
        public ILiteCollection<User> Users { get; set; }
        public ILiteCollection<Setting> Settings { get; set; }

        private SvManager SvManager { get; set; }

        public Driver(SvManager svManager)
        {
            SvManager = svManager;
            MapGlobalTypes();
            Load(false);
        }

        private void MapGlobalTypes()
        {
            // Floats are written as BSON doubles and cast back to float on read, in x, y, z, w
            // order.
            BsonMapper.Global.RegisterType<Vector3>(v => new BsonArray(new[] { new BsonValue(v.x), new BsonValue(v.y), new BsonValue(v.z) }), bson => { var a = bson.AsArray; return new Vector3((float)a[0].AsDouble, (float)a[1].AsDouble, (float)a[2].AsDouble); });
            BsonMapper.Global.RegisterType<Quaternion>(q => new BsonArray(new[] { new BsonValue(q.x), new BsonValue(q.y), new BsonValue(q.z), new BsonValue(q.w) }), bson => { var a = bson.AsArray; return new Quaternion((float)a[0].AsDouble, (float)a[1].AsDouble, (float)a[2].AsDouble, (float)a[3].AsDouble); });
        }

        private void RegenDatabase()
        {
            Dispose();
            // The file can only be renamed after the database is closed; the current Unix time in
            // milliseconds gives each backup its own name.
            System.IO.File.Move(Paths.databaseFile, $"{Paths.databaseFile}.{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}.OLD");
            Load(true);
        }

        private void Load(bool regen)
        {
            if (!LoadDatabase())
            {
                Debug.LogError($"[DB] ERROR: LoadDatabase returned null. Closing in 5 seconds.");
                SvManager.ForceQuit(5000);
                return;
            }

            Settings = LiteDB.GetCollection<Setting>("settings");

            if (regen)
            {
                Settings.Insert(new Setting("version", Version));
            }
            else
            {
                Setting setting = null;
                try
                {
                    // A read that throws leaves setting null, which is then treated like a missing
                    // version and triggers regeneration.
                    setting = Settings.FindOne(x => x.Key == "version");
                }
                catch (Exception)
                {
                    Debug.LogError($"[DB] Error reading database");
                }
                if (setting == null || Version != setting.Value)
                {
                    string dbversion = setting == null ? "[Missing]" : setting.Value;
                    Debug.LogError("[DB] Database version does not match! Game: " + Version + " / DB: " + dbversion);

                    Debug.LogError("[DB] Making a backup of existing database before regenerating..");

                    // Load(true) runs on the new file, inserts the version and opens Users, so
                    // this call returns without doing that again.
                    RegenDatabase();
                    return;
                }
            }

            Users = LiteDB.GetCollection<User>("users");
        }

        private bool LoadDatabase()
        {
            try
            {
                LiteDB = new LiteDatabase("Filename=" + Paths.databaseFile + "; Upgrade=true;");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[DB] Load error: {ex}");
                return false;
            }
            return LiteDB != null;
        }

        public void WriteOut()
        {
            LiteDB.Checkpoint();
        }

        public void Dispose()
        {
            LiteDB.Dispose();
        }
    }
}
