using System;
using System.Collections.Generic;
namespace DefenseManager.Core
{
    /// <summary>
    /// The game's own artwork, looked up by file name. A defense's Asset is a path whose
    /// file name is its icon, e.g. "sunken" for Assets/ui/Texture/Items/Equipment/sunken.png.
    /// </summary>
    public sealed class IconIndex
    {
        public static readonly IconIndex Empty = new(new Dictionary<string, List<string>>());

        private readonly IReadOnlyDictionary<string, List<string>> _pathsByName;
        private IconIndex(IReadOnlyDictionary<string, List<string>> pathsByName) => _pathsByName = pathsByName;

        /// <summary>Builds from relative paths, e.g. "images/Items/Equipment/sunken.png".</summary>
        public static IconIndex Build(IEnumerable<string> relativePaths)
        {
            var pathsByName = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in relativePaths)
            {
                var key = FileStem(path);
                if (pathsByName.TryGetValue(key, out var paths) is false) pathsByName[key] = paths = [];
                paths.Add(path.Replace('\\', '/'));
            }
            return new IconIndex(pathsByName);
        }

        /// <summary>Null when there is no artwork to draw, which the panel renders as the letter fallback.</summary>
        public string? Resolve(string named)
        {
            if (string.IsNullOrWhiteSpace(named) || _pathsByName.TryGetValue(FileStem(named), out var paths) is false)
                return null;
            var wanted = named.Replace('\\', '/');
            for (var i = 0; i < paths.Count; i++)
                if (wanted.EndsWith(paths[i], StringComparison.OrdinalIgnoreCase)) return paths[i];
            return paths[0];
        }

        private static string FileStem(string path)
        {
            var name = path[(path.Replace('\\', '/').LastIndexOf('/') + 1)..];
            var extension = name.LastIndexOf('.');
            return extension > 0 ? name[..extension] : name;
        }
    }
}
