/*
 * Builds the XAML enum item list with the DevExpress enum helper, using the settings inherited
 * from the base markup extension, then filters that list before returning it.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Linq;
using System.Xaml;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>
    /// Excludes Unknown from the enumeration
    /// </summary>
    public class MyEnumItemsSource : EnumItemsSource
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumSource = EnumHelper.GetEnumSource(EnumType, UseNumericEnumValue, NameConverter,
                                                      SplitNames, SortMode, AllowImages, true, null);
            // Each item's Id is cast to Statuses for the comparison. Where returns a lazily
            // filtered sequence, so the filter runs when the list is enumerated.
            return enumSource.Where(item => ((Statuses)item.Id) != Statuses.Unknown);
        }
    }
}
