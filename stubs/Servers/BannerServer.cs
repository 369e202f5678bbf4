// Stands in for the game's banner server (BannerRouterConfig.serverURL), in-process behind the WWW stand-in at
// http://127.0.0.1/twist/: it answers each of the router's posts with the tab-separated list of banners in
// banners.tsv beside this file, serves the pictures that list names from the same folder (their files' bytes), and keeps the events
// posted (Events: each post's "event" field, "event|value^…").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

public static class BannerServer {
    public const string Address = "http://127.0.0.1/twist/";

    public static readonly List<string> Events = new List<string>();

    static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Servers");

    public static void Listen() {
        Events.Clear();
        WebRequests.Servers[Address] = Answer;
    }

    static byte[] Answer(WWW www) {
        var list = File.ReadAllText(Path.Combine(Folder, "banners.tsv"));
        if (www.Form == null) {
            // A picture: the "art" of a banner listed, as the server's own file.
            var rows = list.Split('\n').Select(r => r.Split('\t')).ToArray();
            int art = Array.IndexOf(rows[0], "art");
            var file = rows.Skip(1).Where(r => r.Length > art && www.url.EndsWith("/" + r[art].Trim())).Select(r => Path.Combine(Folder, r[art].Trim())).FirstOrDefault();
            return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
        Events.Add(www.Form.Fields.FirstOrDefault(f => f.Key == "event").Value);
        return WebRequests.Bytes(list);
    }
}
