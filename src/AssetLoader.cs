/*
 * Loads the Scout Rover Kit icon from a PNG into a sprite once and keeps it in a static cache. It
 * also registers that sprite in the game's sprite table under three spellings of the kit ID.
 * LoadCustomSprite looks beside the executing assembly first, then in a fixed local mod folder
 * under Documents. Any failure leaves the cache null, so a later call tries again.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SuperRover
{
    public static class AssetLoader
    {
        private static Sprite cachedIcon;

        public static string GetModPath()
        {
            // CodeBase is a URI, so it goes through Uri.LocalPath to become a file path before the
            // directory is taken.
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        public static Sprite LoadCustomSprite()
        {
            // Once a sprite is cached, every call returns it without touching disk.
            if (cachedIcon != null) return cachedIcon;

            try
            {
                string modPath = GetModPath();
                string iconPath = Path.Combine(modPath, "assets", "super_rover_ui_icon.png");
                
                if (!File.Exists(iconPath)) {
                    string docs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    string appDataPath = Path.Combine(docs, "Klei", "OxygenNotIncluded", "mods", "Local", "SuperRover_local", "assets", "super_rover_ui_icon.png");
                    if (File.Exists(appDataPath)) iconPath = appDataPath;
                }

                if (File.Exists(iconPath))
                {
                    byte[] fileData = File.ReadAllBytes(iconPath);
                    // The 2x2 size is only a starting size, because LoadImage replaces the
                    // texture's contents and dimensions with the image's.
                    Texture2D tex = new Texture2D(2, 2);
                    // LoadImage is found by reflection and invoked. A missing method or any
                    // exception from the call leaves success false, so nothing is cached.
                    MethodInfo loadImage = typeof(ImageConversion).GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]) });
                    bool success = false;
                    try { if (loadImage != null) success = (bool)loadImage.Invoke(null, new object[] { tex, fileData }); } 
                    catch (Exception) { }
                    
                    if (success)
                    {
                        cachedIcon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        UpdateAssetSprites();
                    }
                }
            }
            catch (Exception) { }
            return cachedIcon;
        }

        public static void UpdateAssetSprites()
        {
            // With no sprite loaded this does nothing, so it can run before the icon exists.
            if (cachedIcon == null) return;
            if (Assets.Sprites != null)
            {
                Assets.Sprites["ScoutRoverKit"] = cachedIcon;
                Assets.Sprites["scoutroverkit"] = cachedIcon;
                Assets.Sprites["scout_rover_kit"] = cachedIcon;
            }
        }
    }

}
