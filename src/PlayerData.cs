/*
 * Keeps a per-player JSON store of custom values on the PlayerData component. A static registry
 * maps keys to serialize and deserialize callbacks. On save, each registered serializer overwrites
 * its key with a live value. On load, the incoming JSON becomes the store and each deserializer
 * receives its key's value, or null. Get and Set reach the store of a given player, or of
 * Player.Current when no player is passed.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using FTW;
using JetBrains.Annotations;

public class PlayerData : PlayerStored
{
    /// <summary>
    /// Static, so every registration applies to all PlayerData components.
    /// </summary>
    private static readonly Dictionary<string, Serializator> CustomSerializers = new Dictionary<string, Serializator>();

    public const string NameShort = "cdt";
    public const string NameFull = "Custom Data";

    private JsonObject currentData = new JsonObject();

    public delegate void DeserializatorDelegate<in T>(Player _player, T _data);

    public delegate T SerializatorDelegate<out T>(Player _player);

    /// <summary>
    /// The first registration of a key wins; a duplicate returns false and is not stored. Typed
    /// callbacks are wrapped as object callbacks, and incoming data is converted back with
    /// Cast&lt;T&gt;. Either callback may be null.
    /// </summary>
    public static bool SerializationSubscribe<T>(string _key, SerializatorDelegate<T> _onSerialize,
        DeserializatorDelegate<T> _onDeserialize)
    {
        if (CustomSerializers.ContainsKey(_key))
        {
            return false;
        }

        SerializatorDelegate<object> serialize = _onSerialize == null ? null : _ => _onSerialize(_);
        DeserializatorDelegate<object> deserialize = _onDeserialize == null ? null : (_player, _data) => _onDeserialize(_player, _data.Cast<T>());

        CustomSerializers.Add(_key, new Serializator(serialize, deserialize));
        return true;
    }

    public static void SerializationUnsubscribe(string _key)
    {
        CustomSerializers.Remove(_key);
    }

    /// <summary>
    /// Can return null when the player has no PlayerData component; every caller checks for that.
    /// </summary>
    protected static PlayerData Get(Player _player = null)
    {
        if (_player == null)
        {
            _player = Player.Current;
        }
        return _player.GetComponent<PlayerData>();
    }

    /// <summary>
    /// A null key clears every entry rather than a single one.
    /// </summary>
    public static void ClearData(string _key = null, Player _player = null)
    {
        PlayerData playerData = Get(_player);
        if (playerData == null)
        {
            return;
        }

        if (_key != null)
        {
            playerData.currentData.Remove(_key);
        }
        else
        {
            playerData.currentData.Clear();
        }
    }

    [CanBeNull]
    public static T Get<T>(string _key, bool _refresh = false, Player _player = null)
    {
        if (_player == null)
        {
            _player = Player.Current;
        }

        PlayerData playerData = Get(_player);
        if (playerData != null)
        {
            if (!_refresh)
            {
                return playerData.currentData.Get<T>(_key);
            }

            Serializator serializator = CustomSerializers.ContainsKey(_key) ? CustomSerializers[_key] : null;
            return serializator == null || serializator.Serialize == null ? playerData.currentData.Get<T>(_key) : serializator.Serialize(_player).Cast<T>();
        }

        return default(T);
    }
    
    /// <summary>
    /// Overwrites any existing value and does nothing when there is no component. A key with a
    /// serializer is overwritten again on the next Serialize.
    /// </summary>
    public static void Set(string _key, object _object, Player _player = null)
    {
        PlayerData playerData = Get(_player);
        if (playerData == null)
        {
            return;
        }

        playerData.currentData[_key] = _object;
    }

    /// <summary>
    /// Writes into currentData itself and returns that same object, not a copy.
    /// </summary>
    public override JsonObject Serialize()
    {
        foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
        {
            if (pair.Value.Serialize != null)
            {
                currentData.Replace(pair.Key, pair.Value.Serialize(Player));
            }
        }
        return currentData;
    }

    /// <summary>
    /// The deserializers run before the null fallback. With null data, each one receives null, and
    /// currentData is itself null until the callbacks finish.
    /// </summary>
    public override void Deserialize(JsonObject _data)
    {
        currentData = _data;
        foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
        {
            if (pair.Value.Deserialize != null)
            {
                pair.Value.Deserialize(Player, _data != null && _data.ContainsKey(pair.Key)? _data[pair.Key] : null);
            }
        }

        if (currentData == null)
        {
            currentData = new JsonObject();
        }
    }

    /// <summary>
    /// Holds one registered pair; either delegate may be null and is checked before each call.
    /// </summary>
    private class Serializator
    {
        public SerializatorDelegate<object> Serialize;
        public DeserializatorDelegate<object> Deserialize;

        public Serializator(SerializatorDelegate<object> _serialize, DeserializatorDelegate<object> _deserialize)
        {
            Serialize = _serialize;
            Deserialize = _deserialize;
        }
    }
}
