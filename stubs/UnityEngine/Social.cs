// Stand-in for UnityEngine.Social (Unity's social platform API), a sign-in stand-in: the local user's sign-in is never granted
// unless a test's own call turns it on for the next one; and for the platform's saved-games service behind it (Unity's API has
// none), which keeps the signed-in player's one saved game in a file in the persistent data folder (not Unity's code).
using System;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        // host: set by a test's own call only; the next Authenticate then signs the local user in and the switch turns off.
        public static bool TestSignsInNextAuthenticate;

        static readonly LocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        internal static void ResetState()
        {
            TestSignsInNextAuthenticate = false;
            user.authenticated = false;
        }

        // The signed-in player's achievements (the game reports none, so the list is empty); null when nobody is signed in.
        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(user.authenticated ? new IAchievement[0] : null);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements UI shown.");
        }

        public static void ShowLeaderboardUI()
        {
            Debug.Log("Social: leaderboard UI shown.");
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            // The local player is the machine's user account.
            public string id { get { return Environment.UserName; } }

            public void Authenticate(Action<bool> callback)
            {
                if (TestSignsInNextAuthenticate)
                {
                    TestSignsInNextAuthenticate = false;
                    authenticated = true;
                }
                callback(authenticated);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
    }

    // A saved game of the platform's saved-games service: the game's data with the score and level it was saved at.
    public class SavedGame
    {
        public byte[] data;
        public int score;
        public int levelId;
        public DateTime lastModified;
    }

    // The platform's saved-games service: one saved game per player, in a file named by the player's id.
    public static class SavedGames
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "savedgame-" + Social.localUser.id + ".dat"); } }

        // Keeps the game for the signed-in player; false when nobody is signed in.
        public static bool Save(SavedGame game)
        {
            if (!Social.localUser.authenticated)
                return false;
            using (BinaryWriter w = new BinaryWriter(File.Create(FilePath)))
            {
                w.Write(game.score);
                w.Write(game.levelId);
                w.Write(game.data.Length);
                w.Write(game.data);
            }
            return true;
        }

        // The signed-in player's saved game; null when nobody is signed in or none is kept.
        public static SavedGame Load()
        {
            if (!Social.localUser.authenticated || !File.Exists(FilePath))
                return null;
            using (BinaryReader r = new BinaryReader(File.OpenRead(FilePath)))
                return new SavedGame { score = r.ReadInt32(), levelId = r.ReadInt32(), data = r.ReadBytes(r.ReadInt32()), lastModified = File.GetLastWriteTimeUtc(FilePath) };
        }
    }
}
