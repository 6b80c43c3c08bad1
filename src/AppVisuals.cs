/*
 * Derives a card's look from an application's name and path: a glyph, a solid foreground brush, a
 * faint background brush of the same colour and sometimes a drawn shape. Pick folds the text and
 * applies the first rule with a keyword the text contains. URLs get a fixed look, and unmatched
 * names get a colour chosen by hashing the name, so the same input always gives the same look.
 * Brushes and shapes are frozen.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace DalviZo
{
    /// <summary>
    /// Ilustracije aplikacija: glif, boja i po potrebi oblik, izvedeni iz imena i puta.
    /// </summary>
    internal static class AppVisuals
    {
        /// <summary>
        /// Result of Pick; Glyph is empty when the card shows an initial instead.
        /// </summary>
        public sealed class Look
        {
            public string Glyph;
            public Brush Foreground;
            public Brush Background;
            public Geometry Shape;
        }

        public static readonly FontFamily GlyphFont = new FontFamily("Segoe MDL2 Assets");
        public static readonly FontFamily TextFont = new FontFamily("Segoe UI Semibold");

        /// <summary>Oblik za ono što font nema — crta se u prostoru 24×24 jedinice.</summary>
        private static readonly Tuple<string[], string>[] Shapes = new[]
        {
            Tuple.Create(new[] { "cjepiv", "vakcin" },
                "M18,2 L22,6 M17,7 L20,4 M19,9 L8.7,19.3 C7.7,20.3 6.2,20.3 5.3,19.3 L4.7,18.7 C3.7,17.7 3.7,16.2 4.7,15.3 L15,5 M9,11 L13,15 M5,19 L2,22 M14,4 L20,10"),
        };

        // Pravila teku redom: analiza je analiza i kad sadrži „erp”, TeamViewer Podrška ne ide pod ERP,
        // Prevencija ide uz Zaštitu na radu.
        private static readonly Tuple<string[], string, string>[] Rules =
        {
            Tuple.Create(new[] { "teamviewer", "podrsk", "support" }, "\uE95B", "#0E8EE9"),
            Tuple.Create(new[] { "otpad" }, "\uE74D", "#6E8B3D"),
            Tuple.Create(new[] { "zastita na radu", "zastitanaradu" }, "\uE7EF", "#E8801E"),
            Tuple.Create(new[] { "informat", "oprema", "racunal" }, "\uE977", "#4A6FA5"),
            Tuple.Create(new[] { "placa", "birkal", " bi ", "bi izvj", "izvjest", "report" }, "\uE9F9", "#7B5CD6"),
            Tuple.Create(new[] { "analiz", "laborator", "ekolog" }, "\uE9D2", "#139C9C"),
            Tuple.Create(new[] { "cjepiv", "vakcin", "preventiv" }, "\uE95E", "#2DA56B"),
            Tuple.Create(new[] { "sanitarn", "iskaznic", "certifik", "atest" }, "\uEB95", "#D48E0C"),
            Tuple.Create(new[] { "minimum", "edukac", "upute", ".chm" }, "\uE8F1", "#A0703C"),
            Tuple.Create(new[] { "ddd", "dezinsek", "deratiz" }, "\uE83D", "#8C5A3C"),
            Tuple.Create(new[] { "antirab", "zarazn", "epidem", " hed ", "higijen" }, "\uEA18", "#D9504A"),
            Tuple.Create(new[] { "ovisn", "mentaln", "prevencij", "kupci", "dobavlj", "kadrov", "zaposlen" }, "\uE716", "#5B6CD6"),
            Tuple.Create(new[] { "sklad", "robno", "materijal" }, "\uE7B8", "#9A6A34"),
            Tuple.Create(new[] { "erp", "financ", "knjig", "racun", "blagajn" }, "\uE825", "#2F6FED"),
        };

        /// <summary>
        /// Za svako moguće ime postoji jedan izgled i svaki put isti.
        /// </summary>
        public static Look Pick(string name, string path, bool isUrl)
        {
            if (isUrl) return Make("\uE774", "#2F6FED");     // svijet

            // Spaces are added at both ends and backslashes and underscores become spaces, so word
            // keys like " bi " also match at the edges; for example name "BI" and path X\bi_y.exe
            // give " bi x bi y.exe ".
            string key = " " + Text.Fold((name ?? "") + " " + (path ?? "")).Replace('\\', ' ').Replace('_', ' ') + " ";
            // Rule order decides ties: the first rule with any matching key wins.
            foreach (var rule in Rules)
                if (rule.Item1.Any(k => key.Contains(k)))
                {
                    Look look = Make(rule.Item2, rule.Item3);
                    // A shape is only looked up after a rule has matched, and it is parsed anew on
                    // every Pick.
                    foreach (var sh in Shapes)
                        if (sh.Item1.Any(k => key.Contains(k))) { Geometry g = Geometry.Parse(sh.Item2); g.Freeze(); look.Shape = g; break; }
                    return look;
                }

            int h = 0;
            // Unmatched names are hashed with overflow wrapping; for example "A" gives 65, and 65
            // % 8 = 1 picks the second palette colour.
            foreach (char c in (name ?? "")) h = unchecked(h * 31 + c);
            // The remainder lies between -7 and 7, so Math.Abs keeps the index inside the palette.
            return Make("", Palette[Math.Abs(h % Palette.Length)]);
        }

        private static Look Make(string glyph, string hex)
        {
            Color c = (Color)ColorConverter.ConvertFromString(hex);
            var foreground = new SolidColorBrush(c);
            // The background keeps the colour but uses an alpha of 36 out of 255.
            var background = new SolidColorBrush(Color.FromArgb(36, c.R, c.G, c.B));
            // Frozen brushes are immutable and can be shared across cards and threads.
            foreground.Freeze(); background.Freeze();
            return new Look { Glyph = glyph, Foreground = foreground, Background = background };
        }

        private static readonly string[] Palette =
            { "#2F6FED", "#2DA56B", "#D9504A", "#7B5CD6", "#139C9C", "#D48E0C", "#E8801E", "#4A6FA5" };
    }
}
