using System.Collections.Generic;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// The tutorials' progress, a part of the player saved with it: for each tutorial's save key,
    /// how many times it was played to the end and the stage it has reached. The static members
    /// read and write the home player's.
    /// </summary>
    public class Tutorials : PlayerStored
    {
        public const string NameShort = "tut";

        private readonly Dictionary<string, int> played = new Dictionary<string, int>();
        private readonly Dictionary<string, int> stages = new Dictionary<string, int>();

        private static Tutorials Current
        {
            get { return Player.Current.GetComponent<Tutorials>(); }
        }

        public static int PlayeCount(Tutorial _tutorial)
        {
            int count;
            return Current.played.TryGetValue(_tutorial.SavegameKey, out count) ? count : 0;
        }

        /// <summary>
        /// A tutorial counted as played starts over from its first stage the next time.
        /// </summary>
        public static void PlayeCountSet(Tutorial _tutorial, int _count)
        {
            Tutorials tutorials = Current;
            tutorials.played[_tutorial.SavegameKey] = _count;
            tutorials.stages.Remove(_tutorial.SavegameKey);
            tutorials.Player.Save();
        }

        public static int StageGet(Tutorial _tutorial)
        {
            int stage;
            return Current.stages.TryGetValue(_tutorial.SavegameKey, out stage) ? stage : 0;
        }

        public static void StageSet(Tutorial _tutorial, int _stage)
        {
            Tutorials tutorials = Current;
            int stage;
            if (tutorials.stages.TryGetValue(_tutorial.SavegameKey, out stage) && stage == _stage)
                return;
            tutorials.stages[_tutorial.SavegameKey] = _stage;
            tutorials.Player.Save();
        }

        public override void BeforeDeserialize()
        {
            played.Clear();
            stages.Clear();
        }

        public override JsonObject Serialize()
        {
            var data = new JsonObject();
            data["p"] = ToJson(played);
            data["s"] = ToJson(stages);
            return data;
        }

        public override void Deserialize(JsonObject _data)
        {
            FromJson(JSONHelper.Get(_data, "p", (JsonObject) null), played);
            FromJson(JSONHelper.Get(_data, "s", (JsonObject) null), stages);
        }

        private static JsonObject ToJson(Dictionary<string, int> _values)
        {
            var data = new JsonObject();
            foreach (KeyValuePair<string, int> pair in _values)
                data[pair.Key] = pair.Value;
            return data;
        }

        private static void FromJson(JsonObject _data, Dictionary<string, int> _values)
        {
            if (_data == null)
                return;
            foreach (KeyValuePair<string, object> pair in _data)
                _values[pair.Key] = pair.Value.Cast(0);
        }
    }
}
