/*
 * Named list of application entries; the loader merges groups case-insensitively by name.
 */
using System.Collections.Generic;

namespace DalviZo
{
    public sealed class AppGroup
    {
        public string Name { get; set; }
        public List<AppEntry> Apps { get; set; } = new List<AppEntry>();
    }
}
