// Stand-in for the phone's Microsoft.Phone.Shell: the app's one tile, which keeps the data it was last updated with.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
    }

    public class ShellTile
    {
        public static IEnumerable<ShellTile> ActiveTiles { get; } = new[] { new ShellTile() };

        public ShellTileData Data { get; private set; }

        public void Update(ShellTileData data)
        {
            // Only stored; the phone redraws the tile.
            Data = data;
        }
    }
}
