/*
 * Property bag for one side-menu entry: title, page and icon texts, a font icon, a text colour and
 * a target Type; it has no behaviour.
 */
using System;
using Xamarin.Forms;

namespace CalmeTro
{
    public class MasterDetailMenuMenuItem
    {
        public string Title { get; set; }
        public string Page { get; set; }
        public string Icon { get; set; }
        public Color ColorText { get; set; }
        public string FontIcon { get; set; }
        public Type TargetType { get; set; }
    }
}
