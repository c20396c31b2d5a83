// Stand-in for the XNA Framework 4.0 content loading (ContentManager, ContentLoadException):
// assets are read from RootDirectory/name.* beside the program (a .spritefont XML or an .fx source).
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        public string RootDirectory { get; set; } = "";

        public T Load<T>(string assetName)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, assetName + ".*").FirstOrDefault() : null;
            if (file == null)
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            if (typeof(T) == typeof(SpriteFont)) return (T)(object)new SpriteFont(file);
            return (T)(object)new Effect(file);
        }
    }
}
