/*
 * Holds one navigation entry's key, label, glyph and count, plus the badge visibility derived from
 * the count.
 */
using System.Windows;

namespace DalviZo
{
    public sealed class NavItem
    {
        // sentinel values for All ("\x01all") and Recent ("\x01recent")
        public const string All = "\x01all";
        public const string Recent = "\x01recent";
        public string Key { get; set; }
        public string Label { get; set; }
        public string Glyph { get; set; }
        public int Count { get; set; }
        public Visibility CountVisibility {
            // A zero or negative Count collapses the badge.
            get { return Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Controls without a template show the Label.
        /// </summary>
        public override string ToString() { return Label; }
    }
}
