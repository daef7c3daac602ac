// Stand-in for DevExpress.Mvvm services and enum helpers (DevExpress.Mvvm): the notification service contract a view
// model exposes, and the enum member list that enum item sources show (name split at capitals when asked, the
// [Description] text when the member has one).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace DevExpress.Mvvm
{
    public interface INotificationService { }

    public enum EnumMembersSortMode { Default, DisplayName, DisplayNameDescending, DisplayNameLength, DisplayNameLengthDescending }

    public class EnumMemberInfo
    {
        public EnumMemberInfo(string name, string description, object id) { Name = name; Description = description; Id = id; }
        public string Name { get; }
        public string Description { get; }
        public object Id { get; }
        public override string ToString() => Name;
    }

    public static class EnumHelper
    {
        public static IEnumerable<EnumMemberInfo> GetEnumSource(Type enumType, bool useUnderlyingEnumValue = true, IValueConverter nameConverter = null,
            bool splitNames = false, EnumMembersSortMode sortMode = EnumMembersSortMode.Default, bool allowImages = true, bool showImage = true,
            Func<FieldInfo, string> getDescription = null)
        {
            // The allowImages and showImage arguments are ignored and no image is built. Names and
            // descriptions come only from the field name, the converter or [Description], not from
            // a DisplayAttribute, which the vendor helper reads.
            var items = enumType.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f =>
            {
                var value = f.GetValue(null);
                var name = nameConverter != null ? Convert.ToString(nameConverter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture))
                    : splitNames ? Regex.Replace(f.Name, "(?<=[a-z0-9])(?=[A-Z])", " ") : f.Name;
                var description = getDescription?.Invoke(f) ?? f.GetCustomAttribute<DescriptionAttribute>()?.Description;
                return new EnumMemberInfo(name, description, useUnderlyingEnumValue ? Convert.ChangeType(value, Enum.GetUnderlyingType(enumType)) : value);
            });
            switch (sortMode)
            {
                case EnumMembersSortMode.DisplayName: return items.OrderBy(i => i.Name).ToList();
                case EnumMembersSortMode.DisplayNameDescending: return items.OrderByDescending(i => i.Name).ToList();
                case EnumMembersSortMode.DisplayNameLength: return items.OrderBy(i => i.Name.Length).ToList();
                case EnumMembersSortMode.DisplayNameLengthDescending: return items.OrderByDescending(i => i.Name.Length).ToList();
                default: return items.ToList();
            }
        }
    }
}
