// Stands in for the game's profile server (SocialManager.profileServer), in-process behind the WWW stand-in at
// http://127.0.0.1/profiles/: it keeps each save posted with its id ("lv", "t", "data") and answers a post of an
// id alone with the save it keeps, as {"lv", "t", "data"}, or {} when it keeps none. What it keeps is written to
// ProfileServer.json in the working folder; a start without that file begins from profiles.json beside this one.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

public static class ProfileServer {
    public const string Address = "http://127.0.0.1/profiles/";
    public static string KeepPath = "ProfileServer.json";

    static JsonObject saves;

    /// <summary>Brings the server up at its address with the saves it keeps.</summary>
    public static void Listen() {
        var path = File.Exists(KeepPath) ? KeepPath : Path.Combine(AppContext.BaseDirectory, "Servers", "profiles.json");
        saves = JsonObject.FromJson(File.ReadAllText(path));
        WebRequests.Servers[Address] = www => WebRequests.Bytes(Answer(www));
    }

    static string Answer(WWW www) {
        var form = www.Form?.Fields.ToDictionary(f => f.Key, f => f.Value);
        if (form == null || !form.TryGetValue("id", out var id))
            return null;
        if (form.TryGetValue("data", out var data)) {
            saves[id] = new JsonObject { ["lv"] = int.Parse(form["lv"]), ["t"] = long.Parse(form["t"]), ["data"] = data };
            File.WriteAllText(KeepPath, saves.ToJson());
        }
        return saves.TryGetValue(id, out var save) ? ((JsonObject) save).ToJson() : "{}";
    }
}
