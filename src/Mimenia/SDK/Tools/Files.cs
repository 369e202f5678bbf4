/*
 * Loads text from a Resources TextAsset when the path starts with /Resources, otherwise from a
 * file under Application.dataPath.
 */
using System.IO;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public static class Files
    {
        public static string LoadFromFile(string filePath)
        {
            string text;
            if (filePath.StartsWith("/Resources"))
            {
                // Drops the 11-character "/Resources/" prefix, so "/Resources/Levels/a" loads
                // "Levels/a". A missing asset makes Load return null, and reading its text then
                // throws.
                filePath = filePath.Substring(11);
                var asset = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
                text = asset.text;
            }
            else
            {
                var reader = new StreamReader(Application.dataPath + filePath);
                text = reader.ReadToEnd();
                reader.Close();
            }
            return text;
        }
    }
}
