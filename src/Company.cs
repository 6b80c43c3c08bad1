/*
 * One company from the menu: its groups, a udl value and a visibility flag, with ToString giving
 * the name for list display.
 */
using System.Collections.Generic;

namespace DalviZo
{
    public sealed class Company
    {
        public string Name { get; set; }
        public string Udl { get; set; }
        public bool Visible { get; set; } = true;
        public List<AppGroup> Groups { get; set; } = new List<AppGroup>();
        public override string ToString() { return Name; }
    }
}
